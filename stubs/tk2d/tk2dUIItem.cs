// Stand-in for 2D Toolkit's UI items (tk2dUIItem, tk2dUITweenItem): buttons whose press raises their events and scene message.
using System;
using UnityEngine;

public class tk2dUIItem : MonoBehaviour
{
	public GameObject sendMessageTarget;
	public string SendMessageOnClickMethodName = "";

	public event Action OnClick;

	public void SimulateClick()
	{
		OnClick?.Invoke();
		if (sendMessageTarget != null && !string.IsNullOrEmpty(SendMessageOnClickMethodName)) sendMessageTarget.SendMessage(SendMessageOnClickMethodName, this);
	}
}

public class tk2dUITweenItem : MonoBehaviour { }
