/*
 * Flashes the child cloud sprites through colours from _colors for half a second each time a Bit
 * is collected, then sets them back to white.
 */
using UnityEngine;

public class CloudThemeCycler : MonoBehaviour
{
    [SerializeField]
    Color[] _colors;

    tk2dSprite[] _cloudSprites;

    float _time;
    const float flashChangeInterval = 0.08f;
    float _flashChangeTime = 0.1f;

    void Awake()
    {
        Bit.OnBitCollected += OnBitCollected;
        _cloudSprites = GetComponentsInChildren<tk2dSprite>();
    }

    void OnBitCollected(Bit b)
    {
        _time = 0.5f;
        // Zero makes the first colour change happen on the next Update; later changes follow every
        // 0.08 seconds.
        _flashChangeTime = 0;
    }
    // Update is called once per frame
    void Update()
    {
        if (_time <= 0)
            return;
        _time -= Time.deltaTime;
        _flashChangeTime -= Time.deltaTime;
        if (_flashChangeTime < 0)
        {
            foreach (var sprite in _cloudSprites)
                sprite.color = _colors.Random();
            _flashChangeTime = flashChangeInterval;
        }
        // Checked after the countdown, so the frame that ends the flash restores white and
        // overrides any colour set just above.
        if (_time <= 0) {
            foreach (var sprite in _cloudSprites)
                sprite.color = Color.white;
        }
    }
}
