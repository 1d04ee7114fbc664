// Stand-in for Unity's player loop (UnityEngine): live objects, messages, coroutines, destruction, for running the game outside Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Object> destroyQueue = new List<Object>();
		internal static readonly List<Action> loads = new List<Action>();
		static readonly List<GameObject> pending = new List<GameObject>();
		internal static int buildDepth, prefabDepth, frameCount;
		internal static double time, realtime;
		internal static float deltaTime, timeScale = 1f;

		internal static void Clear()
		{
			foreach (GameObject go in objects.ToArray())
				if (!go.m_destroyed && go.transform.m_parent == null) DestroyNow(go);
			objects.Clear(); behaviours.Clear(); coroutines.Clear(); destroyQueue.Clear(); loads.Clear(); pending.Clear();
			buildDepth = prefabDepth = frameCount = 0;
			time = realtime = 0;
			deltaTime = 0f;
			timeScale = 1f;
		}

		// ---- objects and messages ----

		internal static void Register(GameObject go)
		{
			if (prefabDepth > 0) { go.m_prefab = true; return; }
			objects.Add(go);
			if (buildDepth > 0) { go.m_pending = true; pending.Add(go); }
		}

		// Objects made in a build (scene, Instantiate) get Awake/OnEnable once the whole build is done.
		internal static void BeginBuild() { buildDepth++; }
		internal static void EndBuild()
		{
			if (--buildDepth > 0) return;
			GameObject[] built = pending.ToArray();
			pending.Clear();
			foreach (GameObject go in built) go.m_pending = false;
			foreach (GameObject go in built)
				if (!go.m_destroyed && go.activeInHierarchy) WakeObject(go);
		}

		internal static void ComponentAdded(Component c)
		{
			var mb = c as MonoBehaviour;
			if (mb == null || c.m_go.m_prefab) return;
			behaviours.Add(mb);
			if (!c.m_go.m_pending && c.m_go.activeInHierarchy) Wake(mb);
		}

		static void WakeObject(GameObject go)
		{
			foreach (Component c in go.m_components.ToArray())
			{
				if (go.m_destroyed || !go.activeInHierarchy) return;
				if (c is MonoBehaviour mb && !mb.m_destroyed) Wake(mb);
			}
		}

		static void Wake(MonoBehaviour mb)
		{
			if (!mb.m_awoken) { mb.m_awoken = true; Call(mb, "Awake"); }
			if (mb.m_enabled && !mb.m_onEnabled && !mb.m_destroyed && mb.m_go.activeInHierarchy)
			{
				mb.m_onEnabled = true;
				Call(mb, "OnEnable");
			}
		}

		static void Disable(MonoBehaviour mb)
		{
			if (!mb.m_onEnabled) return;
			mb.m_onEnabled = false;
			Call(mb, "OnDisable");
		}

		internal static void EnabledChanged(MonoBehaviour mb)
		{
			GameObject go = mb.m_go;
			if (go == null || go.m_prefab || go.m_pending || go.m_destroyed || !go.activeInHierarchy) return;
			if (mb.m_enabled) Wake(mb); else Disable(mb);
		}

		// After SetActive or a new parent: messages for the objects whose activeInHierarchy changed.
		internal static void ActiveChanged(GameObject go, bool was)
		{
			if (go.m_prefab || go.m_pending || go.m_destroyed || was == go.activeInHierarchy) return;
			var list = new List<GameObject>();
			Subtree(go, list);
			foreach (GameObject g in list)
			{
				if (g.m_pending) continue;
				if (!was) { if (g.activeInHierarchy) WakeObject(g); continue; }
				foreach (Component c in g.m_components.ToArray())
					if (c is MonoBehaviour mb) { Disable(mb); StopAll(mb); }
			}
		}

		internal static void Subtree(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (Transform t in go.transform.m_children.ToArray()) Subtree(t.m_go, list);
		}

		static readonly Dictionary<(Type, string), MethodInfo[]> methods = new Dictionary<(Type, string), MethodInfo[]>();
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// The methods of that name of a script type and its script base types, most derived first.
		static MethodInfo[] Methods(Type type, string name)
		{
			if (methods.TryGetValue((type, name), out MethodInfo[] found)) return found;
			var list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(All))
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) list.Add(m);
			return methods[(type, name)] = list.ToArray();
		}

		internal static object Call(MonoBehaviour mb, string name)
		{
			foreach (MethodInfo m in Methods(mb.GetType(), name))
				if (m.GetParameters().Length == 0) return Invoke(mb, m, null);
			return null;
		}

		static object Invoke(object target, MethodInfo m, object[] args)
		{
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
		}

		// SendMessage: a method taking the value if one is given and fits, else one without parameters.
		internal static bool Send(GameObject go, string name, object value)
		{
			if (!go.activeInHierarchy) return false;
			bool any = false;
			foreach (Component c in go.m_components.ToArray())
			{
				if (!(c is MonoBehaviour mb) || mb.m_destroyed) continue;
				MethodInfo with = null, without = null;
				foreach (MethodInfo m in Methods(mb.GetType(), name))
				{
					ParameterInfo[] p = m.GetParameters();
					if (p.Length == 0) without = without ?? m;
					else if (value == null ? !p[0].ParameterType.IsValueType : p[0].ParameterType.IsInstanceOfType(value)) with = with ?? m;
				}
				MethodInfo call = value != null ? with ?? without : without ?? with;
				if (call == null) continue;
				any = true;
				Invoke(mb, call, call.GetParameters().Length == 0 ? null : new[] { value });
			}
			return any;
		}

		// OnApplicationPause / OnApplicationQuit: to every active object.
		internal static void SendAll(string name, object value)
		{
			foreach (GameObject go in objects.ToArray())
				if (!go.m_destroyed) Send(go, name, value);
		}

		// ---- destruction ----

		internal static void ProcessDestroys()
		{
			while (destroyQueue.Count > 0)
			{
				Object[] due = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (Object o in due) DestroyNow(o);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (Object.IsNull(obj)) return;
			if (obj is GameObject go)
			{
				var list = new List<GameObject>();
				Subtree(go, list);
				bool live = !go.m_prefab;
				if (live)
					foreach (GameObject g in list)
						foreach (Component c in g.m_components.ToArray())
							if (c is MonoBehaviour mb) Disable(mb);
				if (live)
					foreach (GameObject g in list)
						foreach (Component c in g.m_components.ToArray())
							if (c is MonoBehaviour mb && mb.m_awoken && !mb.m_destroyed) Call(mb, "OnDestroy");
				foreach (GameObject g in list)
				{
					foreach (Component c in g.m_components)
					{
						c.m_destroyed = true;
						if (c is MonoBehaviour mb) StopAll(mb);
					}
					g.m_destroyed = true;
				}
				Transform parent = go.transform.m_parent;
				if (parent != null) parent.m_children.Remove(go.transform);
				objects.RemoveAll(g => g.m_destroyed);
				behaviours.RemoveAll(b => b.m_destroyed);
			}
			else if (obj is Transform)
				Debug.LogError("Can't destroy Transform component of '" + obj.name + "'.");
			else if (obj is Component comp)
			{
				if (comp is MonoBehaviour mb)
				{
					Disable(mb);
					if (mb.m_awoken) Call(mb, "OnDestroy");
					StopAll(mb);
					behaviours.Remove(mb);
				}
				comp.m_go.m_components.Remove(comp);
				comp.m_destroyed = true;
			}
			else obj.m_destroyed = true;
		}

		// ---- coroutines ----

		internal static void Step(Coroutine co)
		{
			bool more;
			try { more = co.routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); more = false; }
			if (co.stopped) return;
			co.frame = frameCount;
			if (more)
			{
				co.wait = co.routine.Current;
				if (co.wait is WaitForSeconds w) co.until = time + w.m_Seconds;
				return;
			}
			co.done = true;
			coroutines.Remove(co);
			// A coroutine waiting on this one goes on at once.
			foreach (Coroutine c in coroutines.ToArray())
				if (c.wait == co && !c.stopped) Step(c);
		}

		internal static void Stop(Coroutine co) { co.stopped = true; coroutines.Remove(co); }
		static void StopAll(MonoBehaviour mb)
		{
			foreach (Coroutine co in coroutines.ToArray()) if (co.owner == mb) Stop(co);
		}

		static bool Ready(Coroutine co, bool endOfFrame)
		{
			if (co.done || co.stopped) return false;
			if (co.wait is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame || co.frame >= frameCount) return false;
			if (co.wait is WaitForSeconds) return time >= co.until - 1e-6;
			if (co.wait is Coroutine c) return c.done || c.stopped;
			if (co.wait is IHostWait h) return !h.keepWaiting;
			return true;
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToArray())
				if (Ready(co, endOfFrame)) Step(co);
		}

		// ---- one frame: Start, Update, coroutines, LateUpdate, destroys, loads, end-of-frame coroutines ----

		internal static void Frame()
		{
			frameCount++;
			// Time here is simulated rather than measured. Each frame advances by
			// 1/targetFrameRate seconds, or 1/30 ≈ 0.0333 s when no rate is set. That step is
			// scaled by timeScale for time and left unscaled for realtime. Unity instead measures
			// the real time between frames, so its deltaTime varies from frame to frame.
			float step = 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30);
			deltaTime = step * timeScale;
			time += deltaTime;
			realtime += step;
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (!mb.m_started && mb.m_onEnabled && !mb.m_destroyed)
				{
					mb.m_started = true;
					if (Call(mb, "Start") is IEnumerator e) mb.StartCoroutine(e);
				}
			Each("Update");
			RunCoroutines(false);
			Each("LateUpdate");
			ProcessDestroys();
			// Every Resources.LoadAsync request finishes here, in the same frame it was made and
			// after LateUpdate. In Unity the load runs in the background and can finish frames
			// later.
			Action[] todo = loads.ToArray();
			loads.Clear();
			foreach (Action a in todo) a();
			RunCoroutines(true);
			ProcessDestroys();
		}

		static void Each(string message)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.m_started && mb.m_onEnabled && !mb.m_destroyed) Call(mb, message);
		}

		// ---- Instantiate ----

		internal static Object CloneHierarchy(Object original)
		{
			GameObject root = original as GameObject ?? ((Component)original).m_go;
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			BeginBuild();
			try
			{
				GameObject copy = CopyTree(root, null, map);
				copy.m_name = root.m_name + "(Clone)";
				copy.transform.m_pos = root.transform.position;
				copy.transform.m_rot = root.transform.rotation;
				foreach (var pair in map)
					if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
				return map[original];
			}
			finally { EndBuild(); }
		}

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.m_name) { tag = src.tag, layer = src.layer, m_activeSelf = src.m_activeSelf };
			Transform t = go.transform, st = src.transform;
			map[src] = go;
			map[st] = t;
			t.m_pos = st.m_pos; t.m_rot = st.m_rot; t.m_scale = st.m_scale;
			if (parent != null) { t.m_parent = parent; parent.m_children.Add(t); }
			foreach (Component c in src.m_components)
			{
				if (c is Transform) continue;
				var nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.m_go = go;
				if (c is Behaviour b) ((Behaviour)nc).m_enabled = b.m_enabled;
				go.m_components.Add(nc);
				map[c] = nc;
				ComponentAdded(nc);
			}
			foreach (Transform child in st.m_children) CopyTree(child.m_go, t, map);
			return go;
		}

		// Scripts: their serialized fields (public or [SerializeField]) as Unity copies them; engine
		// components: all their fields.
		static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
		{
			bool script = src is MonoBehaviour || !(src is Component);
			for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(All))
				{
					if (f.IsStatic || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute))) continue;
					bool serial = Serializable(f.FieldType);
					if (script && (!serial || !(f.IsPublic || f.IsDefined(typeof(SerializeField))))) continue;
					object v = f.GetValue(src);
					f.SetValue(dst, serial ? Copy(v, map, depth) : v);
				}
		}

		static bool Serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			if (t.IsValueType && t.Namespace == "UnityEngine") return true;
			return !t.IsAbstract && !t.IsGenericType && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t);
		}

		static object Copy(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out Object c) ? c : o;
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || (t.IsValueType && t.Namespace == "UnityEngine")) return v;
			if (v is Array a)
			{
				Array na = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), map, depth), i);
				return na;
			}
			if (v is IList list && t.IsGenericType)
			{
				var nl = (IList)Activator.CreateInstance(t);
				foreach (object e in list) nl.Add(Copy(e, map, depth));
				return nl;
			}
			// Plain serializable objects nested inside each other are copied only up to seven
			// levels, and anything deeper becomes null. Unity's serializer allows ten levels.
			if (depth >= 7) return null;
			object n = t.GetConstructor(All & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
			CopyFields(v, n, map, depth + 1);
			return n;
		}
	}
}
