// Stand-in for Unity's coroutine types (YieldInstruction, Coroutine, WaitForSeconds, WaitForEndOfFrame) and their scheduler.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string method;
		internal bool done;
		internal bool stopped;
		internal int waitKind;
		internal int waitFrame;
		internal float waitUntil;
		internal object waitOn;
		internal readonly List<Coroutine> waiters = new List<Coroutine>();

		internal Coroutine()
		{
		}
	}

	internal static class Coroutines
	{
		const int Frame = 0, Seconds = 1, EndOfFrame = 2, Child = 3, Poll = 4;
		static readonly List<Coroutine> s_running = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string method)
		{
			if (routine == null)
				return null;
			if (owner == null || owner.m_gameObject == null || !owner.m_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + (owner != null ? owner.name : "null") + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine();
			c.owner = owner;
			c.routine = routine;
			c.method = method;
			s_running.Add(c);
			Resume(c);
			return c;
		}

		internal static Coroutine Start(MonoBehaviour owner, string methodName, object value, bool hasValue)
		{
			for (Type t = owner.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != methodName || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
						continue;
					int n = m.GetParameters().Length;
					if (n > 1 || (n == 1) != hasValue)
						continue;
					IEnumerator routine;
					try
					{
						routine = (IEnumerator)m.Invoke(owner, n == 1 ? new object[] { value } : null);
					}
					catch (TargetInvocationException e)
					{
						Debug.LogException(e.InnerException ?? e);
						return null;
					}
					return Start(owner, routine, methodName);
				}
			Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
			return null;
		}

		static void Resume(Coroutine c)
		{
			while (true)
			{
				bool more;
				try
				{
					more = c.routine.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					more = false;
				}
				if (c.stopped)
					return;
				if (!more)
				{
					Finish(c);
					return;
				}
				object current = c.routine.Current;
				c.waitFrame = Time.frameCount;
				c.waitOn = null;
				if (current is WaitForSeconds)
				{
					c.waitKind = Seconds;
					c.waitUntil = Time.time + ((WaitForSeconds)current).m_Seconds;
				}
				else if (current is WaitForEndOfFrame)
					c.waitKind = EndOfFrame;
				else if (current is Coroutine || current is IEnumerator)
				{
					Coroutine child = current as Coroutine ?? Start(c.owner, (IEnumerator)current, null);
					if (child == null || child.done)
						c.waitKind = Frame;
					else
					{
						c.waitKind = Child;
						child.waiters.Add(c);
					}
				}
				else if (current is WWW || current is AsyncOperation)
				{
					c.waitKind = Poll;
					c.waitOn = current;
				}
				else
					c.waitKind = Frame;
				return;
			}
		}

		static void Finish(Coroutine c)
		{
			c.done = true;
			s_running.Remove(c);
			foreach (Coroutine w in c.waiters.ToArray())
				if (!w.stopped && !w.done && w.waitKind == Child && !w.owner.m_destroyed)
					Resume(w);
			c.waiters.Clear();
		}

		static bool Ready(Coroutine c, bool endOfFrame)
		{
			if (c.waitKind == EndOfFrame)
				return endOfFrame;
			if (endOfFrame || c.waitFrame >= Time.frameCount)
				return false;
			switch (c.waitKind)
			{
				case Frame: return true;
				case Seconds: return Time.time >= c.waitUntil;
				case Poll:
					WWW www = c.waitOn as WWW;
					return www != null ? www.isDone : ((AsyncOperation)c.waitOn).isDone;
				default: return false;
			}
		}

		internal static void RunPhase(bool endOfFrame)
		{
			foreach (Coroutine c in s_running.ToArray())
			{
				if (c.stopped || c.done || !Ready(c, endOfFrame))
					continue;
				if (c.owner.m_destroyed)
				{
					c.stopped = true;
					s_running.Remove(c);
					continue;
				}
				Resume(c);
			}
		}

		internal static void Stop(MonoBehaviour owner, string method)
		{
			for (int i = s_running.Count - 1; i >= 0; i--)
			{
				Coroutine c = s_running[i];
				if (c.owner == (object)owner && (method == null || c.method == method))
				{
					c.stopped = true;
					s_running.RemoveAt(i);
				}
			}
		}

		internal static void Forget(MonoBehaviour owner)
		{
			Stop(owner, null);
		}

		internal static bool InFlight()
		{
			foreach (Coroutine c in s_running)
				if (c.waitKind == Poll)
					return true;
			return WWW.s_inFlight > 0;
		}

		internal static void Reset()
		{
			foreach (Coroutine c in s_running)
				c.stopped = true;
			s_running.Clear();
		}
	}
}
