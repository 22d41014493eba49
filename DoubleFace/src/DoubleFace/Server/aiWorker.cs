/*
 * Serves each accepted connection on a background thread and turns every complete message into one
 * answer. aiWorkerCollection gives the socket to a worker whose State is not Alive, or to a new
 * one, and HandleCall starts Serve. Serve reads, parses, dispatches through Execute and writes the
 * Answer. When the caller closes or sends an incomplete frame, it closes the socket and sets the
 * worker to NotStarted, so the worker can be handed out again. The data behind each command lives
 * in the static helpers aiServer, aisDataProvider and aisCommandManager.
 */
namespace ZalvaVo.DoubleFace.Server
{
	using System;
	using System.Collections;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading;
	using ZalvaVo.DoubleFace.Command;
	using ZalvaVo.DoubleFace.Data;
	using ZalvaVo.DoubleFace.Utils;

	/// <summary>
	/// Serves one caller on its own thread: reads its messages and answers each of them.
	/// </summary>
	public class aiWorker
	{
		public aiWorker()
		{
			m_state = aiWorkerState.NotInitialized;
		}

		public aiWorkerState State
		{
			get { return m_state; }
		}

		public Socket CallingSocket
		{
			get { return m_socket; }
			set
			{
				m_socket = value;
				// A new socket sets the worker to NotStarted, the same state Serve leaves behind
				// when it ends.
				m_state = aiWorkerState.NotStarted;
			}
		}

		public IPEndPoint RemoteEndPoint
		{
			get { return m_remote; }
			set { m_remote = value; }
		}

		public void HandleCall()
		{
			// Alive is set before the thread starts, so from here until Serve finishes,
			// GetFreeWorker passes over this worker.
			m_state = aiWorkerState.Alive;
			m_thread = new Thread(new ThreadStart(this.Serve));
			m_thread.Name = "Zalvavo Worker Thread";
			// A background thread does not keep the process running at exit.
			m_thread.IsBackground = true;
			m_thread.Start();
		}

		public void Stop()
		{
			if (m_socket != null)
			{
				m_socket.Close();
			}
		}

		private void Serve()
		{
			aisTrace.Log(aieTraceLevel.InformationLevel1, aieTraceSource.Worker, "Serving " + m_remote);
			try
			{
				// a caller that closes its end is readable with nothing to read
				while (m_socket.Poll(-1, SelectMode.SelectRead) && m_socket.Available > 0)
				{
					string text = aisCommunication.ReadMessage(m_socket);
					// An incomplete frame ends the session without reaching Message's parse
					// exception.
					if (!Message.CheckMessageCompleted(text))
					{
						break;
					}
					Message cmd = new Message(text);
					aisCommunication.SendMessage(m_socket, Execute(cmd).ToString());
				}
			}
			catch (Exception e)
			{
				aisTrace.Log(aieTraceLevel.Warning, aieTraceSource.Worker, m_remote + ": " + e.Message);
			}
			// Runs after every exit from the loop, including one after a logged exception.
			m_socket.Close();
			m_state = aiWorkerState.NotStarted;
		}

		private static Answer Execute(Message cmd)
		{
			// A parameter missing from the message comes back null, and folder stays null when no
			// SRC_ID was sent.
			string aiId = cmd.Params[eCommandParameter.AI_ID.ToString("F")];
			string srcId = cmd.Params[eCommandParameter.SRC_ID.ToString("F")];
			string className = cmd.Params[eCommandParameter.CLASSNAME.ToString("F")];
			string folder = srcId != null ? aiServer.GetControlDataSource(srcId) : null;
			Answer resp;
			aisTrace.Log(aieTraceLevel.InformationLevel4, aieTraceSource.Worker, "Command " + cmd.CommandCode + " for " + aiId);
			try
			{
				switch ((eCommandCode)cmd.CommandCode)
				{
					case eCommandCode.NOP:
						resp = new Answer(eResponseCode.NOP_OK);
						break;
					case eCommandCode.HELO:
						resp = new Answer(eResponseCode.HELO);
						resp.Params.Add(eCommandParameter.PING_STR.ToString("F"), cmd.Params[eCommandParameter.PING_STR.ToString("F")]);
						break;
					case eCommandCode.SETSRC:
						bool set = aiServer.SetControlDataSource(srcId, cmd.Params[eCommandParameter.SRC_VAL.ToString("F")]);
						resp = new Answer(set ? eResponseCode.SRCSET : eResponseCode.NOTSET);
						break;
					case eCommandCode.GETSRC:
						resp = Send(eResponseCode.SRCSEND, eCommandParameter.SRC_VAL, folder);
						break;
					case eCommandCode.GETDATA:
						resp = Send(eResponseCode.DATASEND, eCommandParameter.XMLDATA, aisDataProvider.GetProviderXml(aiId, folder, className));
						break;
					case eCommandCode.SETDATA:
						bool saved = aisDataProvider.SetProviderXml(aiId, folder, className, cmd.Params[eCommandParameter.XMLDATA.ToString("F")]);
						resp = new Answer(saved ? eResponseCode.DATASET : eResponseCode.NOTSET);
						break;
					case eCommandCode.EXTERNAL:
						// A null from the command manager becomes VOID, so the caller still gets a
						// reply.
						resp = aisCommandManager.HandleCommand(aiId, folder, className, cmd);
						if (resp == null)
						{
							resp = new Answer(eResponseCode.VOID);
						}
						break;
					default:
						resp = new Answer(eResponseCode.UNKNOWN);
						break;
				}
			}
			catch (Exception e)
			{
				aisTrace.Log(aieTraceLevel.Error, aieTraceSource.Worker, "Command " + cmd.CommandCode + " failed: " + e);
				// An exception thrown by a handler still produces an answer: NOTSET for SETDATA
				// and VOID for every other command.
				resp = new Answer(cmd.CommandCode == (short)eCommandCode.SETDATA ? eResponseCode.NOTSET : eResponseCode.VOID);
			}
			return resp;
		}

		private static Answer Send(eResponseCode code, eCommandParameter param, string val)
		{
			// Null or empty content gets NODATA with no parameter. Otherwise the content is sent
			// under the given parameter's name.
			if (val == null || val.Length == 0)
			{
				return new Answer(eResponseCode.NODATA);
			}
			Answer resp = new Answer(code);
			resp.Params.Add(param.ToString("F"), val);
			return resp;
		}

		private aiWorkerState m_state;
		private Socket m_socket;
		private IPEndPoint m_remote;
		private Thread m_thread;
	}

	/// <summary>
	/// The server's workers: a free one serves each accepted caller.
	/// </summary>
	public class aiWorkerCollection
	{
		public aiWorker GetFreeWorker(Socket socket)
		{
			lock (m_workers)
			{
				aiWorker free = null;
				// Reuses the first worker that is not Alive. The list grows only when every worker
				// is busy.
				foreach (aiWorker wrk in m_workers)
				{
					if (wrk.State != aiWorkerState.Alive)
					{
						free = wrk;
						break;
					}
				}
				if (free == null)
				{
					free = new aiWorker();
					m_workers.Add(free);
				}
				free.CallingSocket = socket;
				return free;
			}
		}

		public void Clear()
		{
			lock (m_workers)
			{
				foreach (aiWorker wrk in m_workers)
				{
					// Each worker is stopped by closing its socket, and then the list is emptied.
					wrk.Stop();
				}
				m_workers.Clear();
			}
		}

		private ArrayList m_workers = new ArrayList();
	}
}
