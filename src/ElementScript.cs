/*
 * Places a level element at its lane's x and, when isMoving is 1, loops it sideways between its
 * lane and a neighbouring lane with DOTween. Lane x is ((int)lane - 3) * moveAmount, taken from
 * CharacterControllerScript.instance, which must already exist.
 */
using DG.Tweening;
using UnityEngine;

public class ElementScript : MonoBehaviour
{
	public LevelData.LevelElement  levelElement;
   public CharacterControllerScript.Lane lane;
   [SerializeField]public LevelManager.ObstacleType _obstacleType;
   [SerializeField]public int isMoving;
   private Sequence mySequence;
   private int[] random = new int[]{2, 4}; 
   
   
   public void MoveElement()
   {
       if(isMoving == 1)
       {
           int sway = random[Random.Range(0, random.Length)];
           // Kills any earlier sequence and snaps to the lane x first, so repeated calls don't
           // stack tweens.
           mySequence.Kill();
           transform.position = new Vector3(((int)lane - 3) * CharacterControllerScript.instance.moveAmount, transform.position.y);
           mySequence = DOTween.Sequence();
           // Loops forever: 1 s out to the neighbour lane, then 1 s back.
           mySequence.SetLoops(-1);
           // Left-side lanes sway one lane right and right-side lanes one lane left, so the motion
           // stays inside the five lanes; LeftBorder goes from -2 to -1 widths and back.
           if(lane < CharacterControllerScript.Lane.Middle)
           {
               mySequence.Append(transform.DOMoveX(((int)lane-2) * CharacterControllerScript.instance.moveAmount, 1)).Append(transform.DOMoveX(((int)lane-3) * CharacterControllerScript.instance.moveAmount, 1));
           }
           else if(lane == CharacterControllerScript.Lane.Middle)
           {
               // In the middle lane, sway picks at random whether the element sways one lane right
               // (2) or left (4).
               mySequence.Append(transform.DOMoveX(((int)lane-sway) * CharacterControllerScript.instance.moveAmount, 1)).Append(transform.DOMoveX(((int)lane-3) * CharacterControllerScript.instance.moveAmount, 1));
           }
           else
           {
               mySequence.Append(transform.DOMoveX(((int)lane-4) * CharacterControllerScript.instance.moveAmount, 1)).Append(transform.DOMoveX(((int)lane-3) * CharacterControllerScript.instance.moveAmount, 1));
           }
       }
   }

   /// <summary>
   /// Stops the sway and snaps back to the lane x, so the element starts from its lane when enabled
   /// again.
   /// </summary>
   private void OnDisable() {
       if(mySequence != null)
       {
           mySequence.Kill();
           transform.position = new Vector3(((int)lane - 3) * CharacterControllerScript.instance.moveAmount, transform.position.y);
       }
   }
}
