/*
 * Keeps the game's shared state as a singleton: in-game and pause flags, the saved level number,
 * audio volumes and pro mode. Awake restores these from PlayerPrefs, and setPlayerPrefs writes
 * them back from the settings panel. LevelManager starts the LevelUp coroutine, and GameOver is
 * started by other callers. Both stop or slow the character through
 * CharacterControllerScript.instance.speed and later restore it from tmpSpeed, which
 * LevelManager.PrepareLevel sets. GameOver runs a countdown ring that RestartGame or SecondChance
 * ends by setting isinterrupt through ResetGameOverPanel.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    [Header(" Panels ")]
    [SerializeField] private GameObject gameOverPanel;

    /// <summary>
    /// Countdown ring whose fillAmount drains during GameOver. Its parent object is hidden whenever
    /// no second chance is offered.
    /// </summary>
    [SerializeField] public Image circle;

    [SerializeField] private GameObject levelUpPanel;

    [SerializeField] private Image levelUpImage;

    [SerializeField] private Text levelUpText;

    /// <summary>
    /// Length of the level-up image grow and shrink tweens, and of the wait after the shrink
    /// starts.
    /// </summary>
    [SerializeField] private float scaleDuration = 0.5f;

    [SerializeField] private float fadeDuration = 0.3f;

    [SerializeField] public Button tryAgain;

    /// <summary>
    /// tmpSpeed holds the current level's base speed, plus one in pro mode, so speed can be
    /// restored after pauses.
    /// </summary>
    [Header(" Parameters ")]
  
    [SerializeField] public float tmpSpeed;

    [SerializeField] public bool isInGame;

    [SerializeField] public bool isTutorial;

    /// <summary>
    /// ResetGameOverPanel sets this to true to stop the GameOver countdown loop, and GameOver
    /// clears it when it starts.
    /// </summary>
    [SerializeField] public bool isinterrupt;

    /// <summary>
    /// One-based level number, saved under "level". A value of 1 turns on the tutorial in Awake.
    /// </summary>
    [SerializeField] public int Level;

    [SerializeField] public bool isPro;

    /// <summary>
    /// Obstacle that ended the run. SecondChance hides it if it has been set.
    /// </summary>
    [SerializeField] public GameObject deadObstacle;

    [SerializeField] public ParticleSystem obstacleDeadParticle;

    [SerializeField] public GameObject player;

    [SerializeField] private ObjectPooler _objectPooler;

    [SerializeField] private AudioSource _audioSource;

    [SerializeField] private AudioSource _effectAudioSource;

    [SerializeField] private GameObject splashScreen;

    [SerializeField] private Slider musicSlider;

    [SerializeField] private Slider efectSlider;

    [SerializeField] private GameObject settingsPanel;

    [SerializeField] private GameObject star;

    [SerializeField] private GameObject on;

    [SerializeField] private GameObject off;


    public static GameManager instance = null;
    private void Awake()
    {
        // The first instance wins and later copies destroy their GameObject. Destroy is deferred,
        // so the rest of Awake still runs for such a copy.
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }

        // On first launch the inspector value of Level is saved; after that the saved value
        // replaces it.
        if (!PlayerPrefs.HasKey("level"))
            PlayerPrefs.SetInt("level", Level);
        else
        {
            Level = PlayerPrefs.GetInt("level");
        }
        
        // When no volume is saved, 1 is stored but the source and slider keep their inspector
        // values for this session.
        if (PlayerPrefs.HasKey("musicValue"))
        {
            _audioSource.volume = PlayerPrefs.GetFloat("musicValue");
            musicSlider.value = _audioSource.volume;
        }
        else
        {
            PlayerPrefs.SetFloat("musicValue", 1f);
        }
        if (PlayerPrefs.HasKey("efectValue"))
        {
            _effectAudioSource.volume = PlayerPrefs.GetFloat("efectValue");
            efectSlider.value = _effectAudioSource.volume;
        }
        else
        {
            PlayerPrefs.SetFloat("efectValue", 1f);
        }
        // A stored 0 means pro mode is off and any other value means on. The star knob sits at x
        // -95 when off and at x 57 when on.
        if(PlayerPrefs.HasKey("isProKey"))
        {
            if(PlayerPrefs.GetInt("isProKey") == 0)
            {
                isPro = false;
                star.GetComponent<RectTransform>().anchoredPosition = new Vector2(-95, 0);
                on.SetActive(false);
                off.SetActive(true);

            }else
            {
                isPro = true;
                star.GetComponent<RectTransform>().anchoredPosition = new Vector2(57, 0);
                on.SetActive(true);
                off.SetActive(false);
            }
        }
        else
        {
            PlayerPrefs.SetInt("isProKey", 0);
            star.GetComponent<RectTransform>().anchoredPosition = new Vector2(-95, 0);
            on.SetActive(false);
            off.SetActive(true);
            isPro = false;
        }

        if (Level == 1)
        {
            isTutorial = true;
        }
        Input.multiTouchEnabled = false;
        Application.targetFrameRate = 60;
    }

    /// <summary>
    /// On level 1 this only advances the level, with no panel. Otherwise it slows the character to
    /// 0.2 and shows the panel for about 2 seconds plus scaleDuration, then restores tmpSpeed.
    /// </summary>
    public IEnumerator LevelUp()
    {
       
        if (Level == 1)
        {
            LevelIncrease();
            yield break;
        }
        CharacterControllerScript.instance.speed = .2f;
        levelUpPanel.SetActive(true);
        _effectAudioSource.Play();
        levelUpText.text = (Level - 1).ToString();
        levelUpImage.transform.localScale = Vector3.one / 3;
        levelUpImage.color = new Color(1, 1, 1, 0);
        levelUpText.color = new Color(0, 0, 0, 0);
        // Reports the level as a success before it is incremented.
        IE_DataServices.instance.PVO_SendLevelResult(Level, false);
        levelUpImage.transform.DOScale(1f, scaleDuration).OnComplete(()=> {
            // Turns the text edge-on, swaps the number, then turns it back. For example, with
            // Level 4 the text shows 3 and then 4.
            levelUpText.transform.DORotate(new Vector3(90,0,0),.1f).OnComplete(()=> {
                LevelIncrease();
                levelUpText.text = (Level - 1).ToString();
                levelUpText.transform.DORotate(Vector3.zero, 0.1f);
                
                });
        });
        
 
        // Pauses the booster effect while the panel is up; the later check resumes it only if it
        // was paused.
        if (CharacterControllerScript.instance.boosterParticleSystem.isPlaying)
        {
            CharacterControllerScript.instance.boosterParticleSystem.Pause();
        }

        levelUpImage.DOFade(1f, fadeDuration);
        levelUpText.DOFade(1f, fadeDuration);

        yield return new WaitForSeconds(2f);

        levelUpImage.transform.DOScale(0, scaleDuration);
        levelUpText.DOFade(0f, fadeDuration);

        levelUpImage.DOFade(0f, fadeDuration);
        yield return new WaitForSeconds(scaleDuration);
        if (CharacterControllerScript.instance.boosterParticleSystem.isPaused)
        {
            CharacterControllerScript.instance.boosterParticleSystem.Play();
        }

        levelUpPanel.SetActive(false);
        // tmpSpeed may have been changed by PrepareLevel during the panel, so the newest base
        // speed is used here.
        CharacterControllerScript.instance.speed = tmpSpeed;

    }

    /// <summary>
    /// Reports a failure and halts the character. The second-chance ring is shown only if a
    /// rewarded video can be shown, Level is at least 7 and at least 30% of the level is done;
    /// otherwise Try Again is centred straight away.
    /// </summary>
    public IEnumerator GameOver()
    {
        IE_DataServices.instance.PVO_SendLevelResult(Level, true);
        isInGame = false;
        isinterrupt = false;

        if (!AdManager.instance.canShowRewardedVideo() ||  Level < 7 ||  LevelManager.instance.GetLevelCompletedPercentage() < 30f)
        {
            circle.transform.parent.gameObject.SetActive(false);
            tryAgain.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        }
       
        CharacterControllerScript.instance.speed = 0f;
        gameOverPanel.SetActive(true);
       
        yield return new WaitForSeconds(0.3f);
        
        // Drains a fifth of the ring per second, so a full ring empties in about 5 seconds. At 60
        // fps that is about 0.0033 per frame.
        while (circle.fillAmount > 0.01f)
        {
          
            // The loop exits without hiding the ring when a restart or second chance has already
            // reset the panel.
            if (isinterrupt)
            {
                yield break;
            }
            circle.fillAmount -= Time.deltaTime/5;
           
            yield return null;
        }
        circle.transform.parent.gameObject.SetActive(false);
        tryAgain.GetComponent<RectTransform>().DOAnchorPos(Vector2.zero, 0.3f);


    }

    /// <summary>
    /// Puts the pooled objects and the player back at x = -moveAmount in lane MiddleLeft, then
    /// rebuilds the current level through ResetLevel. It also makes sure the player has at least
    /// one fireball.
    /// </summary>
    public void RestartGame()
    {
        _objectPooler.ResObjectsPos(); 
        AdManager.instance.showInterstitial();
        player.transform.position = new Vector3(-CharacterControllerScript.instance.moveAmount, 0, 0);
        CharacterControllerScript.instance.lane = CharacterControllerScript.Lane.MiddleLeft;
        CharacterControllerScript.instance.boosterParticleSystem.Stop();
        CharacterControllerScript.instance.targetPos = -CharacterControllerScript.instance.moveAmount;
        gameOverPanel.SetActive(false);     
        CharacterControllerScript.instance.speed = tmpSpeed;
        isInGame = true;
        // Shows the ring again for the next game over and moves Try Again down to y -85.
        ResetGameOverPanel(false);
        LevelManager.instance.ResetLevel();
        if (CharacterControllerScript.instance.fireballNumber < 1)
        {
            CharacterControllerScript.instance.fireballNumber = 1;
            CharacterControllerScript.instance.SetFireBar();
        }
    }

    /// <summary>
    /// Hides the obstacle that killed the player. It also hides every child of the newest level
    /// whose y is less than 10 above the player, which includes children below the player, and then
    /// resumes the run.
    /// </summary>
    public void SecondChance()
    {

        if (deadObstacle != null)
        {
            deadObstacle.SetActive(false);
        }
        GameObject lastObj = LevelManager.instance.levels[LevelManager.instance.levels.Count - 1];
        for (int i = 0; i < lastObj.transform.childCount; i++)
        {
            if (lastObj.transform.GetChild(i).position.y - player.transform.position.y < 10)
            {
                lastObj.transform.GetChild(i).gameObject.SetActive(false);
            }
        }

        CharacterControllerScript.instance.speed = tmpSpeed;
        gameOverPanel.SetActive(false);     
        isInGame = true;
        ResetGameOverPanel(true);
      
    }

    /// <summary>
    /// Every level change is saved at once, so an exit mid-run keeps the new level.
    /// </summary>
    public void LevelIncrease()
    {
        Level += 1;
        PlayerPrefs.SetInt("level", Level);
    }

    public void DecreaseLevel()
    {
        Level -= 1;
        PlayerPrefs.SetInt("level", Level);
    }

    /// <summary>
    /// Setting isinterrupt stops any running GameOver countdown. The ring's fill is reset to full
    /// for the next use.
    /// </summary>
    void ResetGameOverPanel(bool secondChanceUsed)
    {
        isinterrupt = true;
        circle.fillAmount = 1f;

        if (secondChanceUsed)
        {
            circle.transform.parent.gameObject.SetActive(false);
            tryAgain.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        }
        else
        {
            circle.transform.parent.gameObject.SetActive(true);
            tryAgain.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -85);
        }
    }

    public void GameStart()
    {
        splashScreen.SetActive(false);
        isInGame = true;
    }

    /// <summary>
    /// Changes volume live from the slider; it is saved only in setPlayerPrefs.
    /// </summary>
    public void setMusic()
    {
        _audioSource.volume = musicSlider.value;
    }
    public void setEffect()
    {
        _effectAudioSource.volume = efectSlider.value;
    }

    /// <summary>
    /// Closes settings and saves volumes, pro mode and the control type (0 for swipe, 1 otherwise).
    /// Play resumes only if the splash screen is already gone, because OpenSettings cleared
    /// isInGame.
    /// </summary>
    public void setPlayerPrefs()
    {
        settingsPanel.SetActive(false);
        PlayerPrefs.SetFloat("musicValue",_audioSource.volume);
        PlayerPrefs.SetFloat("efectValue",_effectAudioSource.volume);
        if(isPro)
        {
            PlayerPrefs.SetInt("isProKey", 1);
        }else
        {
            PlayerPrefs.SetInt("isProKey", 0);
        }
        if(CharacterControllerScript.instance._controlType == CharacterControllerScript.ControlType.Swipe)
        {
            PlayerPrefs.SetInt("control", 0);
        }else
        {
            PlayerPrefs.SetInt("control", 1);
        }
        if (!splashScreen.activeInHierarchy)
            isInGame = true;
    }

    public void OpenSettings()
    {
        isInGame = false;
        settingsPanel.SetActive(true);
    }

    /// <summary>
    /// Toggles pro mode and adds or removes one unit of the current speed at once. The choice is
    /// saved only by setPlayerPrefs.
    /// </summary>
    public void ChangeProMode()
    {
        isPro = !isPro;
        if (isPro)
        {
            star.GetComponent<RectTransform>().anchoredPosition = new Vector2(57f, 0);
            on.SetActive(true);
            off.SetActive(false);
            CharacterControllerScript.instance.speed += 1;
        }
        else
        {
            star.GetComponent<RectTransform>().anchoredPosition = new Vector2(-95f, 0);
            on.SetActive(false);
            off.SetActive(true);
            CharacterControllerScript.instance.speed -= 1;
        }
    }
    
}
