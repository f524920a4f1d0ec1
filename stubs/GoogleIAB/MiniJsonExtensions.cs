// Stand-in for Prime31's MiniJSON extensions: a JSON object read into a dictionary (objects, lists, strings, whole numbers as long and others as double, bools, null).
using System.Collections.Generic;
using System.Text.Json;

public static class MiniJsonExtensions
{
	public static Dictionary<string, object> dictionaryFromJson(this string json)
	{
		using (JsonDocument doc = JsonDocument.Parse(json))
		{
			return ToValue(doc.RootElement) as Dictionary<string, object>;
		}
	}

	private static object ToValue(JsonElement element)
	{
		switch (element.ValueKind)
		{
			case JsonValueKind.Object:
				Dictionary<string, object> dict = new Dictionary<string, object>();
				foreach (JsonProperty property in element.EnumerateObject())
				{
					dict[property.Name] = ToValue(property.Value);
				}
				return dict;
			case JsonValueKind.Array:
				List<object> list = new List<object>();
				foreach (JsonElement item in element.EnumerateArray())
				{
					list.Add(ToValue(item));
				}
				return list;
			case JsonValueKind.String:
				return element.GetString();
			case JsonValueKind.Number:
				long whole;
				if (element.TryGetInt64(out whole))
				{
					return whole;
				}
				return element.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
		}
	}
}
