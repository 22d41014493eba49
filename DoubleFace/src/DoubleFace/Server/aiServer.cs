/*
 * Runs a TCP listener that hands each accepted connection to a worker, and keeps a process-wide
 * map from control ids to data sources. An instance stores its address and port. Run binds the
 * listener through LaunchListener, then starts a thread in runSocket that accepts sockets and
 * passes each to a free worker from aiWorkerCollection. Stop aborts that thread, stops the
 * listener and clears the workers. RunningStatus works from the client side: it connects to a
 * server to test that it is up and can send a SETSRC command to register a data source.
 */
namespace ZalvaVo.DoubleFace.Server
{
	using System;
	using System.Collections.Specialized;
	using System.Diagnostics;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading;
	using ZalvaVo.DoubleFace.Utils;

	public class aiServer : IDisposable
	{
		/// <summary>
		/// The defaults bind every IPv4 interface on port 8000.
		/// </summary>
		public	aiServer() : this("0.0.0.0", 8000)
		{
		}
		
		public	aiServer(string Ip) : this(Ip, 8000)
		{
		}
		
		public	aiServer(int port) : this("0.0.0.0", port)
		{
		}
		
		public	aiServer(string ip, int port)
		{
			m_ip = ip;
			m_port = port;
			m_callers = new aiWorkerCollection();
		}
		
		/// <summary>
		/// The static constructor creates the shared map before any static member uses it.
		/// </summary>
		static aiServer()
		{
			aisTrace.Log(aieTraceLevel.InformationLevel1, aieTraceSource.Server, "Static folder list created at " + DateTime.Now);
			m_controlDataSources	= new NameValueCollection();
		}
		
		public static string GetControlDataSource(string controlId)
		{
			string val;
			try
			{
				aisTrace.Log(aieTraceLevel.InformationLevel4, aieTraceSource.Server, "Getting folder '" + controlId + "' at " + DateTime.Now + ", " + m_controlDataSources.Count + " items.");
				// Get returns null for an unknown id; NameValueCollection keys compare
				// case-insensitively by default.
				val = m_controlDataSources.Get(controlId);
			}
			catch (ArgumentOutOfRangeException)
			{
				val = null;
			}
			return val;
		}
		
		public static bool SetControlDataSource(string controlId, string dataSource)
		{
			try
			{
				aisTrace.Log(aieTraceLevel.InformationLevel4, aieTraceSource.Server, "Folder added to list at " + DateTime.Now + ", " + m_controlDataSources.Count + " items.");
				// Set replaces any value already stored for the id rather than adding a second
				// one.
				m_controlDataSources.Set(controlId, dataSource);
			}
			catch (ArgumentOutOfRangeException)
			{
				return false;
			}
			catch (NotSupportedException)
			{
				return false;
			}
			return true;
		}
		
