// Stand-in for the Unity engine (UnityEngine): objects, game objects, components and transforms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		string objectName = "";
		internal bool destroyed;
		public virtual string name { get => objectName; set => objectName = value; }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
		public override bool Equals(object o) => ReferenceEquals(this, o);
		public override int GetHashCode() => base.GetHashCode();

		public static T Instantiate<T>(T original) where T : Object => Engine.Instantiate(original, null);
		/// <summary>
		/// This stub ignores the rotation, whereas Unity sets the copy's rotation as well as its
		/// position.
		/// </summary>
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			T copy = Engine.Instantiate(original, null);
			Engine.GameObjectOf(copy).transform.position = position;
			return copy;
		}
		/// <summary>
		/// The rotation is ignored here too, unlike Unity.
		/// </summary>
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			T copy = Engine.Instantiate(original, parent);
			Engine.GameObjectOf(copy).transform.position = position;
			return copy;
		}
		public static void Destroy(Object obj) => Engine.Destroy(obj);
		public static void DontDestroyOnLoad(Object obj) => Engine.GameObjectOf(obj).transform.root.gameObject.keep = true;
		public static T FindObjectOfType<T>(bool includeInactive = false) where T : Object => FindObjectsOfType<T>(includeInactive).FirstOrDefault();
		public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object =>
			Engine.LiveComponents().Where(c => includeInactive || c.gameObject.activeInHierarchy).OfType<T>().ToArray();
		public override string ToString() => name;
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelf_ = true, keep;
		public string tag = "Untagged";
		public readonly Transform transform;

		public GameObject(string name, params Type[] types)
		{
			this.name = name;
			transform = typeof(RectTransform).IsAssignableFrom(types.FirstOrDefault()) ? new RectTransform() : new Transform();
			Attach(transform);
			Engine.roots.Add(this);
			foreach (var type in types.Where(t => !typeof(Transform).IsAssignableFrom(t)))
				AddComponent(type);
		}

		public GameObject gameObject => this;
		public bool activeSelf => activeSelf_;
		public bool activeInHierarchy => !destroyed && activeSelf_ && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		public bool CompareTag(string t) => tag == t;

		public void SetActive(bool value)
		{
			if (value == activeSelf_) return;
			bool was = activeInHierarchy;
			activeSelf_ = value;
			if (was != activeInHierarchy) Engine.ActivationChanged(this, !was);
		}

		void Attach(Component c) { c.gameObject = this; components.Add(c); Engine.all.Add(c); }
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			Engine.Added(c);
			return c;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public Component GetComponent(Type t) => components.FirstOrDefault(t.IsInstanceOfType);
		public T[] GetComponents<T>() => components.OfType<T>().ToArray();
		// As Unity: the object itself counts even when inactive; below it, objects that are inactive themselves, or under one, do not.
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
			Engine.Subtree(this).Where(g => includeInactive || ActiveBelowThis(g)).SelectMany(g => g.components.OfType<T>()).ToArray();
		bool ActiveBelowThis(GameObject g) => g == this || g.activeSelf_ && ActiveBelowThis(g.transform.parent.gameObject);

		public static GameObject Find(string path)
		{
			path = path.TrimStart('/');
			string first = path.Split('/')[0], rest = path.Contains('/') ? path.Substring(first.Length + 1) : null;
			foreach (var g in Engine.AllGameObjects().Where(g => g.activeInHierarchy && g.name == first))
			{
				var found = rest == null ? g.transform : g.transform.Find(rest);
				if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
			}
			return null;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public string tag { get => gameObject.tag; set => gameObject.tag = value; }
		public bool CompareTag(string t) => gameObject.CompareTag(t);
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T[] GetComponents<T>() => gameObject.GetComponents<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
	}

	public class Behaviour : Component
	{
		bool enabled_ = true;
		public bool enabled
		{
			get => enabled_;
			set
			{
				if (enabled_ == value) return;
				enabled_ = value;
				if (gameObject != null && gameObject.activeInHierarchy && Engine.awoken.Contains(this))
					Engine.Call(this, value ? "OnEnable" : "OnDisable");
			}
		}
		public bool isActiveAndEnabled => enabled_ && gameObject.activeInHierarchy;
	}

	public class Transform : Component, IEnumerable
	{
		Transform parent_;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		public Quaternion localRotation = Quaternion.identity;

		public Transform parent { get => parent_; set => SetParent(value); }
		public void SetParent(Transform p, bool worldPositionStays = true)
		{
			Vector3 world = position;
			bool was = gameObject.activeInHierarchy;
			parent_?.children.Remove(this);
			if (parent_ == null) Engine.roots.Remove(gameObject);
			parent_ = p;
			if (p != null) p.children.Add(this); else Engine.roots.Add(gameObject);
			if (worldPositionStays) position = world;
			if (was != gameObject.activeInHierarchy) Engine.ActivationChanged(gameObject, !was);
		}
		public Vector3 position
		{
			// World position here is the sum of the local positions up the chain; Unity also
			// applies each parent's rotation and scale.
			get => parent_ == null ? localPosition : parent_.position + localPosition;
			set => localPosition = parent_ == null ? value : value - parent_.position;
		}
		/// <summary>
		/// World rotation is just the local one in this stub, while Unity composes it with the
		/// parents' rotations.
		/// </summary>
		public Quaternion rotation { get => localRotation; set => localRotation = value; }
		public void Rotate(Vector3 axis, float angle) => localRotation.eulerAngles += axis * angle;
		public Transform root => parent_ == null ? this : parent_.root;
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (var part in path.Split('/'))
				if ((t = t.children.FirstOrDefault(c => c.name == part)) == null) return null;
			return t;
		}
		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
	}

	public class RectTransform : Transform
	{
		public Vector2 anchoredPosition;
	}
}
