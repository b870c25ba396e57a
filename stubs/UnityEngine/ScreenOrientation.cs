// Stand-in for UnityEngine.ScreenOrientation (Unity engine).
namespace UnityEngine
{
    public enum ScreenOrientation { Portrait = 1 }
}