		public static bool RunningStatus(ref string serverIp, ref int serverPort, string aiID, string controlID, string dataSource, bool seekRegistry)
		{
			Socket			socket = null;
			bool			status = false;
			string			tctPort = serverPort.ToString();
			string			tctHost = serverIp;
			
			// Registry values replace the defaults when readable; a failure is logged and the
			// caller's values stay.
			if (seekRegistry)
			{
				try
				{
					tctPort = aisRegistry.GetKeyValue("DoubleFaceService", "ServerPort");
					tctHost = aisRegistry.GetKeyValue("DoubleFaceService", "ServerIP");
					}
				catch (Exception security)
				{
					aisTrace.Log(aieTraceLevel.InformationLevel1, 
						aieTraceSource.Server, DateTime.Now + " - Unauthorized exception while accessing registry : " + security.Message + Environment.NewLine + new StackTrace());
				}
			}
			// Address preference is the caller's value, then the registry host, then loopback; the
			// result goes back through the ref parameter.
			if (serverIp == null || serverIp.Length == 0)
			{
				serverIp = tctHost;
			}
			if (serverIp == null || serverIp.Length == 0)
			{
				serverIp = "127.0.0.1";
			}
			// tctPort starts as the caller's port text, so it is reparsed even without the
			// registry, and a registry port overrides a positive caller port. Example: serverPort
			// 9000 with registry "8100" ends as 8100.
			if (serverPort <= 0 || ( tctPort != null && tctPort.Length > 0 ))
			{
				serverPort = GetPort(tctPort);
			}

			// Every exception in the probe is swallowed, so any failure reports false.
			try
			{
				socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				// IPAddress.Parse needs a numeric address; a host name throws and the probe
				// returns false.
				socket.Connect(new IPEndPoint(IPAddress.Parse(serverIp), serverPort));

				// With a control id, the server must answer SRCSET for success; without one, a
				// successful connect is enough.
				if (controlID != null && controlID.Length > 0)
				{
					Message cmd = new Message();
					cmd.CommandCode = (short)eCommandCode.SETSRC;
					cmd.Params.Add(eCommandParameter.AI_ID.ToString("F"), aiID);
					cmd.Params.Add(eCommandParameter.SRC_ID.ToString("F"), controlID);
					cmd.Params.Add(eCommandParameter.SRC_VAL.ToString("F"), dataSource);
					aisCommunication.SendMessage(socket, cmd.ToString());
					cmd.Clear();
					cmd = null;

					string rep = aisCommunication.ReadMessage(socket);
					Answer a = new Answer(rep);
					status = (a.eCode == eResponseCode.SRCSET);
					a = null;
				}
				else
					status = true;
			}
			catch(SocketException)
			{
			}
			catch(Exception)
			{
			}
			finally
			{
				// Shutdown applies only to a connected socket, while Close runs either way.
				if (socket != null)
				{
					if (socket.Connected)
						socket.Shutdown(SocketShutdown.Both);
					socket.Close();
				}
				socket = null;
			}
			return status;
		}

		private static int GetPort(string val)
		{
			int p = 8000;
			try
			{
				// Text that is not a number, such as "abc", falls back to 8000.
				p = int.Parse(val);
			}
			catch (InvalidCastException)
			{
				p = 8000;
			}
			catch (FormatException)
			{
				p = 8000;
			}	
			return p;
		}
		
		public void Run()
		{
			// A finished thread is discarded so that Run can start again, while a live one makes
			// Run return without a second thread.
			if (m_srvThread != null)
			{
				if (!m_srvThread.IsAlive)
				{
					m_srvThread.Abort();
					m_srvThread = null;
				}
			}
			
			if (m_srvThread != null)
			{
				return;
			}
			
			// Binding happens here, before the thread starts, so a busy port reaches the caller as
			// aiServerException.
			if (! LaunchListener())	// Error case
				throw new aiServerException(aiServerExceptionType.PortAlreadyInUse);

			m_srvThread = new Thread(new ThreadStart(this.runSocket));
			m_srvThread.Name = "Zalvavo Server Thread";
			m_srvThread.Start();
		}
		
		public bool LaunchListener()
		{
			if (m_srvListener == null)
			{
				IPEndPoint loc = null;
				// Ports below 1024 are replaced, so 80 becomes 8000, and the field keeps the new
				// value.
				if (m_port < 1024)
					m_port = 8000;
				try
				{
					loc = new IPEndPoint(IPAddress.Parse(m_ip), m_port);
				}
				catch (FormatException)
				{
					// An address that does not parse makes the listener use all interfaces
					// instead.
					loc = new IPEndPoint(IPAddress.Any, m_port);
				}
				
				m_srvListener = new TcpListener(loc);
				try
				{
					m_srvListener.Start();
				}
				catch (SocketException)
				{
					// The failed listener is dropped so that a later call tries binding again.
					m_srvListener.Stop();
					m_srvListener = null;
					return false;
				}
			}
			return true;
		}

