/*
 * Shows a Flash movie named on the command line in a window it fills, passing optional flash
 * variables, and prints each URL the movie navigates to, with any posted fields.
 */
using System;
using System.Windows.Forms;
using ZalvaVo.WinForm;

namespace ZalvaVo.Examples
{
	/// <summary>
	/// FlashViewer MOVIE [FLASHVARS]: a form filled by a FlashControl showing MOVIE; prints each navigation.
	/// </summary>
	public class FlashViewer : Form
	{
		public FlashViewer(string movie, string flashVars)
		{
			FlashControl flash = new FlashControl();
			flash.Dock = DockStyle.Fill;
			flash.BeforeNavigate += new BeforeNavigateEventHandler(this.flash_BeforeNavigate);
			Controls.Add(flash);
			Text = "FlashViewer - " + movie;
			flash.FlashVars = flashVars;
			flash.MoviePath = movie;
		}

		private bool flash_BeforeNavigate(object sender, BeforeNavigateEventArgs args)
		{
			Console.WriteLine("Navigate: {0}", args.Url);
			// Posted fields are listed only when the navigation carries post data, so a plain
			// request prints just its URL.
			if(args.PostData != null)
			{
				foreach(string name in args.PostFields.AllKeys)
					Console.WriteLine("  {0} = {1}", name, args.PostFields[name]);
			}
			return false;
		}

		[STAThread]
		static void Main(string[] args)
		{
			// The flash variables argument is optional and becomes an empty string when it is not
			// given.
			Application.Run(new FlashViewer(args[0], args.Length > 1 ? args[1] : string.Empty));
		}
	}
}
