/*
 * Runs the SecPolUpdate tool's non-public static Main through reflection and checks the policy
 * file and log it leaves. Each test starts by copying the caspol.exe from the tool's directory
 * into the runtime directory and deleting the policy and log, so runs cannot see each other's
 * output. The /url value holds ';'-separated name|url groups, and /level, /ex and /remove set the
 * trust level, the flag and removal.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalvaVo.Tests
{
	public class SecPolUpdateTests : IDisposable
	{
		/// <summary>
		/// This is the directory of the assembly that defines System.Type, that is, the runtime's
		/// core library.
		/// </summary>
		static readonly string MonoDir = Path.GetDirectoryName(typeof(Type).Assembly.Location);
		static readonly string Caspol = Path.Combine(MonoDir, "caspol.exe");
		static readonly string Policy = Path.Combine(MonoDir, "caspol.policy");
		static readonly Assembly Tool = Assembly.Load("SecPolUpdate");
		static readonly string Log = Path.Combine(Path.GetDirectoryName(Tool.Location), "caspol.log");

		public SecPolUpdateTests()
		{
			File.Copy(Path.Combine(Path.GetDirectoryName(Tool.Location), "caspol.exe"), Caspol, true);
			File.Delete(Policy);
			File.Delete(Log);
		}

		public void Dispose()
		{
			File.Delete(Policy);
		}

		static void Run(params string[] args)
		{
			// The argument array is wrapped in an object[] so that Main receives it as its single
			// string[] parameter, and any exception Main throws comes back wrapped in
			// TargetInvocationException.
			Tool.GetType("SecPolUpdate.SecPolTool").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { args });
		}

		[Fact]
		public void TrustAddsEachGroupOnceAndLogsCaspol()
		{
			// "Again" repeats the URL of "Tools", and only the first group with that URL is
			// expected in the policy.
			Run("/url", "ZalvaVo|file:///opt/zalvavo/*;Tools|file:///opt/tools/*;Again|file:///opt/tools/*", "/level", "FullTrust", "/ex", "on");
			Assert.Equal(new string[] { "ZalvaVo|file:///opt/zalvavo/*|FullTrust|on|Northwind control local code policy", "Tools|file:///opt/tools/*|FullTrust|on|Northwind control local code policy" }, File.ReadAllLines(Policy));
			string log = File.ReadAllText(Log);
			Assert.Contains("Unknown code group: ZalvaVo", log);
			Assert.Contains("Added code group Tools", log);
			Assert.DoesNotContain("Added code group Again", log);

			// Running again with an existing name replaces that group's line, and the new line is
			// expected last, at index 1. The options are also given in a different order.
			Run("/url", "ZalvaVo|file:///opt/other/*", "/ex", "off", "/level", "Internet");
			Assert.Equal("ZalvaVo|file:///opt/other/*|Internet|off|Northwind control local code policy", File.ReadAllLines(Policy)[1]);
		}

		[Fact]
		public void RemoveOnlyRemovesTheGroups()
		{
			// With /level and /ex left out, the policy line is expected to have FullTrust and on.
			Run("/url", "ZalvaVo|file:///opt/zalvavo/*;Tools|file:///opt/tools/*");
			Run("/url", "ZalvaVo|file:///opt/zalvavo/*", "/remove");
			Assert.Equal(new string[] { "Tools|file:///opt/tools/*|FullTrust|on|Northwind control local code policy" }, File.ReadAllLines(Policy));
			Assert.Contains("Removed code group from the Machine level: ZalvaVo", File.ReadAllText(Log));
		}

		[Fact]
		public void MissingUrlOrCaspolIsLogged()
		{
			Run("/level", "FullTrust");
			// Without /url, this message is expected to be the only text in the log.
			Assert.Equal("No trust url specified", File.ReadAllText(Log).Trim());
			// With caspol.exe gone, the tool logs the path it looked for and writes no policy
			// file.
			File.Delete(Caspol);
			Run("/url", "ZalvaVo|file:///opt/zalvavo/*");
			Assert.Contains("Caspol.exe file not foud at : " + Caspol, File.ReadAllText(Log));
			Assert.False(File.Exists(Policy));
		}
	}
}
