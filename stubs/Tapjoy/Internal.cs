// Stand-in for the Tapjoy SDK's Unity glue (TapjoyUnity.Internal ApiBindingAndroid, UnityDependency, UnityCompat.SceneCompat): keeps the hooks it is given.
using System;
using UnityEngine;

namespace TapjoyUnity.Internal.UnityCompat
{
	public struct SceneCompat
	{
		public readonly object scene;
		public readonly bool isValid;
		public readonly int buildIndex;
		public readonly string name, path;

		public SceneCompat(object scene, bool isValid, int buildIndex, string name, string path)
		{
			this.scene = scene; this.isValid = isValid; this.buildIndex = buildIndex; this.name = name; this.path = path;
		}
	}
}

namespace TapjoyUnity.Internal
{
	using TapjoyUnity.Internal.UnityCompat;

	public static class ApiBindingAndroid
	{
		public static void Install() { Debug.Log("[Tapjoy] ApiBindingAndroid.Install"); }
	}

	public static class UnityDependency
	{
		public static Func<int> sceneCount;
		public static Func<SceneCompat> GetActiveScene;
		public static Func<int, SceneCompat> GetSceneAt;
		public static Func<object, string> ToJson;

		public static void OnActiveSceneChanged(SceneCompat oldScene, SceneCompat newScene) { Debug.Log("[Tapjoy] active scene " + newScene.name); }
		public static void OnSceneLoaded(SceneCompat scene, int mode) { Debug.Log("[Tapjoy] scene loaded " + scene.name); }
		public static void OnSceneUnloaded(SceneCompat scene) { Debug.Log("[Tapjoy] scene unloaded " + scene.name); }
	}
}
