/*
 * Writes and reads the text form of a command. ToString writes the code attribute, then one
 * element for each parameter whose value is not null. The text constructor checks the frame, then
 * walks the elements in order and decodes each value back into Params. Answer uses this same path
 * to parse replies.
 */
namespace ZalvaVo.DoubleFace.Server
{
	using System;
	using System.Collections.Specialized;
	using System.Text;

	/// <summary>
	/// A command on the wire: &lt;Message code="140"&gt;&lt;AI_ID&gt;value&lt;/AI_ID&gt;...&lt;/Message&gt;,
	/// one element a parameter, named by eCommandParameter, its value XML encoded so that any text survives the trip.
	/// </summary>
	public class Message
	{
		private const string cTAG = "Message";

		public Message()
		{
			m_params = new NameValueCollection();
		}

		public Message(string text) : this()
		{
			Parse(text);
		}

		public short CommandCode
		{
			get { return m_code; }
			set { m_code = value; }
		}

		public NameValueCollection Params
		{
			get { return m_params; }
		}

		public void Clear()
		{
			m_code = 0;
			m_params.Clear();
		}

		public static bool CheckMessageCompleted(string text)
		{
			// Only text that starts with the opening tag plus a space and ends with the closing
			// tag counts, so a partial read or null gives false.
			return text != null && text.StartsWith("<" + cTAG + " ") && text.EndsWith("</" + cTAG + ">");
		}

		public override string ToString()
		{
			StringBuilder str = new StringBuilder();
			str.AppendFormat("<{0} code=\"{1}\">", cTAG, m_code);
			foreach (string name in m_params.AllKeys)
			{
				string val = m_params[name];
				if (val != null)
				{
					str.AppendFormat("<{0}>{1}</{0}>", name, aisTextConv.XMLEncode(val));
				}
			}
			str.AppendFormat("</{0}>", cTAG);
			return str.ToString();
		}

		private void Parse(string text)
		{
			if (!CheckMessageCompleted(text))
			{
				throw new DoubleFaceException("Incomplete message: " + text);
			}
			// The code is the text between the first two double quotes, e.g. 150 from <Message
			// code="150">.
			int pos = text.IndexOf('"') + 1;
			m_code = short.Parse(text.Substring(pos, text.IndexOf('"', pos) - pos));
			pos = text.IndexOf('>') + 1;
			// Each pass reads one <name>value</name> pair and moves pos past its closing tag to
			// the next '<'. The loop ends when that '<' starts </Message>.
			while (text[pos + 1] != '/')
			{
				int close = text.IndexOf('>', pos);
				string name = text.Substring(pos + 1, close - pos - 1);
				int end = text.IndexOf("</" + name + ">", close);
				m_params.Add(name, aisTextConv.XMLDecode(text.Substring(close + 1, end - close - 1)));
				pos = end + name.Length + 3;
			}
		}

		private short m_code;
		private NameValueCollection m_params;
	}
}
