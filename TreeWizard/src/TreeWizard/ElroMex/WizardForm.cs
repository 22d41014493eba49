/*
 * Collects a user's details in an embedded FormUC, posts them with product identifiers to a
 * registration web service, and stores any key returned through WizardLib. Main reads
 * /v:major.minor and /url:address switches and starts the form. The Register button runs
 * DoRegistration, which calls Proceed and, on success, opens the given page with the registration
 * code appended, then exits. Proceed reads the key, evaluation state and stored email from
 * WizardLib and posts only when an evaluation is needed or an email is known. Failures are
 * recorded in m_errMsg, which ErrorMessage exposes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Diagnostics;
using System.Net;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Web;
using System.Text;
using System.Management;
using System.Xml.Serialization;

namespace ElroMex
{
	/// <summary>
	/// Description résumée de l'interface graphique.
	/// </summary>
	public class WizardForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// These identify the product to WizardLib, and cCTRL_ID is also sent as ctrlId.
		/// </summary>
		private const byte cCTRL_ID = 4;
		private const string cCTRL_NAME = @"AiTree";
		private const string cURL = "http://www.vendor.example/Registration/regLight.aspx";
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Panel panel2;
		private System.ComponentModel.Container components = null;

		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button butOK;
		
		private FormUC formUC1;
		/// <summary>
		/// Holds the last failure text built by Proceed; it is shown in the error box and exposed
		/// through ErrorMessage.
		/// </summary>
		private string	m_errMsg;
		private string	m_url;
		private byte	m_majVers;
		private byte	m_minVers;

		public WizardForm(string url, byte majVers, byte minVers)
		{
			//
			// Requis pour la prise en charge du Concepteur Windows Forms
			//
			InitializeComponent();
			m_url= url;
			m_majVers= majVers;
			m_minVers= minVers;
		}

		/// <summary>
		/// Nettoyage des ressources utilisées.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Code généré par le Concepteur Windows Form
		/// <summary>
		/// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
		/// le contenu de cette méthode avec l'éditeur de code.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(WizardForm));
			panel1 = new System.Windows.Forms.Panel();
			label1 = new System.Windows.Forms.Label();
			pictureBox1 = new System.Windows.Forms.PictureBox();
			panel3 = new System.Windows.Forms.Panel();
			butOK = new System.Windows.Forms.Button();
			panel2 = new System.Windows.Forms.Panel();
			formUC1 = new FormUC();
			panel1.SuspendLayout();
			panel3.SuspendLayout();
			panel2.SuspendLayout();
			SuspendLayout();
			// 
			// panel1
			// 
			panel1.BackColor = System.Drawing.Color.White;
			panel1.Controls.Add(label1);
			panel1.Controls.Add(pictureBox1);
			panel1.Dock = System.Windows.Forms.DockStyle.Top;
			panel1.Location = new System.Drawing.Point(0, 0);
			panel1.Name = "panel1";
			panel1.Size = new System.Drawing.Size(396, 72);
			panel1.TabIndex = 0;
			// 
			// label1
			// 
			label1.BackColor = System.Drawing.Color.White;
			label1.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			label1.Location = new System.Drawing.Point(12, 12);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(236, 48);
			label1.TabIndex = 34;
			label1.Text = "To get informations about new release of AiTree or other component you could fill" +
				" the form below :";
			label1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// pictureBox1
			// 
			pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			pictureBox1.Location = new System.Drawing.Point(256, 4);
			pictureBox1.Name = "pictureBox1";
			pictureBox1.Size = new System.Drawing.Size(142, 65);
			pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			pictureBox1.TabIndex = 0;
			pictureBox1.TabStop = false;
			// 
			// panel3
			// 
			panel3.BackColor = System.Drawing.SystemColors.ControlLightLight;
			panel3.Controls.Add(butOK);
			panel3.Dock = System.Windows.Forms.DockStyle.Bottom;
			panel3.Location = new System.Drawing.Point(0, 302);
			panel3.Name = "panel3";
			panel3.Size = new System.Drawing.Size(396, 40);
			panel3.TabIndex = 2;
			// 
			// butOK
			// 
			butOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			butOK.Location = new System.Drawing.Point(312, 8);
			butOK.Name = "butOK";
			butOK.TabIndex = 1;
			butOK.Text = "Register";
			butOK.Click += new System.EventHandler(this.butOK_Click);
			// 
			// panel2
			// 
			panel2.Controls.Add(formUC1);
			panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			panel2.Location = new System.Drawing.Point(0, 72);
			panel2.Name = "panel2";
			panel2.Size = new System.Drawing.Size(396, 230);
			panel2.TabIndex = 3;
			// 
			// formUC1
			// 
			formUC1.Company = "";
			formUC1.CountryCode = null;
			formUC1.Email = "";
			formUC1.EmailConfirmation = "";
			formUC1.FirstName = "";
			formUC1.KnowCode = null;
			formUC1.LastName = "";
			formUC1.Location = new System.Drawing.Point(4, 0);
			formUC1.Name = "formUC1";
			formUC1.Size = new System.Drawing.Size(396, 232);
			formUC1.TabIndex = 0;
			// 
			// WizardForm
			// 
			AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			ClientSize = new System.Drawing.Size(396, 342);
			ControlBox = false;
			Controls.Add(panel2);
			Controls.Add(panel3);
			Controls.Add(panel1);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			Name = "WizardForm";
			Text = "Wizard";
			panel1.ResumeLayout(false);
			panel3.ResumeLayout(false);
			panel2.ResumeLayout(false);
			ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Point d'entrée principal de l'application.
		/// </summary>
		[STAThread]
		static void Main(string[] args) 
		{
			// Defaults used when a switch is absent: no page is opened afterwards, and the version
			// is 1.0.
			string url= string.Empty;
			byte majVers= 1;
			byte minVers= 0;
			if (args != null  &&  args.Length > 0) 
			{
				for (int idx= 0; idx < args.Length; idx++) 
				{
					string param= args[idx];
					string[] parsed= param.Split(new char[]{':'}, 2);
					if (parsed.Length == 2) 
					{
						// A single leading slash or dash is removed, so "/v", "-v" and "v" all
						// match the same case, and names are matched case-insensitively.
						if (parsed[0].StartsWith(@"/")  ||  parsed[0].StartsWith(@"-")) 
						{
							if (parsed[0].Length > 1) 
							{
								parsed[0]= parsed[0].Substring(1);
							}
						}
						switch (parsed[0].ToLower()) 
						{
							case "v":
								ParseVers(parsed[1], ref majVers, ref minVers);
								break;
							case "url":
								url= parsed[1];
								break;
						}
					}
				}
			}
			Application.Run(new WizardForm(url, majVers, minVers));
		}

		#region Registration
		/// <summary>
		/// The application exits whether or not registration succeeded; any error has already been
		/// shown by Proceed.
		/// </summary>
		private void DoRegistration() 
		{
			string regCode;
			bool res= Proceed( out regCode);
			if (res) 
			{
				if(m_url  !=  null  &&  m_url.Length > 0) 
				{
					if(!m_url.StartsWith("http://"))
					{
						m_url= "http://" + m_url;
					}
					Process.Start(new ProcessStartInfo(string.Format("{0}?regCode={1}", m_url, regCode)));
				}
			}

			Application.Exit();
		}

		#region Process
		private bool Proceed(out string regKey) 
		{
			bool ok= true;
			bool allowRetry= false;
			bool evaluation= true;
			WebClient webCli= null;
			WizardLib lib= null;
			regKey= string.Empty;
			string email= string.Empty;
			if (formUC1.CheckFields()) 
			{
				Cursor= Cursors.WaitCursor;
				try 
				{
					lib= new WizardLib(cCTRL_NAME, cCTRL_ID, m_majVers, m_minVers);
					regKey= lib.RegistrationKey;
					// Evaluation mode means WizardLib reports a false state while still allowing
					// evaluation; it makes the post mandatory and sets mustReg to 1.
					evaluation= !lib.CheckState() &&  lib.Evaluable;
					email= formUC1.Email;
					// An empty form email falls back to the one WizardLib already holds.
					if(email == null  ||  email.Length == 0) 
					{
						email= lib.Email;
					}
				}
				catch 
				{
					ok= false;
					m_errMsg= "Unable to access the registry, please check that you have administrator privileges to install this product.";
					m_errMsg= string.Format( 
						"{0}{1}For more information about installation problem please consult the FAQ part of ZalvaVo website (http://www.vendor.example){1}or contact us at support@vendor.example{1}", 
						m_errMsg, 
						Environment.NewLine);
				}
				if(ok) 
				{
					// A missing registration key stops the run before any network call.
					if (regKey == null  ||  regKey.Length == 0) 
					{
						ok= false;
						m_errMsg= "An error occured during the installation, please check that you have administrator privileges to install this product.";
						m_errMsg = string.Format( 
							"{0}{1}For more information about installation problem please consult the FAQ part of ZalvaVo website (http://www.vendor.example){1}or contact us at support@vendor.example{1}", 
							m_errMsg, Environment.NewLine);
					}
				}
				if (ok) 
				{
					// With no evaluation needed and no email known, nothing is posted and ok stays
					// true.
					if (evaluation  ||  (email != null  &&  email.Length > 0))
					{
						// Reset so that an empty reply or an exception leaves the result false.
						ok= false;
						try
						{
							string key= string.Empty;
							webCli= new WebClient();

							NameValueCollection nvc= new NameValueCollection();
							nvc.Add("regCode", HttpUtility.UrlEncode(regKey));
							nvc.Add("firstName", formUC1.FirstName);
							nvc.Add("lastName", formUC1.LastName);
							nvc.Add("company", formUC1.Company);
							nvc.Add("email", email);
							nvc.Add("country", formUC1.CountryCode);
							nvc.Add("know", formUC1.KnowCode);
							nvc.Add("tiers", formUC1.Tiers? "1" : "0");
							nvc.Add("maj", m_majVers.ToString());
							nvc.Add("min", m_minVers.ToString());
							nvc.Add("ctrlId", cCTRL_ID.ToString());
							nvc.Add("mustReg", evaluation? "1" : "0");
							byte[] rep= webCli.UploadValues(cURL, "POST", nvc);
							string line= Encoding.ASCII.GetString(rep);
							if(line != null  &&  line.Length > 0) 
							{
								// Reads pairs such as FIELD[key]="ABC123", giving key ABC123;
								// names are letters or underscores and values contain no
								// whitespace.
								Regex rgxVar= new Regex(@"FIELD\[(?'name'[a-z_A-Z]+)\]=""(?'value'\S*)""");
								MatchCollection vars= rgxVar.Matches(line);
								foreach(Match vMatch in vars) 
								{
									Group name= vMatch.Groups["name"];
									Group val= vMatch.Groups["value"];
									if (name != null  &&  name.Value.Length > 0  && val != null) 
									{
										switch(name.Value.ToLower()) 
										{
											case "key":
												key= val.Value;
												break;
											case "status":
												break;
										}
									}
								}
								// With no key in the reply the post alone counts as success;
								// otherwise success depends on WizardLib accepting the key.
								if(key != null  &&  key.Length > 0) 
								{
									ok= lib.RegisterKey(key);
								}
								else
									ok= true;

								// The email is written back only when it differs from the stored
								// one.
								if(email != null  &&  email.Length > 0) 
								{
									if(lib.Email != email) 
									{
										lib.Email= email;
									}
								}
							}
						}
						catch(WebException wbE)
						{
							// Network failures and other failures both show the registration key
							// and allow a retry.
							m_errMsg= "Unable to get an evaluation key. You will need to register your product using the registration key below at http://register.vendor.example to evaluate this product.";
							m_errMsg= string.Format(
								"{0}{1}Registration Key : {2}{1}{1}Details: {3}",
								m_errMsg,
								Environment.NewLine,
								regKey,
								wbE.Message);
							ok= false;
							allowRetry= true;
						}
						catch(Exception ex)
						{
							m_errMsg= "Unable to set the evaluation key. You will need to register your product using the registration key below at http://register.vendor.example to evaluate this product.";
							m_errMsg= string.Format(
								"{0}{1}Registration Key : {2}{1}{1}Details: {3}",
								m_errMsg,
								Environment.NewLine,
								regKey,
								ex.Message);
							ok= false;
							allowRetry= true;
						}
						finally
						{
							webCli.Dispose();
							Cursor= Cursors.Default;
						}
					}
				}
				lib= null;
				webCli= null;
				// Retry is offered only after a failed post; registry or empty-key failures get a
				// plain OK button.
				if (!ok) 
				{
					DialogResult res;
					res= MessageBox.Show(m_errMsg, 
						"Unable to finish setup !", 
						allowRetry? MessageBoxButtons.RetryCancel : MessageBoxButtons.OK, 
						MessageBoxIcon.Error, MessageBoxDefaultButton.Button2);
					if (res == DialogResult.Retry) 
					{
						Proceed(out regKey);
					}
				}
			}
			else 
			{
				// Field validation failed, so nothing is read or sent and no message is shown
				// here.
				ok= false;
			}
			return ok;
		}
		# endregion process

		private void butOK_Click(object sender, System.EventArgs e)
		{
			DoRegistration();
		}

		#region Helpers
		/// <summary>
		/// "2.3" gives 2 and 3; "2" sets only the major part and leaves min as passed in; an
		/// unparsable major becomes 1 and an unparsable minor becomes 0.
		/// </summary>
		private static void ParseVers(string vers, ref byte maj, ref byte min) 
		{
			string[] versN= vers.Split('.');
			if (versN.Length > 0) 
			{
				maj= ParseByte(versN[0], 1);
			}
			if (versN.Length > 1) 
			{
				min= ParseByte(versN[1], 0);
			}
		}

		/// <summary>
		/// Any parse failure, including text, empty input or values above 255 such as "300", yields
		/// the default.
		/// </summary>
		private static byte ParseByte(string value, byte defaultValue) 
		{
			byte res= defaultValue;
			try 
			{
				res= byte.Parse(value);
			}
			catch 
			{
				res= defaultValue;
			}
			return res;
		}
		#endregion Helpers

		#endregion Registration

		#region Properties
		internal string ErrorMessage 
		{
			get 
			{
				return m_errMsg;
			}
		}
		#endregion Properties
	}
}
