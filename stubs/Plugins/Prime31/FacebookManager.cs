// Stand-in for Prime31's FacebookManager: the Facebook plug-in's events, raised by the FacebookAndroid stand-in.
using System;

namespace Prime31
{
	public static class FacebookManager
	{
		public static event Action sessionOpenedEvent;
		public static event Action<P31Error> loginFailedEvent;
		public static event Action<string> dialogCompletedWithUrlEvent;
		public static event Action<P31Error> dialogFailedEvent;
		public static event Action reauthorizationSucceededEvent;
		public static event Action<P31Error> reauthorizationFailedEvent;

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
