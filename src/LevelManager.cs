/*
 * Builds levels from LevelData as parent objects stacked along y, taking obstacles from
 * ObjectPooler. lastObjPosY is the top of the newest built level. Update builds the next level
 * when the player gets within 15 units of that top, calls GameManager.LevelUp once the player
 * crosses the previous top, and disables the old level 10 units later. Past the last defined
 * level, the last one is built again.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
public class LevelManager : MonoBehaviour
{
    public static LevelManager instance;

    [SerializeField] private LevelData _levelData;

    [SerializeField] private LevelData.Level tutorialLevel;
    [SerializeField] public List<GameObject> levels;
    [SerializeField] private GameObject previousLevel;

    [SerializeField] private Transform player;

    [SerializeField] private float lastObjPosY = 0f;
    [SerializeField] private float posToLevelUp = 0f;
    [SerializeField] private float posToSetFalse = 0f;
    [SerializeField] private int levelId;
    [SerializeField] private bool isPassed;
    [SerializeField] public float playerLevelStartPosY;
    [SerializeField] public float levelHeightReal;
    float levelHeightTmp;
    /// <summary>
    /// Values are the element ids that LevelData uses as pool keys; 16, 17, 20 and 23 have no
    /// member.
    /// </summary>
    public enum ObstacleType
    {
        Rock3 = 1,
        Rock1 = 2,
        Rock2 = 3,
        Rock5 = 4,
        Rock4 = 5,
        bigRock = 6,
        electricTrap = 7,
        woodTrap = 8,
        metalTrap = 9,
        booster = 10,
        fireball = 11,
        ArrowCollider = 12,
        ArrowRainCollider = 13,
        MeteorCollider = 14,
        MeteorRainCollider = 15,
        downRock = 18,
        leftLittleRock = 19,
        leftRock = 21,
        rigtLittleRock = 22,
        rightrock = 24,
        pickUpGold = 25,

    }

    private void Awake()
    {
        if (instance == null)
            instance = this;
        else Destroy(this.gameObject);
    }
    void Start()
    {
      
        _levelData = GetComponent<LevelData>();
        // Converts the one-based Level to a zero-based index, limited to the last defined level.
        levelId = GameManager.instance.Level-1;
     
        Debug.Log(_levelData.levels.Count);
        if (levelId < _levelData.levels.Count)
        {
            PrepareLevel(levelId);
        }
        else
        {
            levelId = _levelData.levels.Count - 1;
            PrepareLevel(levelId);
        }
        
        levelHeightReal = _levelData.levels[levelId].heigt;

        
        posToLevelUp = lastObjPosY;
    }

    // Update is called once per frame
    void Update()
    {
        // isPassed allows only one build per level. For example, with the top at 100, a player at
        // y 86 triggers building the next level from 100 to 100 plus its height.
        if(lastObjPosY - player.position.y < 15f && !isPassed)
        {
            isPassed = true;
            posToLevelUp = lastObjPosY;
            if (levelId+1 < _levelData.levels.Count)
            {
                PrepareLevel(levelId + 1);
            }
            else
            {
                PrepareLevel(levelId);
            }

        }

        // Crossing the boundary makes the oldest parent, levels[0], the one to disable later, and
        // moves the next boundary to the new top.
        if(player.position.y > posToLevelUp)
        {
            levelId += 1;
            StartCoroutine(GameManager.instance.LevelUp());
            previousLevel = levels[0];
            posToSetFalse = posToLevelUp;
            posToLevelUp = lastObjPosY;
            isPassed = false;
            playerLevelStartPosY = player.position.y;
            levelHeightReal = levelHeightTmp;
        }

        // 10 units past the boundary the old level is disabled and removed. posToSetFalse then
        // moves to the current top so this waits for the next level.
        if(player.position.y - posToSetFalse > 10f)
        {
            if (previousLevel != null)
            {
                previousLevel.SetActive(false);
            }
            levels.Remove(previousLevel);
            posToSetFalse = lastObjPosY;

        }

    }

    /// <summary>
    /// Disables every built level, kills all DOTween tweens and rebuilds the current level from y
    /// 0.
    /// </summary>
    public void ResetLevel()
    {
        lastObjPosY = 0;
        playerLevelStartPosY = 0;
        isPassed = false;
        if(previousLevel != null)
        {
            previousLevel.SetActive(false);
        }
        foreach (GameObject lvlParent in levels)
        {
            lvlParent.SetActive(false);
         
        }
        levels.Clear();
        DOTween.KillAll();
        PrepareLevel(levelId);
    }

    /// <summary>
    /// Sets the character and base speed from the level, plus one in pro mode. It then places a
    /// parent at the current top and advances that top by the level height.
    /// </summary>
    public GameObject PrepareLevel(int index)
    {
        if(index > _levelData.levels.Count - 1)
        {
            index = _levelData.levels.Count - 1;
        }
        
        LevelData.Level level = _levelData.levels[index];
        CharacterControllerScript.instance.speed = level.speed;
        GameManager.instance.tmpSpeed = level.speed;
        if(GameManager.instance.isPro)
        {
            CharacterControllerScript.instance.speed += 1;
            GameManager.instance.tmpSpeed += 1;
        }
           

        GameObject levelParent = new GameObject("LevelParent" + index); 
        levelParent.transform.position = new Vector3(0, lastObjPosY);
        lastObjPosY += level.heigt;
        // Kept until the next level-up, when it becomes levelHeightReal, because the level built
        // here is usually the one still ahead.
        levelHeightTmp = level.heigt;
       
        foreach (LevelData.LevelElement element in _levelData.levels[index].elements)
        {
            GameObject _element = ObjectPooler.instance.GetPooledObject(element.id);
            ElementScript elementScript = _element.GetComponent<ElementScript>();
            elementScript._obstacleType = (ObstacleType)element.id;
            elementScript.lane = element._lane;
            elementScript.isMoving = element.isMoving;
            
            // Lane 3 sits at x 0 and each lane step is moveAmount. For example, lane 5 gives x = 2
            // × moveAmount, and the y offset is added to the parent's y.
            _element.transform.position = new Vector3(((int)element._lane - 3) * CharacterControllerScript.instance.moveAmount, levelParent.transform.position.y + element.yPos);
            elementScript.MoveElement();
            _element.transform.SetParent(levelParent.transform);
        }
       
        levels.Add(levelParent);
        return levelParent;
    }

    /// <summary>
    /// Progress through the current level as a percentage. For example, with a start at 100, a
    /// height of 50 and the player at 125, the result is 50.
    /// </summary>
    public float GetLevelCompletedPercentage()
    {
       
        return (((player.position.y - playerLevelStartPosY)/ levelHeightReal) * 100f);
    }
}
