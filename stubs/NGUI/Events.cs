// Stand-in for NGUI's events and input (EventDelegate, UICamera, UIButtonColor, UIButton, UIEventTrigger, UIPlaySound, PropertyBinding), for running the game outside Unity.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	[Serializable]
	public class Parameter
	{
		public Object obj;
		public string field;

		public Parameter(Object obj, string field) { this.obj = obj; this.field = field; }

		// Read when the delegate runs: the named field or property of obj, or obj itself.
		public object value
		{
			get
			{
				if (obj == null || string.IsNullOrEmpty(this.field)) return obj;
				for (Type t = obj.GetType(); t != null; t = t.BaseType)
				{
					FieldInfo fi = t.GetField(this.field, Flags | BindingFlags.DeclaredOnly);
					if (fi != null) return fi.GetValue(obj);
					PropertyInfo pi = t.GetProperty(this.field, Flags | BindingFlags.DeclaredOnly);
					if (pi != null) return pi.GetValue(obj, null);
				}
				return null;
			}
		}
	}

	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;
	Callback mCallback;
	public Parameter[] parameters;
	public bool oneShot = false;

	public MonoBehaviour target { get { return mTarget; } set { mTarget = value; mCallback = null; } }

	public EventDelegate() { }
	public EventDelegate(Callback call) { Set(call); }
	public EventDelegate(MonoBehaviour target, string methodName) { Set(target, methodName); }

	// A callback whose script was destroyed is not called, as in NGUI.
	bool isValid
	{
		get
		{
			if (mCallback != null) return !(mCallback.Target is Object o && o == null);
			return mTarget != null && !string.IsNullOrEmpty(mMethodName);
		}
	}

	public void Set(Callback call)
	{
		mCallback = call;
		mTarget = call != null ? call.Target as MonoBehaviour : null;
		mMethodName = call != null ? call.Method.Name : null;
		parameters = null;
	}

	public void Set(MonoBehaviour target, string methodName)
	{
		mCallback = null;
		mTarget = target;
		mMethodName = methodName;
		parameters = null;
	}

	// Calls the target method by name; parameters are read now, and any further method parameters get their defaults.
	public bool Execute()
	{
		if (!isValid) return false;
		if (mCallback != null) { mCallback(); return true; }
		int given = parameters != null ? parameters.Length : 0;
		MethodInfo method = null;
		for (Type t = mTarget.GetType(); t != null && method == null; t = t.BaseType)
			foreach (MethodInfo m in t.GetMethods(Flags | BindingFlags.DeclaredOnly))
				if (m.Name == mMethodName && m.GetParameters().Length >= given && (method == null || m.GetParameters().Length < method.GetParameters().Length))
					method = m;
		if (method == null)
		{
			Debug.LogError("Could not find method '" + mMethodName + "' on " + mTarget.GetType());
			return false;
		}
		ParameterInfo[] pis = method.GetParameters();
		object[] args = new object[pis.Length];
		for (int i = 0; i < pis.Length; i++)
		{
			if (i < given) args[i] = parameters[i].value;
			else if (pis[i].HasDefaultValue && pis[i].DefaultValue != null) args[i] = pis[i].DefaultValue;
			else args[i] = pis[i].ParameterType.IsValueType ? Activator.CreateInstance(pis[i].ParameterType) : null;
		}
		method.Invoke(mTarget, BindingFlags.DoNotWrapExceptions, null, args, null);
		return true;
	}

	bool Matches(Callback call)
	{
		if (mCallback != null) return mCallback == call;
		return call != null && mTarget == (call.Target as MonoBehaviour) && mMethodName == call.Method.Name;
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; )
		{
			EventDelegate del = list[i];
			if (del != null)
			{
				del.Execute();
				if (i >= list.Count) break;
				if (list[i] != del) continue;
				if (del.oneShot) { list.RemoveAt(i); continue; }
			}
			++i;
		}
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
	{
		foreach (EventDelegate d in list) if (d != null && d.Matches(callback)) return d;
		EventDelegate ed = new EventDelegate(callback);
		ed.oneShot = oneShot;
		list.Add(ed);
		return ed;
	}

	public static bool Remove(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; i++)
			if (list[i] != null && list[i].Matches(callback)) { list.RemoveAt(i); return true; }
		return false;
	}
}

