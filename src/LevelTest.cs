/*
 * A test behaviour that spawns levels from a serialized array through LevelController: enabling it
 * spawns one and disabling it despawns, so toggling enabled swaps levels. F5 cycles to the next
 * level in array order. F11 starts a coroutine that walks array indices ScreenshotFrom through
 * ScreenshotTo, respawning each level, waiting, pausing time and saving a PNG named after the
 * level.
 */
using System;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

public class LevelTest : MonoBehaviour
{
    [SerializeField]
    private int levelTheme;
    [SerializeField] private Level[] levels;
    private int level = 0;

    [Tooltip("These are positions in the level array - not level numbers")]
    public int ScreenshotFrom;
    public int ScreenshotTo;
    int currentScreenshot;

    bool TakeScreenshots = false;

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.F5))
        {
            // Disabling then enabling runs OnDisable (despawn) and then OnEnable (spawn the next
            // level).
            enabled = false;
            enabled = true;
        }

        if (Input.GetKeyDown(KeyCode.F11))
        {
            StartCoroutine(StartTakingScreenshots());
        }
    }

    void OnDisable()
    {
        LevelController levelController = LevelController.Instance;

        if (levelController == null)
        {
            return;
        }

        levelController.Despawn();
    }
    void OnEnable()
    {
        LevelController levelController = LevelController.Instance;

        if (levelController == null)
        {
            return;
        }

        if (TakeScreenshots)
        {
            // An index past the array logs and clears TakeScreenshots, which the coroutine checks
            // after its wait to stop.
            if (levels.Length > currentScreenshot)
                levelController.Spawn(levels[currentScreenshot], levelTheme);
            else
            {
                Debug.LogError("PLEASE ADD LEVEL TO TEST LEVEL ARRAY");
                TakeScreenshots = false;
            }            
        }
        else
        {
            // The counter wraps: with three levels, successive enables spawn indices 0, 1, 2, 0
            // and so on.
            levelController.Spawn(levels[level++ % levels.Length], levelTheme);
        }
    }

    IEnumerator StartTakingScreenshots()
    {
        TakeScreenshots = true;

        currentScreenshot = ScreenshotFrom;

        while (currentScreenshot <= ScreenshotTo)
        {
            enabled = false;
            enabled = true;

            yield return new WaitForSeconds(3.5f);

            // Time is frozen before the capture, which is why the wait below uses real time; a
            // scaled wait would never end while paused.
            Time.timeScale = 0;
            if (!TakeScreenshots)
            {
                // On a stop, the cycle restarts at index 0 with time running again, and level 0 is
                // spawned through the normal path.
                level = 0;
                Time.timeScale = 1;
                enabled = false;
                enabled = true;
                break;
            }

            ScreenCapture.CaptureScreenshot(string.Format("{0}.png", levels[currentScreenshot].name));

            currentScreenshot++;

            yield return new WaitForSecondsRealtime(1.5f);

            Time.timeScale = 1;
        }

        TakeScreenshots = false;
    }
}
