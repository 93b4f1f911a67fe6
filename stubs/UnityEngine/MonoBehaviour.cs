// Stand-in for Unity's MonoBehaviour: script lifecycle flags and coroutines.
using System;
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_awoken;
		internal bool m_started;
		internal bool m_enabledCalled;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Coroutines.Start(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return Coroutines.Start(this, methodName, null, false);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			return Coroutines.Start(this, methodName, value, true);
		}

		public void StopCoroutine(string methodName)
		{
			Coroutines.Stop(this, methodName);
		}

		public void StopAllCoroutines()
		{
			Coroutines.Stop(this, null);
		}
	}
}
