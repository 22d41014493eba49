using System;
using System.IO;
using EnvDTE;
using Extensibility;
using Microsoft.Win32;
using ToolboxInstallerAddIn;
using VisualStudio;
using Xunit;

namespace ZalvaVo.Tests
{
	public class ToolboxInstallerTests
	{
		static readonly string Dll = typeof(Connect).Assembly.Location;
		Host m_vs = new Host();
		Array m_custom = new object[0];

		public ToolboxInstallerTests()
		{
			// The entries cover an enabled entry, a disabled one (flag 0), one whose file does not
			// exist, and one with no flag. Only the first and last are expected to be installed.
			Host.WriteEntries(new string[] { "AiTree=" + Dll + ";1", "Off=" + Dll + ";0", "Gone=/nowhere/missing.dll;1", "Plain=" + Dll });
		}

		string[] Toolbox()
		{
			System.Collections.ArrayList names = new System.Collections.ArrayList();
			foreach (Tab tab in m_vs.Tabs.Items)
				foreach (Tab item in tab.Items)
					names.Add(tab.Name + "/" + item.Name);
			return (string[])names.ToArray(typeof(string));
		}

		[Fact]
		public void ConnectInstallsEnabledExistingEntriesOnce()
		{
			// AddItems returns the number it added, here 2.
			Assert.Equal(2, new ToolboxInstaller(m_vs.Dte).AddItems());
			new Connect().OnConnection(m_vs.Dte, ext_ConnectMode.ext_cm_AfterStartup, null, ref m_custom);
			// Although AddItems already ran, each entry is expected only once after connecting,
			// after the tab's Pointer item.
			Assert.Equal(new string[] { "ZalvaVo Controls/Pointer", "ZalvaVo Controls/AiTree", "ZalvaVo Controls/Plain" }, Toolbox());
			Assert.Contains("View.PropertiesWindow", m_vs.Commands.ToArray());
			// An installed item's Data holds the path of the DLL it came from.
			Assert.Equal(Dll, ((Tab)((Tab)m_vs.Tabs.Items[0]).Items[1]).Data);
		}

		[Fact]
		public void DisconnectRemovesItemsAndTheTabOnlyWhenEmpty()
		{
			Connect addIn = new Connect();
			addIn.OnConnection(m_vs.Dte, ext_ConnectMode.ext_cm_AfterStartup, null, ref m_custom);
			addIn.OnDisconnection(ext_DisconnectMode.ext_dm_UserClosed, ref m_custom);
			// When only its own items and Pointer remain, disconnecting removes the whole tab.
			Assert.Empty(Toolbox());

			addIn.OnConnection(m_vs.Dte, ext_ConnectMode.ext_cm_AfterStartup, null, ref m_custom);
			((ToolBox)m_vs.Dte.Windows.Item(Host.ToolBoxWindow).Object).ToolBoxTabs.Item(1).ToolBoxItems.Add("Mine", Dll, vsToolBoxItemFormat.vsToolBoxItemFormatDotNETComponent);
			addIn.OnDisconnection(ext_DisconnectMode.ext_dm_UserClosed, ref m_custom);
			// Because that item is still there, only the add-in's items are removed and the tab
			// stays.
			Assert.Equal(new string[] { "ZalvaVo Controls/Pointer", "ZalvaVo Controls/Mine" }, Toolbox());
		}

		[Fact]
		public void NoEntriesAddsNothing()
		{
			// With the entries key deleted, the add-in is expected to create no tab and run no
			// command.
			Registry.LocalMachine.OpenSubKey(@"Software\ZalvaVo", true).DeleteSubKeyTree("ToolboxEntries");
			Connect addIn = new Connect();
			addIn.OnConnection(m_vs.Dte, ext_ConnectMode.ext_cm_AfterStartup, null, ref m_custom);
			addIn.OnStartupComplete(ref m_custom);
			addIn.OnDisconnection(ext_DisconnectMode.ext_dm_UserClosed, ref m_custom);
			Assert.Empty(Toolbox());
			Assert.Empty(m_vs.Commands);
		}
	}
}
