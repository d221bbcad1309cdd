/*
 * Holds the level definitions that LevelManager builds. Each Level has a height, a speed and
 * obstacle elements placed by lane and y offset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LevelData : MonoBehaviour
{
    public List<Level> levels = new List<Level>();

    [System.Serializable]
    public class Level
    {
        public int index;
        /// <summary>
        /// Vertical extent of the level. LevelManager stacks levels by adding this to the running
        /// top.
        /// </summary>
        public int heigt;
        public string levelName;
        public float speed;
        public List<LevelElement> elements = new List<LevelElement>();
        public Level(int index)
        {
            this.index = index;
            levelName = "Level " + index;
        }
    }

    [System.Serializable]
    public class LevelElement
    {
        [SerializeField]
        public CharacterControllerScript.Lane _lane;
        [SerializeField]
        public int yPos;
        [SerializeField]
        public int id;
        [SerializeField]
        public LevelManager.ObstacleType obstacleType;
        [SerializeField]
        public int isMoving;

        /// <summary>
        /// id is cast straight to ObstacleType and is also the pool key, so it must match an
        /// ObstacleType value.
        /// </summary>
        public LevelElement( int yPos, int lane, int id, int isMoving)
        {
            this._lane = (CharacterControllerScript.Lane)lane;
            this.yPos = yPos;
            this.id = id;
            this.obstacleType = (LevelManager.ObstacleType)id;
            this.isMoving = isMoving;
        }

        /// <summary>
        /// Leaves id, obstacleType and isMoving at their default of 0.
        /// </summary>
        public LevelElement(int yPos, int lane)
        {
            this._lane = (CharacterControllerScript.Lane)lane;
            this.yPos = yPos;

        }

    }

}
