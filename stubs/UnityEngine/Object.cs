// Stand-in for Unity's Object (UnityEngine): lifetime, Instantiate, Destroy, Find, for running the game outside Unity.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int nextId;
		internal int m_id = ++nextId;
		internal string m_name = "";
		internal bool m_destroyed;

		public string name
		{
			get { return this is Component c && c.m_go != null ? c.m_go.m_name : m_name; }
			set { if (this is Component c && c.m_go != null) c.m_go.m_name = value; else m_name = value; }
		}

		public override int GetHashCode() { return m_id; }
		public override bool Equals(object other) { return other == null ? IsNull(this) : other is Object o && this == o; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		internal static bool IsNull(Object o) { return (object)o == null || o.m_destroyed; }
		public static bool operator ==(Object x, Object y)
		{
			bool xn = IsNull(x), yn = IsNull(y);
			return xn || yn ? xn && yn : ReferenceEquals(x, y);
		}
		public static bool operator !=(Object x, Object y) { return !(x == y); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		// Destroy: at the end of the frame; DestroyImmediate: at once.
		public static void Destroy(Object obj)
		{
			if (!IsNull(obj)) Engine.destroyQueue.Add(obj);
		}
		public static void DestroyObject(Object obj) { Destroy(obj); }
		public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.m_keep = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static T[] FindObjectsOfType<T>() where T : Object { return (T[])FindObjectsOfType(typeof(T)); }
		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject go in Engine.objects.ToArray())
			{
				if (go.m_destroyed || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.m_components)
					if (type.IsInstanceOfType(c)) found.Add(c);
			}
			Array result = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
			return (Object[])result;
		}

		// Instantiate: a GameObject (or a component's GameObject) is copied with its children and its
		// components' serialized fields; references to objects inside the copied hierarchy point at the copies.
		public static Object Instantiate(Object original)
		{
			if (original is GameObject || original is Component) return Engine.CloneHierarchy(original);
			// Assets with a copy constructor (Material) are copied by it; others field by field.
			Type type = original.GetType();
			ConstructorInfo copier = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { type }, null);
			Object copy = copier != null ? (Object)copier.Invoke(new object[] { original }) : (Object)original.MemberwiseClone();
			copy.m_id = ++nextId;
			copy.m_name = original.m_name + "(Clone)";
			return copy;
		}
	}
}
