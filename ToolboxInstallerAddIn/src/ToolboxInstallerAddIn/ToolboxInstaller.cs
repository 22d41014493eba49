using System;
using System.IO;
using EnvDTE;
using Microsoft.Win32;

namespace ToolboxInstallerAddIn
{
	/// <summary>
	/// Represents the DTE Add-In root that creates toolbox tabs and items
	/// </summary>
    /// <remarks>
    /// This moves the toolbox install logic out of connect since there were issues with a toolbox tab not getting added during 
    /// reverse engineering.  A well-designed AddIn would have been much easier, i.e. command-line, IDE startup and RE connection and disconnection.
    /// </remarks>
	public class ToolboxInstaller : IDisposable
	{
        /// <summary>
        /// Compared case-insensitively when looking for an existing tab.
        /// </summary>
        private const string TabName = "ZalvaVo Controls";
        /// <summary>
        /// Under HKLM\Software\ZalvaVo. Each value name becomes the item name, and its string data
        /// is "path" or "path;flag".
        /// </summary>
        private const string RegEntries = "ToolboxEntries";

        private _DTE applicationObject = null;
        private ToolBox tb = null;
        private ToolBoxTab ctrlTab = null;
        private RegistryKey tbRegKey = null;
        private bool alreadyDisposed = false;

		/// <summary>Constructs a ToolboxInstaller</summary>
		/// <param name="dte"></param>
		public ToolboxInstaller(_DTE dte)
		{
			applicationObject = dte;
		}
        
        
        /// <summary>Installs the needed toolbox tab and items</summary>
        /// <returns>The number of controls added</returns>
        public int AddItems()
        {
            int i = 0;
            // Without a toolbox window, the registry key or at least one value, nothing is created
            // and 0 is returned.
            if (this.ToolboxWindow != null && this.TbRegKey != null && TbRegKey.ValueCount > 0)
            {

                // first look for the tab in case it existed previously
                if (this.CtrlTab == null)
                    this.CtrlTab = ToolboxWindow.ToolBoxTabs.Add(TabName);

                // Now remove all the toolbox entries if adding a new tab, so we end up with
                // the updated paths and controls inside our toolbox tab
                RemoveTbItems(tbRegKey.GetValueNames());

                // need to open the properties explorer at design time since
                // the toolbox chrashes if adding a toolbox tab with the properties 
                // window closed - a bug that I didn't have time to research more
                applicationObject.ExecuteCommand("View.PropertiesWindow", "");

                // have to activate the tab for the add to work too!
                CtrlTab.Activate();
                string entry;
                string[] info;
                bool enabled;
                foreach (string name in TbRegKey.GetValueNames())
                {
                    entry = (string)TbRegKey.GetValue(name);
                    if (entry != null)
                    {
                        info = entry.Split(';');
                        if (info.Length > 0)
                        {
                            // 2nd value for enabled
                            enabled = (info.Length < 2 || info[1] == "1");
                            if (enabled && info[0].Length > 0 && File.Exists(info[0]))
                            {
                                this.CtrlTab.ToolBoxItems.Add(name,info[0],vsToolBoxItemFormat.vsToolBoxItemFormatDotNETComponent);
                                i++;
                            }
                        }
                    }
                }
            }

            return i;
        }   // AddItems

        /// <summary>Removes the toolbox tabs and items.</summary>
        /// <returns>The number of toolbox items removed</returns>
        public int RemoveItems()
        {
            int cnt = 0;
            if (this.ToolboxWindow != null && this.TbRegKey != null && TbRegKey.ValueCount > 0)
            {
                cnt = RemoveTbItems(tbRegKey.GetValueNames());

                // The tab is deleted only when at most one item is left in it.
                if (this.CtrlTab != null && CtrlTab.ToolBoxItems.Count <= 1)
                    this.CtrlTab.Delete();
            }

            return cnt;
        }   // RemoveItems        

        /// <summary>Removes the given toolbox items by name</summary>
        /// <param name="names"></param>
        /// <returns>The number of items removed</returns>
        private int RemoveTbItems(string[] names)
        {
            // Returns how many items were deleted. Each item is deleted at most once, even if
            // several names match.
            int cnt = 0;

            if (this.CtrlTab != null && names != null && names.Length > 0)
            {
                // The collection is 1-based and walked from the end, so a deletion never shifts an
                // index not yet visited.
                for (int i = CtrlTab.ToolBoxItems.Count; i > 0; i--)
                {
                    foreach (string name in names)
                    {
                        if (CtrlTab.ToolBoxItems.Item(i).Name == name)
                        {
                            CtrlTab.ToolBoxItems.Item(i).Delete();
                            cnt++;
                            break;
                        }
                    }
                }
            }

            return cnt;

        }   // RemoveTbItems

        /// <summary>Gets/sets the controls tab</summary>
        /// <value>The controls tab</value>
        private ToolBoxTab CtrlTab
        {
            get
            {
                // Searched by name on first access and cached. While the tab is missing, every
                // access searches again.
                if (ctrlTab == null)
                {
                    ToolBoxTabs tabs = this.ToolboxWindow.ToolBoxTabs;
                    for (int i = 1; i <= tabs.Count; i++)
                    {
                        if (string.Compare(tabs.Item(i).Name, TabName, true) == 0)
                        {
                            ctrlTab = tabs.Item(i);
                            break;
                        }
                    }
                }

                return ctrlTab;

            }
            set { ctrlTab = value; }
        }   // CtrlTab            

        /// <summary>Gets the toolbox window</summary>
        /// <value>The toolbox window</value>
        private ToolBox ToolboxWindow
        {
            get
            {
                // Cached after the first lookup. Stays null when there is no DTE object or the
                // window is not a ToolBox.
                if (tb == null && applicationObject != null)
                {
                    Window oWindow = applicationObject.Windows.Item(Constants.vsWindowKindToolbox);
                    tb = (oWindow != null) ? (oWindow.Object as ToolBox) : null;
                }

                return tb;
            }
        }            
        
        /// <summary>Gets the toolbox registry key</summary>
        /// <value>The toolbox registry key</value>
        private RegistryKey TbRegKey
        {
            get
            {
                if (this.tbRegKey == null)
                {
                    // Opened read-only. The parent key is closed right away, while the child stays
                    // open until Dispose. A missing key gives null and is looked up again on the
                    // next access.
                    RegistryKey appKey = Registry.LocalMachine.OpenSubKey(@"Software\ZalvaVo");
                    if (appKey != null)
                    {
                        this.tbRegKey = appKey.OpenSubKey(RegEntries);
                        appKey.Close();
                    }
                }
                return this.tbRegKey;

            }
        }   // TbRegKey

        #region IDisposable
		/// <summary>Disposes of resources
		/// ToolWindow, CtrlTab are not explicitly disposed due to CLR strangeness</summary>
        public void Dispose()
        {
            // The flag makes repeated calls, including the one from the finalizer, do nothing.
            // Only the registry key is closed, and the DTE objects are just released.
            if (!alreadyDisposed)
            {
                this.alreadyDisposed = true;
                this.applicationObject = null;
                this.tb = null;
                if (this.tbRegKey != null)
                    this.tbRegKey.Close();
                this.tbRegKey = null;
                this.ctrlTab = null;
                GC.SuppressFinalize(this);
            }
        }   // Dispose

        /// <summary>Inplements a finalizer</summary>
        ~ToolboxInstaller()
        {
            this.Dispose();
        }   // Finalize
        #endregion
    }   // class ToolboxInstaller
}
