/*
 * Shakes the main camera's position with a Go tween, and stops it by killing the camera's tweens
 * and snapping it back to a fixed position.
 */
using UnityEngine;

public class ScreenShake : MonoBehaviour
{
    public static void Shake(float duration, float intensity)
    {
        Go.to(Camera.main.transform, duration, new GoTweenConfig()
            .shake(Vector3.one * intensity, GoShakeType.Position));
    }

    public static void KillShake()
    {
        Go.killAllTweensWithTarget(Camera.main.transform);
        Camera.main.transform.position = new Vector3(-17.33361f, 20.5692f, -17.33361f);
    }
}
