/*
 * Drives the player runner: constant upward movement, sideways control by swipe dragging or tap
 * lane switching, fireball ammo with a fill bar, pickups, collisions and a scripted tutorial.
 * Awake reads the lane width from LaneScript, places the player in the second of five lanes and
 * applies the control type saved under PlayerPrefs key "control". Update acts only while
 * GameManager.instance.isInGame is true and ignores input during a safe zone. Coroutines share
 * speed, fireballNumber, lane, targetPos and the touch fields with Update and ChangePos, and
 * several of them overwrite speed directly.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening.Plugins.Options;
using DG.Tweening.Core;
using System;
using DG.Tweening.Plugins;

public class CharacterControllerScript : MonoBehaviour
{
	/// <summary>
	/// The first Awake claims the singleton, but later instances still run the rest of Awake's
	/// setup.
	/// </summary>
	public static CharacterControllerScript instance;

	[Header (" Movement ")]
	[SerializeField] public float speed = 3;
	/// <summary>
	/// Lane width from LaneScript; lane n sits at x = (n - 3) * moveAmount.
	/// </summary>
	[SerializeField] public float moveAmount;
	/// <summary>
	/// The x that tap-mode lane tweens move toward; ChangePos and GetSafeZone keep it in step with
	/// lane.
	/// </summary>
	[SerializeField] public float targetPos;
	[SerializeField] private float animTime = .5f;
	[SerializeField] private float stopY = 5f;
	[SerializeField] public List<float> positions;
	[SerializeField] public bool isInSafeZone;
	/// <summary>
	/// MiddleLeft (2) matches the starting x of -moveAmount set in Awake.
	/// </summary>
	[SerializeField] public Lane lane = Lane.MiddleLeft;
	private Vector2 dir = Vector2.zero;
	[SerializeField] public bool inBooster;


	[Header (" Fireball ")]
	[SerializeField] public int fireballNumber;
	[SerializeField] private ParticleSystem fireball;
	private Vector2 headPos;

	[Header(" Button ")]
	[SerializeField] private Sprite pressedButtonSprite;
	[SerializeField] private Sprite unpressedButton;
	[SerializeField] private Button fireButton;
	[SerializeField] private Image fireBarImage;
	[SerializeField] private Ease _ease;
	[SerializeField] private Tween _tween;

	[SerializeField] private ParticleSystem sparkleSystem;
	[SerializeField] public ParticleSystem boosterParticleSystem;
	[SerializeField] private GameObject tapRight;
	[SerializeField] private GameObject tapLeft;
	[SerializeField] private GameObject pickUpFireball;
	[SerializeField] private GameObject pressFire;
	[SerializeField] private GameObject ready;
	[SerializeField] private int tutorialCounter;
	[SerializeField] private List<GameObject> tutorialObjs;
	/// <summary>
	/// fpx is the touch x at press, lpx the latest x while dragging, and tmpTime the press time;
	/// Update uses them for swipes and taps, and Tutorial reads lpx - fpx.
	/// </summary>
	[SerializeField] private float fpx, lpx, tmpTime;
	[SerializeField] private bool isSwiped;
	public enum ControlType
	{
		Swipe,
		Tap
	}
	[SerializeField] public ControlType _controlType;
	[SerializeField] private CameraFollow _cameraFollow;
	[SerializeField] private GameObject star1, swipeImage, tapImage;
	[SerializeField] private Vector3 startPos;
	[SerializeField] private float tmpX;
	private bool hasShownTutorial, hasFired;

	private void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
		_tween.SetEase(_ease);
		moveAmount = LaneScript.instance.GetLaneWidth();
		targetPos = -moveAmount;
		fireButton.onClick.AddListener(() =>
		{
			StartCoroutine(Fire());
		});
		transform.position = new Vector2(-moveAmount, transform.position.y);
		// Appends offsets -2 to 2 times the lane width, e.g. -3, -1.5, 0, 1.5, 3 for a width of
		// 1.5, after any entries already set in the inspector.
		for (int i = -2; i < 3; i++)
		{
			positions.Add(moveAmount * i);
		}
		SetFireBar();
		// A missing key is saved as 0, which casts to Swipe, so the order of the ControlType
		// members must stay Swipe = 0, Tap = 1.
		if (PlayerPrefs.HasKey("control"))
		{
			_controlType = (ControlType)PlayerPrefs.GetInt("control");
		}
		else
		{
			PlayerPrefs.SetInt("control", 0);
			_controlType = ControlType.Swipe;
		}
		if (_controlType == ControlType.Swipe)
		{
			// In swipe mode the fire button is hidden because a short tap fires instead.
			fireButton.gameObject.SetActive(false);
			transform.position = new Vector2(transform.position.x, 0);
			_cameraFollow.yOffSet = 3.8f;
			star1.GetComponent<RectTransform>().anchoredPosition = new Vector2(-140, 0);
			swipeImage.SetActive(true);
			tapImage.SetActive(false);
		}
		else
		{
			fireButton.gameObject.SetActive(true);
			transform.position = new Vector2(transform.position.x, .55f);
			startPos = transform.position;
			_cameraFollow.yOffSet = 2.75f;
			star1.GetComponent<RectTransform>().anchoredPosition = new Vector2(78, 0);
			swipeImage.SetActive(false);
			tapImage.SetActive(true);
		}
	}


	// Update is called once per frame
	private void Update()
	{
		if (GameManager.instance.isInGame)
		{
			// Upward movement continues in a safe zone; only the input handling after the return
			// is skipped.
			transform.Translate(Vector3.up * speed * Time.deltaTime);
			if (isInSafeZone)
			{
				return;
			}
			if (_controlType == ControlType.Swipe)
			{
				if (GameManager.instance.isTutorial && GameManager.instance.isInGame && !hasShownTutorial)
				{
					hasShownTutorial = true;
					StartCoroutine(Tutorial());
				}
				if (Input.GetMouseButtonDown(0))
				{
					Vector3 touchPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
					fpx = touchPos.x;
					lpx = touchPos.x;
					startPos = transform.position;
					tmpTime = Time.time;
					isSwiped = false;
					hasFired = false;
				}
				else if (Input.GetMouseButton(0))
				{
					lpx = Camera.main.ScreenToWorldPoint(Input.mousePosition).x;
					// The player follows the finger's offset from the press point, clamped to the
					// outer lanes: width 1.5, start -1.5 and a drag of +5 gives 3.5, clamped to 3.
					// Dragging does not update lane or targetPos.
					float tx = startPos.x + (lpx - fpx);
					if (tx > 2 * moveAmount)
					{
						tx = 2 * moveAmount;
					}
					else if (tx < -2 * moveAmount)
					{
						tx = -2 * moveAmount;
					}
					transform.position = new Vector3(tx, transform.position.y, 0);
				}
				else if (Input.GetMouseButtonUp(0))
				{
					// A movement over 0.1 world units counts as a swipe; otherwise a release
					// within 0.4 s of the press fires.
					if (Mathf.Abs(lpx - fpx) > .1f)
					{
						isSwiped = true;
					}

					if (!isSwiped)
					{
						if (Time.time - tmpTime < .4f)
						{
							StartCoroutine(Fire());
							hasFired = true;
						}
					}
					isSwiped = false;
				}

			}
			else
			{
				if (Input.GetMouseButtonDown(0))
				{
					float tapX = Camera.main.ScreenToWorldPoint(Input.mousePosition).x;


					float tx = tapX - transform.position.x;

					float viewportY = Camera.main.ScreenToViewportPoint(Input.mousePosition).y;
					// Taps in the bottom 15% of the viewport are ignored unless more than 1 unit
					// from the centre in x, and taps at or above 89% are always ignored. A tap
					// more than 0.5 units to either side of the player moves one lane.
					if (viewportY > .15f || Math.Abs(tapX) > 1)
					{
						if (viewportY < .89f)
						{
							if (tx > .5f)
							{
								ChangePos(1);
							}
							else if (tx < -.5f)
							{
								ChangePos(-1);
							}
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// Moves one lane left (-1) or right (1) unless already at that border. Each move advances
	/// targetPos from the previous target, not from the current x, slides there over animTime and
	/// tilts for half that time before rotating back.
	/// </summary>
	private void ChangePos(int dir)
	{
		if (dir == -1)
		{
			if (lane != Lane.LeftBorder)
			{
				DOTween.Kill(this, false);
				targetPos = targetPos - moveAmount;
				_tween = transform.DORotate(new Vector3(-5, 11.8f, 10), animTime / 2).OnComplete(() =>
				{
					transform.DORotate(Vector3.zero, animTime / 2);
				});
				transform.DOLocalMoveX(targetPos, animTime).SetEase(_ease);
				// Stepping the enum works because the Lane values run consecutively from 1 to 5.
				lane--;
			}
		}

		else
		{
			if (dir == 1)
			{
				if (lane != Lane.RightBorder)
				{
					DOTween.Kill(this, false);
					targetPos = targetPos + moveAmount;
					_tween = transform.DORotate(new Vector3(5, 11.8f, -10), animTime / 2).OnComplete(() =>
					{
						transform.DORotate(Vector3.zero, animTime / 2);
					});
					transform.DOLocalMoveX(targetPos, animTime).SetEase(_ease);
					lane++;
				}
			}
		}
	}


	private void OnTriggerEnter2D(Collider2D other)
	{
		if (other.gameObject.CompareTag("Obstacle"))
		{
			// The obstacle is stored on GameManager before GameOver starts.
			GameManager.instance.deadObstacle = other.gameObject;
			StartCoroutine(GameManager.instance.GameOver());
		}
		else if (other.gameObject.CompareTag("FireBall"))
		{
			// Ammo is capped at 10, which matches the bar fill of fireballNumber / 10.
			if (fireballNumber < 10)
			{
				fireballNumber++;
			}
			SetFireBar();
			other.gameObject.SetActive(false);
		}
		else if (other.gameObject.CompareTag("Booster"))
		{
			other.gameObject.SetActive(false);
			boosterParticleSystem.Play();
			StartCoroutine(BoosterImp());
		}

		else if (other.gameObject.CompareTag("ArrowCollider"))
		{
			StartCoroutine(ObjectPooler.instance.SendArrow());
		}

		else if (other.gameObject.CompareTag("ArrowRainCollider"))
		{
			StartCoroutine(ObjectPooler.instance.SetArrowRain());
		}

		else if (other.gameObject.CompareTag("MeteorCollider"))
		{
			StartCoroutine(ObjectPooler.instance.SendMeteor());
		}

		else if (other.gameObject.CompareTag("MeteorRainCollider"))
		{
			StartCoroutine(ObjectPooler.instance.SetMeteorRain());
		}
		else if (other.gameObject.CompareTag("Arrows"))
		{
			// The safe zone side follows the arrow's x: 0 or more goes right, negative goes left.
			if (other.transform.position.x >= 0)
			{
				StartCoroutine(GetSafeZone(true));
			}
			else
			{
				StartCoroutine(GetSafeZone(false));
			}
		}
		else if (other.gameObject.CompareTag("PickUpGold"))
		{
			other.gameObject.SetActive(false);
			StartCoroutine(PickUpGold());
		}
	}
	/// <summary>
	/// Any particle that hits the player is disabled and ends the game.
	/// </summary>
	private void OnParticleCollision(GameObject other)
	{
		other.SetActive(false);
		StartCoroutine(GameManager.instance.GameOver());
	}

	private IEnumerator PickUpGold()
	{
		// Stops the player for 2.5 s while tutorialObjs[4] shows, then sets speed from
		// GameManager.tmpSpeed rather than the speed before the stop.
		speed = 0;
		tutorialObjs[4].SetActive(true);
		yield return new WaitForSeconds(2.5f);
		tutorialObjs[4].SetActive(false);
		speed = GameManager.instance.tmpSpeed;
	}
	public IEnumerator Fire()
	{
		var fireballVelocityOverLifetime = fireball.velocityOverLifetime;
		// The fireball's y velocity multiplier is 2 * speed + 1 with speed raised to at least 3,
		// e.g. speed 0 gives 7 and speed 4 gives 9.
		float speedY = speed;
		if (speedY < 3)
		{
			speedY = 3;
		}
		fireballVelocityOverLifetime.yMultiplier = ((speedY * 2) + 1);
		// With no ammo nothing is fired, but the button still shows pressed and is disabled for
		// 0.2 s.
		if (fireballNumber > 0)
		{
			fireball.Play();
			fireballNumber--;
			SetFireBar();
		}

		fireButton.GetComponent<Image>().sprite = pressedButtonSprite;
		fireButton.enabled = false;
		yield return new WaitForSeconds(.2f);
		// hasFired is cleared 0.2 s after firing, so Tutorial has only that window to notice a
		// tap-fire.
		hasFired = false;
		fireButton.GetComponent<Image>().sprite = unpressedButton;
		fireButton.enabled = true;
	}
	public void SetFireBar()
	{
		// During a booster BoosterImp owns the bar fill, so only the sparkle plays here.
		if (!inBooster)
		{
			fireBarImage.DOFillAmount(fireballNumber / 10f, .5f);
		}
		sparkleSystem.Play();
	}

	/// <summary>
	/// Drains the bar from full to empty as the booster particle system plays. With a duration of 5
	/// and a time of 2 the fill is 0.6. When less than 0.01 s remains, the fill returns to
	/// fireballNumber / 10.
	/// </summary>
	private IEnumerator BoosterImp()
	{
		float time = boosterParticleSystem.main.duration;
		fireBarImage.fillAmount = 1;
		inBooster = true;
		while (time - boosterParticleSystem.time > .01f)
		{
			fireBarImage.fillAmount = 1 - boosterParticleSystem.time / time;
			yield return null;
		}
		fireBarImage.fillAmount = fireballNumber / 10f;
		inBooster = false;
	}

	/// <summary>
	/// Moves the player to x = ±4 * moveAmount, beyond the outer lanes, and holds it there for 5 s
	/// while isInSafeZone blocks input. It then sets lane and targetPos to that border and returns.
	/// The final 0.5 s wait lets the return move finish before input resumes.
	/// </summary>
	private IEnumerator GetSafeZone(bool right)
	{
		isInSafeZone = true;
		if (right)
		{
			transform.DOMoveX((4 * moveAmount), .5f);
			yield return new WaitForSeconds(5);
			lane = Lane.RightBorder;
			targetPos = 2 * moveAmount;
			transform.DOMoveX((2 * moveAmount), .5f);

		}
		else
		{
			transform.DOMoveX(-4 * moveAmount, .5f);
			yield return new WaitForSeconds(5);
			lane = Lane.LeftBorder;
			targetPos = -2 * moveAmount;
			transform.DOMoveX(-2 * moveAmount, .5f);
		}
		yield return new WaitForSeconds(.5f);

		isInSafeZone = false;
	}
	/// <summary>
	/// These tutorial button handlers hide their prompt and resume play by setting isInGame.
	/// </summary>
	public void TapRightButton()
	{
		tapRight.SetActive(false);
		GameManager.instance.isInGame = true;
	}
	public void TapLeftButton()
	{
		tapLeft.SetActive(false);
		ChangePos(-1);
		GameManager.instance.isInGame = true;
	}
	public void PickUpFireball()
	{
		pickUpFireball.SetActive(false);
		GameManager.instance.isInGame = true;
	}
	public void TutorialFire()
	{
		pressFire.SetActive(false);
		StartCoroutine(Fire());
		GameManager.instance.isInGame = true;
	}

	/// <summary>
	/// Toggles between the two control types and updates the button, camera offset and icons. It
	/// does not write PlayerPrefs. The swipe camera offset here is 3.6, while Awake uses 3.8.
	/// </summary>
	public void SetControlType()
	{
		if (_controlType == ControlType.Swipe)
		{
			_controlType = ControlType.Tap;
		}
		else if (_controlType == ControlType.Tap)
		{
			_controlType = ControlType.Swipe;
		}
		if (_controlType == ControlType.Swipe)
		{
			fireButton.gameObject.SetActive(false);
			_cameraFollow.yOffSet = 3.6f;
			star1.GetComponent<RectTransform>().anchoredPosition = new Vector2(-140, 0);
			swipeImage.SetActive(true);
			tapImage.SetActive(false);
		}
		else
		{
			fireButton.gameObject.SetActive(true);
			_cameraFollow.yOffSet = 2.75f;
			transform.position = new Vector2(-moveAmount, transform.position.y);
			star1.GetComponent<RectTransform>().anchoredPosition = new Vector2(78, 0);
			swipeImage.SetActive(false);
			tapImage.SetActive(true);
		}
	}

	/// <summary>
	/// Runs every frame as a checkpoint machine keyed on stopY. At 5 the player stops until dragged
	/// right by over 0.5 units, at 10 and 16 a hint shows and hides, at 21 the player stops until
	/// hasFired, at 24 and 32 a hint shows and hides. The last checkpoint ends the tutorial at
	/// speed 3.1. Comparisons use a 0.1 tolerance because stopY is a float.
	/// </summary>
	private IEnumerator Tutorial()
	{
		bool inTutorial = true;
		// Full ammo ensures the fire step at checkpoint 21 can actually fire.
		fireballNumber = 10;
		SetFireBar();
		while (inTutorial)
		{
			if (transform.position.y > stopY)
			{
				if (Math.Abs(stopY - 5) < .1f)
				{
					tutorialObjs[0].SetActive(true);
					speed = 0;
					if ((lpx - fpx) > .5f)
					{
						speed = 2.8f;
						stopY = 10;
						tutorialObjs[0].SetActive(false);
					}
				}
				else if (Math.Abs(stopY - 10) < .1f)
				{
					tutorialObjs[1].SetActive(true);
					stopY = 16;
				}
				else if (Math.Abs(stopY - 16) < .1f)
				{
					stopY = 21;
					tutorialObjs[1].SetActive(false);
				}
				else if (Math.Abs(stopY - 21) < .1f)
				{
					tutorialObjs[2].SetActive(true);
					speed = 0;
					if (hasFired)
					{
						speed = 2.8f;
						tutorialObjs[2].SetActive(false);
						stopY = 24;
					}
				}
				else if (Math.Abs(stopY - 24) < .1f)
				{
					tutorialObjs[3].SetActive(true);
					stopY = 32;
				}
				else if (Math.Abs(stopY - 32) < .1f)
				{
					tutorialObjs[3].SetActive(false);
					inTutorial = false;
					GameManager.instance.isTutorial = false;
					speed = 3.1f;
				}
			}
			yield return null;
		}
	}

	public enum Lane
	{
		/// <summary>
		/// Values 1 to 5 make (int)lane - 3 the lane offset -2 to 2 used for x positions here and
		/// in ElementScript.
		/// </summary>
		LeftBorder = 1,
		MiddleLeft = 2,
		Middle = 3,
		MiddleRight = 4,
		RightBorder = 5
	}
}
