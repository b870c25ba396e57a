/*
 * Flashes registered level tiles through random theme materials for a timed burst, then restores
 * their normal look. BeginCycle clears the tile list and stores the themes, and AddTile then
 * registers tiles. A collected bit starts a 0.5 second burst, and a bonus round starts one lasting
 * the level timer. Update swaps every tile's material every 0.08 seconds while the burst lasts;
 * ResetTiles, run when the burst or the round ends, gives each tile a default material, or a
 * greyscale one if the level has a colour-in objective and the tile is untouched.
 */
using System.Collections.Generic;
using UnityEngine;

public class TileThemeCycler : MonoBehaviour
{
    private List<LevelTile> _tiles = new List<LevelTile>();
    
    private ThemeCollection _themeCollection;
    private Theme _defaultTheme;
    private Theme _greyScaleTheme;

    private float _time;

    private float _flashChangeTime = 0.1f;
    private const float flashChangeInterval = 0.08f;

    private bool _hasPaintObjective;

    private void Awake()
    {
        Bit.OnBitCollected += OnBitCollected;
        GameManager.OnRoundBegin += OnRoundBegin;
        GameManager.OnRoundEnd += OnRoundEnd;
    }

    private void OnBitCollected(Bit b)
    {
        if (!enabled)
        {
            return;
        }

        _time = 0.5f;
        // Zero makes the next Update flash at once instead of waiting out the interval.
        _flashChangeTime = 0f;
    }

    private void OnRoundBegin()
    {
        if (!enabled)
        {
            return;
        }

        if (!GameManager.Instance.IsBonusLevel)
        {
            return;
        }

        _time = GameManager.Instance.levelTimer.GameTimer;
        _flashChangeTime = 0f;
    }

    private void OnRoundEnd()
    {
        if (!enabled)
        {
            return;
        }

        ResetTiles();
    }

    public void BeginCycle(ThemeCollection collection, Theme defaultTheme, Theme greyScale)
    {
        _tiles.Clear();

        _defaultTheme = defaultTheme;
        _themeCollection = collection;
        _greyScaleTheme = greyScale;

        _hasPaintObjective = LevelController.Instance.CurrentLevel.HasObjective(Objective.ColourIn);
    }

    private void ResetTiles()
    {
        foreach (var tile in _tiles)
        {
            var meshRenderer = tile.GetMeshRenderer();
            meshRenderer.material = _hasPaintObjective && !tile.HasBeenTouched ? _greyScaleTheme.Random : _defaultTheme.Random;
        }
    }

    public void AddTile(LevelTile tile)
    {
        _tiles.Add(tile);
    }

    private void Update()
    {
        if (_time <= 0f)
        {
            return;
        }
        
        _time -= Time.deltaTime;

        _flashChangeTime -= Time.deltaTime;
        if (_flashChangeTime < 0f)
        {
            foreach (var tile in _tiles)
            {
                var meshRenderer = tile.GetMeshRenderer();
                meshRenderer.material = _themeCollection.Random.Random;
            }

            _flashChangeTime = flashChangeInterval;
        }

        // Checked after the flash so that, on a burst's last frame, the random materials just set
        // are replaced at once.
        if (_time <= 0f)
        {
            ResetTiles();
        }
    }
}
