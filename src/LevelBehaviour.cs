/*
 * On start, appends the level element of each child's ElementScript to the serialized obstacle
 * list, after any entries already there.
 */
using System.Collections.Generic;
using UnityEngine;


public class LevelBehaviour : MonoBehaviour
{
    [SerializeField]
    private int levelId;
    [SerializeField]
    private List<LevelData.LevelElement> _obstacles;

    private void Start()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            _obstacles.Add(transform.GetChild(i).GetComponent<ElementScript>().levelElement);
        }
    }
}
