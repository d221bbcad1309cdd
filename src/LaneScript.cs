/*
 * Splits the main orthographic camera's visible width into five equal lanes. For example, size 5
 * at 1080×1920 gives a half-width of 2.8125 and a lane width of 1.125.
 */
using UnityEngine;

public class LaneScript : MonoBehaviour
{
    [SerializeField] private float horizontalBorder;
    [SerializeField] private float verticalBorder;
    [SerializeField] private float lanewidth;
    public static LaneScript instance = null;
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }

        verticalBorder = Camera.main.orthographicSize;
        horizontalBorder = verticalBorder * Screen.width / Screen.height;
        lanewidth = (horizontalBorder * 2) / 5;

    }
    public float GetLaneWidth()
    {
        return lanewidth;
    }
}
