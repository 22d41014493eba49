/*
 * Writes trace messages both to a Windows event log named "zalvaVo" and to a text file under
 * Program Files. Trace sends every level except InformationLevel2 to the event log, registering
 * the event source first when needed. It then always appends the same message to the file through
 * Log. TraceLevel and TraceSource turn the enums into the labels used in both outputs.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace ZalvaVo.DoubleFace.Utils
{
	public class aisTrace
	{
		public const string LogName="zalvaVo";
		private static string LogFolder;
		private static string LogFilePath; 

		static aisTrace()
		{
			// Gives a path such as <Program Files>\zalvaVo\zalvaVo.log; Log creates the folder on
			// each call.
			LogFolder=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),LogName);
			LogFilePath=Path.Combine(LogFolder,"zalvaVo.log");
		}
	
		public static void Trace(aieTraceSource source,string message)
		{
			// Defaults to InformationLevel2, which Trace writes only to the file.
			Trace(aieTraceLevel.InformationLevel2,source,message);
		}

		public static void Trace(aieTraceLevel level,aieTraceSource source,string message)
		{
			if(level!=aieTraceLevel.InformationLevel2)
			{
				EventLog logger=GetEventLog(source);	
				if(logger!=null)
				{
					// The label keeps Critical apart from Error, since both map to the Error entry
					// type, e.g. "CRITICAL Error: ...".
					string msg=TraceLevel(level)+": "+message; //append original event level
					EventLogEntryType el;
					switch(level)
					{
						case aieTraceLevel.Critical:
							el=EventLogEntryType.Error;
							break;
						case aieTraceLevel.Error:
							el=EventLogEntryType.Error;
							break;
						case aieTraceLevel.Warning:
							el=EventLogEntryType.Warning;
							break;
						case aieTraceLevel.InformationLevel1:
							el=EventLogEntryType.Information;
							break;
						case aieTraceLevel.InformationLevel2:
						case aieTraceLevel.InformationLevel4:
						case aieTraceLevel.Report:
							el=EventLogEntryType.Information;
							break;
						default:
							el=EventLogEntryType.Error;
							break;   
					}
					logger.WriteEntry(msg,el); 
					logger.Close();
				}
			}
			Log(level,source,message);
		}

		private static EventLog GetEventLog(aieTraceSource source)
		{
			// CreateEventSource registers the source and also creates the log if it does not exist
			// yet.
			if(!EventLog.Exists(LogName))	
				EventLog.CreateEventSource(TraceSource(source),LogName);			

			if(!EventLog.SourceExists(TraceSource(source)))
				EventLog.CreateEventSource(TraceSource(source),LogName);		

			EventLog log=new EventLog();
			log.Source=TraceSource(source);
			log.Log=LogName;

			return log;
		}
		
		public static void Log(aieTraceLevel level,aieTraceSource source,string message)
		{
			try
			{
				// Locking on the type serializes appends from concurrent threads in this process.
				lock(typeof(aisTrace))
				{
					Directory.CreateDirectory(LogFolder);
					// Each line looks like "<date time> Warning ZalvaVo Server: message"; any
					// failure here is swallowed, so file logging never throws.
					File.AppendAllText(LogFilePath,string.Format("{0} {1} {2}: {3}{4}",DateTime.Now,TraceLevel(level),TraceSource(source),message,Environment.NewLine));
				}
			}
			catch(Exception)
			{
			}
		}

		private static string TraceLevel(aieTraceLevel level)
		{
			string msg=string.Empty;
			switch(level)
			{
				case aieTraceLevel.Critical:
					msg="CRITICAL Error";
					break;
				case aieTraceLevel.Error:
					msg="Error";
					break;
				case aieTraceLevel.Warning:
					msg="Warning";
					break;
				case aieTraceLevel.InformationLevel1:
					msg="Information";
					break;
				case aieTraceLevel.InformationLevel2:
				case aieTraceLevel.InformationLevel4:
					msg="Information detail";
					break;
				case aieTraceLevel.Report:
					msg="Report";
					break;
				default:
					msg="Unreferenced";
					break;
			}

			return msg;
		}

		private static string TraceSource(aieTraceSource source)
		{
			string src=string.Empty;
			switch(source)
			{
				case aieTraceSource.Server:
					src="ZalvaVo Server";
					break;
				case aieTraceSource.Client:
					src="ZalvaVo Client";
					break;
				case aieTraceSource.Worker:
					src="ZalvaVo WorkerThread";
					break;
				case aieTraceSource.Control:
					src="ZalvaVo Control";
					break;
				default:
					// Other has no case of its own and falls back to the plain "ZalvaVo" source.
					src="ZalvaVo";
					break;
			}

			return src;
		}

	}
}
