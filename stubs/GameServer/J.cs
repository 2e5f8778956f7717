// Stand-in for the game's servers: JSON helpers of the server stand-in (reading request values
// leniently, writing answers in the shapes the client parses).
using System;
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
	internal static class J
	{
		public static string str(JsonObject obj, string key)
		{
			JsonValue value = obj == null ? null : obj[key] as JsonValue;
			if (value == null)
			{
				return null;
			}
			string text;
			if (value.TryGetValue<string>(out text))
			{
				return text;
			}
			return value.ToJsonString();
		}

		/// <summary>A number, a numeric string or a bool (1/0) as a whole number; null when absent or not numeric.</summary>
		public static long? num(JsonObject obj, string key)
		{
			JsonValue value = obj == null ? null : obj[key] as JsonValue;
			long whole;
			double real;
			bool truth;
			string text;
			if (value == null)
			{
				return null;
			}
			if (value.TryGetValue<long>(out whole))
			{
				return whole;
			}
			if (value.TryGetValue<int>(out int small))
			{
				return small;
			}
			if (value.TryGetValue<double>(out real) || (value.TryGetValue<string>(out text) && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out real)))
			{
				return double.IsFinite(real) ? (long)Math.Round(real) : (long?)null;
			}
			if (value.TryGetValue<bool>(out truth))
			{
				return truth ? 1 : 0;
			}
			return null;
		}

		public static long num(JsonObject obj, string key, long fallback)
		{
			return num(obj, key) ?? fallback;
		}

		/// <summary>A number (or numeric string) with its fraction; the fallback when absent or not numeric.</summary>
		public static double real(JsonObject obj, string key, double fallback)
		{
			JsonValue value = obj == null ? null : obj[key] as JsonValue;
			double real;
			string text;
			if (value != null && (value.TryGetValue<double>(out real) || (value.TryGetValue<string>(out text) && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out real))))
			{
				return real;
			}
			return fallback;
		}

		/// <summary>A JSON bool, or "true"/"false", or a number (non-zero is true).</summary>
		public static bool? flag(JsonObject obj, string key)
		{
			JsonValue value = obj == null ? null : obj[key] as JsonValue;
			bool truth;
			string text;
			if (value == null)
			{
				return null;
			}
			if (value.TryGetValue<bool>(out truth) || (value.TryGetValue<string>(out text) && bool.TryParse(text, out truth)))
			{
				return truth;
			}
			long? number = num(obj, key);
			return number.HasValue ? number.Value != 0 : (bool?)null;
		}

		/// <summary>A number always written with a decimal point (3.0), for readers that want a double.</summary>
		public static JsonNode dbl(double value)
		{
			return JsonNode.Parse(value.ToString("0.0##########", CultureInfo.InvariantCulture));
		}

		public static string server_time()
		{
			return DateTimeOffset.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);
		}

		private static readonly JsonSerializerOptions WRITE_OPTIONS = new JsonSerializerOptions() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		public static string text(JsonNode node)
		{
			return node.ToJsonString(WRITE_OPTIONS);
		}

		public static JsonNode copy(JsonNode node)
		{
			return node == null ? null : node.DeepClone();
		}
	}
}
