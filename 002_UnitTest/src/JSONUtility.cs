using System.Collections;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// JSON for the older callers: objects decode to Hashtable and arrays to ArrayList, whole numbers to
/// long and other numbers to double.
/// </summary>
public static class JSONUtility
{
	private static readonly JsonSerializerOptions s_write_options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

	/// <summary>
	/// Null when the text is empty or not valid JSON; log_errors reports the failure to the log.
	/// </summary>
	public static object decode_json(string json, bool log_errors)
	{
		if (string.IsNullOrEmpty(json))
		{
			return null;
		}

		try
		{
			using (JsonDocument document = JsonDocument.Parse(json))
			{
				return to_object(document.RootElement);
			}
		}
		catch (JsonException e)
		{
			if (log_errors)
			{
				Debug.LogError("JSONUtility: " + e.Message);
			}
			return null;
		}
	}

	public static string encode_json(object value)
	{
		return JsonSerializer.Serialize<object>(value, s_write_options);
	}

	private static object to_object(JsonElement element)
	{
		switch (element.ValueKind)
		{
			case JsonValueKind.Object:
				Hashtable table = new Hashtable();
				foreach (JsonProperty property in element.EnumerateObject())
				{
					table[property.Name] = to_object(property.Value);
				}
				return table;

			case JsonValueKind.Array:
				ArrayList list = new ArrayList(element.GetArrayLength());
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
