namespace ZalvaVo.DoubleFace.Examples
{
	using System;
	using System.Net;
	using System.Net.Sockets;
	using ZalvaVo.DoubleFace.Server;

	/// <summary>
	/// DoubleFaceClient IP PORT CONTROL FOLDER [CODE [NAME=value ...]]: asks whether the server runs and selects
	/// the control's data folder, then sends one command (eCommandCode's name or number) and prints the answer.
	/// </summary>
	public class DoubleFaceClient
	{
		static void Main(string[] args)
		{
			string ip = args[0];
			int port = int.Parse(args[1]);
			bool running = aiServer.RunningStatus(ref ip, ref port, null, args[2], args[3], false);
			Console.WriteLine("RunningStatus: {0}", running);
			if (!running || args.Length < 5)
				return;

			Message cmd = new Message();
			cmd.CommandCode = (short)(eCommandCode)Enum.Parse(typeof(eCommandCode), args[4], true);
			cmd.Params.Add(eCommandParameter.SRC_ID.ToString("F"), args[2]);
			for (int i = 5; i < args.Length; i++)
			{
				string[] nameValue = args[i].Split(new char[]{'='}, 2);
				cmd.Params.Add(nameValue[0], nameValue[1]);
			}
			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			socket.Connect(new IPEndPoint(IPAddress.Parse(ip), port));
			aisCommunication.SendMessage(socket, cmd.ToString());
			Answer answer = new Answer(aisCommunication.ReadMessage(socket));
			socket.Close();
			Console.WriteLine("Answer: {0} ({1})", answer.eCode, (int)answer.eCode);
			foreach (string name in answer.Params.AllKeys)
				Console.WriteLine("{0} = {1}", name, answer.Params[name]);
		}
	}
}
