// Stand-in for Unity's AndroidJavaObject and AndroidJavaClass: there is no Java VM, so calls log and return defaults.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		readonly string m_className;

		public AndroidJavaObject(string className, params object[] args)
		{
			m_className = className;
		}

		public void Call(string methodName, params object[] args)
		{
			Debug.Log("AndroidJavaObject " + m_className + "." + methodName + " (no Java VM)");
		}

		public T Call<T>(string methodName, params object[] args)
		{
			Call(methodName, args);
			return Default<T>(methodName);
		}

		public T Get<T>(string fieldName)
		{
			return Default<T>(fieldName);
		}

		public T GetStatic<T>(string fieldName)
		{
			return Default<T>(fieldName);
		}

		// Java objects handed back are stand-ins too, so chained calls log instead of failing.
		static T Default<T>(string name)
		{
			return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(name) : default(T);
		}

		public void Dispose()
		{
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}
