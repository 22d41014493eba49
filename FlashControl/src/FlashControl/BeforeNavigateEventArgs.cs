/*
 * Wraps the raw values of a browser navigation so a handler can inspect them, and parses the
 * posted body on demand. The four values are stored untouched as objects; PostString and
 * PostFields are computed on first read and cached, and PostFields builds on PostString.
 */
using System;
using System.Collections.Specialized;
using System.Text;

namespace ZalvaVo.WinForm
{
	/// <summary>
	/// Event arguments for BeforeNavigate Event
	/// </summary>
	public class BeforeNavigateEventArgs
	{
		private object m_headers = null;
		private object m_postData =  null;
		private object m_url = null;
		private object m_targetFrameName = null;
		private string m_postString = null;
		private NameValueCollection m_postFields = null;

			
		public BeforeNavigateEventArgs(object headers,object postData,object url,object targetFrameName)
		{
			m_headers = headers;
			m_postData = postData;
			m_url = url;
			m_targetFrameName = targetFrameName;
		}

			
		public object Headers
		{
			get{ return m_headers;}
		}
		public object PostData
		{
			get{ return m_postData;}
		}
		public object Url
		{
			get{ return m_url;}
		}
		public object Target
		{
			get{ return m_targetFrameName;}
		}

		public string PostString
		{
			get
			{
				// Decoded once as ASCII and cached. A present postData must be a byte array, and
				// absent data yields an empty string.
				if(m_postString == null)
				{
					m_postString = m_postData != null ? Encoding.ASCII.GetString((byte[])m_postData) : string.Empty;
				}
				return m_postString;
			}
		}

		/// <summary>
		/// Splits the body on '&amp;' and each pair on the first '=' only, so
		/// "a=1&amp;b=&amp;c&amp;x=p=q" gives a:"1", b:"", c:"", x:"p=q". Values stay as sent,
		/// without URL-decoding, and a repeated name adds a further value under that name.
		/// </summary>
		public NameValueCollection PostFields
		{
			get
			{
				if(m_postFields == null)
				{
					m_postFields = new NameValueCollection();
					string[] parts = PostString.Split(new Char[]{'&'},StringSplitOptions.RemoveEmptyEntries);
					foreach(string part in parts)
					{
						string[] fields = part.Split(new Char[]{'='},2);
						m_postFields.Add(fields[0],fields.Length > 1 ? fields[1] : string.Empty);
					}
				}
				return m_postFields;
			}
		}
	}

	/// <summary>
	/// Event triggered before navigation starts
	/// </summary>
	public delegate bool BeforeNavigateEventHandler(object sender,BeforeNavigateEventArgs args);
}
