// Stand-in for caspol.exe, the .NET Framework's code access security policy tool, which Mono lacks.
// It keeps the machine policy's named code groups in caspol.policy beside itself, one line a group:
// name|url|permission set|exclusive|description. Only what SecPolUpdate asks of it is done.
using System;
using System.Collections;
using System.IO;
using System.Reflection;

namespace Caspol
{
	class Caspol
	{
		static int Main(string[] args)
		{
			string policyPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "caspol.policy");
			ArrayList groups = new ArrayList();
			if(File.Exists(policyPath))
				groups.AddRange(File.ReadAllLines(policyPath));

			string remove = null, url = null, level = null, exclusive = "off", name = null, description = string.Empty;
			bool add = false;
			for(int i=0; i<args.Length; ++i)
			{
				switch(args[i].ToLower())
				{
					case "-quiet":
					case "-machine":
						break;
					case "-pp":
						++i;
						break;
					case "-remgroup":
						remove = Next(args, ref i);
						break;
					case "-addgroup":
						add = true;
						// The parent label that follows -addgroup is skipped and never used, so
						// each new group is simply appended to the list; caspol.exe instead places
						// the new group under that parent.
						Next(args, ref i);
						break;
					case "-url":
						url = Next(args, ref i);
						level = Next(args, ref i);
						break;
					case "-exclusive":
						exclusive = Next(args, ref i);
						break;
					case "-name":
						name = Next(args, ref i);
						break;
					case "-description":
						description = Next(args, ref i);
						break;
					default:
						Console.WriteLine("ERROR: Unknown option \"{0}\"", args[i]);
						return 1;
				}
			}

			if(remove != null)
			{
				// Only a group's name is matched here, while caspol.exe also accepts a numeric
				// label.
				int index = Find(groups, remove);
				if(index < 0)
				{
					Console.WriteLine("ERROR: Unknown code group: {0}", remove);
					return 1;
				}
				groups.RemoveAt(index);
				Console.WriteLine("Removed code group from the Machine level: {0}", remove);
			}
			else if(add)
			{
				if(name == null || url == null || level == null)
				{
					Console.WriteLine("ERROR: -addgroup needs -url URL LEVEL and -name NAME");
					return 1;
				}
				if(Find(groups, name) >= 0)
				{
					Console.WriteLine("ERROR: A code group named {0} already exists", name);
					return 1;
				}
				groups.Add(String.Format("{0}|{1}|{2}|{3}|{4}", name, url, level, exclusive, description));
				Console.WriteLine("Added code group {0} to the Machine level: url {1}, permission set {2}, exclusive {3}", name, url, level, exclusive);
			}
			File.WriteAllLines(policyPath, (string[])groups.ToArray(typeof(string)));
			Console.WriteLine("Success");
			return 0;
		}

		static string Next(string[] args, ref int i)
		{
			return ++i < args.Length ? args[i] : null;
		}

		static int Find(ArrayList groups, string name)
		{
			for(int i=0; i<groups.Count; ++i)
				if(((string)groups[i]).Split('|')[0] == name)
					return i;
			return -1;
		}
	}
}
