// Stand-in for LitJson's JsonMapper: maps public fields and properties to and from JSON via Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace LitJson
{
	public static class JsonMapper
	{
		const int MaxDepth = 100;
		static readonly Dictionary<Type, Action<object, JsonWriter>> exporters = new Dictionary<Type, Action<object, JsonWriter>>();
		static readonly JsonSerializerSettings settings = new JsonSerializerSettings
		{
			ContractResolver = new MemberResolver(),
			Converters = { new PlainObjectConverter() },
			DateParseHandling = DateParseHandling.None,
			MissingMemberHandling = MissingMemberHandling.Ignore,
			MaxDepth = MaxDepth
		};

		public static T ToObject<T>(string json)
		{
			try
			{
				return JsonConvert.DeserializeObject<T>(json, settings);
			}
			catch (Newtonsoft.Json.JsonException e)
			{
				throw new JsonException(e.Message, e);
			}
			catch (FormatException e)
			{
				throw new JsonException(e.Message, e);
			}
			catch (InvalidCastException e)
			{
				throw new JsonException(e.Message, e);
			}
			catch (OverflowException e)
			{
				throw new JsonException(e.Message, e);
			}
		}

		public static string ToJson(object obj)
		{
			JsonWriter writer = new JsonWriter();
			WriteValue(obj, writer);
			return writer.ToString();
		}

		public static void RegisterExporter<T>(ExporterFunc<T> exporter)
		{
			lock (exporters)
			{
				exporters[typeof(T)] = (obj, writer) => exporter((T)obj, writer);
			}
		}

		internal static void WriteValue(object obj, JsonWriter writer)
		{
			JsonTextWriter w = writer.inner;
			if (obj == null)
			{
				w.WriteNull();
				return;
			}
			Action<object, JsonWriter> exporter;
			lock (exporters)
			{
				exporters.TryGetValue(obj.GetType(), out exporter);
			}
			if (writer.depth > MaxDepth)
				throw new JsonException("Max allowed object depth reached while trying to export from type " + obj.GetType());
			writer.depth++;
			try
			{
				// Custom exporters are tried before every built-in case here. LitJson checks
				// strings, numbers, bools, lists and dictionaries before its exporter table, so an
				// exporter registered for one of those types runs here but not there.
				if (exporter != null)
					exporter(obj, writer);
				else if (obj is string || obj is char)
					w.WriteValue(obj.ToString());
				else if (obj is bool)
					w.WriteValue((bool)obj);
				else if (obj is Enum)
					w.WriteRawValue(Convert.ToInt64(obj).ToString(System.Globalization.CultureInfo.InvariantCulture));
				else if (obj is float)
					w.WriteValue((double)(float)obj);
				else if (obj is double || obj is decimal)
					w.WriteValue(obj);
				else if (obj is IConvertible && obj.GetType().IsPrimitive)
					w.WriteRawValue(Convert.ToString(obj, System.Globalization.CultureInfo.InvariantCulture));
				else if (obj is DateTime)
					w.WriteValue(((DateTime)obj).ToString("o", System.Globalization.CultureInfo.InvariantCulture));
				else if (obj is IDictionary)
				{
					w.WriteStartObject();
					foreach (DictionaryEntry entry in (IDictionary)obj)
					{
						w.WritePropertyName(Convert.ToString(entry.Key, System.Globalization.CultureInfo.InvariantCulture));
						WriteValue(entry.Value, writer);
					}
					w.WriteEndObject();
				}
				else if (obj is IEnumerable)
				{
					w.WriteStartArray();
					foreach (object item in (IEnumerable)obj)
						WriteValue(item, writer);
					w.WriteEndArray();
				}
				else
				{
					w.WriteStartObject();
					foreach (PropertyInfo p in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
					{
						if (!p.CanRead || p.GetIndexParameters().Length > 0)
							continue;
						w.WritePropertyName(p.Name);
						WriteValue(p.GetValue(obj, null), writer);
					}
					foreach (FieldInfo f in obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
					{
						w.WritePropertyName(f.Name);
						WriteValue(f.GetValue(obj), writer);
					}
					w.WriteEndObject();
				}
			}
			finally
			{
				writer.depth--;
			}
		}

		// Public fields and properties of any type (nested private ones too); private setters are used as LitJson does.
		class MemberResolver : DefaultContractResolver
		{
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				PropertyInfo p = member as PropertyInfo;
				if (p != null && p.SetMethod != null)
					property.Writable = true;
				return property;
			}
		}

		// Values typed object come back as LitJson gives them: int (or long), double, string, bool, nested dictionaries and lists.
		class PlainObjectConverter : JsonConverter
		{
			public override bool CanConvert(Type objectType)
			{
				return objectType == typeof(object);
			}

			public override bool CanWrite
			{
				get { return false; }
			}

			public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				return Plain(JToken.ReadFrom(reader));
			}

			public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer)
			{
				throw new NotSupportedException();
			}
		}

		internal static object Plain(JToken token)
		{
			switch (token.Type)
			{
			case JTokenType.Object:
				Dictionary<string, object> d = new Dictionary<string, object>();
				foreach (JProperty p in ((JObject)token).Properties())
					d[p.Name] = Plain(p.Value);
				return d;
			case JTokenType.Array:
				List<object> l = new List<object>();
				foreach (JToken t in (JArray)token)
					l.Add(Plain(t));
				return l;
			case JTokenType.Integer:
				object v = ((JValue)token).Value;
				if (v is long && (long)v >= int.MinValue && (long)v <= int.MaxValue)
					return (int)(long)v;
				return v;
			case JTokenType.Null:
			case JTokenType.Undefined:
				return null;
			default:
				return ((JValue)token).Value;
			}
		}
	}
}
