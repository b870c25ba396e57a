// Stand-in for UnityEngine.ScreenCapture (Unity engine): nothing is drawn, so a screenshot is only logged.
namespace UnityEngine
{
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename) => Debug.Log("CaptureScreenshot: " + filename);
    }
}
