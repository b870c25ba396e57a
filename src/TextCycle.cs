using UnityEngine;

/// <summary>
/// Shows each string for _cycleTime seconds: the index is the number of whole cycles elapsed
/// modulo the count.
/// </summary>
public class TextCycle : MonoBehaviour
{
    [SerializeField]
    private tk2dTextMesh _text = null;
    [SerializeField]
    private float _cycleTime = 1;
    [SerializeField]
    private string[] _strings = null;

    private float _time;

    public string[] Strings
    {
        get
        {
            return _strings;
        }
        set
        {
            _strings = value;
            _time = 0;
            // Re-enables the cycle that Update turns off when given no strings.
            enabled = true;
        }
    }

    private void OnEnable()
    {
        _time = 0;
    }

    private void Update()
    {
        // With null or empty strings the text is cleared and the component turns itself off.
        if (_strings == null || _strings.Length == 0)
        {
            _text.text = string.Empty;
            enabled = false;
            return;
        }

        _time += Time.deltaTime;
        // With 3 strings and a 1 s cycle, at 4.6 s the index is 4 % 3 = 1.
        var currentIndex = (int)(_time / _cycleTime) % _strings.Length;

        _text.text = _strings[currentIndex];
    }
}
