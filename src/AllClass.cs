/*
 * Holds two runtime helpers for a vertical runner game. NetworkProxy runs a GET or form POST as a
 * coroutine with an eduKey header from IE_DataServices, retries queue-limit (420) answers with
 * doubling waits, and exposes the body through GetJsonResponse once isDone is set, so callers
 * yield on the coroutine and then read. ObjectPooler is a scene singleton that recycles
 * backgrounds in a ring as the player climbs. It hands out inactive obstacle and collider objects
 * from pools numbered by their order in elements, and runs the skull-warned arrow and meteor
 * attacks with particles and DOTween moves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// One instance handles one request at a time: both coroutines write the same isDone, jsonResponse,
/// requestCount and retryDelay fields, so starting a second request before the first ends mixes
/// their state.
/// </summary>
public class NetworkProxy
{
	public bool isDone = false;
	public string apiUri;
	public string jsonResponse;
	string decodedJsonRequest;
	/// <summary>
	/// Requests sent for the current call, counted across retries; at 5 the 420 path stops
	/// retrying.
	/// </summary>
	int requestCount = 0;
	public bool checkForErrors = true;
	/// <summary>
	/// Seconds to wait before the next 420 retry; doubles after each retry and returns to 1 when a
	/// call ends.
	/// </summary>
	int retryDelay = 1;

	/// <summary>
	/// Builds apiUri + apiKey + "?" + parameters, escapes it and sends a GET; afterwards
	/// jsonResponse holds the body for 200, unknown or missing status, and stays null for 403, for
	/// exhausted retries, and when no request or no headers come back.
	/// </summary>
	public IEnumerator GetResponseFromRequest (string apiKey, string parameters, bool doReload = false)
	{
		// Results are cleared first so GetJsonResponse reports null while this call is running.
		isDone = false;
		jsonResponse = null;
		decodedJsonRequest = null;
		apiUri = IE_DataServices.s_ApiUri;

		Dictionary<string, string> headers = new Dictionary<string, string> ();

		// Without an eduKey nothing is sent and isDone stays false, so GetJsonResponse keeps
		// returning null.
		if (string.IsNullOrEmpty (IE_DataServices.s_EduKey)) 
		{
			Debug.Log ("EDUKEY IS NULL!");
			yield break;
		}
		else 
		{
			headers.Add ("eduKey", IE_DataServices.s_EduKey);
		}

		// requestCount is a field; each status that ends the call clears it for the next call on
		// the same instance.
		WWW jsonRequest = new WWW (Uri.EscapeUriString (string.Concat (apiUri, apiKey, "?", parameters)), null, headers);
		requestCount++;

		while (!isDone) 
		{
			// Yielding a WWW suspends the coroutine until the download finishes.
			yield return jsonRequest;

			if (jsonRequest != null)
			{	
				// The body is read only once per WWW; a retry resets this to null so the new
				// response gets read.
				if(decodedJsonRequest == null){
					try
					{
						decodedJsonRequest = jsonRequest.text;
					}
					catch (Exception e)
					{
						Debug.Log ("COULDNT DECODE RESPONSE! Reason: " + e);
					}
				}

				if(jsonRequest.responseHeaders != null)
				{
					if (jsonRequest.responseHeaders.ContainsKey("STATUS"))
					{
						// These are substring checks on the status line, so for example "HTTP/1.1
						// 200 OK" matches "200".
						if(jsonRequest.responseHeaders["STATUS"].Contains("200"))
						{
							// Congrats
							retryDelay = 1;
							requestCount = 0;
							jsonResponse = decodedJsonRequest;
							isDone = true;
						}

						else if(jsonRequest.responseHeaders["STATUS"].Contains("403"))
						{
							// Logged Out
							Debug.Log ("Logging out due to 403");
							retryDelay = 1;
							requestCount = 0;						
							isDone = true;
						}

						else if (jsonRequest.responseHeaders["STATUS"].Contains("420"))
						{
							// Queue Limit Error Retry
							yield return new WaitForSeconds (retryDelay);
							// Trace from a fresh instance: the first send makes requestCount 1,
							// and each 420 waits retryDelay, then resends, giving waits of 1, 2,
							// 4, 8 and 16 seconds. After the fifth send requestCount is 5, so that
							// 420 ends the call with no body after 31 seconds of waiting in all.
							if (requestCount >= 5)
							{
								isDone = true;			
								if(doReload)
								{	
									retryDelay = 1;
									requestCount = 0;
								}
								else
								{
									retryDelay = 1;
									requestCount = 0;
									jsonResponse = null;
								}
							}

							else
							{
								// Doubles the wait for the next retry and sends a fresh request
								// with the same URL and headers.
								retryDelay += retryDelay;
								decodedJsonRequest = null;
								Debug.Log ("Retrying Request!");
								jsonRequest = new WWW(Uri.EscapeUriString(string.Concat(apiUri, apiKey, "?", parameters)), null, headers);
								isDone = false;
								requestCount++;							
							}
						}

						else
						{
							Debug.Log ("UNKNOWN STATUS:" + jsonRequest.responseHeaders["STATUS"]);
							retryDelay = 1;
							requestCount = 0;
							jsonResponse = decodedJsonRequest;		
							Debug.Log (jsonResponse);
							isDone = true;
						}
					}	

					else
					{
						Debug.Log ("STATUS NOT FOUND");
						retryDelay = 1;
						requestCount = 0;
						jsonResponse = decodedJsonRequest;		
						Debug.Log (jsonResponse);
						isDone = true;
					}
				}
				else
				{
					// Leaving with isDone false means GetJsonResponse returns null for this call.
					Debug.Log ("Response header is null!");
					isDone = false;
					yield break;
				}
			}
			else
			{
				Debug.Log ("Response is null!");
				isDone = false;
				yield break;
			}
			yield return null;
		}
	}

	/// <summary>
	/// Same flow as GetResponseFromRequest, but posts form.data to apiUri + apiKey without a query
	/// string and logs every body it keeps.
	/// </summary>
	public IEnumerator RequestWithPost (string apiKey, WWWForm form, bool doReload)
	{
		isDone = false;
		jsonResponse = null;
		decodedJsonRequest = null;
		apiUri = IE_DataServices.s_ApiUri;

		Dictionary<string, string> headers = new Dictionary<string, string> ();

		if (string.IsNullOrEmpty (IE_DataServices.s_EduKey)) 
		{
			Debug.Log ("EDUKEY IS NULL!");
			yield break;
		}
		else 
		{
			headers.Add ("eduKey", IE_DataServices.s_EduKey);
		}

		// Passing form.data as the body makes WWW send a POST.
		WWW jsonRequest = new WWW (Uri.EscapeUriString (string.Concat (apiUri, apiKey)), form.data, headers);
		requestCount++;

		while (!isDone) 
		{
			yield return jsonRequest;

			if (jsonRequest != null)
			{	
				if(decodedJsonRequest == null){
					try
					{
						decodedJsonRequest = jsonRequest.text;
					}
					catch (Exception e)
					{
						Debug.Log ("COULDNT DECODE RESPONSE! Reason: " + e);
					}
				}

				if(jsonRequest.responseHeaders != null)
				{
					if (jsonRequest.responseHeaders.ContainsKey("STATUS"))
					{
						if(jsonRequest.responseHeaders["STATUS"].Contains("200"))
						{
							// Congrats
							retryDelay = 1;
							requestCount = 0;
							jsonResponse = decodedJsonRequest;		
							Debug.Log (jsonResponse);
							isDone = true;
						}

						else if(jsonRequest.responseHeaders["STATUS"].Contains("403"))
						{
							// Logged Out
							Debug.Log ("Logging out due to 403");
							retryDelay = 1;
							requestCount = 0;						
							isDone = true;
						}

						else if (jsonRequest.responseHeaders["STATUS"].Contains("420"))
						{
							// Queue Limit Error Retry
							yield return new WaitForSeconds (retryDelay);
							// Here doReload loads the MainMenu scene once five attempts are used
							// up.
							if (requestCount >= 5)
							{
								if(doReload)
								{
									Debug.Log ("Request count exceeded! Reloading App...");	
									SceneManager.LoadScene ("MainMenu");
									retryDelay = 1;
									requestCount = 0;
									isDone = true;
								}
								else
								{
									retryDelay = 1;
									requestCount = 0;
									jsonResponse = null;
									isDone = true;
								}
							}

							else
							{
								retryDelay += retryDelay;
								decodedJsonRequest = null;
								Debug.Log ("Retrying Request!");
								// Each retry rebuilds the request from the same form data and
								// headers.
								jsonRequest = new WWW (Uri.EscapeUriString (string.Concat (apiUri, apiKey)), form.data, headers);
								isDone = false;
								requestCount++;							
							}
						}

						else
						{
							Debug.Log ("UNKNOWN STATUS:" + jsonRequest.responseHeaders["STATUS"]);
							retryDelay = 1;
							requestCount = 0;
							jsonResponse = decodedJsonRequest;		
							Debug.Log (jsonResponse);
							isDone = true;
						}
					}	

					else
					{
						Debug.Log ("STATUS NOT FOUND");
						retryDelay = 1;
						requestCount = 0;
						jsonResponse = decodedJsonRequest;		
						Debug.Log (jsonResponse);
						isDone = true;
					}
				}
				else
				{
					Debug.Log ("Response header is null!");
					isDone = false;
					yield break;
				}
			}
			else
			{
				Debug.Log ("Response is null!");
				isDone = false;
				yield break;
			}
			yield return null;
		}
	}

	/// <summary>
	/// Null until a call has set isDone, so after any path that left isDone false this returns
	/// null.
	/// </summary>
	public string GetJsonResponse ()
	{
		return isDone ? jsonResponse : null;
	}
}

public class ObjectPooler : MonoBehaviour 
{
	/// <summary>
	/// The first ObjectPooler to wake becomes the shared instance; later ones still run but are not
	/// reachable through it.
	/// </summary>
	public static ObjectPooler instance = null;

	[SerializeField] List<GameObject> backgrounds;
	[SerializeField] List<GameObject> fireBalls;

	[SerializeField] GameObject player;
	[SerializeField] int activeId;
	/// <summary>
	/// World units the player must climb before the next background is moved up, and also the
	/// vertical gap between stacked backgrounds.
	/// </summary>
	[SerializeField] int distanceBetweenBgs;
	/// <summary>
	/// Player Y at the last background move.
	/// </summary>
	[SerializeField] float lastPos;

	[SerializeField] GameObject skull;
	[SerializeField] public ParticleSystem arrowParticleSystem;
	[SerializeField] GameObject arrows;
	[SerializeField] public GameObject arrow;
	[SerializeField] public GameObject meteor;
	[SerializeField] public ParticleSystem meteorParticle;
	/// <summary>
	/// True until the first SendArrow, which aims at the side opposite the player instead of a
	/// random lane.
	/// </summary>
	[SerializeField] bool firstArrow = true;

	/// <summary>
	/// Pools looked up by GetPooledObject id minus one; filled in Awake.
	/// </summary>
	[SerializeField] List<List<GameObject>> elements = new List<List<GameObject>>();
	[SerializeField] List<GameObject> rock1 = new List<GameObject>();
	[SerializeField] List<GameObject> rock2 = new List<GameObject>();
	[SerializeField] List<GameObject> rock3 = new List<GameObject>();
	[SerializeField] List<GameObject> rock4 = new List<GameObject>();
	[SerializeField] List<GameObject> rock5 = new List<GameObject>();
	[SerializeField] List<GameObject> bigRocks = new List<GameObject>();
	[SerializeField] List<GameObject> woodTrap = new List<GameObject>();
	[SerializeField] List<GameObject> electricTrap = new List<GameObject>();
	[SerializeField] List<GameObject> downRock = new List<GameObject>();
	[SerializeField] List<GameObject> rightRock = new List<GameObject>();
	[SerializeField] List<GameObject> leftRock = new List<GameObject>();
	[SerializeField] List<GameObject> leftLittleRock = new List<GameObject>();
	[SerializeField] List<GameObject> rightLittleRock = new List<GameObject>();
	[SerializeField] List<GameObject> metalTraps = new List<GameObject>();
	[SerializeField] List<GameObject> booster = new List<GameObject>();
	[SerializeField] List<GameObject> arrowCollider = new List<GameObject>();
	[SerializeField] List<GameObject> arrowRainCollider = new List<GameObject>();
	[SerializeField] List<GameObject> meteorCollider = new List<GameObject>();
	[SerializeField] List<GameObject> meteorRainCollider = new List<GameObject>();
	[SerializeField] List<GameObject> pickUpGoldCollider = new List<GameObject>();

	void Awake()
	{
		if (instance == null) 
		{
			instance = this;
		}

		// The order defines the ids: id 1 is rock1, id 11 is fireBalls and id 25 is
		// pickUpGoldCollider, so inserting or removing an entry shifts every later id.
		elements.Add (rock1); //first id
		elements.Add (rock2); //second
		elements.Add (rock3);
		elements.Add (rock4);
		elements.Add (rock5);
		elements.Add (bigRocks);
		elements.Add (electricTrap);
		elements.Add (woodTrap);
		elements.Add (metalTraps);
		elements.Add (booster);
		// fireBalls is added at ids 11, 16, 17, 20 and 23, so those ids all draw from and grow one
		// shared list.
		elements.Add (fireBalls);
		elements.Add (arrowCollider);
		elements.Add (arrowRainCollider);
		elements.Add (meteorCollider);
		elements.Add (meteorRainCollider);
		elements.Add (fireBalls);
		elements.Add (fireBalls);
		elements.Add (downRock);
		elements.Add (leftLittleRock);
		elements.Add (fireBalls);
		elements.Add (leftRock);
		elements.Add (rightLittleRock);
		elements.Add (fireBalls);
		elements.Add (rightRock);
		elements.Add (pickUpGoldCollider);
	}

	void Start () 
	{
		// The active background is placed at y 41 and shown; the ring then grows upward from it.
		backgrounds [activeId].transform.position = new Vector3 (0, 41, 0);
		backgrounds [activeId].SetActive (true);
	}

	void Update () 
	{
		// A background is moved only after the player has climbed more than distanceBetweenBgs
		// since the last move.
		if (player.transform.position.y - lastPos > distanceBetweenBgs)
		{
			AddBackground ();
			lastPos = player.transform.position.y;
		}
	}

	void AddBackground()
	{
		// Next background in the ring, wrapping to 0 past the end: with 3 backgrounds and activeId
		// 2, index 0 is placed distanceBetweenBgs above background 2 and becomes active.
		int i = activeId + 1;
		if (activeId + 1 > backgrounds.Count - 1)
		{
			i = 0;
		}
		backgrounds[i].transform.position = backgrounds[activeId].transform.position + (Vector3.up * distanceBetweenBgs);
		activeId = i;
	}

	/// <summary>
	/// Zero-based like elements itself, unlike GetPooledObject; returns an inactive pooled object
	/// without activating it, or a fresh clone of the list's first entry added to the pool.
	/// </summary>
	GameObject SelectRock(int rockId)
	{
		foreach (var item in elements[rockId])
		{
			if (item.activeInHierarchy == false)
			{
				return item;
			}
		}

		var newItem = Instantiate(elements[rockId][0], Vector3.zero, Quaternion.identity);
		elements[rockId].Add(newItem);
		return newItem;
	}

	/// <summary>
	/// Puts the background ring back at its start and hides and stops both attack effects for a new
	/// run.
	/// </summary>
	public void ResObjectsPos()
	{
		backgrounds [0].transform.position = new Vector3 (0, 41, 0);
		backgrounds [0].SetActive (true);
		activeId = 0;
		lastPos = 0;

		arrowParticleSystem.gameObject.SetActive (false);
		arrowParticleSystem.Stop ();
		meteorParticle.gameObject.SetActive (false);
		meteorParticle.Stop ();
		arrow.SetActive (false);
		meteor.SetActive (false);
	}

	/// <summary>
	/// Warning phase: skull and arrows are shown for 3.5 seconds while the arrow particles are held
	/// stopped, then the particles play and the skull hides.
	/// </summary>
	public IEnumerator SetArrowRain()
	{
		if(arrowParticleSystem.isPlaying)
		{
			arrowParticleSystem.Stop ();
		}
		// The arrows object's second child is shown only on level 17.
		if (GameManager.instance.Level == 17) {
			arrows.transform.GetChild (1).gameObject.SetActive (true);
		}
		else {
			arrows.transform.GetChild (1).gameObject.SetActive (false);
		}
		skull.SetActive (true);
		// Placed ahead of the player by twice the character speed.
		arrows.transform.position = new Vector3 (0, player.transform.position.y + CharacterControllerScript.instance.speed * 2);
		arrows.SetActive (true);
		float time = 3.5f;
		while (time > 0)  
		{
				time -= Time.deltaTime;
				// Stopped every frame so the particles cannot start during the warning.
				if(arrowParticleSystem.isPlaying)
				{
					arrowParticleSystem.Stop ();
				}
			yield return null;
		}
		arrowParticleSystem.gameObject.SetActive (true);
		arrowParticleSystem.Play ();
		skull.SetActive (false);
	}

	/// <summary>
	/// Same warning sequence as SetArrowRain, also moving the arrows object, but placed three
	/// speeds ahead and ending with the meteor particles.
	/// </summary>
	public IEnumerator SetMeteorRain()
	{
		if(meteorParticle.isPlaying)
		{
			meteorParticle.Stop ();
		}
		if (GameManager.instance.Level == 17) {
			arrows.transform.GetChild (1).gameObject.SetActive (true);
		}
		else {
			arrows.transform.GetChild (1).gameObject.SetActive (false);
		}
		skull.SetActive (true);
		arrows.transform.position = new Vector3 (0, player.transform.position.y + CharacterControllerScript.instance.speed * 3);
		arrows.SetActive (true);
		float time = 3.5f;
		while (time > 0) 
		{
			time -= Time.deltaTime;
			if(meteorParticle.isPlaying)
			{
				meteorParticle.Stop ();
			}
			yield return null;
		}
		meteorParticle.gameObject.SetActive (true);
		meteorParticle.Play ();
		skull.SetActive (false);
	}

	/// <summary>
	/// Skull warning for 2 seconds, then the arrow is reset, placed three speeds above the player
	/// in a lane, and tweened down.
	/// </summary>
	public IEnumerator SendArrow()
	{
		skull.SetActive (true);
		yield return new WaitForSeconds (2f);
		arrow.SetActive (false);
		if (firstArrow) 
		{
			// The first arrow goes two lanes to the side opposite the player: player x > 0 gives
			// -2 × moveAmount, otherwise +2 × moveAmount.
			if (player.transform.position.x > 0) 
			{
				arrow.transform.position = new Vector2 (-2 * CharacterControllerScript.instance.moveAmount, player.transform.position.y + CharacterControllerScript.instance.speed * 3);
			} else 
			{
				arrow.transform.position = new Vector2 (2 * CharacterControllerScript.instance.moveAmount, player.transform.position.y + CharacterControllerScript.instance.speed * 3);
			}
			firstArrow = false;
		} else 
		{
			// The int overload of Random.Range excludes the upper bound, so lanes are -2 to 2 ×
			// moveAmount.
			arrow.transform.position = new Vector2 (UnityEngine.Random.Range (-2, 3) * CharacterControllerScript.instance.moveAmount, player.transform.position.y + CharacterControllerScript.instance.speed * 3);
		}
		// The target is fixed from the player's Y at launch, 3 units below; the arrow falls there
		// over 3 seconds and hides when the tween completes.
		float targetY = player.transform.position.y - 3;
		arrow.SetActive (true);
		arrow.transform.DOMoveY (targetY, 3.0f, false).OnComplete (() => {
			arrow.SetActive(false);
		});
		skull.SetActive (false);
	}

	/// <summary>
	/// Like SendArrow after its first shot: the lane is always random.
	/// </summary>
	public IEnumerator SendMeteor()
	{
		skull.SetActive (true);
		yield return new WaitForSeconds (2f);
		meteor.SetActive (false);
		meteor.transform.position = new Vector2 (UnityEngine.Random.Range (-2, 3) * CharacterControllerScript.instance.moveAmount, player.transform.position.y + CharacterControllerScript.instance.speed * 3);
		float targetY = player.transform.position.y - 3;
		meteor.SetActive (true);
		meteor.transform.DOMoveY (targetY, 3.0f, false).OnComplete (() => {
			meteor.SetActive(false);
		});
		skull.SetActive (false);
	}

	/// <summary>
	/// id is one-based, so id n uses elements[n - 1]. Returns the first inactive object, activated;
	/// if all are active, it clones the first entry, adds the clone to the pool and activates it,
	/// so a pool grows without limit and must hold at least one object.
	/// </summary>
	public GameObject GetPooledObject(int id)
	{
		for (int i = 0; i < elements[id - 1].Count; i++)
		{
			if(!elements[id - 1][i].activeInHierarchy)
			{
				elements[id - 1][i].SetActive(true);
				return elements[id - 1][i];
			}
		}

		GameObject newItem = Instantiate(elements[id - 1][0]);
		elements[id - 1].Add (newItem);
		newItem.SetActive (true);
		return newItem;
	}
}
