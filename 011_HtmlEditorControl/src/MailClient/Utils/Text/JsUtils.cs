using System.Text;

namespace MailClient.Utils.Text
{
	/// <summary>
	/// Text put into JavaScript string literals.
	/// </summary>
	public static class JsUtils
	{
		/// <summary>
		/// For a literal inside quotes in script that an HTML page embeds: &lt; &gt; &amp; are
		/// escaped too.
		/// </summary>
		public static string JavaScriptStringEncode(string value)
		{
			var encoded = JavaScriptStringEncodeNoXmlEmbed(value, false);
			return encoded.Replace("<", "\\u003c").Replace(">", "\\u003e").Replace("&", "\\u0026");
		}

		/// <summary>
		/// For a literal inside quotes, without escaping &lt; &gt; &amp;.
		/// </summary>
		public static string JavaScriptStringEncodeNoXmlEmbed(string value, bool addDoubleQuotes)
		{
			var sb = new StringBuilder();
			foreach (char c in value ?? string.Empty)
			{
				switch (c)
				{
					case '\\': sb.Append("\\\\"); break;
					case '\'': sb.Append("\\'"); break;
					case '"': sb.Append("\\\""); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '\u2028': sb.Append("\\u2028"); break;
					case '\u2029': sb.Append("\\u2029"); break;
					default:
						if (c < ' ')
							sb.AppendFormat("\\u{0:x4}", (int)c);
						else
							sb.Append(c);
						break;
				}
			}
			return addDoubleQuotes ? "\"" + sb + "\"" : sb.ToString();
		}
	}
}
