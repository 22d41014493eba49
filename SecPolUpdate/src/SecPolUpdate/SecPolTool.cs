/*
 * Reads command-line options, then runs caspol.exe from the runtime's own directory to replace
 * machine-level code groups for a list of URLs. "/url" takes a semicolon-separated list of
 * name|url pairs. For each pair the group with that name is removed first. Unless "/remove" was
 * given, a group under 1. is then added granting the chosen permission set. Caspol output and
 * start failures are appended to caspol.log beside this executable through Log.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Collections;
using System.ComponentModel;

namespace SecPolUpdate
{
	class SecPolTool
	{
		[STAThread]
		static void Main(string[] args)
		{
			string[] allowedDirs = null;
			string policyLevel = "FullTrust";
			bool exclusive = true;
			bool onlyRemove = false;

			if(args != null && args.Length > 0)
			{
				for(int i=0; i<args.Length; ++i)
				{
					string opt = args[i];
					if(opt.StartsWith("/")||opt.StartsWith("-"))
					{
						if(opt.Length > 0)
						{
							// Drops the one-character prefix and lowercases, so "-URL" and "/url"
							// select the same case.
							opt = opt.Substring(1).ToLower();
							switch(opt)
							{
								case "url":
									// The pre-increment takes the next argument as the option's
									// value; if the option is last, nothing is read and the loop
									// ends.
									if(args.Length > ++i)
										allowedDirs = args[i].Split(';');
									break;
								case "level":
									if(args.Length > ++i)
										policyLevel = args[i];
									break;
								case "ex":
									if(args.Length > ++i)
										exclusive = args[i] == "on";
									break;
								case "remove":
									onlyRemove = true;
									break;
							}
						}
					}
				}
			}

			// typeof(Type).Assembly is mscorlib, so caspol.exe is looked for in the running CLR's
			// directory.
			string caspolPath = Path.Combine(Path.GetDirectoryName(typeof(Type).Assembly.Location), "caspol.exe");
			string logPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "caspol.log");
			
			if(File.Exists(caspolPath)&&allowedDirs != null&&allowedDirs.Length > 0)
			{
				ArrayList configuredUrls = new ArrayList(); 
				foreach(string urlItem in allowedDirs)
				{
					string[] keyvalue = urlItem.Split('|');
					// Entries without exactly one '|', such as "A" or "A|B|C", are skipped with
					// nothing logged.
					if(keyvalue.Length == 2)
					{
						// Quotes are stripped because both values are wrapped in quotes again in
						// the caspol arguments.
						keyvalue[0] = keyvalue[0].Replace("\"", "");
						keyvalue[1] = keyvalue[1].Replace("\"", "");
						string removeArgs = string.Format("-quiet -pp off -machine -remgroup \"{0}\"", keyvalue[0]);
						string trustArgs = string.Format("-quiet -pp off -machine -addgroup 1. -url \"{0}\" \"{1}\" -exclusive {2} -name \"{3}\" -description \"Northwind control local code policy\"", keyvalue[1], policyLevel.Replace("\"", ""), exclusive?"on":"off", keyvalue[0] );
						ProcessStartInfo processInfo = null;
						Process process = null;
						try
						{
							processInfo = new ProcessStartInfo(caspolPath, removeArgs);
							processInfo.CreateNoWindow = true;
							processInfo.RedirectStandardOutput = true; 
							processInfo.UseShellExecute = false;
							processInfo.WindowStyle = ProcessWindowStyle.Hidden;
							process = Process.Start(processInfo);
							// Output is read to the end before WaitForExit so a full redirected
							// pipe cannot block the child.
							string output = process.StandardOutput.ReadToEnd();
							process.WaitForExit();
							Log(logPath, output);
							
							// Each URL is added once per run: "A|x;B|x" removes groups A and B but
							// adds only A.
							if(!onlyRemove && !configuredUrls.Contains(keyvalue[1])) 
							{
								process.Close();
								processInfo = new ProcessStartInfo(caspolPath,trustArgs);
								processInfo.CreateNoWindow = true;
								processInfo.RedirectStandardOutput = true; 
								processInfo.UseShellExecute = false;
								processInfo.WindowStyle = ProcessWindowStyle.Hidden;
								process = Process.Start(processInfo);
								output = process.StandardOutput.ReadToEnd();
								process.WaitForExit();
								Log(logPath, output);
								configuredUrls.Add(keyvalue[1]);
							}
						}
						catch(Win32Exception e)
						{
							// Only a failed start is caught here; the loop goes on with the next
							// pair.
							Log(logPath, "Caspol.exe could not be started : "+e.Message);
						}
						finally
						{
							processInfo = null;
							if(process != null)
								process.Close();
							process = null;
						}
					}
				}
				if(configuredUrls != null)
					configuredUrls.Clear();
				configuredUrls = null;
			}
			else if( allowedDirs == null || allowedDirs.Length == 0)
			{
				Log(logPath, "No trust url specified");
			}
			else 
			{
				Log(logPath, "Caspol.exe file not foud at : "+caspolPath);
			}		
		}

		static void Log(string logPath, string str2Log)
		{
			TextWriter _LogWriter = null;
			try
			{
				// AppendText creates the log if absent; any write failure is ignored so logging
				// never stops the run.
				_LogWriter = File.AppendText(logPath);
				_LogWriter.WriteLine(str2Log);
				_LogWriter.Flush();
			}
			catch(System.Exception)
			{
			}
			finally
			{
				if(_LogWriter != null)
					_LogWriter.Close();
			}
		}
	}
}
