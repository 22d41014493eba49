namespace ToolboxInstallerAddIn
{
    using System;
    using System.Runtime.InteropServices;
    using Extensibility;
    using EnvDTE;

    /// <summary>The object for implementing an Add-in.</summary>
    /// <seealso class='IDTExtensibility2' />
    [Guid("A1A2BA73-89FA-4588-BF1A-E59BB3A76962"), ProgId("ToolboxInstallerAddIn.Connect")]
    public class Connect : IDTExtensibility2
    {
        /// <summary>
        /// Kept so OnDisconnection and OnStartupComplete can build installers after OnConnection
        /// returns.
        /// </summary>
        private EnvDTE._DTE applicationObject;
		private EnvDTE.AddIn addInInstance;
		/// <summary>Implements the constructor for the Add-in object.</summary>
		public Connect()
        {
        }

        /// <summary>Implements the OnConnection method of the IDTExtensibility2 interface.</summary>
        /// <param name='application'>The host application.</param>
        /// <param name='connectMode'>Indicates the connection mode.</param>
        /// <param name='addInInst'>The Add-in object instance.</param>
        /// <param name='custom'>The custom configuration object for this Add-in instance.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnConnection(object application, Extensibility.ext_ConnectMode connectMode, object addInInst, ref System.Array custom)
		{
			// These casts throw InvalidCastException if the host passes objects of other types.
			applicationObject = (_DTE) application;
			addInInstance = (EnvDTE.AddIn) addInInst;
			// Items are added here only for command-line or after-startup loads; for other connect
			// modes, adding is left to OnStartupComplete.
			if (connectMode == ext_ConnectMode.ext_cm_CommandLine || connectMode == ext_ConnectMode.ext_cm_AfterStartup)
			{
				// A fresh installer is built for each call and disposed right after, so none is
				// held between host callbacks.
				using (ToolboxInstaller _tbInst = new ToolboxInstaller(applicationObject))
					_tbInst.AddItems();
			}
		}

		/// <summary>Implements the OnDisconnection method of the IDTExtensibility2 interface.</summary>
		/// <param name='disconnectMode'>Indicates the disconnection mode.</param>
		/// <param name='custom'>The custom configuration object for this Add-in instance.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref System.Array custom)
		{
			// Items are removed only when the user unloads the add-in or UI setup completes; other
			// disconnect modes, such as host shutdown, leave them in place.
			if (disconnectMode == ext_DisconnectMode.ext_dm_UserClosed || disconnectMode == ext_DisconnectMode.ext_dm_UISetupComplete)
			{
				using (ToolboxInstaller _tbInst = new ToolboxInstaller(applicationObject))
					_tbInst.RemoveItems();
			}
		}

		/// <summary>Implements the OnAddInsUpdate method of the IDTExtensibility2 interface. Receives notification when the collection of Add-ins has changed.</summary>
		/// <param name='custom'>The custom configuration object for this Add-in instance.</param>
		/// <seealso class='IDTExtensibility2' />		
		public void OnAddInsUpdate(ref System.Array custom)
        {
        }

        /// <summary>Implements the OnStartupComplete method of the IDTExtensibility2 interface. Receives notification that the host application has completed loading.</summary>
        /// <param name='custom'>The custom configuration object for this Add-in instance.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnStartupComplete(ref System.Array custom)
        {
            using (ToolboxInstaller _tbInst = new ToolboxInstaller(applicationObject))
                _tbInst.AddItems();
        }

        /// <summary>Implements the OnBeginShutdown method of the IDTExtensibility2 interface. Receives notification that the host application is being unloaded.</summary>
        /// <param name='custom'>The custom configuration object for this Add-in instance.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnBeginShutdown(ref System.Array custom)
        {
        }
    }
}
