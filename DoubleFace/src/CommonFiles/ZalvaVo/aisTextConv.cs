/*
 * Converts between strings and byte arrays in UTF-8 or ASCII, splits separator-delimited byte
 * buffers into ASCII strings, and offers small helpers for endpoints, host lookup, number and
 * ASCII checks and XML escaping. Split finds each separator with IndexOf and copies the bytes
 * between separators with CopyFrom, and AsciiStrings decodes those pieces.
 */
using System;
using System.Collections;
using System.Text;
using System.Net;

namespace ZalvaVo.DoubleFace //namesspace for other module to be included
{
	public class aisTextConv
	{
		public static string Utf8String(byte[] line)
		{
			string str=string.Empty;
			if(line!=null && line.Length>0) str=System.Text.Encoding.UTF8.GetString(line);
			return str;
		}
		public static string Utf8String(byte [] line,int index,int count)
		{
			string str=string.Empty;
			if(line!=null && line.Length>0) str=System.Text.Encoding.UTF8.GetString(line,index,count);
			return str;
		}
		public static byte[] Utf8Bytes(string str)
		{
			if(str!=null && str.Length>0) return System.Text.Encoding.UTF8.GetBytes(str);
			// Null or empty input yields one zero byte rather than an empty array.
			return System.Text.Encoding.UTF8.GetBytes("\0");
		}



		public static string AsciiString(byte[] txt)
		{
			return AsciiString(txt,0,txt.Length);
		}

		public static string AsciiString(byte[] txt,int index ,int count)
		{
			return System.Text.Encoding.ASCII.GetString(txt,index,count);
		}

		public static string AsciiString(ArrayList l)
		{
			return AsciiString(l,0,l.Count);
		}

		public static string AsciiString(ArrayList l,int index,int count)
		{
			return AsciiString(AsciiBytes(l,index ,count));
		}
		
		public static string[] AsciiStrings(byte [] txt)
		{
			return AsciiStrings(txt,(byte)0);
		}

		/// <summary>
		/// Example: {'a',0,'b',0} with separator 0 gives {"a","b"}; an empty buffer gives null
		/// instead of an empty array.
		/// </summary>
		public static string[] AsciiStrings(byte [] txt,byte sep)
		{
			ArrayList l =aisTextConv.Split(txt,sep);
			if(l.Count>0)
			{
				for(int i=0;i<l.Count;i++) l[i]=AsciiString((byte[])l[i]);
				return (string[])l.ToArray(typeof(string));
			}
			else
				return null;

		}

		private static int IndexOf(byte[] txt,byte ch)
		{
			return IndexOf(txt,ch,0);
		}

		private static int IndexOf(byte[] txt,byte ch,int index)
		{
			for(int i=index;i<txt.Length;i++)
				if(txt[i]==ch) return i;

			return -1;
		}
		private static ArrayList Split(byte[] txt,byte ch)
		{
			ArrayList l=new ArrayList();
			int i=aisTextConv.IndexOf(txt,ch);
			int j=-1;

			// j holds the previous separator index, starting at -1, so each piece spans j+1 to
			// i-1; {0,'a'} gives an empty first piece, and the tail adds "a".
			while(i>=0)
			{
				byte[] t=aisTextConv.CopyFrom(txt,j+1,i-j-1);
				l.Add(t);
				j=i;
				i=aisTextConv.IndexOf(txt,ch,j+1);
			}

			// The tail after the last separator is added only when it is non-empty, so a trailing
			// separator adds no empty piece.
			if((j+1)<txt.Length)
			{
				byte[] t=aisTextConv.CopyFrom(txt,j+1,txt.Length-j-1);
				l.Add(t);
			}

			return l;
		}

		private static byte[] CopyFrom(byte[] txt,int startIndex,int length)
		{
			// Returns null only when startIndex is past the end; a zero length gives an empty
			// array.
			if(txt.Length>=startIndex)
			{
				byte[] ret=new byte[length];
				
				for(int i=0;i<length;i++)
					ret[i]=txt[startIndex++];
				
				return ret;
			}
			return null;
		}


		public static byte[] AsciiBytes(string txt)
		{
			return System.Text.Encoding.ASCII.GetBytes(txt);
		}
		
		public static byte[] AsciiBytes(string txt,int index,int count)
		{
			if(txt==null) txt=string.Empty;
			// The buffer is sized to the whole string, so bytes past count stay zero: "abc" with
			// index 1 and count 1 gives {'b',0,0}.
			byte[] b=new byte[txt.Length];
			System.Text.Encoding.ASCII.GetBytes(txt,index,count,b,0);
			return b;
		}

		public static byte[] AsciiBytes(ArrayList l,int index,int count)
		{
			byte[] b=null;
			if(l!=null)
			{
				b=new byte[count];
				l.CopyTo(index,b,0,count);
			}
			return b;
		}

		
		public static string ParseIP(string endPoint)
		{
			int indexf=endPoint.IndexOf(':');
			if(indexf>1)
			{
				endPoint=endPoint.Substring(0,indexf);
			}	
			return endPoint;		
		}

		public static string HostName(string IP)
		{
			try
			{
				// Any lookup failure is reported as the name "UnknownHost" instead of an
				// exception.
				return Dns.GetHostByAddress(IP).HostName;
			}
			catch
			{
				return "UnknownHost";
			}
		}

		public static bool IsNumber(string str)
		{
			try
			{
				Convert.ToInt64(str);
				return true;
			}
			catch
			{
				return false;
			}			
		}

		public static bool IsAscii(string str)
		{	
			foreach(char c in str)
			{
				if(c>127) return false;
			}

			return true;
		}

		public static string XMLEncode(string str)
		{
			if(str==null || str.Length==0) return str;
			
			StringBuilder res=new StringBuilder(str);

			// & is escaped first so the ampersands added by the later replacements are not escaped
			// again.
			res.Replace("&","&amp;"); 
			res.Replace("<","&lt;"); 
			res.Replace(">","&gt;"); 
			res.Replace("\"","&quot;"); 
			
			return res.ToString();
		}

		public static string XMLDecode(string str)
		{
			if(str==null || str.Length==0) return str;
			
			StringBuilder res=new StringBuilder(str);

			res.Replace("&lt;","<"); 
			res.Replace("&gt;",">");
			res.Replace("&quot;","\"");
			// &amp; is decoded last so "&amp;lt;" turns into the text "&lt;" rather than "<".
			res.Replace("&amp;", "&");
			
			return res.ToString();
		}
	}
}
