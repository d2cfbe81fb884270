// Stand-in for the Facebook SDK's MiniJSON: JSON text to and from Dictionary<string, object>, List<object>, string, long, double and bool, handed on to System.Text.Json.
using System.Collections.Generic;
using System.Text.Json;

namespace Facebook.MiniJSON {
	public static class Json {
		// Null when the text is not JSON.
		public static object Deserialize(string json) {
			if (json == null) {
				return null;
			}
			try {
				using (var document = JsonDocument.Parse(json)) {
					return ToObject(document.RootElement);
				}
			} catch (JsonException) {
				return null;
			}
		}

		static object ToObject(JsonElement element) {
			switch (element.ValueKind) {
				case JsonValueKind.Object:
					var dict = new Dictionary<string, object>();
					foreach (var property in element.EnumerateObject()) dict[property.Name] = ToObject(property.Value);
					return dict;
				case JsonValueKind.Array:
					var list = new List<object>();
					foreach (var item in element.EnumerateArray()) list.Add(ToObject(item));
					return list;
				case JsonValueKind.String: return element.GetString();
				case JsonValueKind.Number:
					long number;
					return element.TryGetInt64(out number) ? (object) number : element.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}

		public static string Serialize(object obj) {
			return JsonSerializer.Serialize(obj);
		}
	}
}
