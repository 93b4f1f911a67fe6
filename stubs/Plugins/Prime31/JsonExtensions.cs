// Stand-in for Prime31's JsonExtensions: parses a JSON object into a dictionary via Newtonsoft.Json.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Prime31
{
	public static class JsonExtensions
	{
		public static Dictionary<string, object> dictionaryFromJson(this string json)
		{
			try
			{
				return LitJson.JsonMapper.Plain(JToken.Parse(json)) as Dictionary<string, object>;
			}
			catch (Newtonsoft.Json.JsonException)
			{
				return null;
			}
		}
	}
}