public class UICamera : MonoBehaviour
{
	static bool mNotifying = false;

	// How a tap reaches an object, as NGUI delivers it: a message to the object when it is active.
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (mNotifying || go == null || !go.activeInHierarchy) return;
		mNotifying = true;
		try { go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver); }
		finally { mNotifying = false; }
	}
}

/// <summary>
/// Only the Normal and Pressed states exist here, and no widget colour is tweened; NGUI's
/// UIButtonColor also has Hover and Disabled states and fades the target widget's colour on each
/// change.
/// </summary>
public class UIButtonColor : MonoBehaviour
{
	public enum State { Normal, Pressed }

	// The maker's additions: raised when the button becomes pressed and when it stops being pressed.
	public delegate void myAction();
	public event myAction OnSetStatePressed;
	public event myAction OnUnsetStatePressed;

	protected State mState = State.Normal;

	public bool isEnabled
	{
		get
		{
			if (!enabled) return false;
			Collider col = GetComponent<Collider>();
			return col == null || col.enabled;
		}
	}

	protected void SetState(State s)
	{
		if (mState == s) return;
		State before = mState;
		mState = s;
		if (s == State.Pressed && OnSetStatePressed != null) OnSetStatePressed();
		else if (before == State.Pressed && OnUnsetStatePressed != null) OnUnsetStatePressed();
	}

	protected void OnPress(bool isPressed)
	{
		if (isEnabled) SetState(isPressed ? State.Pressed : State.Normal);
	}
}

public class UIButton : UIButtonColor
{
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	protected void OnClick()
	{
		if (current == null && isEnabled)
		{
			current = this;
			try { EventDelegate.Execute(onClick); }
			finally { current = null; }
		}
	}
}

public class UIEventTrigger : MonoBehaviour
{
	public static UIEventTrigger current;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	protected void OnClick()
	{
		if (current != null) return;
		current = this;
		try { EventDelegate.Execute(onClick); }
		finally { current = null; }
	}
}

public class UIPlaySound : MonoBehaviour
{
	public AudioClip audioClip;
	public float volume = 1f;

	/// <summary>
	/// Plays on every click at the set volume; NGUI's UIPlaySound also lets you choose its trigger
	/// (hover, press, release and others) and passes a pitch.
	/// </summary>
	protected void OnClick()
	{
		if (enabled) NGUITools.PlaySound(audioClip, volume);
	}
}

[Serializable]
public class PropertyReference
{
	public Component target;
	public string name;

	const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	public object Get()
	{
		if (target == null || string.IsNullOrEmpty(name)) return null;
		FieldInfo fi = target.GetType().GetField(name, Flags);
		if (fi != null) return fi.GetValue(target);
		PropertyInfo pi = target.GetType().GetProperty(name, Flags);
		return pi != null ? pi.GetValue(target, null) : null;
	}

	/// <summary>
	/// The value is stored as given, so a value of another type makes reflection throw
	/// ArgumentException; NGUI's PropertyReference first tries to convert it to the member's type.
	/// </summary>
	public void Set(object value)
	{
		if (target == null || string.IsNullOrEmpty(name)) return;
		FieldInfo fi = target.GetType().GetField(name, Flags);
		if (fi != null) { fi.SetValue(target, value); return; }
		PropertyInfo pi = target.GetType().GetProperty(name, Flags);
		if (pi != null && pi.CanWrite) pi.SetValue(target, value, null);
	}
}

/// <summary>
/// Copies only when UpdateTarget is called; NGUI's PropertyBinding also copies by itself each frame
/// (in Update by default) and can copy in either direction.
/// </summary>
public class PropertyBinding : MonoBehaviour
{
	public PropertyReference source;
	public PropertyReference target;

	// Copies the source's value into the target.
	public void UpdateTarget()
	{
		if (source != null && target != null) target.Set(source.Get());
	}
}
