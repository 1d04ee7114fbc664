// Stand-in for Unity's MonoBehaviour (UnityEngine): coroutines and messages, for running the game outside Unity.
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_awoken, m_started, m_onEnabled;

		// The first step runs at once; an inactive object cannot start one (as in Unity).
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!m_go.activeInHierarchy || m_go.m_prefab)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { routine = routine, owner = this };
			Engine.coroutines.Add(co);
			Engine.Step(co);
			return co;
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine co in Engine.coroutines.ToArray())
				if (co.owner == this && co.routine == routine) Engine.Stop(co);
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine co in Engine.coroutines.ToArray())
				if (co.owner == this) Engine.Stop(co);
		}
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal bool done, stopped;
		internal object wait;
		internal double until;
		internal int frame;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	// What the runner waits on besides its own yield types (WWW, AsyncOperation).
	internal interface IHostWait { bool keepWaiting { get; } }

	public class AsyncOperation : YieldInstruction, IHostWait
	{
		internal bool m_done;
		public float progress { get { return m_done ? 1f : 0f; } }
		public int priority { get; set; }
		bool IHostWait.keepWaiting { get { return !m_done; } }
	}

	public class ResourceRequest : AsyncOperation
	{
		internal string m_path;
		internal System.Type m_type;
		internal Object m_asset;

		// Reading the asset before the load is done finishes it at once (as in Unity).
		public Object asset { get { Complete(); return m_asset; } }
		internal void Complete()
		{
			if (m_done) return;
			m_asset = Resources.Load(m_path, m_type);
			m_done = true;
		}
	}
}
