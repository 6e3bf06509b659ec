/*
 * Saves a screenshot when F9 is pressed, picking the next unused numbered file name and capturing
 * at SuperSize times the screen resolution.
 */
using UnityEngine;
using System.IO;

public class TakeScreenshot : MonoBehaviour
{
    public int SuperSize = 5;
    private static int _screenshotCount = 1;

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.F9))
        {
            string fileName;
            do
            {
                ++_screenshotCount;
                fileName = "screenshot" + _screenshotCount + ".png";
            } while (File.Exists(fileName));

            ScreenCapture.CaptureScreenshot(fileName, SuperSize);
        }
    }
}
