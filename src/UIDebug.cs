/*
 * Shows debug text and log messages in two UI Text fields. Every _updateInterval seconds of real
 * time, the shared StringBuilder is cleared and handed to OnTextUpdate subscribers, who append
 * their lines; the trimmed result goes to _text. While enabled, it stands in as Unity's log
 * handler, passing each message on to the previous handler and appending a coloured line to _log.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIDebug : MonoBehaviour, ILogHandler
{
	public static event Action<StringBuilder> OnTextUpdate;

	[Tooltip("In Seconds")]
	[SerializeField]
	private float _updateInterval;

	[SerializeField]
	private Text _text;

	[SerializeField]
	private Text _log;

	private float _lastUpdateTime;

	private ILogHandler _defaultLogHandler;

	private StringBuilder _stringBuilder;

	private void Awake()
	{
		// Destroy takes effect at the end of the frame, so OnEnable still runs first and OnDisable
		// then puts the previous handler back.
		UnityEngine.Object.Destroy(base.gameObject);
	}

	private void OnEnable()
	{
		_stringBuilder = new StringBuilder();
		_defaultLogHandler = Debug.unityLogger.logHandler;
		// The old handler is saved before replacing it, so OnDisable can restore it and the log
		// methods can forward to it.
		Debug.unityLogger.logHandler = this;
	}

	private void OnDisable()
	{
		if (_defaultLogHandler != null)
		{
			Debug.unityLogger.logHandler = _defaultLogHandler;
			_defaultLogHandler = null;
		}
	}

	private void Update()
	{
		// An interval of zero or less refreshes every frame.
		if (!(Time.realtimeSinceStartup - _lastUpdateTime < _updateInterval))
		{
			_lastUpdateTime = Time.realtimeSinceStartup;
			_stringBuilder.Length = 0;
			if (UIDebug.OnTextUpdate != null)
			{
				UIDebug.OnTextUpdate(_stringBuilder);
			}
			_text.text = _stringBuilder.ToString().Trim();
		}
	}

	public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args)
	{
		// Forwarded first, so the regular console still gets each message.
		_defaultLogHandler.LogFormat(logType, context, format, args);
		string text = string.Format(format, args);
		switch (logType)
		{
		case LogType.Log:
			_log.text += $"\n<color=white>{text}</color>";
			break;
		case LogType.Warning:
			_log.text += $"\n<color=yellow>{text}</color>";
			break;
		// Errors, asserts and exceptions that arrive through LogFormat all show in red.
		default:
			_log.text += $"\n<color=red>{text}</color>";
			break;
		}
	}

	public void LogException(Exception exception, UnityEngine.Object context)
	{
		_defaultLogHandler.LogException(exception, context);
		// Only the message is shown; the stack trace goes to the previous handler alone.
		_log.text += $"\n<color=red>{exception.Message}</color>";
	}
}