		public void runSocket()
		{
			while (true)
			{
				// AcceptSocket blocks until a client connects; the loop ends only when the thread
				// is aborted or an exception escapes, as when the listener is stopped.
				aiWorker wrk = m_callers.GetFreeWorker(m_srvListener.AcceptSocket());
				if (wrk != null)
				{
					// The remote end point is copied onto the worker before HandleCall.
					wrk.RemoteEndPoint = (IPEndPoint)wrk.CallingSocket.RemoteEndPoint;
					wrk.HandleCall();
				}
			}
		}

		public void Stop()
		{
			// The thread is aborted before the listener stops; each step checks for null, so Stop
			// may be called repeatedly.
			if (m_srvThread != null)
			{
				if (m_srvThread.IsAlive)
				{
					m_srvThread.Abort();
				}
			}			
			m_srvThread = null;
			if (m_srvListener != null)
				m_srvListener.Stop();
			m_srvListener = null;
			if (m_callers != null)
				m_callers.Clear();
		}
		
		public void Dispose()
		{
			Stop();
			m_srvListener = null;
			m_callers = null;
		}
		
		internal TcpListener Listener
		{
			get { return m_srvListener; }
		}
		
		internal Thread CurrentThread
		{
			get { return m_srvThread; }
		}
		
		private Thread			m_srvThread;
		private TcpListener		m_srvListener;
		private static	NameValueCollection	m_controlDataSources;
		private aiWorkerCollection m_callers;
		private string	m_ip;
		private int		m_port;
	}

	//================================================================================
	//		Exceptions
	//================================================================================

	public class aiServerException : ApplicationException
	{
		/// <summary>
		/// Every constructor funnels into the three-argument one, which keeps the message apart
		/// from the base class so that Message can rebuild it.
		/// </summary>
		public aiServerException() : this(string.Empty, aiServerExceptionType.Unknown, null)
		{
		}
		
		public aiServerException(string msg) : this(msg, aiServerExceptionType.Unknown, null)
		{
		}
		
		public aiServerException(string msg, aiServerExceptionType type) : this(msg, type, null)
		{
		}
		
		public aiServerException(string msg, Exception innerException) : this(msg, aiServerExceptionType.Unknown, innerException)
		{
		}
		
		public aiServerException(aiServerExceptionType type) : this(string.Empty, type, null)
		{
		}
		
		public aiServerException(aiServerExceptionType type, Exception innerException) : this(string.Empty, type, innerException)
		{
		}
		
		public aiServerException(Exception innerException) : this(string.Empty, aiServerExceptionType.Unknown, innerException)
		{
		}
		
		public aiServerException(string msg, aiServerExceptionType type, Exception innerException) : base(msg, innerException)
		{
			m_msg	= msg;
			m_type	= type;
		}
		
		public aiServerExceptionType ServerExceptionType
		{
			get { return m_type; }
			set { m_type = value; }
		}
		/// <summary>
		/// Hides the base Message, so only references typed as aiServerException see this text.
		/// Example: PortAlreadyInUse with an empty message gives "ZalvaVo DoubleFace Server
		/// 'PortAlreadyInUse'  Exception", and any inner message follows on a new tabbed line.
		/// </summary>
		public new string Message
		{
			get
			{
				string m = string.Format("ZalvaVo DoubleFace Server '{0:G}'  Exception", m_type);
				if (m_msg.Length > 0)
				{
					m += " : " + m_msg;
				}
				if (InnerException != null)
				{
					m += Environment.NewLine + "\t" + InnerException.Message;
				}
				return m;
			}
			// The setter changes only the part after the colon; the type prefix stays.
			set { m_msg = value; }
		}
		
		public override string ToString()
		{
			// Uses the rebuilt Message followed by the stack trace.
			return this.Message + Environment.NewLine + "\t" + this.StackTrace;
		}
		
		private aiServerExceptionType	m_type;
		private string					m_msg;
	}
}
