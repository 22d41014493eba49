namespace ZalvaVo.DoubleFace.Server
{
	using System;
	using ZalvaVo.DoubleFace.Utils;

	/// <summary>
	/// Starts the DoubleFace server: DoubleFaceServer [ip [port]], else the "DoubleFaceService" ServerIP and
	/// ServerPort registry entries, else aiServer's defaults. The end of its input stops it.
	/// </summary>
	public class DoubleFaceServer
	{
		static void Main(string[] args)
		{
			string ip = args.Length > 0 ? args[0] : aisRegistry.GetKeyValue("DoubleFaceService", "ServerIP");
			string port = args.Length > 1 ? args[1] : aisRegistry.GetKeyValue("DoubleFaceService", "ServerPort");
			// GetKeyValue returns an empty string rather than null for a missing entry, so an
			// empty check covers both an absent registry value and an empty argument.
			if (ip.Length == 0)
				ip = "0.0.0.0";
			if (port.Length == 0)
				port = "8000";
			aiServer server = new aiServer(ip, int.Parse(port));
			server.Run();
			Console.WriteLine("DoubleFace server running on {0}:{1}; end its input (Ctrl-D) to stop it.", ip, port);
			// Blocks until standard input ends while the listener thread keeps accepting callers.
			Console.In.ReadToEnd();
			server.Stop();
		}
	}
}
