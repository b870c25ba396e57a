// Stand-in for UnityEngine.Screen (Unity engine): a 1080 x 1920 portrait phone.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width => 1080;
        public static int height => 1920;
        public static float dpi => 420f;
        public static Rect safeArea => new Rect(0f, 0f, width, height);
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
    }
}
