using System;
using System.Net.Sockets;

namespace ZalvaVo.DoubleFace //namesspace for other module to be included
{
	public enum DoubleFaceExceptionCode
	{
		ok         = 0,     // no error
		disconnected = 1,	// the connection has been lost
		closed     = 2,     // the connection is closed
		timeout    = 3,     // the connect timed out
		maxsize    = 4,
		undefined  = 99,    // something went wrong, an unhandled exception occured

		none 	   = 100 //no result known
	}

	// exceptions of the aiSocket and dependend classes
	public class DoubleFaceException : Exception
	{
		private DoubleFaceExceptionCode m_code;

		/// <summary>
		/// Only the code is set here; the base message keeps its default.
		/// </summary>
		public DoubleFaceException(DoubleFaceExceptionCode dfCode)
		{
			m_code=dfCode;
		}
		public DoubleFaceException(DoubleFaceExceptionCode dfCode, Exception innerException):this("An exception occured on the socket",dfCode,innerException)
		{
		}
		/// <summary>
		/// A plain message gets code undefined (99).
		/// </summary>
		public DoubleFaceException(string message):this(message,DoubleFaceExceptionCode.undefined,null)
		{
		}
		public DoubleFaceException(string message,DoubleFaceExceptionCode dfCode):this(message,dfCode,null)
		{
		}
		public DoubleFaceException(string message,DoubleFaceExceptionCode dfCode, Exception innerException):base(message,innerException)
		{
			m_code=dfCode;
		}

		public override string Message
		{
			get 
			{	
				// Shows the code as number and name: timeout gives "DoubleFaceException 3(timeout)
				// : " then the base message.
				return string.Format("DoubleFaceException {0}({1}) : {2}",m_code.ToString("D"),m_code.ToString("F"),base.Message);
			}
		}
		
		public override string ToString()
		{
			return this.Message+Environment.NewLine+base.ToString();
		}
		public DoubleFaceExceptionCode DoubleFaceCode
		{
			get { return m_code; }
		}

	}// class DoubleFaceException


}
