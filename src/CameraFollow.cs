/*
 * Keeps the camera at x 0 and z -10 and follows only the player's height plus yOffSet, after
 * movement each frame.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    [SerializeField] private Transform player;
    [SerializeField] private float y;
    [SerializeField] public float yOffSet = 3.3f;


    private void LateUpdate()
    {
        transform.position = new Vector3(0, player.position.y + yOffSet, -10f);
    }
}
