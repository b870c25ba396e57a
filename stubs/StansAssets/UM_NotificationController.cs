// Stand-in for Stan's Assets Ultimate Mobile UM_NotificationController: keeps and logs scheduled local notifications.
using System;
using System.Collections.Generic;
using SA.Common.Pattern;
using UnityEngine;

public class UM_NotificationController : Singleton<UM_NotificationController>
{
	public class Notification { public int Id; public string Title; public string Message; public DateTime FireTime; }
	public readonly List<Notification> Scheduled = new List<Notification>();
	int lastId;

	/// <summary>
	/// Notifications are only recorded and logged here; none is ever shown.
	/// </summary>
	public int ScheduleLocalNotification(string title, string message, int seconds)
	{
		var n = new Notification { Id = ++lastId, Title = title, Message = message, FireTime = DateTime.UtcNow.AddSeconds(seconds) };
		Scheduled.Add(n);
		Debug.Log("[Notifications] Schedule #" + n.Id + " in " + seconds + "s: " + title + " - " + message);
		return n.Id;
	}

	public void CancelAllLocalNotifications()
	{
		Debug.Log("[Notifications] CancelAll (" + Scheduled.Count + " scheduled)");
		Scheduled.Clear();
	}
}
