// Stand-in for the CometD .NET client's dictionary-backed Bayeux message, with JSON read and written by Newtonsoft.Json.
using System.Collections.Generic;
using System.IO;
using Cometd.Bayeux;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cometd.Common
{
	public class DictionaryMessage : Dictionary<string, object>, IMutableMessage
	{
		public DictionaryMessage()
		{
		}

		public DictionaryMessage(IDictionary<string, object> values) : base(values)
		{
		}

		object Get(string key)
		{
			object v;
			return TryGetValue(key, out v) ? v : null;
		}

		public string JSON { get { return JsonConvert.SerializeObject(this); } }

		public bool Successful
		{
			get { object v = Get("successful"); return v is bool && (bool)v; }
			set { this["successful"] = value; }
		}

		public object Data { get { return Get("data"); } }

		public IDictionary<string, object> DataAsDictionary
		{
			get { return Get("data") as IDictionary<string, object> ?? new Dictionary<string, object>(); }
		}

		public string Channel { get { return Get("channel") as string; } }
		public string Id { get { return Get("id") == null ? null : Get("id").ToString(); } }
		public string ClientId { get { return Get("clientId") as string; } }
		public IDictionary<string, object> Ext { get { return getExt(false); } }

		public IDictionary<string, object> getExt(bool create)
		{
			IDictionary<string, object> ext = Get("ext") as IDictionary<string, object>;
			if(ext == null && create)
			{
				ext = new Dictionary<string, object>();
				this["ext"] = ext;
			}
			return ext;
		}

		// Reads a reply body (an array of messages, or one message) into messages of plain values.
		public static List<IMessage> ParseArray(string json)
		{
			List<IMessage> list = new List<IMessage>();
			if(string.IsNullOrWhiteSpace(json))
				return list;
			JsonTextReader reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
			JToken root = JToken.ReadFrom(reader);
			IEnumerable<JToken> items = root is JArray ? (IEnumerable<JToken>)root : new JToken[] { root };
			foreach(JToken t in items)
			{
				Dictionary<string, object> d = ToValue(t) as Dictionary<string, object>;
				if(d != null)
					list.Add(new DictionaryMessage(d));
			}
			return list;
		}

		static object ToValue(JToken t)
		{
			switch(t.Type)
			{
				case JTokenType.Object:
					Dictionary<string, object> d = new Dictionary<string, object>();
					foreach(JProperty p in ((JObject)t).Properties())
						d[p.Name] = ToValue(p.Value);
					return d;
				case JTokenType.Array:
					List<object> l = new List<object>();
					foreach(JToken i in (JArray)t)
						l.Add(ToValue(i));
					return l;
				case JTokenType.Integer:
					long n = t.Value<long>();
					return n >= int.MinValue && n <= int.MaxValue ? (object)(int)n : n;
				case JTokenType.Null:
				case JTokenType.Undefined:
					return null;
				default:
					return ((JValue)t).Value;
			}
		}
	}
}
