// Builds scene objects as Unity's scene and prefab files would hold them: a component's serialized
// references that the scene does not set by hand get an object of their own, named after the field.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.U2D;
using Object = UnityEngine.Object;

public static class SceneBuilder
{
	const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
	// The scene holds one of each of the game's panels and managers, which every reference shares;
	// these kinds come many to a scene, one per reference.
	static readonly Type[] Many = { typeof(PopUpPanel), typeof(ColourCycle), typeof(AtlasAnimator), typeof(ScorePulse), typeof(PopUpText),
		typeof(PulseScale), typeof(LevelTile), typeof(Enemy), typeof(Player), typeof(Collectable), typeof(ITutorial), typeof(ToggleMuteButton) };
	/// <summary>
	/// Holds the first component made of each shared type, and every later reference to that type
	/// gets the same one. Only Reset clears it.
	/// </summary>
	static readonly Dictionary<Type, Component> shared = new Dictionary<Type, Component>();
	/// <summary>
	/// Types currently being filled. A reference back to one of them is left null, which stops
	/// endless recursion.
	/// </summary>
	static readonly Stack<Type> building = new Stack<Type>();
	/// <summary>
	/// Nesting depth of prefab filling. While it is above zero, nothing is registered in or taken
	/// from shared, so prefab contents get objects of their own.
	/// </summary>
	static int inPrefab;

	public static void Reset() { shared.Clear(); }

	static bool Shared(Type type)
	{
		// Only the game's own types can be shared, meaning those in MenuManager's assembly that
		// are not assignable to any Many type.
		return inPrefab == 0 && type.Assembly == typeof(MenuManager).Assembly && !Many.Any(m => m.IsAssignableFrom(type));
	}

