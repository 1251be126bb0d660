// Stand-in for the Unity engine: objects with Unity's null test, GameObjects with components and a
// transform hierarchy, Instantiate cloning a hierarchy, and MonoBehaviour messages driven by the
// frame loop in Stubs.Engine. Prefabs (assets) are GameObjects whose root is flagged as an asset:
// their behaviours get no messages until a clone of them is instantiated into the scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		private string objectName;
		public virtual string name { get => objectName; set => objectName = value; }

		public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
		public static bool operator ==(Object a, Object b) => (!a && !b) || (a && b && ReferenceEquals(a, b));
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override string ToString() => name;

		public static T Instantiate<T>(T original) where T : Object => Stubs.Engine.Clone(original, null, false);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => Stubs.Engine.Clone(original, parent, false);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			var clone = Stubs.Engine.Clone(original, null, false, go => { go.transform.position = position; go.transform.rotation = rotation; });
			return clone;
		}
		public static void Destroy(Object obj, float t = 0f) => Stubs.Engine.Destroy(obj, t);
		/// <summary>
		/// allowDestroyingAssets is ignored and an asset is destroyed like any scene object,
		/// whereas Unity refuses to destroy assets unless that flag is set.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) => Stubs.Engine.DestroyNow(obj);
		/// <summary>
		/// A component passed here is ignored in this stub, while Unity keeps that component's
		/// GameObject.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) { if (target is GameObject go) go.persistent = true; }
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject, new() => new T { name = typeof(T).Name };
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool isAsset, persistent;
		public Transform transform { get; }
		public bool activeSelf { get; private set; } = true;

		public GameObject(string name = "New Game Object")
		{
			this.name = name;
			transform = new Transform { gameObject = this };
			components.Add(transform);
		}

		public GameObject gameObject => this;
		public bool activeInHierarchy => activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy);
		internal bool inScene { get { var t = transform; while (t.parent) t = t.parent; return !t.gameObject.isAsset && !destroyed; } }

		public void SetActive(bool value)
		{
			// Only Awake is sent on activation. OnEnable and OnDisable, which Unity sends when
			// activation changes, never run here.
			activeSelf = value;
			if (value) foreach (var go in transform.GetComponentsInChildren<Transform>(true)) Stubs.Engine.AwakeAll(go.gameObject);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			Stubs.Engine.AwakeAll(this);
			return c;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault(c => c as Object);
		public T[] GetComponents<T>() => components.OfType<T>().Where(c => c as Object).ToArray();
		public Component GetComponent(Type type) => components.FirstOrDefault(c => c && type.IsInstanceOfType(c));
		public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T[] GetComponents<T>() => gameObject.GetComponents<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			void Walk(Transform t)
			{
				if (!includeInactive && !t.gameObject.activeInHierarchy) return;
				list.AddRange(t.gameObject.components.OfType<T>().Where(c => c as Object));
				foreach (var child in t.children.ToArray()) Walk(child);
			}
			Walk(transform);
			return list.ToArray();
		}
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// Setting enabled sends no OnEnable or OnDisable in this stub, unlike Unity.
		/// </summary>
		public bool enabled { get; set; } = true;
		public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;
	}

	public enum Space { World, Self }

	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform>();
		private Transform parentTransform;
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent { get => parentTransform; set => SetParent(value, true); }
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

		public void SetParent(Transform newParent, bool worldPositionStays = true)
		{
			Vector3 pos = position;
			Quaternion rot = rotation;
			parentTransform?.children.Remove(this);
			parentTransform = newParent;
			newParent?.children.Add(this);
			// Only position and rotation are kept. localScale stays as it was, whereas Unity also
			// adjusts it to keep the world scale.
			if (worldPositionStays) { position = pos; rotation = rot; }
		}

		public Vector3 position
		{
			get => parent ? parent.TransformPoint(localPosition) : localPosition;
			set => localPosition = parent ? parent.InverseTransformPoint(value) : value;
		}

		public Quaternion rotation
		{
			get => parent ? parent.rotation * localRotation : localRotation;
			set => localRotation = parent ? Quaternion.Inverse(parent.rotation) * value : value;
		}

		public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
		public Vector3 right => rotation * Vector3.right;
		public Vector3 up => rotation * Vector3.up;

		public Vector3 TransformPoint(Vector3 p)
		{
			var q = localPosition + localRotation * Vector3.Scale(localScale, p);
			return parent ? parent.TransformPoint(q) : q;
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			var q = Quaternion.Inverse(localRotation) * ((parent ? parent.InverseTransformPoint(p) : p) - localPosition);
			return new Vector3(q.x / localScale.x, q.y / localScale.y, q.z / localScale.z);
		}

		public Vector3 TransformDirection(Vector3 d) => rotation * d;
		public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
		/// <summary>
		/// With Space.World the euler rotation is applied ahead of localRotation, so it turns about
		/// the parent's axes. This matches Unity's world axes only when the parent is absent or
		/// unrotated.
		/// </summary>
		public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) =>
			localRotation = relativeTo == Space.Self ? localRotation * Quaternion.Euler(x, y, z) : Quaternion.Euler(x, y, z) * localRotation;

		/// <summary>
		/// Only direct children with an exactly matching name are found; Unity's Find also takes a
		/// slash-separated path to deeper descendants.
		/// </summary>
		public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);
	}

	public class SerializeField : Attribute { }

	public static class Application
	{
		public static event Action quitting;
		/// <summary>Raised by the host when the game quits.</summary>
		public static void Quit() => quitting?.Invoke();
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
	}
}

