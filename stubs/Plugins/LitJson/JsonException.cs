// Stand-in for LitJson's JsonException: thrown when JSON cannot be read or mapped.
using System;

namespace LitJson
{
	public class JsonException : Exception
	{
		public JsonException(string message) : base(message)
		{
		}

		public JsonException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
