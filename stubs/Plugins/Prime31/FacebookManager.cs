// Stand-in for Prime31's FacebookManager: the Facebook plug-in's events, raised by the FacebookAndroid stand-in on a later frame, as the native plug-in answers.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public class FacebookManager : MonoBehaviour
	{
		public static event Action sessionOpenedEvent;
		public static event Action<P31Error> loginFailedEvent;
		public static event Action<string> dialogCompletedWithUrlEvent;
		public static event Action<P31Error> dialogFailedEvent;
		public static event Action reauthorizationSucceededEvent;
		public static event Action<P31Error> reauthorizationFailedEvent;

		static FacebookManager instance;
		static readonly List<Action> answers = new List<Action>();

		// The plug-in's answers run in this object's next Update; the listeners are those of that moment.
		internal static void Later(Action answer)
		{
			if (instance == null)
			{
				// a reset engine: answers still waiting were meant for the game that is gone
				answers.Clear();
				GameObject go = new GameObject("FacebookManager");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<FacebookManager>();
			}
			answers.Add(answer);
		}

		void Update()
		{
			Action[] due = answers.ToArray();
			answers.Clear();
			foreach (Action answer in due)
			{
				try
				{
					answer();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

		internal static void RaiseSessionOpened()
		{
			if (sessionOpenedEvent != null)
				sessionOpenedEvent();
		}

		internal static void RaiseLoginFailed(P31Error error)
		{
			if (loginFailedEvent != null)
				loginFailedEvent(error);
		}

		internal static void RaiseDialogCompleted(string url)
		{
			if (dialogCompletedWithUrlEvent != null)
				dialogCompletedWithUrlEvent(url);
		}

		internal static void RaiseDialogFailed(P31Error error)
		{
			if (dialogFailedEvent != null)
				dialogFailedEvent(error);
		}

		internal static void RaiseReauthorization(P31Error error)
		{
			if (error == null && reauthorizationSucceededEvent != null)
				reauthorizationSucceededEvent();
			else if (error != null && reauthorizationFailedEvent != null)
				reauthorizationFailedEvent(error);
		}
	}
}
