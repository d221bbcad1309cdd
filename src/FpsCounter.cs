/*
 * Shows the measured frame rate in a top-right label. A coroutine started in Start recomputes it
 * every frequency seconds.
 */
using UnityEngine;
using System.Collections;

public class FpsCounter : MonoBehaviour
{
    private int FramesPerSec;
    private string fps;
    private float frequency = 1.0f;

    void Start()
    {
        StartCoroutine(FPS());
    }

    private IEnumerator FPS()
    {
        for (; ; )
        {
            int lastFrameCount = Time.frameCount;
            float lastTime = Time.realtimeSinceStartup;
            // Frames counted across the wait are divided by the real time elapsed, e.g. 58 frames
            // in 1.02 s shows 57.
            yield return new WaitForSeconds(frequency);
            float timeSpan = Time.realtimeSinceStartup - lastTime;
            int frameCount = Time.frameCount - lastFrameCount;

            fps = string.Format("FPS: {0}", Mathf.RoundToInt(frameCount / timeSpan));
        }
    }

    void OnGUI()
    {
        GUI.Label(new Rect(Screen.width - 200, 10, 150, 150), fps);
    }
}
