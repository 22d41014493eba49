/*
 * A Windows Forms user control that hosts a WebBrowser ActiveX control and shows a swf movie by
 * pointing it at a local flash.htm page, with the movie path and player settings in the URL.
 * Property setters only store values; assigning MoviePath builds the full URL through BuildUrl and
 * EscapeString and navigates, so other settings should be assigned first. A resize raises a flag
 * that a two-second timer polls to re-navigate to the last recorded URL. Browser navigations are
 * surfaced through the BeforeNavigate event, and a handler's result can cancel them.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using AxSHDocVw;
using SHDocVw;
using System.IO;
using System.Text;

namespace ZalvaVo.WinForm
{
	/// <summary>
	/// Summary description for FlashControl.
	/// </summary>
	public class FlashControl : System.Windows.Forms.UserControl
	{

		#region PlayerSAlign Enum

		/// <summary>
		/// Written into the URL by name, e.g. salign=TopLeft, as are the other enums except the
		/// version.
		/// </summary>
		public enum PlayerSAlign
		{
			None = 0,
			Left = 1,
			Right = 2,
			Top = 3,
			Bottom = 4,
			TopLeft = 5,
			TopRight = 6,
			BottomLeft = 7,
			BottomRight = 8
		}
		#endregion

		#region PlayerScale Enum
		public enum PlayerScale
		{
			ShowAll = 1,
			NoBorder = 2,
			ExactFit = 3,
			NoScale = 4
		}

		#endregion
		
		#region PlayerWMode enum
		public enum PlayerWMode
		{
			Window = 0,
			Opaque = 1,
			Transparent = 2
		}
		#endregion 

		#region PlayerQuality Enum
		public enum PlayerQuality
		{
			Low = 0,
			Autolow = 1,
			Autohigh = 2,
			Medium = 3,
			High = 4,
			Best = 5
		}
		#endregion

		#region PlayerAlign Enum

		public enum PlayerAlign
		{
			None = 0,
			Left = 1,
			Right = 2,
			Top = 3,
			Bottom = 4
		}

		#endregion
		
		#region FlashControlVersion Enum
		/// <summary>
		/// Only the number is sent, as vers=5, 6 or 7.
		/// </summary>
		public enum FlashControlVersion
		{
			Flash5 = 5,
			FlashMX = 6,
			FlashMX2004 = 7
		}
		#endregion

		/// <summary>
		/// Read once from this assembly's metadata, shared by every instance and exposed through
		/// Version.
		/// </summary>
		private static readonly Version m_version = typeof(FlashControl).Assembly.GetName().Version;
		private FlashControlVersion m_playerVers = FlashControlVersion.FlashMX2004;
		private PlayerScale m_scale = PlayerScale.NoScale;
		private bool m_liveconnect = false;
		private bool m_play = true;
		private bool m_loop = false;
		private PlayerQuality m_quality = PlayerQuality.High;
		private PlayerAlign m_align = PlayerAlign.None;
		private PlayerSAlign m_salign = PlayerSAlign.TopLeft;
		private string m_basepath = null;
		private bool m_menu = false;
		private PlayerWMode m_wmode = PlayerWMode.Opaque;
		private bool m_embed = false;
		private string m_movie = null;
		private string m_flashvars = string.Empty;
		/// <summary>
		/// Set by a Resize event and cleared by Reload. Because the timer polls it, a burst of
		/// resizes causes at most one reload per tick.
		/// </summary>
		private bool HasBeenResized = false;
		/// <summary>
		/// URL of the last explicit navigation. Empty-URL navigations from Clear leave it
		/// unchanged, so Reload repeats the last movie load.
		/// </summary>
		private string m_lastUrl = null;

		private System.Windows.Forms.Timer reloadTimer;
		private AxSHDocVw.AxWebBrowser axWebBrowser1;
		private System.ComponentModel.IContainer components;


		public event BeforeNavigateEventHandler BeforeNavigate;

		public FlashControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Must follow InitializeComponent because it navigates the browser; with no movie yet
			// this shows about:blank.
			Clear();
		}

		/// <summary>
		/// Restores the player defaults, then navigates to the movie URL without player parameters,
		/// or about:blank if no movie is set. MoviePath, BasePath, SwLiveConnect and EmbedMovie
		/// keep their values.
		/// </summary>
		public void Clear()
		{
			m_playerVers = FlashControlVersion.FlashMX2004;

			m_align = PlayerAlign.None;

			m_flashvars = string.Empty;

			m_loop = false;

			m_menu = false;

			m_play = true;

			m_quality = PlayerQuality.High;

			m_salign = PlayerSAlign.TopLeft;

			m_scale = PlayerScale.NoScale;

			m_wmode = PlayerWMode.Opaque;

			this.HasBeenResized = false;

			NavigateTo();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(axWebBrowser1 != null)
				{
					axWebBrowser1.Dispose();
				}
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FlashControl));
			this.reloadTimer = new System.Windows.Forms.Timer(this.components);
			this.axWebBrowser1 = new AxSHDocVw.AxWebBrowser();
			((System.ComponentModel.ISupportInitialize)(this.axWebBrowser1)).BeginInit();
			this.SuspendLayout();
			// 
			// reloadTimer
			// 
			this.reloadTimer.Enabled = true;
			this.reloadTimer.Interval = 2000;
			this.reloadTimer.Tick += new System.EventHandler(this.reloadTimer_Tick);
			// 
			// axWebBrowser1
			// 
			this.axWebBrowser1.Enabled = true;
			this.axWebBrowser1.Location = new System.Drawing.Point(20, 20);
			this.axWebBrowser1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axWebBrowser1.OcxState")));
			this.axWebBrowser1.Size = new System.Drawing.Size(120, 108);
			this.axWebBrowser1.TabIndex = 0;
			this.axWebBrowser1.TabStop = false;
			this.axWebBrowser1.BeforeNavigate2 += new AxSHDocVw.DWebBrowserEvents2_BeforeNavigate2EventHandler(this.axWebBrowser1_BeforeNavigate2);
			this.axWebBrowser1.ContainingControl.AutoScroll = false;
			// 
			// FlashControl
			// 
			this.Controls.Add(this.axWebBrowser1);
			this.Name = "FlashControl";
			this.Resize += new System.EventHandler(this.FlashControl_Resize);
			this.Load += new System.EventHandler(this.FlashControl_Load);
			((System.ComponentModel.ISupportInitialize)(this.axWebBrowser1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void FlashControl_Resize(object sender, System.EventArgs e)
		{
			CheckResize();
		}

		private void CheckResize()
		{
			CheckResize(true);
		}

		/// <summary>
		/// Lays the browser out with a 4-pixel margin, e.g. a 200x150 control gives a browser at
		/// (4,4) sized 192x142. Sizes of 8 or less are skipped so the browser never gets a
		/// non-positive size. Only calls with notify set mark the control for a reload.
		/// </summary>
		private void CheckResize(bool notify)
		{
			if(axWebBrowser1 != null)
			{
				if(this.Width > 8 && this.Height > 8)
				{
					axWebBrowser1.Top = axWebBrowser1.Left = 4;
					axWebBrowser1.Width = this.Width - 8;
					axWebBrowser1.Height = this.Height - 8;

					axWebBrowser1.MakeDirty();

					if(this.HasBeenResized == false)
					{
						if(notify)
						{
							this.HasBeenResized = true;
						}
					}
				}
			}
		}

		private void FlashControl_Load(object sender, System.EventArgs e)
		{
			// Initial layout without notify, so loading does not trigger a reload.
			CheckResize(false);
		}
		#region Navigation


		/// <summary>
		/// Navigate to the movie page, or to about:blank when no movie is set
		/// </summary>
		private void NavigateTo()
		{
			NavigateTo(string.Empty);
		}
		/// <summary>
		/// A null or empty URL is replaced by the parameterless movie URL and is not recorded. Any
		/// other URL is stored in m_lastUrl so Reload can repeat it.
		/// </summary>
		private void NavigateTo(string url)
		{
			if(url == null || url.Length == 0)
			{
				url = BuildUrl();
			}
			else
			{
				m_lastUrl = url;
			}
				
			// Navigate takes its optional flags, target frame, post data and headers by ref, so
			// one null local is passed for all four.
			object nullObject = null;


			// Show the web page
			axWebBrowser1.Navigate(url, ref nullObject, ref nullObject, ref nullObject, ref nullObject);
		}

		/// <summary>
		/// The full URL is never empty, so it is always recorded, even when it is about:blank.
		/// </summary>
		private void LoadMovie()
		{

			NavigateTo(BuildUrl(true));
		}

		private string BuildUrl()
		{
			return BuildUrl(false);
		}
		private string BuildUrl(bool withParam)
		{

			if(m_movie != null && m_movie.Length > 0)
			{
				StringBuilder builder = new StringBuilder();

				builder.AppendFormat("file://{0}",Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),"Zalvavo/FlashControl/flash.htm"));
				
				builder.AppendFormat("?swf={0}",m_movie);
				if(withParam)
				{
					// Pairs are separated by '|'. Flashvars is escaped, so a '|' inside it becomes
					// %7C and cannot split the list.
					string s = "|";
					builder.AppendFormat("{0}align={1}",s,m_align);
					builder.AppendFormat("{0}flashvars={1}",s,EscapeString(m_flashvars));
					builder.AppendFormat("{0}liveconnect={1}",s,m_liveconnect);
					builder.AppendFormat("{0}loop={1}",s,m_loop);
					builder.AppendFormat("{0}play={1}",s,m_play);
					builder.AppendFormat("{0}menu={1}",s,m_menu);
					// Cast to int so the version number is sent rather than its name.
					builder.AppendFormat("{0}vers={1}",s,(int)m_playerVers);
					builder.AppendFormat("{0}quality={1}",s,m_quality);
					builder.AppendFormat("{0}salign={1}",s,m_salign);
					builder.AppendFormat("{0}scale={1}",s,m_scale);
					builder.AppendFormat("{0}wmode={1}",s,m_wmode);
				}
				return builder.ToString();
			}
			return "about:blank";
		}

		/// <summary>
		/// Percent-encodes the listed punctuation and space. Null or empty input is returned
		/// unchanged.
		/// </summary>
		private string EscapeString(string value)
		{
			if(value != null && value.Length > 0)
			{
				StringBuilder builder = new StringBuilder(value);
				// '%' is replaced first so the escapes added by later replacements are not encoded
				// again; a space ends as %20, not %2520.
				builder.Replace("%","%25");	//37
				builder.Replace(" ","%20"); //32
				builder.Replace("!","%21"); //33
				builder.Replace("\"","%22"); //34
				builder.Replace("#","%23"); //35
				builder.Replace("&","%26"); //38
				builder.Replace("'","%27"); //39
				builder.Replace("(","%28"); //40
				builder.Replace(")","%29"); //41
				builder.Replace("*","%2A"); //42
				builder.Replace("+","%2B"); //43
				builder.Replace(",","%2C"); //44
				builder.Replace("/","%2F"); //47
				builder.Replace(":","%3A"); //58
				builder.Replace(";","%3B"); //59
				builder.Replace("<","%3C"); //60
				builder.Replace("=","%3D"); //61
				builder.Replace(">","%3E"); //62
				builder.Replace("?","%3F"); //63
				builder.Replace("@","%40"); //64
				builder.Replace("[","%5B"); //91
				builder.Replace(@"\","%5C"); //92
				builder.Replace("]","%5D"); //93
				builder.Replace("^","%5E"); //94
				builder.Replace("`","%60"); //96
				builder.Replace("{","%7B"); //123
				builder.Replace("|","%7C"); //124
				builder.Replace("}","%7D"); //125
				builder.Replace("~","%7E"); //126
				value = builder.ToString();
			}	

			return value;
		}
		#endregion


		private string ComponentId
		{
			get{ return "FlashCtrl"; }
		}

		/// <summary>
		/// Runs every 2000 ms, enabled from InitializeComponent.
		/// </summary>
		private void reloadTimer_Tick(object sender, System.EventArgs e)
		{
			if(HasBeenResized)
			{
				Reload();
			}
		}

		private void Reload()
		{
			if(m_lastUrl != null)
			{
				NavigateTo(m_lastUrl);
			}
			// The flag is cleared even when no URL was recorded, so the next tick does nothing.
			HasBeenResized = false;
		}


		private string BoolString(bool value)
		{
			return value?"true":"false";
		}

		/// <summary>
		/// Arguments are built only when someone subscribes. A true result sets cancel and stops
		/// the navigation; with several handlers, only the last one's return value counts.
		/// </summary>
		private void axWebBrowser1_BeforeNavigate2(object sender, AxSHDocVw.DWebBrowserEvents2_BeforeNavigate2Event e)
		{
			if(BeforeNavigate != null)
			{
				ZalvaVo.WinForm.BeforeNavigateEventArgs args = new BeforeNavigateEventArgs(e.headers,e.postData,e.uRL,e.targetFrameName);

				e.cancel = BeforeNavigate(sender,args);
			}
		}

		#region Properties

		private string AlignString
		{
			get
			{
				string align = string.Empty;

				switch(m_align)
				{
					case PlayerAlign.Bottom:
						align = "b";
						break;

					case PlayerAlign.Left:
						align = "l";
						break;

					case PlayerAlign.Right:
						align = "r";
						break;

					case PlayerAlign.Top:
						align = "t";
						break;
				}
				return align;
			}
		}


		private string SAlignString
		{
			get
			{
				string salign = string.Empty;
				switch(m_salign)
				{
					case PlayerSAlign.Bottom:
						salign = "b";
						break;

					case PlayerSAlign.Left:
						salign = "l";
						break;

					case PlayerSAlign.Right:
						salign = "r";
						break;

					case PlayerSAlign.Top:
						salign = "t";
						break;

					case PlayerSAlign.BottomLeft:
						salign = "bl";
						break;

					case PlayerSAlign.BottomRight:
						salign = "br";
						break;

					case PlayerSAlign.TopLeft:
						salign = "tl";
						break;

					case PlayerSAlign.TopRight:
						salign = "tr";
						break;
				}
				return salign;
			}
		}

		private string ScaleString
		{
			get
			{
				string scale = "showall";
				switch(m_scale)
				{
					case PlayerScale.ExactFit:
						scale = "exact fit";
						break;

					case PlayerScale.NoBorder:
						scale = "noborder";
						break;

					case PlayerScale.NoScale:
						scale = "noscale";
						break;

					default:
						scale = "showall";
						break;

				}
				return scale;
			}
		}


		/// <summary>
		/// Set the version of the plugin that should be used
		/// </summary>
		[Browsable(true)]
		[DescriptionAttribute("Select the flash player plugin version that should be used. We recommend using MX2004.")]
		[Category("Flash Player")]
		[DefaultValue(FlashControlVersion.FlashMX2004)]
		public FlashControlVersion FlashVersion
		{
			get{ return m_playerVers; }
			set { m_playerVers = value; }
		}


		[Browsable(false)]
		[Category("Flash Player")]
		public Version Version
		{
			get{ return m_version;}
		}

		/// <summary>
		/// Set the swf movie path
		/// </summary>
		[Category("Flash Player")]
		[Browsable(true)]
		[DescriptionAttribute("Specify the full physical path to the swf movie.")]
		public string MoviePath
		{
			get{ return m_movie; }
			// BasePath is filled from the movie's folder only when it is empty, so an earlier
			// explicit BasePath wins; "C:\movies\intro.swf" gives "C:\movies". Every assignment
			// navigates, and null or empty gives about:blank, which then becomes the URL that
			// Reload repeats.
			set
			{ 
				m_movie = value;

				if(m_movie != null && m_movie.Length > 0)
				{
					if(m_basepath == null || m_basepath.Length == 0)
					{
						m_basepath = Path.GetDirectoryName(m_movie);
					}
					
				}

				LoadMovie();
			}
		}

		/// <summary>
		/// Set the BasePath of the movie
		/// </summary>
		[Category("Flash Player")]
		[Browsable(true)]
		[DescriptionAttribute("Specify the base path to the swf movie.")]
		[ReadOnly(true)]
		public string BasePath
		{
			get{ return m_basepath; }
			set { m_basepath = value; }
		}


		/// <summary>
		/// Set the WindowMode of the movie
		/// </summary>
		[Category("Flash Player")]
		[Browsable(true)]
		[DescriptionAttribute("Allow transparency. Useless in that context.")]
		[DefaultValue(PlayerWMode.Opaque)]
		[ReadOnly(true)]
		public PlayerWMode WMode
		{
			get{return m_wmode;}
			set{ m_wmode = value;}
		}

		/// <summary>
		/// Set the quality of the movie
		/// </summary>
		[Category("Flash Player")]
		[Browsable(true)]
		[DescriptionAttribute("Level of display quality.")]
		[DefaultValue(PlayerQuality.High)]
		public PlayerQuality Quality
		{
			get{ return m_quality; }
			set { m_quality = value; }
		}

		[Browsable(false)]
		public string RgbBgColor
		{
			get
			{ 
				// Two hex digits per channel, e.g. a BackColor of (255,128,0) gives "#FF8000".
				return string.Format("#{0:X2}{1:X2}{2:X2}", this.BackColor.R, this.BackColor.G, this.BackColor.B);
			}
		}




		/// <summary>
		/// True : Play the movie
		/// False : Don't play the movie
		/// </summary>
		[Category("Flash Player")]
		[Browsable(true)]
		[DescriptionAttribute("Play the movie automatically.")]
		[DefaultValue(true)]
		public bool Play
		{
			get{ return m_play; }
			set { m_play = value; }
		}

		/// <summary>
		/// True : Ddisplay the flash menu in the context menu
		/// False : Only diplay a custom simple menu
		/// </summary>
		[Category("Flash Player")]
		[Browsable(true)]
		[DescriptionAttribute("Display the plugin menu.")]
		[DefaultValue(false)]
		public bool FlashMenu
		{
			get{ return m_menu; }
			set { m_menu = value; }
		}

		[Category("Flash Player")]
		[Browsable(true)]
		[DescriptionAttribute("Useless.")]
		[DefaultValue(false)]
		public bool SwLiveConnect
		{
			get{ return m_liveconnect;}
			set {m_liveconnect = value; }
		}

		/// <summary>
		/// Set the loop setting of the movie
		/// </summary>
		[Category("Flash Player")]
		[Browsable(true)]
		[DescriptionAttribute("Play the movie in a loop.")]
		[DefaultValue(false)]
		public bool Loop
		{
			get{ return m_loop; }
			set { m_loop = value; }
		}

		[Category("Flash Player")]
		[Browsable(true)]
		[DescriptionAttribute("Useless.")]
		[DefaultValue(false)]
		public bool EmbedMovie
		{
			get{ return m_embed; }
			set { m_embed = value; }
		}

		/// <summary>
		/// Escaped only when the URL is built, and setting it alone does not navigate.
		/// </summary>
		[Category("Flash Player")]
		[Browsable(true)]
		[DescriptionAttribute("List of values passed to the flash movie.")]
		public string FlashVars
		{
			get{ return m_flashvars;}
			set { m_flashvars = value; }
		}

		#endregion
	}
}
