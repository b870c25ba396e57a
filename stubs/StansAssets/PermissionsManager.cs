// Stand-in for Stan's Assets Android Native permissions (PermissionsManager, AN_Permission, AN_PermissionState, AN_GrantPermissionsResult): grants what is asked.
using System;
using System.Collections.Generic;
using SA.Common.Pattern;
using UnityEngine;

public enum AN_Permission { STORAGE }
public enum AN_PermissionState { GRANTED }

public class AN_GrantPermissionsResult
{
	public readonly Dictionary<AN_Permission, AN_PermissionState> RequestedPermissionsState = new Dictionary<AN_Permission, AN_PermissionState>();
}

public class PermissionsManager : Singleton<PermissionsManager>
{
	public static event Action<AN_GrantPermissionsResult> ActionPermissionsRequestCompleted = delegate { };
	static readonly HashSet<AN_Permission> granted = new HashSet<AN_Permission>();

	public static bool IsPermissionGranted(AN_Permission permission) { return granted.Contains(permission); }

	/// <summary>
	/// Every permission is granted at once here, with no system prompt; on Android the user may
	/// deny it.
	/// </summary>
	public void RequestPermissions(params AN_Permission[] permissions)
	{
		var result = new AN_GrantPermissionsResult();
		foreach (var p in permissions)
		{
			Debug.Log("[Permissions] RequestPermissions " + p + ": granted");
			granted.Add(p);
			result.RequestedPermissionsState[p] = AN_PermissionState.GRANTED;
		}
		ActionPermissionsRequestCompleted(result);
	}
}
