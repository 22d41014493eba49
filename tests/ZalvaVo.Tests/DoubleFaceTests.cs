/*
 * Runs a real aiServer over loopback TCP. ServerFixture starts one server per class with a freshly
 * emptied temporary folder. Each test's constructor maps the control "tree" to that folder through
 * RunningStatus. Send opens a new connection for each command, writes one Message and parses the
 * reply as an Answer. The tests cover port conflicts and restarts, folder selection, the built-in
 * commands from several clients at once, stored provider data, EXTERNAL dispatch, the log file and
 * the Message text format.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ZalvaVo.Data.AiTree;
using ZalvaVo.DoubleFace;
using ZalvaVo.DoubleFace.Command;
using ZalvaVo.DoubleFace.Data;
using ZalvaVo.DoubleFace.Server;
using ZalvaVo.DoubleFace.Utils;
using Xunit;

namespace ZalvaVo.Tests
{
	// the ICommandManager of a provider's assembly, as EXTERNAL finds it
	public class EchoCommands : ICommandManager
	{
		/// <summary>
		/// Appends " handled" to PING_STR, so the test can see that the message reached this
		/// manager.
		/// </summary>
		public Answer HandleCommand(Message cmdMsg)
		{
			Answer resp = new Answer(eResponseCode.EXTERNAL_RESP);
			resp.Params.Add("PING_STR", cmdMsg.Params["PING_STR"] + " handled");
			return resp;
		}
	}

	public class ServerFixture : IDisposable
	{
		public const int Port = 18731;
		public readonly aiServer Server = new aiServer("127.0.0.1", Port);
		/// <summary>
		/// Deleted and recreated on each fixture start, so no stored provider files carry over from
		/// earlier runs.
		/// </summary>
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "doubleface-tests");

		public ServerFixture()
		{
			if (Directory.Exists(Folder))
				Directory.Delete(Folder, true);
			Directory.CreateDirectory(Folder);
			Server.Run();
		}

		public void Dispose()
		{
			Server.Stop();
		}
	}

	public class DoubleFaceTests : IClassFixture<ServerFixture>
	{
		const string AiTreeClass = "ZalvaVo.Data.AiTree.AiTreeData, ZalvaVo.AiTreeDataProvider";
		ServerFixture m_fx;

		public DoubleFaceTests(ServerFixture fx)
		{
			m_fx = fx;
			string ip = "127.0.0.1";
			int port = ServerFixture.Port;
			// Runs before every test, so each test starts with "tree" mapped to the fixture
			// folder.
			Assert.True(aiServer.RunningStatus(ref ip, ref port, null, "tree", fx.Folder, false));
		}

		static Answer Send(eCommandCode code, params string[] nameValues)
		{
			Message cmd = new Message();
			cmd.CommandCode = (short)code;
			// Every command carries SRC_ID "tree". Another SRC_ID pair is added under the same
			// name, so NameValueCollection joins the two, e.g. "tree,other", and the server sees
			// that joined id.
			cmd.Params.Add("SRC_ID", "tree");
			// nameValues alternates names and values, e.g. "AI_ID", "x", "CLASSNAME", ... An odd
			// count throws on the missing value.
			for (int i = 0; i < nameValues.Length; i += 2)
				cmd.Params.Add(nameValues[i], nameValues[i + 1]);
			using (Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
			{
				s.Connect(new IPEndPoint(IPAddress.Loopback, ServerFixture.Port));
				aisCommunication.SendMessage(s, cmd.ToString());
				return new Answer(aisCommunication.ReadMessage(s));
			}
		}

		public static AiTreeData SampleTree()
		{
			AiTreeData tree = new AiTreeData();
			AiTreeItem root = tree.Add();
			root.Text = "Root <&> \"1\"";
			root.Icon = "folder.gif";
			root.OpenedIcon = "open.gif";
			root.Url = "http://zalvavo/?a=1&b=2";
			root.Target = "main";
			root.Method = "GET";
			root.Id = "n1";
			root.Data = "d1";
			root.SetFields("color", "red");
			root.ChildItems.Add().Text = "Child";
			root.ChildItems[0].ChildItems.Add().Text = "Grandchild";
			tree.Add().Text = "Second";
			tree.Skin = new AiSkin("blue", "skins/blue");
			AiPreference pref = new AiPreference();
			pref.Name = "back";
			pref.TypeName = "color";
			pref.Value = "#00f";
			tree.Skin.Preferences.Add(pref.Name, pref);
			tree.SelectedNodesId.Add("n1");
			tree.SelectedNodesData.Add("d1");
			tree.OpenNodes.Add("n1");
			tree.OpenDepths.Add("2");
			return tree;
		}

		[Fact]
		public void SecondServerOnTheSamePortFailsAndAStoppedOneIsNotRunning()
		{
			// The fixture already listens on Port, so a second Run there must fail with
			// PortAlreadyInUse.
			aiServerException e = Assert.Throws<aiServerException>(delegate { new aiServer("127.0.0.1", ServerFixture.Port).Run(); });
			Assert.Equal(aiServerExceptionType.PortAlreadyInUse, e.ServerExceptionType);

			aiServer other = new aiServer("127.0.0.1", ServerFixture.Port + 1);
			other.Run();
			string ip = "127.0.0.1";
			int port = ServerFixture.Port + 1;
			Assert.True(aiServer.RunningStatus(ref ip, ref port, null, null, null, false));
			other.Stop();
			// RunningStatus must report false for a stopped server. The same object must then be
			// able to Run again, and calling Dispose twice or Stop before any Run must not throw.
			Assert.False(aiServer.RunningStatus(ref ip, ref port, null, "tree", m_fx.Folder, false));
			other.Run();
			Assert.True(aiServer.RunningStatus(ref ip, ref port, null, null, null, false));
			other.Dispose();
			other.Dispose();
			new aiServer("127.0.0.1", ServerFixture.Port + 2).Stop();
		}

		[Fact]
		public void RunningStatusSelectsTheControlsFolder()
		{
			Assert.Equal(m_fx.Folder, Send(eCommandCode.GETSRC).Params["SRC_VAL"]);
			Assert.Equal(eResponseCode.NODATA, Send(eCommandCode.GETSRC, "SRC_ID", "other").eCode);

			// a peer that answers SETSRC with a failure: not running for this control
			TcpListener peer = new TcpListener(IPAddress.Loopback, ServerFixture.Port + 3);
			peer.Start();
			Thread answer = new Thread(delegate()
			{
				using (Socket s = peer.AcceptSocket())
				{
					aisCommunication.ReadMessage(s);
					aisCommunication.SendMessage(s, new Answer(eResponseCode.NOTSET).ToString());
				}
			});
			answer.Start();
			string ip = "127.0.0.1";
			int port = ServerFixture.Port + 3;
			Assert.False(aiServer.RunningStatus(ref ip, ref port, null, "tree", m_fx.Folder, false));
			// Waits until the peer's reply has been sent before its listener stops.
			answer.Join();
			peer.Stop();
		}

		[Fact]
		public void EachCommandGetsItsAnswerFromClientsOneAfterAnotherAndAtOnce()
		{
			Assert.Equal(eResponseCode.NOP_OK, Send(eCommandCode.NOP).eCode);
			// A code outside the worker's switch gets UNKNOWN.
			Assert.Equal(eResponseCode.UNKNOWN, Send((eCommandCode)999).eCode);
			// Because of how Send builds the message, this sets "tree,second", and the GETSRC
			// below with the same pair reads it back.
			Assert.Equal(eResponseCode.SRCSET, Send(eCommandCode.SETSRC, "SRC_ID", "second", "SRC_VAL", "elsewhere").eCode);
			Assert.Equal("elsewhere", Send(eCommandCode.GETSRC, "SRC_ID", "second").Params["SRC_VAL"]);

			Answer[] answers = new Answer[8];
			Thread[] callers = new Thread[answers.Length];
			for (int i = 0; i < callers.Length; i++)
			{
				// n copies i for the closure; capturing i itself could let a thread see a later
				// value.
				int n = i;
				// Eight callers at once must each get HELO echoing their own PING_STR, so answers
				// must not cross between connections.
				callers[i] = new Thread(delegate() { answers[n] = Send(eCommandCode.PING, "PING_STR", "ping " + n); });
				callers[i].Start();
			}
			for (int i = 0; i < callers.Length; i++)
			{
				callers[i].Join();
				Assert.Equal(eResponseCode.HELO, answers[i].eCode);
				Assert.Equal("ping " + i, answers[i].Params["PING_STR"]);
			}

			// several messages on one connection, one sent in pieces
			using (Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
			{
				s.Connect(new IPEndPoint(IPAddress.Loopback, ServerFixture.Port));
				// The first message is split over two sends, and its answer must carry the joined
				// PING_STR "ab". A second message on the same connection must still be answered.
				aisCommunication.SendMessage(s, "<Message code=\"110\"><PING_STR>a");
				aisCommunication.SendMessage(s, "b</PING_STR></Message>");
				Assert.Equal("ab", new Answer(aisCommunication.ReadMessage(s)).Params["PING_STR"]);
				aisCommunication.SendMessage(s, "<Message code=\"100\"></Message>");
				Assert.Equal(eResponseCode.NOP_OK, new Answer(aisCommunication.ReadMessage(s)).eCode);
			}
		}

		[Fact]
		public void SetDataKeepsTheTreeForGetData()
		{
			string xml = ((IDataProvider)SampleTree()).XmlString;
			Assert.Equal(eResponseCode.DATASET, Send(eCommandCode.SETDATA, "AI_ID", "http://site/my_tree.1", "CLASSNAME", AiTreeClass, "XMLDATA", xml).eCode);
			string file = Path.Combine(m_fx.Folder, aisDataProvider.FileName("http://site/my_tree.1"));
			Assert.Equal("site-mytree1.config", Path.GetFileName(file));
			Assert.True(File.Exists(file));

			Answer got = Send(eCommandCode.GETDATA, "AI_ID", "http://site/my_tree.1");
			Assert.Equal(eResponseCode.DATASEND, got.eCode);
			Assert.Equal(xml, got.Params["XMLDATA"]);

			Assert.Equal(eResponseCode.NODATA, Send(eCommandCode.GETDATA, "AI_ID", "none").eCode);
			// An unknown class, XML that does not parse, and a source id with no folder (here
			// "tree,unset") each give NOTSET.
			Assert.Equal(eResponseCode.NOTSET, Send(eCommandCode.SETDATA, "AI_ID", "none", "CLASSNAME", "No.Such, Class", "XMLDATA", xml).eCode);
			Assert.Equal(eResponseCode.NOTSET, Send(eCommandCode.SETDATA, "AI_ID", "bad", "CLASSNAME", AiTreeClass, "XMLDATA", "<Zalvavo>").eCode);
			Assert.Equal(eResponseCode.NOTSET, Send(eCommandCode.SETDATA, "SRC_ID", "unset", "AI_ID", "x", "CLASSNAME", AiTreeClass, "XMLDATA", xml).eCode);

			// Once the provider's file is deleted, GETDATA answers NODATA again.
			aisDataProvider.DeleteProvider("http://site/my_tree.1", m_fx.Folder);
			Assert.False(File.Exists(file));
			Assert.Equal(eResponseCode.NODATA, Send(eCommandCode.GETDATA, "AI_ID", "http://site/my_tree.1").eCode);
		}

		[Fact]
		public void ExternalReachesTheProvidersCommandManager()
		{
			// A class in this assembly leads EXTERNAL to EchoCommands. For AiTreeClass the test
			// expects VOID, which the worker sends when the manager returns null or the command
			// throws.
			Answer resp = Send(eCommandCode.EXTERNAL, "AI_ID", "ext", "CLASSNAME", "Any, ZalvaVo.Tests", "PING_STR", "go");
			Assert.Equal(eResponseCode.EXTERNAL_RESP, resp.eCode);
			Assert.Equal("go handled", resp.Params["PING_STR"]);
			Assert.Equal(eResponseCode.VOID, Send(eCommandCode.EXTERNAL, "AI_ID", "ext", "CLASSNAME", AiTreeClass).eCode);
		}

		[Fact]
		public void TheLogFileGetsTheServersLines()
		{
			// The log is read from a fixed path under Program Files. It must contain the worker's
			// line for this NOP and the client's Warning trace.
			string log = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "zalvaVo"), "zalvaVo.log");
			Send(eCommandCode.NOP, "AI_ID", "logged-id");
			aisTrace.Trace(aieTraceLevel.Warning, aieTraceSource.Client, "traced");
			string text = File.ReadAllText(log);
			Assert.Contains("Information detail ZalvaVo WorkerThread: Command 100 for logged-id", text);
			Assert.Contains("Warning ZalvaVo Client: traced", text);
		}

		[Fact]
		public void OnlyAWholeMessageIsCompleteAndAnyTextSurvives()
		{
			Message msg = new Message();
			msg.CommandCode = 150;
			// The value holds a closing </Message> tag, markup, entities, CR LF and a tab.
			// Encoding must stop the frame from ending early and bring the value back exactly.
			msg.Params.Add("XMLDATA", "<a b=\"&amp;\">\r\n</Message>\t&lt;</a>");
			msg.Params.Add("AI_ID", "");
			string text = msg.ToString();
			// Without its last character the text has no closing tag, so it is not complete.
			Assert.False(Message.CheckMessageCompleted(text.Substring(0, text.Length - 1)));
			Assert.False(Message.CheckMessageCompleted(null));
			Message back = new Message(text);
			Assert.Equal(150, back.CommandCode);
			Assert.Equal(msg.Params["XMLDATA"], back.Params["XMLDATA"]);
			// An empty value is still written as an element, and it is read back as "", not null.
			Assert.Equal("", back.Params["AI_ID"]);
			Assert.Equal("", aisTextConv.AsciiString(new System.Collections.ArrayList()));
		}
	}
}
