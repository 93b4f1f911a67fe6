// Stand-in for LitJson's JsonWriter: builds JSON text through Newtonsoft's JsonTextWriter.
using System.IO;
using Newtonsoft.Json;

namespace LitJson
{
	public class JsonWriter
	{
		readonly StringWriter text = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
		internal readonly JsonTextWriter inner;
		internal int depth;

		public JsonWriter()
		{
			inner = new JsonTextWriter(text);
		}

		public void Write(double number)
		{
			inner.WriteValue(number);
		}

		public void WriteObjectStart()
		{
			inner.WriteStartObject();
		}

		public void WriteObjectEnd()
		{
			inner.WriteEndObject();
		}

		public void WritePropertyName(string name)
		{
			inner.WritePropertyName(name);
		}

		// Not in LitJson; the VELTAVIK client calls it: writes any value as JSON.
		public void WritePropertyValue(object value)
		{
			JsonMapper.WriteValue(value, this);
		}

		public override string ToString()
		{
			inner.Flush();
			return text.ToString();
		}
	}
}