	public static GameObject Object(string name, Transform parent, bool active = true)
	{
		var go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent, false);
		go.SetActive(active);
		return go;
	}

	/// <summary>A component on a new child object, its unset references filled.</summary>
	public static T Make<T>(string name, Transform parent, bool active = true) where T : Component
	{
		return (T)Make(typeof(T), name, parent, active);
	}

	public static Component Make(Type type, string name, Transform parent, bool active = true)
	{
		var go = Object(name, parent, active);
		// GetComponents also returns components Unity added alongside this one, and each of them
		// is registered and filled too.
		var c = go.AddComponent(type);
		// Pushing the type before the loop means a field of the same type is left null instead of
		// being made again.
		building.Push(type);
		foreach (var part in go.GetComponents<Component>())
		{
			// When a shared type already has an entry, the first one made keeps it.
			if (Shared(part.GetType()) && !shared.ContainsKey(part.GetType())) shared[part.GetType()] = part;
			Fill(part);
		}
		building.Pop();
		return c;
	}

	/// <summary>A prefab asset holding the component, registered under a Resources path if given.</summary>
	public static T Prefab<T>(string name, string resourcesPath = null) where T : Component
	{
		var go = EngineLoop.Prefab(name);
		var c = (T)go.AddComponent(typeof(T));
		inPrefab++;
		Fill(c);
		inPrefab--;
		if (resourcesPath != null) Resources.Register(resourcesPath, go);
		// The component returned belongs to the detached prefab object, not to anything under the
		// scene root.
		return c;
	}

	public static T Get<T>(object owner, string field)
	{
		// Field throws MissingFieldException when neither the type nor its base types declare the
		// field.
		return (T)Field(owner.GetType(), field).GetValue(owner);
	}

	public static void Set(object owner, string field, object value)
	{
		Field(owner.GetType(), field).SetValue(owner, value);
	}

	/// <summary>A tk2d button on the object, sending its click to the target's method, as the scene wires it.</summary>
	public static tk2dUIItem Button(GameObject go, Component target, string method)
	{
		// A BoxCollider is added only when the object has no collider, and an existing tk2dUIItem
		// is rewired rather than added again.
		if (go.GetComponent<Collider>() == null) go.AddComponent<BoxCollider>();
		var item = go.GetComponent<tk2dUIItem>() ?? go.AddComponent<tk2dUIItem>();
		item.sendMessageTarget = target.gameObject;
		item.SendMessageOnClickMethodName = method;
		return item;
	}

	public static tk2dUIItem Button(string name, Transform parent, Component target, string method)
	{
		return Button(Object(name, parent), target, method);
	}

	static FieldInfo Field(Type type, string name)
	{
		for (var t = type; t != null; t = t.BaseType)
		{
			// DeclaredOnly combined with this walk up the base types finds private fields that
			// base classes declare.
			var f = t.GetField(name, Fields);
			if (f != null) return f;
		}
		throw new MissingFieldException(type.Name, name);
	}

	static bool Serialized(FieldInfo f)
	{
		// These are Unity's serialization rules: a field must be public or marked
		// [SerializeField], and not static, readonly, const or [NonSerialized].
		if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute))) return false;
		return f.IsPublic || f.IsDefined(typeof(SerializeField));
	}

	/// <summary>Gives each unset serialized reference of the component an object, as the inspector would hold.</summary>
	public static void Fill(Component c)
	{
		building.Push(c.GetType());
		// The finally block pops the type even when filling throws, so building stays balanced.
		try { FillFields(c); } finally { building.Pop(); }
	}

	static void FillFields(Component c)
	{
		// The walk stops at the engine's own assembly, so fields of MonoBehaviour and the types
		// above it are never filled.
		for (var t = c.GetType(); t != null && t.Assembly != typeof(MonoBehaviour).Assembly; t = t.BaseType)
		{
			foreach (var f in t.GetFields(Fields))
			{
				if (!Serialized(f)) continue;
				var value = f.GetValue(c);
				// Unity objects are compared with their overloaded operator, so a destroyed
				// reference counts as unset. Fields with initializers or values set by hand are
				// left alone.
				if (value is Object o ? o != null : value != null) continue;
				value = Create(f.FieldType, f.Name, c.transform);
				// A null result leaves the field unset.
				if (value != null) f.SetValue(c, value);
			}
		}
	}

	static object Create(Type type, string name, Transform parent)
	{
		// Leading underscores are dropped and the first letter is capitalised, so
		// "_gameStartPopUp" becomes "GameStartPopUp".
		string title = char.ToUpperInvariant(name.TrimStart('_')[0]) + name.TrimStart('_').Substring(1);
		if (type == typeof(string)) return "";
		if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
		if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
		if (type == typeof(GameObject)) return Object(title, parent);
		if (type == typeof(Transform)) return Object(title, parent).transform;
		if (typeof(Component).IsAssignableFrom(type))
		{
			// Collider is abstract, so a BoxCollider stands in for it.
			if (type == typeof(Collider)) type = typeof(BoxCollider);
			if (type.IsAbstract || type.IsInterface) return null;
			if (Shared(type) && shared.TryGetValue(type, out var single)) return single;
			if (building.Contains(type)) return null;
			// A field whose name contains "prefab" gets a detached prefab asset instead of a child
			// object.
			if (name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				var prefab = EngineLoop.Prefab(title);
				var pc = prefab.AddComponent(type);
				inPrefab++;
				Fill(pc);
				inPrefab--;
				return pc;
			}
			// Any other component goes on a new child object under the owner and is filled in
			// turn.
			return Make(type, title, parent);
		}
		if (typeof(ScriptableObject).IsAssignableFrom(type)) { var so = ScriptableObject.CreateInstance(type); so.name = title; return so; }
		if (type == typeof(Material)) return new Material(Shader.Find("Standard")) { name = title };
		if (type == typeof(Sprite)) return Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
		if (type == typeof(AudioClip)) return AudioClip.Create(title, 44100, 1, 44100, false);
		if (type == typeof(Texture2D)) return new Texture2D(1, 1);
		if (type == typeof(Mesh)) return new Mesh();
		if (type == typeof(SpriteAtlas)) return new SpriteAtlas();
		// Other engine objects, delegates and dictionaries are left null.
		if (typeof(Object).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type) || typeof(IDictionary).IsAssignableFrom(type)) return null;
		// A serializable class with a parameterless constructor gets a fresh instance, but that
		// instance's own fields are not filled.
		if (type.IsClass && type.IsDefined(typeof(SerializableAttribute)) && type.GetConstructor(Type.EmptyTypes) != null) return Activator.CreateInstance(type);
		return null;
	}
}
