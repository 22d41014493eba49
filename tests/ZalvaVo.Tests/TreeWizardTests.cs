/*
 * Tests a registration wizard form, its registry records and the code and key logic of WizardLib.
 * Each test deletes the AiTree registry tree and opens a wizard for version 2.1. A timer closes
 * every other visible form, recording its caption, so a message box does not stop the test.
 * Registration requests go through the default web proxy, which a test points at a local
 * RegistrationServer port. Dispose resets that proxy.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using ElroMex;
using Microsoft.Win32;
using Xunit;

namespace ZalvaVo.Tests
{
	public class TreeWizardTests : IDisposable
	{
		const int Port = 18741;
		WizardForm m_wizard;
		ArrayList m_boxes = new ArrayList();
		/// <summary>
		/// A WinForms timer ticks on the UI thread, and it still fires while a modal message box
		/// runs its own message loop after PerformClick.
		/// </summary>
		System.Windows.Forms.Timer m_closer = new System.Windows.Forms.Timer();

		public TreeWizardTests()
		{
			RegistryKey zalvaVo = Registry.LocalMachine.CreateSubKey(@"Software\ZalvaVo");
			// The false argument skips the exception when the tree does not exist.
			zalvaVo.DeleteSubKeyTree("AiTree", false);
			// The 2 and 1 are expected to appear as the "2.1" registry key and as the posted maj
			// and min fields.
			m_wizard = new WizardForm("", 2, 1);
			m_wizard.Show();
			// closes each message box that the wizard opens, as a user would, noting its caption
			m_closer.Interval = 300;
			m_closer.Tick += delegate
			{
				// Iterating over a copy keeps the loop valid if a form closes while the collection
				// is being read.
				foreach (Form box in new ArrayList(Application.OpenForms))
				{
					if (box != m_wizard && box.Visible)
					{
						m_boxes.Add(box.Text);
						// Setting DialogResult on a modal form closes it and makes its Show call
						// return Cancel.
						box.DialogResult = DialogResult.Cancel;
					}
				}
			};
			m_closer.Start();
		}

		public void Dispose()
		{
			m_closer.Dispose();
			m_wizard.Dispose();
			WebRequest.DefaultWebProxy = null;
			// This processes the quit message that the wizard's Application.Exit leaves.
			Application.DoEvents();	// takes the quit message that the wizard's Application.Exit leaves
		}

		Control Find(string name)
		{
			// The search is recursive, and [0] throws if no control has that name.
			return m_wizard.Controls.Find(name, true)[0];
		}

		void Fill(string email, string confirmation)
		{
			Find("txtEmail").Text = email;
			Find("txtConfirmEmail").Text = confirmation;
			Find("txtFirstName").Text = "Ada";
			Find("txtLastName").Text = "Lovelace";
			Find("txtCompany").Text = "Analytical";
			((ComboBox)Find("cmbCountry")).SelectedIndex = 2;
			((ComboBox)Find("cmbKnow")).SelectedIndex = 1;
		}

		static string Registered(string name)
		{
			RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\ZalvaVo\AiTree\2.1");
			// Returns null when the version key does not exist yet.
			return key == null ? null : (string)key.GetValue(name);
		}

		[Fact]
		public void WizardOpensWithTheLogoAndTheListsOfPaysXml()
		{
			Assert.Equal("Wizard", m_wizard.Text);
			Assert.Equal(new Size(142, 65), ((PictureBox)Find("pictureBox1")).Image.Size);
			ComboBox country = (ComboBox)Find("cmbCountry");
			// The combo boxes are expected to hold 10 countries and 6 answer choices.
			Assert.Equal(10, country.Items.Count);
			Assert.Equal("Belgium", country.Items[0].ToString());
			Assert.Equal(6, ((ComboBox)Find("cmbKnow")).Items.Count);
		}

		[Fact]
		public void RegisterPostsTheFormAndTheRefusalRegistersNoKey()
		{
			RegistrationServer.RegistrationServer server = new RegistrationServer.RegistrationServer(Port);
			NameValueCollection form = null;
			Thread answering = new Thread(delegate() { form = server.AnswerOne(); });
			answering.Start();
			// Every request, whatever its host, goes through the proxy, so the wizard's post
			// reaches the server on Port.
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Port);
			Fill("ada@zalvavo.test", "ada@zalvavo.test");
			((Button)Find("butOK")).PerformClick();
			// Joining waits until the server has answered one request, so the form variable is
			// filled before the asserts read it.
			answering.Join();

			Assert.Empty(m_boxes);
			Assert.Equal(Registered("RegistrationCode"), form["regCode"]);
			Assert.Equal("ada@zalvavo.test", form["email"]);
			Assert.Equal("FR", form["country"]);
			Assert.Equal("forum", form["know"]);
			// tiers is 0, maj and min are 2 and 1, ctrlId is 4 and mustReg is 1.
			Assert.Equal("Ada|Lovelace|Analytical|0|2|1|4|1", String.Join("|", new string[] { form["firstName"], form["lastName"], form["company"], form["tiers"], form["maj"], form["min"], form["ctrlId"], form["mustReg"] }));
			// The server's answer stores no key, but the email is stored and the wizard closes
			// with no message box.
			Assert.Null(Registered("Key"));
			Assert.Equal("ada@zalvavo.test", Registered("Email"));
			Assert.False(m_wizard.Visible);
		}

		[Fact]
		public void DifferentConfirmationIsARegistrationErrorAndPostsNothing()
		{
			Fill("ada@zalvavo.test", "ada@zalvavo.tst");
			// The labels are read before the click, and a mismatch is expected to turn both red.
			Control email = Find("lblEmail"), confirmation = Find("lblConfirmEmail");
			((Button)Find("butOK")).PerformClick();
			Assert.Equal(new object[] { "Registration error" }, m_boxes.ToArray());
			Assert.Equal(Color.Red, email.ForeColor);
			Assert.Equal(Color.Red, confirmation.ForeColor);
			Assert.Null(Registered("RegistrationCode"));
		}

		[Fact]
		public void UnreachableServerEndsInUnableToFinishSetup()
		{
			// Nothing listens on Port + 1, so the request fails.
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + (Port + 1));
			Fill("ada@zalvavo.test", "ada@zalvavo.test");
			((Button)Find("butOK")).PerformClick();
			Assert.Equal(new object[] { "Unable to finish setup !" }, m_boxes.ToArray());
			// The registration code is stored before the failed post and appears in the error
			// text, while the email is not stored.
			Assert.Contains("Registration Key : " + Registered("RegistrationCode"), m_wizard.ErrorMessage);
			Assert.Null(Registered("Email"));
		}

		[Fact]
		public void RegistrationCodeIsMadeOnceAndOnlyAKeyForItCounts()
		{
			WizardLib lib = new WizardLib("AiTree", 4, 2, 1);
			string code = lib.RegistrationKey;
			// The first three arguments appear as the prefix "4-2.1-". A second instance with the
			// same arguments is expected to read the same code, while a different last argument
			// gives a different code.
			Assert.StartsWith("4-2.1-", code);
			Assert.Equal(code, new WizardLib("AiTree", 4, 2, 1).RegistrationKey);
			Assert.NotEqual(code, new WizardLib("AiTree", 4, 2, 2).RegistrationKey);
			Assert.False(lib.CheckState());
			Assert.True(lib.Evaluable);
			// An empty key is refused and leaves the state unregistered.
			Assert.False(lib.RegisterKey(""));
			Assert.False(lib.CheckState());

			Assert.True(lib.RegisterKey("KEY-FROM-SERVER"));
			Assert.True(lib.CheckState());
			Assert.False(lib.Evaluable);
			// Once the stored code is deleted, the registered key no longer counts.
			Registry.LocalMachine.OpenSubKey(@"Software\ZalvaVo\AiTree\2.1", true).DeleteValue("RegistrationCode");
			Assert.False(lib.CheckState());
		}
	}
}
