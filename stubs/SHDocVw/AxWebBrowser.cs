// Stand-in for IE's WebBrowser ActiveX and the interop assemblies that Windows makes from it
// (AxSHDocVw and SHDocVw), which Mono cannot host. It is a renderer, so it is not rebuilt:
// it draws nothing, raises BeforeNavigate2 for each navigation and, unless cancelled, keeps the URL.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace SHDocVw
{
	public interface IWebBrowser2
	{
		void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers);
		string LocationURL { get; }
	}
}

namespace AxSHDocVw
{
	public class DWebBrowserEvents2_BeforeNavigate2Event
	{
		public object uRL;
		public object flags;
		public object targetFrameName;
		public object postData;
		public object headers;
		public bool cancel;

		public DWebBrowserEvents2_BeforeNavigate2Event(object uRL, object flags, object targetFrameName, object postData, object headers, bool cancel)
		{
			this.uRL = uRL;
			this.flags = flags;
			this.targetFrameName = targetFrameName;
			this.postData = postData;
			this.headers = headers;
			this.cancel = cancel;
		}
	}

	public delegate void DWebBrowserEvents2_BeforeNavigate2EventHandler(object sender, DWebBrowserEvents2_BeforeNavigate2Event e);

	public class AxWebBrowser : Control, ISupportInitialize, SHDocVw.IWebBrowser2
	{
		private AxHost.State m_ocxState;
		private ContainerControl m_containingControl;
		private string m_location = string.Empty;

		public event DWebBrowserEvents2_BeforeNavigate2EventHandler BeforeNavigate2;

		public AxHost.State OcxState
		{
			get { return m_ocxState; }
			set { m_ocxState = value; }
		}

		// the nearest ContainerControl above the control, else one of its own
		public ContainerControl ContainingControl
		{
			get
			{
				for(Control parent = Parent; parent != null && m_containingControl == null; parent = parent.Parent)
					m_containingControl = parent as ContainerControl;
				if(m_containingControl == null)
					m_containingControl = new ContainerControl();
				return m_containingControl;
			}
			set { m_containingControl = value; }
		}

		public string LocationURL
		{
			get { return m_location; }
		}

		public void MakeDirty()
		{
			Invalidate();
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}

		public void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
		{
			DWebBrowserEvents2_BeforeNavigate2Event e = new DWebBrowserEvents2_BeforeNavigate2Event(URL, Flags, TargetFrameName, PostData, Headers, false);
			if(BeforeNavigate2 != null)
				BeforeNavigate2(this, e);
			if(!e.cancel)
				m_location = URL;
		}
	}
}
