/*
 * Tests a user control that wraps a web browser and loads a movie page whose query string is built
 * from the control's settings. The control's BeforeNavigate event reports every navigation to
 * OnBeforeNavigate, which records each URL and the last event arguments and returns m_cancel to
 * let a test block the navigation. The constructor requires the browser to be the control's first
 * child and puts the control on a form, and Dispose frees that form after each test.
 */
using System;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using AxSHDocVw;
using ZalvaVo.WinForm;
using Xunit;

namespace ZalvaVo.Tests
{
	public class FlashControlTests : IDisposable
	{
		const string Page = "file:///usr/share/Zalvavo/FlashControl/flash.htm";
		Form m_form = new Form();
		FlashControl m_flash = new FlashControl();
		AxWebBrowser m_browser;
		ArrayList m_urls = new ArrayList();
		BeforeNavigateEventArgs m_last;
		bool m_cancel;

		public FlashControlTests()
		{
			// The cast throws InvalidCastException unless the control's first child is the
			// browser, so the tests depend on that child order.
			m_browser = (AxWebBrowser)m_flash.Controls[0];
			m_flash.BeforeNavigate += new BeforeNavigateEventHandler(this.OnBeforeNavigate);
			// A parent form is needed so the resize test can show the control and let the browser
			// get a window.
			m_form.Controls.Add(m_flash);
		}

		public void Dispose()
		{
			m_form.Dispose();
		}

		/// <summary>
		/// Returning true cancels the navigation, which the post test uses to keep the browser on
		/// its current page.
		/// </summary>
		bool OnBeforeNavigate(object sender, BeforeNavigateEventArgs args)
		{
			m_urls.Add(args.Url);
			m_last = args;
			return m_cancel;
		}

		[Fact]
		public void MoviePathNavigatesToTheMoviePageWithTheSettings()
		{
			// The reserved characters in this value are percent-encoded in the expected URL ('='
			// as %3D, '&' as %26, space as %20), so they cannot be confused with the page's own
			// '|' and '=' separators.
			m_flash.FlashVars = "a=1&b=x y";
			m_flash.MoviePath = "/tmp/movies/intro.swf";
			// BasePath is expected to be the movie's directory, without a trailing slash.
			Assert.Equal("/tmp/movies", m_flash.BasePath);
			// After "?swf=" comes the movie path, then one name=value pair per setting, separated
			// by '|'.
			string url = Page + "?swf=/tmp/movies/intro.swf|align=None|flashvars=a%3D1%26b%3Dx%20y|liveconnect=False|loop=False|play=True|menu=False|vers=7|quality=High|salign=TopLeft|scale=NoScale|wmode=Opaque";
			// Setting the movie path must cause exactly one navigation.
			Assert.Equal(new object[] { url }, m_urls.ToArray());
			Assert.Equal(url, m_browser.LocationURL);
		}

		[Fact]
		public void ClearPutsTheDefaultsBack()
		{
			m_flash.FlashVars = "x=1";
			m_flash.Loop = true;
			m_flash.Quality = FlashControl.PlayerQuality.Low;
			m_flash.WMode = FlashControl.PlayerWMode.Transparent;
			m_flash.FlashVersion = FlashControl.FlashControlVersion.Flash5;
			m_flash.Clear();
			Assert.Equal(string.Empty, m_flash.FlashVars);
			Assert.False(m_flash.Loop);
			Assert.Equal(FlashControl.PlayerQuality.High, m_flash.Quality);
			Assert.Equal(FlashControl.PlayerWMode.Opaque, m_flash.WMode);
			Assert.Equal(FlashControl.FlashControlVersion.FlashMX2004, m_flash.FlashVersion);
			// With no movie set, Clear sends the browser to about:blank.
			Assert.Equal("about:blank", m_browser.LocationURL);

			m_flash.MoviePath = "/tmp/movies/intro.swf";
			// When a movie is set, Clear reloads it, and the expected URL carries only the swf
			// parameter.
			m_flash.Clear();
			Assert.Equal(Page + "?swf=/tmp/movies/intro.swf", m_browser.LocationURL);
		}

		[Fact]
		public void BeforeNavigateShowsThePostAndCanCancel()
		{
			object none = null, target = "_self", headers = "Content-Type: application/x-www-form-urlencoded\r\n";
			object post = Encoding.ASCII.GetBytes("name=zalva&id=4&empty=");
			// Navigating the browser directly must also raise the control's BeforeNavigate.
			m_browser.Navigate("http://localhost/form", ref none, ref target, ref post, ref headers);
			Assert.Equal("http://localhost/form", m_last.Url);
			Assert.Equal("_self", m_last.Target);
			Assert.Equal(headers, m_last.Headers);
			Assert.Equal("name=zalva&id=4&empty=", m_last.PostString);
			Assert.Equal("zalva", m_last.PostFields["name"]);
			Assert.Equal("4", m_last.PostFields["id"]);
			// A field with nothing after '=' maps to an empty string, not to a missing entry.
			Assert.Equal("", m_last.PostFields["empty"]);

			m_cancel = true;
			m_flash.MoviePath = "/tmp/movies/other.swf";
			// The cancelled navigation leaves the browser on the form URL.
			Assert.Equal("http://localhost/form", m_browser.LocationURL);
			// The movie navigation has no body, so its post string is empty and its field table
			// has no entries.
			Assert.Equal("", m_last.PostString);
			Assert.Equal(0, m_last.PostFields.Count);
		}

		[Fact]
		public void ResizeFitsTheBrowserAndReloadsTheMovieOnce()
		{
			m_flash.MoviePath = "/tmp/movies/intro.swf";
			m_form.Show();
			m_flash.Size = new System.Drawing.Size(300, 200);
			// The browser is inset 4 pixels on each side: 300 - 8 = 292 and 200 - 8 = 192.
			Assert.Equal(new System.Drawing.Rectangle(4, 4, 292, 192), m_browser.Bounds);
			// Pumping messages for 4.5 seconds gives a delayed reload time to run, and the test
			// expects exactly one reload, to the same URL.
			DateTime end = DateTime.Now.AddSeconds(4.5);
			while (DateTime.Now < end)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
			Assert.Equal(2, m_urls.Count);
			Assert.Equal(m_urls[0], m_urls[1]);
		}
	}
}
