// Stand-in for UnityEngine.Application (Unity engine): Quit ends the run at the end of the frame; OpenURL only logs.
namespace UnityEngine
{
    public static class Application
    {
        public static string version => "1.0";
        public static string buildGUID => typeof(Application).Assembly.ManifestModule.ModuleVersionId.ToString("N");
        public static int targetFrameRate { get; set; } = -1;
        public static void Quit() => EngineLoop.quitRequested = true;
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
    }
}
