// Stand-in for the Unity socket.io plug-in (JSONObject): a JSON value that parses and prints JSON text.
using System.Collections.Generic;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SocketIO
{
	public class JSONObject
	{
		private static readonly JsonSerializerOptions printOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		private readonly JsonValueKind kind;
		private readonly string raw;          // text of a number, true, false or null
		private readonly List<string> keys;   // field names of an object, matching list by index

		/// <summary>Elements of an array, or field values of an object.</summary>
		public List<JSONObject> list = new List<JSONObject>();

		/// <summary>Value of a string.</summary>
		public string str;

		/// <summary>An empty object, printed as {}.</summary>
		public JSONObject()
		{
			kind = JsonValueKind.Object;
			keys = new List<string>();
		}

		public JSONObject(string json)
			: this(Parse(json))
		{
		}

		private JSONObject(JsonElement e)
		{
			kind = e.ValueKind;
			switch (kind)
			{
			case JsonValueKind.Object:
				keys = new List<string>();
				foreach (JsonProperty p in e.EnumerateObject())
				{
					keys.Add(p.Name);
					list.Add(new JSONObject(p.Value));
				}
				break;
			case JsonValueKind.Array:
				foreach (JsonElement item in e.EnumerateArray())
					list.Add(new JSONObject(item));
				break;
			case JsonValueKind.String:
				str = e.GetString();
				break;
			default:
				raw = e.GetRawText();
				break;
			}
		}

		private static JsonElement Parse(string json)
		{
			using (JsonDocument doc = JsonDocument.Parse(json))
				return doc.RootElement.Clone();
		}

		public bool IsArray
		{
			get { return kind == JsonValueKind.Array; }
		}

		/// <summary>The value of the named field of an object, or null when there is none.</summary>
		public JSONObject GetField(string name)
		{
			int i = keys == null ? -1 : keys.IndexOf(name);
			return i < 0 ? null : list[i];
		}

		/// <summary>The JSON text, without white space.</summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			Print(sb);
			return sb.ToString();
		}

		private void Print(StringBuilder sb)
		{
			switch (kind)
			{
			case JsonValueKind.Object:
				sb.Append('{');
				for (int i = 0; i < list.Count; i++)
				{
					if (i > 0)
						sb.Append(',');
					sb.Append(JsonSerializer.Serialize(keys[i], printOptions)).Append(':');
					list[i].Print(sb);
				}
				sb.Append('}');
				break;
			case JsonValueKind.Array:
				sb.Append('[');
				for (int i = 0; i < list.Count; i++)
				{
					if (i > 0)
						sb.Append(',');
					list[i].Print(sb);
				}
				sb.Append(']');
				break;
			case JsonValueKind.String:
				sb.Append(JsonSerializer.Serialize(str, printOptions));
				break;
			default:
				sb.Append(raw);
				break;
			}
		}
	}
}
