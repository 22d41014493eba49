/*
 * Sends and receives messages over a socket as zero-byte-terminated UTF-8 lines. ReadNullTermLine
 * polls the socket one byte at a time until it sees a zero byte or 15 seconds of silence.
 * ReadMessage concatenates such lines until Message.CheckMessageCompleted accepts the text or
 * msgTimeOut seconds pass without new data. CheckTimeOut both tests a deadline and sleeps between
 * polls, and SendNullTermLine appends the terminator before sending.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using ZalvaVo.DoubleFace.Server;


namespace ZalvaVo.DoubleFace //namesspace for other module to be included
{
	public class aisCommunication
	{
		private aisCommunication()
		{
		}


		#region High level socket Read/Write

		public static string ReadMessage(Socket s)
		{
			return ReadMessage(s,-1,15);
		}

		public static string ReadMessage(Socket s,long length,int timeOut)
		{
			return ReadMessage(s,length,timeOut,60);
		}

		public static string ReadMessage(Socket s,long length,int timeOut,int msgTimeOut)
		{
			string message=null; //commands/response 

			if(s!=null && s.Connected)
			{
				long initDate=DateTime.Now.Ticks;
				DoubleFaceExceptionCode exCode=DoubleFaceExceptionCode.none;
				Exception ex=null;
				bool stopped=false;
				do //message completed 
				{
					try
					{
						// A line that timed out with nothing received throws a timeout code here;
						// it is caught below, does not restart the clock, and the loop keeps
						// waiting.
						message+=ReadNullTermLine(s);
						if(Message.CheckMessageCompleted(message)) 
						{
							stopped=true;
							break; //to normal exit
						}
					}
					catch(DoubleFaceException dfe)
					{
						exCode=dfe.DoubleFaceCode;
						ex=dfe;
					}
					
					//reset TimeChrono if characters where received with success...
					if(exCode==DoubleFaceExceptionCode.none)
						initDate=DateTime.Now.Ticks; //reset TimeChrono

					//check some special error code cases...
					if(exCode==DoubleFaceExceptionCode.closed || 
						exCode==DoubleFaceExceptionCode.disconnected ||
						exCode==DoubleFaceExceptionCode.undefined)
					{
						stopped=true;
						break; //to normal exit
					}

					ex=null;
					exCode=DoubleFaceExceptionCode.none;
				}
				while(!CheckTimeOut(initDate,msgTimeOut,100)); //check timeout with : 100ms ;each time we receive a character the time is reset...

				if(!stopped)
					exCode=DoubleFaceExceptionCode.timeout; //over the time to receive message

				// Timeouts are not thrown, and the text gathered so far, possibly null, is
				// returned; closed, disconnected and undefined errors are rethrown.
				if(exCode!=DoubleFaceExceptionCode.none && exCode!=DoubleFaceExceptionCode.ok && exCode!=DoubleFaceExceptionCode.timeout)
				{
					if(ex!=null)
						throw(ex);
					else
						throw new DoubleFaceException(exCode);
				}
			}

			return message;
		}
		
		public static string ReadNullTermLine(Socket s)
		{
			return ReadNullTermLine(s,-1,15);
		}
		public static string ReadNullTermLine(Socket s,int length,int timeOut)
		{
			string message=null;

			if(s!=null && s.Connected) 
			{
				MemoryStream buffer=new MemoryStream();
				long chs=0;
				DoubleFaceExceptionCode exCode=DoubleFaceExceptionCode.none;
				// A length of zero or less, as in the default -1, means no size limit.
				bool decreasing=(length>0);
				long date=DateTime.Now.Ticks;
				Exception ex=null;


				try
				{
					while (true) //loop until message completed 
					{
						if(decreasing && chs>=length)
						{
							exCode=DoubleFaceExceptionCode.maxsize;
							break;
						}

						// Checking Available first keeps Receive from blocking, so the idle timer
						// below can run.
						if(s.Available>0)
						{
							byte [] b=new byte[1];
							s.Receive(b);
							// The zero terminator ends the line and is not stored in the buffer.
							if(b[0]==0) //NULL terminate
							{
								exCode=DoubleFaceExceptionCode.ok;
								break;
							}
							else
							{
								buffer.WriteByte(b[0]);
								chs++;
							}
							
							date = DateTime.Now.Ticks; //new init
						}
						else if(CheckTimeOut(date,15,100)) //stay open 15 sec / verify each 100 ms
							break;
					}

					// A partial line cut off by the idle timer is returned without error; only an
					// empty one counts as a timeout.
					if(exCode==DoubleFaceExceptionCode.none && buffer.Length==0)  //nothing received in time
						exCode=DoubleFaceExceptionCode.timeout;

				}
				catch(SocketException sE) //SocketException : Error Codes WSAExxx 
				{
					ex=sE;
					exCode=DoubleFaceExceptionCode.disconnected;
				}
				catch(ObjectDisposedException oE)
				{
						ex=oE;
						exCode=DoubleFaceExceptionCode.closed;
				}

				if(exCode!=DoubleFaceExceptionCode.none && exCode!=DoubleFaceExceptionCode.ok)
					throw new DoubleFaceException(exCode,ex);

				//buffer complete
				if(buffer.Length>0)
				{
					byte [] b=buffer.ToArray();
					message=aisTextConv.Utf8String(b);
				}
			}

			return message;
		}

		public static void SendNullTermLine(Socket s,string txt)
		{
			SendNullTermLine(s,txt,0,txt.Length);
		}
		public static void SendNullTermLine(Socket s,string txt,int index,int count)
		{
			// Example: "AB" with count 2 becomes "AB\0" with count 3, so the terminator falls
			// inside the sent range.
			if(!txt.EndsWith("\0"))
			{
				txt+="\0";
				count++;
			}
			
			byte[] bytes=aisTextConv.Utf8Bytes(txt);
			if(count>=0 && count<=txt.Length)
				count=System.Text.Encoding.UTF8.GetByteCount(txt.Substring(0,count));
			SendNullTermLine(s,bytes,0,count);
		}

		public static void SendNullTermLine(Socket s,byte [] txt,int index,int count)
		{
			s.Send(txt,index,count,SocketFlags.None);
		}

		public static void SendMessage(Socket s,string msg)
		{
			if(msg!=null && msg.Length>0)
			{
				SendNullTermLine(s,msg);				
			}
		}
	
		#endregion High level socket Read/Write


		#region Check TimeOut

		/// <summary>
		/// Returns true once the current time is later than stDate plus timeout seconds; otherwise
		/// it sleeps sleeptime milliseconds and returns false, which paces the callers' polling
		/// loops.
		/// </summary>
		public static bool CheckTimeOut(long stDate,int timeout,int sleeptime)
		{
			DateTime ndt=DateTime.Now;
			long ntime=ndt.Ticks;
			ndt=new DateTime(stDate);
			ndt=ndt.AddSeconds(timeout);
			if(ntime>ndt.Ticks)
				return true;
			Thread.Sleep(sleeptime);
			return false;
		}

		#endregion Check TimeOut

	} //class
}
