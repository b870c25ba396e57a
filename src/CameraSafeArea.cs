/*
 * When enabled, fits every camera in the active scene, including inactive ones and tk2d cameras,
 * to the device safe area. When the safe area is smaller than the screen, it also adds a black
 * full-screen camera behind them.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CameraSafeArea : MonoBehaviour
{
    GameObject _clearCamera;

    void OnEnable()
    {
        var screenWidth = Screen.width;
        var screenHeight = Screen.height;
        var safeArea = Screen.safeArea;
        // Camera rects are normalised from 0 to 1, so pixels are divided by the screen size: a
        // 1125x2436 screen with a safe area at y 102 and height 2202 gives y ≈ 0.042 and height ≈
        // 0.904.
        var rect = new Rect(
            safeArea.x / screenWidth,
            safeArea.y / screenHeight,
            safeArea.width / screenWidth,
            safeArea.height / screenHeight
        );
        Debug.LogFormat("CameraSafeArea: width = {0}, height = {1}, safeArea = {2}, rect = {3}", screenWidth, screenHeight, safeArea, rect);
        foreach (var rootGameObject in SceneManager.GetActiveScene().GetRootGameObjects()) {
            foreach (var camera in rootGameObject.GetComponentsInChildren<Camera>(true)) {
                camera.rect = rect;
            }
            foreach (var camera in rootGameObject.GetComponentsInChildren<tk2dCamera>(true)) {
                camera.CameraSettings.rect = rect;
            }
        }
        if (safeArea.width != screenWidth || safeArea.height != screenHeight) {
            if (_clearCamera == null)
                _clearCamera = new GameObject("ClearCamera", typeof(Camera));
            var camera = _clearCamera.GetComponent<Camera>();
            camera.rect = new Rect(0, 0, 1, 1);
            camera.clearFlags = CameraClearFlags.SolidColor;
            camera.backgroundColor = Color.black;
            // Draws nothing and sits at depth -1 behind the scene cameras, so its only effect is
            // clearing the strips outside the safe area to black.
            camera.cullingMask = 0;
            camera.depth = -1;
            camera.useOcclusionCulling = false;
        } else {
            Destroy(_clearCamera);
            _clearCamera = null;
        }
    }
}
