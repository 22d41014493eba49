using System;
using System.Net.Sockets;

namespace ZalvaVo.DoubleFace //namesspace for other module to be included
{
	public enum aieSocketErrorCode
	{
		None=0,
		TimeOut=1,
		LengthExceeded=2,
		Unexpected=3
	}

	// exceptions of the aiSocket and dependend classes
	public class aiSocketException:ApplicationException
	{
		private aieSocketErrorCode _error;
		
		/// <summary>
		/// Passes a null inner exception; use the three-argument form to keep the cause.
		/// </summary>
		public aiSocketException(aieSocketErrorCode error,string message):this(error,message,null)
		{
		}
		
		public aiSocketException(aieSocketErrorCode error,string message, Exception innerException):base(message,innerException)
		{
			_error=error;
		}
		
		/// <summary>
		/// Read-only; the code is fixed when the exception is built.
		/// </summary>
		public aieSocketErrorCode SocketErrorCode
		{
			get {return _error;}
		}

	}
}
