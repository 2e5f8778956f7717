/*
 * Re-indents JSON text in one pass over its characters. Outside strings it drops whitespace, puts
 * a space after each colon, and starts a new line after opening brackets and commas and before
 * closing ones. String contents are copied unchanged.
 */
using System.Text;

/// <summary>
/// Pretty-prints JSON text: one value per line, nested levels indented by the given string.
/// </summary>
public static class JSONFormatter
{
	public static string format(string json, string indent)
	{
		if (string.IsNullOrEmpty(json))
		{
			return json;
		}

		StringBuilder builder = new StringBuilder(json.Length * 2);
		int depth = 0;
		bool in_string = false;

		for (int i = 0; i < json.Length; ++i)
		{
			char c = json[i];

			if (in_string)
			{
				builder.Append(c);
				// A backslash and the character after it are copied together. An escaped quote
				// such as \" therefore does not end the string.
				if (c == '\\' && i + 1 < json.Length)
				{
					builder.Append(json[++i]);
				}
				else if (c == '"')
				{
					in_string = false;
				}
				continue;
			}

			switch (c)
			{
				case '"':
					in_string = true;
					builder.Append(c);
					break;
				case '{':
				case '[':
					builder.Append(c);
					append_line(builder, indent, ++depth);
					break;
				case '}':
				case ']':
					// Depth drops before the line break, so a closing bracket lines up with its
					// opener. For example, {"a":1} becomes "{", then an indented "a": 1, then "}".
					append_line(builder, indent, --depth);
					builder.Append(c);
					break;
				case ',':
					builder.Append(c);
					append_line(builder, indent, depth);
					break;
				case ':':
					builder.Append(": ");
					break;
				default:
					if (!char.IsWhiteSpace(c))
					{
						builder.Append(c);
					}
					break;
			}
		}

		return builder.ToString();
	}

	private static void append_line(StringBuilder builder, string indent, int depth)
	{
		builder.AppendLine();
		for (int i = 0; i < depth; ++i)
		{
			builder.Append(indent);
		}
	}
}
