// Stand-in for Unity's GameObject (UnityEngine), for running the game outside Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true, m_keep, m_prefab, m_pending;
		readonly Transform m_transform;

		/// <summary>
		/// Any string is accepted as a tag here, and FindGameObjectWithTag with a tag no object
		/// carries simply returns null. Unity throws a UnityException for a tag that is not defined
		/// in its tag manager, both when it is assigned and when it is looked up.
		/// </summary>
		public string tag = "Untagged";
		/// <summary>
		/// Any int is accepted as a layer here, whereas Unity only allows layers 0 to 31.
		/// </summary>
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			m_name = name;
			m_transform = new Transform();
			m_transform.m_go = this;
			m_components.Add(m_transform);
			Engine.Register(this);
		}

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return m_activeSelf; } }
		public bool activeInHierarchy
		{
			get { return m_activeSelf && (m_transform.m_parent == null || m_transform.m_parent.m_go.activeInHierarchy); }
		}
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		public void SetActive(bool value)
		{
			if (m_activeSelf == value) return;
			bool was = activeInHierarchy;
			m_activeSelf = value;
			Engine.ActiveChanged(this, was);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
			var c = (Component)Activator.CreateInstance(type, true);
			c.m_go = this;
			m_components.Add(c);
			Engine.ComponentAdded(c);
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component[] GetComponents(Type type) { return Collect<Component>(type, false, false, false); }
		public T[] GetComponents<T>() { return Collect<T>(typeof(T), false, false, false); }

		// In children and in parents: depth first from this object; only active objects unless includeInactive.
		public Component GetComponentInChildren(Type type)
		{
			Component[] all = Collect<Component>(type, true, false, true);
			return all.Length > 0 ? all[0] : null;
		}
		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return Collect<T>(typeof(T), true, includeInactive, false); }
		public T GetComponentInParent<T>()
		{
			for (Transform t = m_transform; t != null; t = t.m_parent)
				if (t.m_go.activeInHierarchy)
				{
					Component c = t.m_go.GetComponent(typeof(T));
					if (c != null) return (T)(object)c;
				}
			return default(T);
		}

		T[] Collect<T>(Type type, bool children, bool includeInactive, bool firstOnly)
		{
			var found = new List<T>();
			Walk(this, type, children, includeInactive, firstOnly, found);
			return found.ToArray();
		}
		static void Walk<T>(GameObject go, Type type, bool children, bool includeInactive, bool firstOnly, List<T> found)
		{
			if (children && !includeInactive && !go.activeInHierarchy) return;
			foreach (Component c in go.m_components)
				if (type.IsInstanceOfType(c)) { found.Add((T)(object)c); if (firstOnly) return; }
			if (children)
				foreach (Transform t in go.m_transform.m_children.ToArray())
				{
					Walk(t.m_go, type, true, includeInactive, firstOnly, found);
					if (firstOnly && found.Count > 0) return;
				}
		}

		// Messages by method name, any visibility, to the MonoBehaviours of this object (or its subtree).
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			if (!Engine.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver && activeInHierarchy)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		// Find among active objects, by name or by path ("A/B", "/Root/B").
		public static GameObject Find(string name)
		{
			string[] parts = name.Trim('/').Split('/');
			foreach (GameObject go in Engine.objects)
			{
				if (go.m_destroyed || !go.activeInHierarchy) continue;
				Transform t = go.m_transform;
				int i = parts.Length - 1;
				while (i >= 0 && t != null && t.m_go.m_name == parts[i]) { t = t.m_parent; i--; }
				if (i < 0 && (!name.StartsWith("/") || t == null)) return go;
			}
			return null;
		}
		public static GameObject FindGameObjectWithTag(string tag)
		{
			return Engine.objects.Find(go => !go.m_destroyed && go.activeInHierarchy && go.tag == tag);
		}
	}

	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
}
