// Stand-in for the vendor's registration page (TreeWizard's cURL), a licence server: it always refuses.
// The wizard reaches it as its HTTP proxy (http_proxy=http://127.0.0.1:PORT): it reads each posted form,
// prints it, and answers FIELD[status]="refused" with no key.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web;

namespace RegistrationServer
{
	public class RegistrationServer
	{
		private TcpListener m_listener;

		public RegistrationServer(int port)
		{
			m_listener = new TcpListener(IPAddress.Loopback, port);
			m_listener.Start();
		}

		// usage: RegistrationServer.exe PORT
		static void Main(string[] args)
		{
			RegistrationServer server = new RegistrationServer(int.Parse(args[0]));
			Console.WriteLine("Registration stand-in on 127.0.0.1:{0}, refusing every registration", args[0]);
			while(true)
			{
				NameValueCollection form = server.AnswerOne();
				foreach(string name in form.AllKeys)
					Console.WriteLine("  {0} = {1}", name, form[name]);
				Console.WriteLine("-> refused");
			}
		}

		// Answers one request and gives the form that it posted
		public NameValueCollection AnswerOne()
		{
			using(Socket socket = m_listener.AcceptSocket())
			using(NetworkStream stream = new NetworkStream(socket))
			{
				StringBuilder head = new StringBuilder();
				while(!head.ToString().EndsWith("\r\n\r\n"))
					head.Append((char)stream.ReadByte());
				string headers = head.ToString();
				Console.WriteLine(headers.Substring(0, headers.IndexOf('\r')));
				int length = 0;
				foreach(string line in headers.Split('\n'))
					if(line.ToLower().StartsWith("content-length:"))
						length = int.Parse(line.Substring(15).Trim());
				byte[] body = new byte[length];
				for(int read = 0; read < length; )
					read += stream.Read(body, read, length - read);

				byte[] answer = Encoding.ASCII.GetBytes("FIELD[status]=\"refused\"");
				byte[] reply = Encoding.ASCII.GetBytes(String.Format("HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\nContent-Length: {0}\r\nConnection: close\r\n\r\n", answer.Length));
				stream.Write(reply, 0, reply.Length);
				stream.Write(answer, 0, answer.Length);
				return HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body));
			}
		}
	}
}