namespace Stubs
{
	using UnityEngine;
	using Object = UnityEngine.Object;

	/// <summary>
	/// The frame loop: 60 frames a second, FixedUpdate at 50 Hz, then Update and LateUpdate; Start
	/// before a behaviour's first step; destroys at the end of the frame.
	/// </summary>
	public static class Engine
	{
		public const float FrameTime = 1f / 60f;
		private static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();
		private static readonly List<(Object obj, float at)> doomed = new List<(Object, float)>();
		private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
		private static float fixedClock;

		public static IReadOnlyList<MonoBehaviour> Behaviours => live;

		public static GameObject NewAsset(string name) => new GameObject(name) { isAsset = true };

		internal static void Send(Component c, string message)
		{
			var key = (c.GetType(), message);
			if (!messages.TryGetValue(key, out var m))
			{
				for (var t = c.GetType(); t != null && m == null; t = t.BaseType)
					m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				messages[key] = m;
			}
			try { m?.Invoke(c, null); }
			catch (TargetInvocationException e) { Console.WriteLine($"[Error] {c.GetType().Name}.{message}: {e.InnerException}"); }
		}

		internal static void AwakeAll(GameObject go)
		{
			if (!go.inScene || !go.activeInHierarchy) return;
			foreach (var b in go.components.OfType<MonoBehaviour>().ToArray())
			{
				if (b.awoken) continue;
				b.awoken = true;
				live.Add(b);
				Send(b, "Awake");
			}
		}

		/// <summary>Advances the game by whole frames for the given seconds.</summary>
		public static void Run(float seconds)
		{
			for (int i = 0, n = Math.Max(1, (int)Math.Round(seconds / FrameTime)); i < n; i++) Frame();
		}

		public static void Frame()
		{
			Time.deltaTime = FrameTime;
			fixedClock += FrameTime;
			while (fixedClock >= Time.fixedDeltaTime - 1e-6f)
			{
				fixedClock -= Time.fixedDeltaTime;
				Each("FixedUpdate");
			}
			Each("Update");
			Each("LateUpdate");
			Input.EndFrame();
			Time.time += FrameTime;
			foreach (var d in doomed.Where(d => d.at <= Time.time).ToArray())
			{
				doomed.Remove(d);
				DestroyNow(d.obj);
			}
		}

		private static void Each(string message)
		{
			foreach (var b in live.ToArray())
			{
				if (!b || !b.isActiveAndEnabled || !b.gameObject.inScene) continue;
				if (!b.started) { b.started = true; Send(b, "Start"); }
				if (b) Send(b, message);
			}
		}

