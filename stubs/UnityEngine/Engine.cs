// Stand-in for the Unity engine (UnityEngine): the player loop. It keeps the live objects, calls the
// scripts' lifecycle methods by name, runs the fixed 1/60 s frames and the 2D physics, and hands the
// build of a scene to the host program.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<GameObject> roots = new List<GameObject>();
		internal static readonly List<Component> all = new List<Component>();
		internal static readonly HashSet<Component> awoken = new HashSet<Component>(), started = new HashSet<Component>();
		static readonly List<Object> destroyQueue = new List<Object>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static bool building;

		/// <summary>Builds a scene by name; the host program sets it.</summary>
		public static Action<string> SceneBuilder;
		/// <summary>Sets the input state for the coming frame; the host program sets it.</summary>
		public static Action BeforeFrame;
		/// <summary>Runs at the end of each frame, for the stand-ins that keep time (audio).</summary>
		public static event Action FrameEnded;
		internal static string pendingScene;
		public static bool QuitRequested { get; internal set; }

		/// <summary>Removes every object and resets the clock, input and random state.</summary>
		public static void Reset()
		{
			foreach (var c in all) c.destroyed = true;
			foreach (var g in AllGameObjects()) g.destroyed = true;
			roots.Clear(); all.Clear(); awoken.Clear(); started.Clear(); destroyQueue.Clear();
			Time.Reset(); Input.Reset(); Random.InitState(0); Resources.prefabs.Clear();
			Physics2D.contacts.Clear();
			pendingScene = null; QuitRequested = false; building = false;
		}

		/// <summary>Objects made between BeginBuild and EndBuild are awoken together at the end, once their fields are set.</summary>
		public static void BeginBuild() => building = true;
		public static void EndBuild()
		{
			building = false;
			foreach (var c in all.ToList())
				if (!c.destroyed && c.gameObject.activeInHierarchy && !awoken.Contains(c)) Wake(c);
		}

		public static void LoadScene(string name)
		{
			foreach (var g in roots.Where(g => !g.keep).ToList()) DestroyNow(g);
			BeginBuild();
			SceneBuilder?.Invoke(name);
			EndBuild();
		}

		public static IEnumerable<GameObject> AllGameObjects() => roots.ToList().SelectMany(Subtree);
		internal static IEnumerable<GameObject> Subtree(GameObject g) =>
			new[] { g }.Concat(g.transform.children.ToList().SelectMany(c => Subtree(c.gameObject)));
		internal static IEnumerable<Component> LiveComponents() => AllGameObjects().SelectMany(g => g.components.ToList()).Where(c => !c.destroyed);

		internal static GameObject GameObjectOf(Object o) => o as GameObject ?? ((Component)o).gameObject;

		internal static void Added(Component c)
		{
			if (!building && c.gameObject.activeInHierarchy) Wake(c);
		}

		static void Wake(Component c)
		{
			awoken.Add(c);
			Call(c, "Awake");
			if (!c.destroyed && c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled)) Call(c, "OnEnable");
		}

		internal static void ActivationChanged(GameObject g, bool nowActive)
		{
			if (building) return;
			foreach (var c in Subtree(g).Where(x => x.activeSelf_).SelectMany(x => x.components).ToList())
			{
				if (nowActive)
				{
					if (!awoken.Contains(c)) Wake(c);
					else if (!(c is Behaviour b) || b.enabled) Call(c, "OnEnable");
				}
				else if (awoken.Contains(c))
				{
					if (!(c is Behaviour b) || b.enabled) Call(c, "OnDisable");
					if (c is MonoBehaviour m) m.StopAllCoroutines();
				}
			}
		}

		/// <summary>Calls a lifecycle method by name, private ones too; a coroutine Start is started.</summary>
		public static object Call(Component c, string method, params object[] args)
		{
			var type = c.GetType();
			if (!methods.TryGetValue((type, method), out var info))
			{
				// Methods are matched by name and by exact argument count, so a parameterless
				// OnCollisionEnter2D is never found in this stub, though Unity also calls
				// collision messages written without their parameter.
				for (var t = type; t != null && info == null; t = t.BaseType)
					info = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == method && m.GetParameters().Length == args.Length);
				methods[(type, method)] = info;
			}
			if (info == null) return null;
			object result;
			try { result = info.Invoke(c, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
			if (result is System.Collections.IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine);
			return result;
		}

		static bool Runs(Component c) => !c.destroyed && c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled);

		/// <summary>One frame of 1/60 s game time.</summary>
		public static void Frame()
		{
			Time.Advance();
			Input.NextFrame();
			BeforeFrame?.Invoke();
			var list = all.ToList();
			foreach (var c in list)
				if (Runs(c) && awoken.Contains(c) && started.Add(c)) Call(c, "Start");
			// FixedUpdate and the physics step run exactly once per frame in this stub, whereas
			// Unity runs them zero or more times per frame depending on elapsed time.
			foreach (var c in list) if (Runs(c) && started.Contains(c)) Call(c, "FixedUpdate");
			Physics2D.Step();
			foreach (var c in list) if (Runs(c) && started.Contains(c)) Call(c, "Update");
			foreach (var m in list.OfType<MonoBehaviour>()) foreach (var co in m.coroutines.ToList()) co.Step(false);
			foreach (var c in list) if (Runs(c) && started.Contains(c)) Call(c, "LateUpdate");
			foreach (var m in list.OfType<MonoBehaviour>()) foreach (var co in m.coroutines.ToList()) co.Step(true);
			foreach (var o in destroyQueue.ToList()) DestroyNow(o);
			destroyQueue.Clear();
			all.RemoveAll(c => c.destroyed);
			FrameEnded?.Invoke();
			if (pendingScene != null)
			{
				string scene = pendingScene;
				pendingScene = null;
				LoadScene(scene);
			}
		}

		/// <summary>Calls OnApplicationFocus and OnApplicationQuit as Unity does when the player quits.</summary>
		public static void Quit()
		{
			foreach (var c in all.ToList()) if (Runs(c)) Call(c, "OnApplicationFocus", false);
			foreach (var c in all.ToList()) if (Runs(c)) Call(c, "OnApplicationQuit");
		}

		internal static void Destroy(Object o) { if (o) destroyQueue.Add(o); }

		internal static void DestroyNow(Object o)
		{
			if (!o) return;
			if (o is Component comp && !(o is Transform))
			{
				if (comp.gameObject.activeInHierarchy && awoken.Contains(comp) && (!(comp is Behaviour b) || b.enabled)) Call(comp, "OnDisable");
				if (awoken.Contains(comp)) Call(comp, "OnDestroy");
				(comp as MonoBehaviour)?.StopAllCoroutines();
				comp.destroyed = true;
				comp.gameObject.components.Remove(comp);
				return;
			}
			var g = GameObjectOf(o);
			if (g.destroyed) return;
			if (g.activeInHierarchy) ActivationChanged(g, false);
			foreach (var x in Subtree(g).ToList())
			{
				foreach (var c in x.components.Where(c => awoken.Contains(c)).ToList()) Call(c, "OnDestroy");
				foreach (var c in x.components) c.destroyed = true;
				x.destroyed = true;
			}
			if (g.transform.parent != null) g.transform.parent.children.Remove(g.transform);
			roots.Remove(g);
		}

		internal static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			var source = GameObjectOf(original);
			var map = new Dictionary<Object, Object>();
			bool wasBuilding = building;
			building = true;
			var copy = CopyTree(source, map);
			copy.name = source.name + "(Clone)";
			foreach (var pair in map) if (pair.Value is Component c && !(c is Transform)) Remap(c, map);
			if (parent != null) copy.transform.SetParent(parent, false);
			building = wasBuilding;
			if (!building)
				foreach (var c in Subtree(copy).SelectMany(x => x.components).ToList())
					if (c.gameObject.activeInHierarchy && !awoken.Contains(c)) Wake(c);
			return (T)map[original];
		}

		static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(source.name) { tag = source.tag, activeSelf_ = source.activeSelf_ };
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localScale = source.transform.localScale;
			copy.transform.localRotation = source.transform.localRotation;
			if (source.transform is RectTransform rt)
			{
				var crt = new RectTransform { gameObject = copy, anchoredPosition = rt.anchoredPosition };
				copy.components[0] = crt;
				all[all.IndexOf(copy.transform)] = crt;
				typeof(GameObject).GetField("transform").SetValue(copy, crt);
				map[source.transform] = crt;
			}
			foreach (var c in source.components.Where(c => !(c is Transform)))
			{
				// MemberwiseClone copies every field, private and non-serialized ones too, and the
				// copy shares lists and other reference-typed values with the original; Unity's
				// Instantiate copies only serialized fields and gives the copy its own lists and
				// arrays.
				var cc = (Component)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, null);
				cc.gameObject = copy;
				(cc as MonoBehaviour)?.coroutines.Clear();
				foreach (var f in Fields(cc.GetType()).Where(f => f.FieldType == typeof(List<Coroutine>))) f.SetValue(cc, new List<Coroutine>());
				copy.components.Add(cc);
				all.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in source.transform)
				CopyTree(child.gameObject, map).transform.SetParent(copy.transform, false);
			return copy;
		}

		static IEnumerable<FieldInfo> Fields(Type t)
		{
			for (; t != null && t != typeof(Object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					yield return f;
		}

		// Points the copy's references to objects of the copied hierarchy at their copies.
		static void Remap(Component c, Dictionary<Object, Object> map)
		{
			// Only fields holding an Object directly, or an array of Objects, are pointed at the
			// copies; a List of Objects keeps referring to the originals in this stub, while Unity
			// remaps serialized lists too.
			foreach (var f in Fields(c.GetType()))
			{
				var value = f.GetValue(c);
				if (value is Object o && map.TryGetValue(o, out var mapped)) f.SetValue(c, mapped);
				else if (value is Array arr && typeof(Object).IsAssignableFrom(arr.GetType().GetElementType()))
				{
					var copy = (Array)arr.Clone();
					for (int i = 0; i < copy.Length; i++)
						if (copy.GetValue(i) is Object e && map.TryGetValue(e, out var m)) copy.SetValue(m, i);
					f.SetValue(c, copy);
				}
			}
		}
	}
}
