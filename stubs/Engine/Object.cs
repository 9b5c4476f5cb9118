// Stand-in for the Unity engine: objects, components, the transform hierarchy and behaviours.
// Written from what the app's scripts call; it follows Unity's rules for activation, Awake and
// object lifetime, and leaves out rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public class RequireComponent : Attribute
	{
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	public class Object
	{
		string m_Name = "";
		internal bool destroyed;

		public virtual string name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

		// Unity's rule: a destroyed object compares equal to null and is false.
		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return !IsNull(o); }

		/// <summary>
		/// Equals is plain reference identity, so a destroyed object does not equal null here,
		/// unlike Unity's Equals, which follows the same null rule as ==.
		/// </summary>
		public override bool Equals(object other) { return ReferenceEquals(this, other); }

		public override int GetHashCode() { return base.GetHashCode(); }

		public static Object Instantiate(Object original) { return Cloner.Clone(original); }

		public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original); }

		public static void Destroy(Object obj) { EngineHost.ScheduleDestroy(obj); }
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool isAsset;
		bool m_Active = true;

		public GameObject(string name)
		{
			this.name = name;
			isAsset = EngineHost.BuildingAssets > 0;
			Attach(new RectTransform());
		}

		public Transform transform { get { return (Transform)components[0]; } }

		public bool activeSelf { get { return m_Active; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
					if (!t.gameObject.m_Active) return false;
				return true;
			}
		}

		internal bool InScene { get { return !isAsset && !destroyed; } }

		public void SetActive(bool value)
		{
			if (m_Active == value) return;
			List<GameObject> subtree = EngineHost.Subtree(this);
			bool[] before = subtree.Select(g => g.activeInHierarchy).ToArray();
			m_Active = value;
			EngineHost.ActivationChanged(subtree, before);
		}

		internal void SetActiveQuietly(bool value) { m_Active = value; }

		internal Component Attach(Component c)
		{
			c.gameObject = this;
			components.Add(c);
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
			Component c = Attach((Component)Activator.CreateInstance(type, true));
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null && InScene)
			{
				EngineHost.Register(b);
				if (activeInHierarchy && EngineHost.SuppressAwake == 0) EngineHost.Awake(b);
			}
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
				if (c is T && !c.destroyed) return (T)(object)c;
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (type.IsInstanceOfType(c) && !c.destroyed) return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			foreach (GameObject g in EngineHost.Subtree(this))
			{
				if (!g.activeInHierarchy) continue;
				T c = g.GetComponent<T>();
				if (c != null) return c;
			}
			return default(T);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform { get { return gameObject.transform; } }

		public override string name
		{
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }

		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }

		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal readonly List<Transform> children = new List<Transform>();
		[SerializeField] Vector3 m_LocalPosition;
		[SerializeField] Vector3 m_LocalScale = Vector3.one;

		public Transform parent
		{
			get { return m_Parent; }
			set { SetParent(value); }
		}

		public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }

		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }

		// World position: the parents' positions added up (the app uses neither rotation nor
		// scale for placement).
		public Vector3 position
		{
			get { return m_Parent == null ? m_LocalPosition : m_Parent.position + m_LocalPosition; }
			set { m_LocalPosition = m_Parent == null ? value : value - m_Parent.position; }
		}

		public Transform GetChild(int index) { return children[index]; }

		public void SetParent(Transform parent) { SetParent(parent, true); }

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == m_Parent) return;
			List<GameObject> subtree = EngineHost.Subtree(gameObject);
			bool[] before = subtree.Select(g => g.activeInHierarchy).ToArray();
			Vector3 world = position;
			if (m_Parent != null) m_Parent.children.Remove(this);
			m_Parent = parent;
			if (parent != null) parent.children.Add(this);
			if (worldPositionStays) position = world;
			EngineHost.ActivationChanged(subtree, before);
		}

		public void SetAsFirstSibling()
		{
			// A root transform is left where it is, whereas Unity moves a root object to the front
			// of the scene's root order.
			if (m_Parent == null) return;
			m_Parent.children.Remove(this);
			m_Parent.children.Insert(0, this);
		}

		// Unity's old lookup: a direct child by name, or a path of names separated by '/'.
		public Transform FindChild(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				t = t.children.FirstOrDefault(c => c.name == part && !c.destroyed);
				if (t == null) return null;
			}
			return t;
		}

		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
	}

	public struct Rect
	{
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height)
		{
			this.x = x; this.y = y; this.width = width; this.height = height;
		}
	}

	// Every object's transform is a RectTransform here, as under a Canvas. There is no layout
	// engine: the rect is the sizeDelta, and anchoredPosition is the local position's x and y.
	public class RectTransform : Transform
	{
		[SerializeField] Vector2 m_SizeDelta;

		public Vector2 anchoredPosition
		{
			get { return localPosition; }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }

		public Rect rect { get { return new Rect(-m_SizeDelta.x / 2, -m_SizeDelta.y / 2, m_SizeDelta.x, m_SizeDelta.y); } }
	}

	public class Behaviour : Component
	{
		[SerializeField] bool m_Enabled = true;

		/// <summary>
		/// Changing enabled only stores the flag and calls no OnEnable or OnDisable, as Unity
		/// would.
		/// </summary>
		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

		public bool isActiveAndEnabled { get { return m_Enabled && gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		public static void print(object message) { Debug.Log(message); }

		public Coroutine StartCoroutine(IEnumerator routine) { return EngineHost.StartCoroutine(this, routine); }

		public Coroutine StartCoroutine(string methodName)
		{
			var m = GetType().GetMethod(methodName, EngineHost.AnyInstance, null, Type.EmptyTypes, null);
			return EngineHost.StartCoroutine(this, (IEnumerator)m.Invoke(this, null));
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			EngineHost.AddInvoke(this, methodName, time, repeatRate);
		}

		public void CancelInvoke() { EngineHost.CancelInvokes(this); }
	}
}
