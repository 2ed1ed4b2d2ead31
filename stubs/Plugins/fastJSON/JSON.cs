// Replacement for the fastJSON plug-in: hands on to System.Text.Json. Parse gives what fastJSON gives:
// Dictionary<string, object> for objects, List<object> for arrays, string, long, double, bool or null.
using System.Collections.Generic;
using System.Text.Json;

namespace fastJSON
{
	public sealed class JSON
	{
		public static readonly JSON Instance = new JSON();

		static readonly JsonSerializerOptions sOptions = new JsonSerializerOptions { IncludeFields = true };

		public object Parse(string json)
		{
			using (JsonDocument doc = JsonDocument.Parse(json))
			{
				return ToObject(doc.RootElement);
			}
		}

		public string ToJSON(object obj)
		{
			return JsonSerializer.Serialize(obj, obj.GetType(), sOptions);
		}

		static object ToObject(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JsonProperty p in e.EnumerateObject()) dict[p.Name] = ToObject(p.Value);
					return dict;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in e.EnumerateArray()) list.Add(ToObject(item));
					return list;
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number:
					long l;
					if (e.TryGetInt64(out l)) return l;
					return e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}
	}
}
