// Stand-in for Visual Studio, the host program of ToolboxInstallerAddIn: it is not rebuilt.
// It starts the add-in as Visual Studio does and keeps the toolbox in memory. Its DTE answers,
// through a RealProxy over each EnvDTE interface, only the members that the add-in calls.
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using EnvDTE;
using Extensibility;
using Microsoft.Win32;
using ToolboxInstallerAddIn;

namespace VisualStudio
{
	public class Host
	{
		public const string ToolBoxWindow = Constants.vsWindowKindToolbox;

		public readonly ArrayList Commands = new ArrayList();
		public readonly Tab Tabs = new Tab(null, null);
		public readonly _DTE Dte;

		public Host()
		{
			Dte = (_DTE)Automation.Wrap(typeof(_DTE), this);
		}

		// usage: VisualStudio.exe [/startup] [NAME=PATH;ENABLED ...]
		static void Main(string[] args)
		{
			bool startup = false;
			ArrayList entries = new ArrayList();
			foreach(string arg in args)
			{
				if(arg == "/startup")
					startup = true;
				else
					entries.Add(arg);
			}
			if(entries.Count > 0)
				WriteEntries((string[])entries.ToArray(typeof(string)));

			Host host = new Host();
			Connect addIn = new Connect();
			Array custom = new object[0];
			addIn.OnConnection(host.Dte, startup ? ext_ConnectMode.ext_cm_Startup : ext_ConnectMode.ext_cm_AfterStartup, null, ref custom);
			if(startup)
				addIn.OnStartupComplete(ref custom);
			Console.WriteLine("After OnConnection:");
			host.Print();
			addIn.OnDisconnection(ext_DisconnectMode.ext_dm_UserClosed, ref custom);
			Console.WriteLine("After OnDisconnection:");
			host.Print();
		}

		// as the product's setup does: HKLM\Software\ZalvaVo\ToolboxEntries, one value NAME = "PATH;ENABLED" an entry
		public static void WriteEntries(string[] entries)
		{
			Registry.LocalMachine.CreateSubKey(@"Software\ZalvaVo").DeleteSubKeyTree("ToolboxEntries", false);
			RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\ZalvaVo\ToolboxEntries");
			foreach(string entry in entries)
			{
				string[] nameValue = entry.Split(new char[]{'='}, 2);
				key.SetValue(nameValue[0], nameValue.Length > 1 ? nameValue[1] : string.Empty);
			}
			key.Close();
		}

		public void Print()
		{
			Console.WriteLine("  commands run: {0}", String.Join(", ", (string[])Commands.ToArray(typeof(string))));
			foreach(Tab tab in Tabs.Items)
			{
				Console.WriteLine("  tab \"{0}\"", tab.Name);
				foreach(Tab item in tab.Items)
					Console.WriteLine("    {0}  {1}", item.Name, item.Data);
			}
		}

		// _DTE
		public Windows get_Windows()
		{
			return (Windows)Automation.Wrap(typeof(Windows), new WindowList(this));
		}

		public void ExecuteCommand(string name, string args)
		{
			// Only records the name; Visual Studio would run the command, so none of its effects
			// happen here.
			Commands.Add(name);
		}

		// Window of the toolbox, and its ToolBox
		public object get_Object()
		{
			return Automation.Wrap(typeof(ToolBox), this);
		}

		public ToolBoxTabs get_ToolBoxTabs()
		{
			return (ToolBoxTabs)Automation.Wrap(typeof(ToolBoxTabs), Tabs);
		}
	}

	class WindowList
	{
		Host m_host;

		public WindowList(Host host)
		{
			m_host = host;
		}

		public Window Item(object index)
		{
			if(String.Compare(index as string, Host.ToolBoxWindow, true) == 0)
				return (Window)Automation.Wrap(typeof(Window), m_host);
			// Only the toolbox window exists here; Visual Studio also returns its other windows by
			// kind.
			throw new ArgumentException("no such window: " + index);
		}
	}

	// A toolbox entry that holds entries: the list of tabs, a tab with its items, or an item.
	public class Tab
	{
		public readonly string Name;
		public readonly object Data;
		public readonly ArrayList Items = new ArrayList();
		Tab m_owner;

		public Tab(string name, object data)
		{
			Name = name;
			Data = data;
		}

		Tab Append(string name, object data)
		{
			Tab added = new Tab(name, data);
			added.m_owner = this;
			Items.Add(added);
			return added;
		}

		// ToolBoxTabs and ToolBoxItems
		public ToolBoxTab Add(string name)
		{
			Tab tab = Append(name, null);
			tab.Append("Pointer", null);	// as in Visual Studio, a new tab holds the Pointer
			return (ToolBoxTab)Automation.Wrap(typeof(ToolBoxTab), tab);
		}

		public ToolBoxItem Add(string name, object data, vsToolBoxItemFormat format)
		{
			// The format is ignored; Visual Studio uses it to read the data.
			return (ToolBoxItem)Automation.Wrap(typeof(ToolBoxItem), Append(name, data));
		}

		public object Item(object index)
		{
			Tab item = (Tab)Items[(int)index - 1];
			return Automation.Wrap(m_owner == null ? typeof(ToolBoxTab) : typeof(ToolBoxItem), item);
		}

		public int get_Count()
		{
			return Items.Count;
		}

		// ToolBoxTab and ToolBoxItem
		public string get_Name()
		{
			return Name;
		}

		/// <summary>
		/// Empty: unlike Visual Studio, no tab becomes active.
		/// </summary>
		public void Activate()
		{
		}

		public void Delete()
		{
			m_owner.Items.Remove(this);
		}

		public ToolBoxItems get_ToolBoxItems()
		{
			return (ToolBoxItems)Automation.Wrap(typeof(ToolBoxItems), this);
		}
	}

	// Answers the calls made on an EnvDTE interface with the target's method of the same name.
	class Automation : RealProxy
	{
		object m_target;

		Automation(Type type, object target) : base(type)
		{
			m_target = target;
		}

		public static object Wrap(Type type, object target)
		{
			return new Automation(type, target).GetTransparentProxy();
		}

		public override IMessage Invoke(IMessage msg)
		{
			IMethodCallMessage call = (IMethodCallMessage)msg;
			MethodInfo method = null;
			foreach(MethodInfo mi in m_target.GetType().GetMethods())
				if(mi.Name == call.MethodName && mi.GetParameters().Length == call.ArgCount)
					method = mi;
			if(method == null)
				return new ReturnMessage(new NotImplementedException(call.MethodName + " is not in the Visual Studio stand-in"), call);
			try
			{
				return new ReturnMessage(method.Invoke(m_target, call.Args), null, 0, call.LogicalCallContext, call);
			}
			catch(TargetInvocationException e)
			{
				return new ReturnMessage(e.InnerException, call);
			}
		}
	}
}