		internal static void Destroy(Object obj, float t)
		{
			if (obj) doomed.Add((obj, Time.time + t));
		}

		internal static void DestroyNow(Object obj)
		{
			if (!obj) return;
			if (obj is GameObject go)
			{
				foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				foreach (var c in go.components.ToArray()) DestroyNow(c);
				go.transform.SetParent(null, false);
			}
			else if (obj is Component c)
			{
				if (c is MonoBehaviour b && b.awoken) { Send(b, "OnDestroy"); live.Remove(b); }
				c.gameObject.components.Remove(c);
			}
			obj.destroyed = true;
		}

		/// <summary>Destroys every scene object not kept by DontDestroyOnLoad, as a scene change does.</summary>
		public static void Clear()
		{
			foreach (var b in live.ToArray()) if (b && !b.transform.root().persistent) DestroyNow(b.transform.root());
			doomed.Clear();
		}

		/// <summary>
		/// Clones an object's whole hierarchy as Unity does: public and [SerializeField] fields are
		/// copied, and references into the cloned hierarchy point at the clones.
		/// </summary>
		public static T Clone<T>(T original, Transform parent, bool asAsset, Action<GameObject> place = null) where T : Object
		{
			// An original that is neither GameObject nor Component, such as a ScriptableObject,
			// fails this cast, while Unity's Instantiate clones any Object.
			var srcRoot = original as GameObject ?? ((Component)(Object)original).gameObject;
			var map = new Dictionary<object, object>();
			GameObject Copy(GameObject src, Transform into)
			{
				var dst = new GameObject(src.name) { isAsset = asAsset && into == null };
				map[src] = dst;
				map[src.transform] = dst.transform;
				dst.transform.SetParent(into, false);
				dst.transform.localPosition = src.transform.localPosition;
				dst.transform.localRotation = src.transform.localRotation;
				dst.transform.localScale = src.transform.localScale;
				foreach (var c in src.components.Where(c => !(c is Transform)))
				{
					var copy = (Component)Activator.CreateInstance(c.GetType(), true);
					copy.gameObject = dst;
					dst.components.Add(copy);
					map[c] = copy;
				}
				foreach (var child in src.transform.children) Copy(child.gameObject, dst.transform);
				if (!src.activeSelf) dst.SetActive(false);
				return dst;
			}
			var root = Copy(srcRoot, null);
			root.name = asAsset ? srcRoot.name : srcRoot.name + "(Clone)";
			foreach (var pair in map.ToArray())
				if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
			place?.Invoke(root);
			if (parent) root.transform.SetParent(parent, false);
			foreach (var t in root.GetComponentsInChildren<Transform>(true)) AwakeAll(t.gameObject);
			return (T)map[original];
		}

		private static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			// Every public or [SerializeField] field that is not readonly is copied, including
			// [NonSerialized] ones and dictionaries. Unity would leave those at their defaults.
			for (var t = src.GetType(); t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly)
						f.SetValue(dst, Remap(f.GetValue(src), map));
		}

		/// <summary>
		/// Arrays, generic lists and non-Unity structs are copied, but any other class instance is
		/// returned as is, so original and clone share it; Unity deep-copies [Serializable]
		/// classes.
		/// </summary>
		private static object Remap(object value, Dictionary<object, object> map)
		{
			switch (value)
			{
				case null: return null;
				case Object o: return map.TryGetValue(o, out var m) ? m : o;
				case Array a:
					var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
					return copy;
				case IList list when value.GetType().IsGenericType:
					var l = (IList)Activator.CreateInstance(value.GetType());
					foreach (var item in list) l.Add(Remap(item, map));
					return l;
			}
			var type = value.GetType();
			if (type.IsValueType && !type.IsPrimitive && !type.IsEnum && type.Namespace != "UnityEngine")
			{
				object boxed = value;
				foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					f.SetValue(boxed, Remap(f.GetValue(boxed), map));
				return boxed;
			}
			return value;
		}

		internal static GameObject root(this Transform t)
		{
			while (t.parent) t = t.parent;
			return t.gameObject;
		}
	}
}
