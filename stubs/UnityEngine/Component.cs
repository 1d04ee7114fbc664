// Stand-in for Unity's Component and Behaviour (UnityEngine), for running the game outside Unity.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_go;

		public GameObject gameObject { get { return m_go; } }
		/// <summary>
		/// An undefined tag just compares unequal here, while Unity reports an error for a tag that
		/// is not defined.
		/// </summary>
		public bool CompareTag(string t) { return m_go.tag == t; }
		public Transform transform { get { return m_go.transform; } }

		// Unity 4 shortcuts.
		public Collider collider { get { return m_go.collider; } }
		public Renderer renderer { get { return m_go.renderer; } }
		public Camera camera { get { return m_go.GetComponent<Camera>(); } }

		public Component GetComponent(Type type) { return m_go.GetComponent(type); }
		public T GetComponent<T>() { return m_go.GetComponent<T>(); }
		public Component[] GetComponents(Type type) { return m_go.GetComponents(type); }
		public T[] GetComponents<T>() { return m_go.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return m_go.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_go.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return m_go.GetComponentInParent<T>(); }

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { m_go.SendMessage(methodName, value, options); }
		public void SendMessage(string methodName, SendMessageOptions options) { m_go.SendMessage(methodName, null, options); }
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value) return;
				m_enabled = value;
				if (this is MonoBehaviour mb) Engine.EnabledChanged(mb);
			}
		}
	}
}
