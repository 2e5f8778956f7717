using System.Collections;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;

/// <summary>
/// JSON text to and from plain objects: objects become Dictionary&lt;string, object&gt;, arrays
/// List&lt;object&gt;, whole numbers long and other numbers double (as MiniJSON gives them).
/// </summary>
public static class MiniJsonExtensions
{
	private static readonly JsonSerializerOptions s_write_options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
	// MiniJSON accepts a comma before a closing bracket, and the game's canned replies have them.
	private static readonly JsonDocumentOptions s_read_options = new JsonDocumentOptions { AllowTrailingCommas = true };

	/// <summary>
	/// Null when the text is empty, is not valid JSON or is not a JSON object.
	/// </summary>
	public static Dictionary<string, object> dictionary_from_json(this string json)
	{
		return from_json(json) as Dictionary<string, object>;
	}

	private static object from_json(string json)
	{
		if (string.IsNullOrEmpty(json))
		{
			return null;
		}

		try
		{
			using (JsonDocument document = JsonDocument.Parse(json, s_read_options))
			{
				return to_object(document.RootElement);
			}
		}
		catch (JsonException)
		{
			return null;
		}
	}

	public static string to_json(this IDictionary dictionary)
	{
		return JsonSerializer.Serialize<object>(dictionary, s_write_options);
	}

	private static object to_object(JsonElement element)
	{
		switch (element.ValueKind)
		{
			case JsonValueKind.Object:
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				foreach (JsonProperty property in element.EnumerateObject())
				{
					dictionary[property.Name] = to_object(property.Value);
				}
				return dictionary;

			case JsonValueKind.Array:
				List<object> list = new List<object>(element.GetArrayLength());
				foreach (JsonElement item in element.EnumerateArray())
				{
					list.Add(to_object(item));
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
