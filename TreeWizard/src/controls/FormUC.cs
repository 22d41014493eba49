/*
 * Builds a registration user control with fields for e-mail, name, company, country and source,
 * and exposes them through string properties. On load, PopulateFields takes the first embedded
 * resource whose name contains "pays.xml" and reads its country and know sections from under a
 * LicenseFormFields root. Each section goes to a list-filling method that adds one ComboItem per
 * option element, or a single placeholder item if the section is missing. CheckFields compares the
 * e-mail with its confirmation and shows a message box when they differ. CountryCode,
 * CountryLabel, KnowCode and KnowLabel read the selected list entries back.
 */
using System;
using System.Xml;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;

namespace ElroMex
{
	/// <summary>
	/// Description résumée de FormUC.
	/// </summary>
	[ToolboxItem(false)]
	internal class FormUC : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Entry stored in both drop-down lists: code comes from an option's value attribute and
		/// stays null if that attribute is absent, while label is the option's text and is what the
		/// list displays.
		/// </summary>
		internal struct ComboItem
		{
			public string code;
			public string label;

			public override string ToString()
			{
				// A null or empty label falls back to ValueType.ToString, which gives the type
				// name, so an option with no text is listed under that name.
				if(label == null || label.Length == 0)
					return base.ToString();
				else
					return label;
			}
		}

		#region Designer Items

		/// <summary>
		/// The lblReq labels are asterisk markers beside the required fields; the Load handler
		/// hides them all, and only CheckFields shows the two e-mail ones again.
		/// </summary>
		private System.Windows.Forms.Label lblReqKnow;
		private System.Windows.Forms.Label lblReqCountry;
		private System.Windows.Forms.Label lblReqLastname;
		private System.Windows.Forms.Label lblReqEmail;
		private System.Windows.Forms.CheckBox chkAccept;
		private System.Windows.Forms.ComboBox cmbKnow;
		private System.Windows.Forms.ComboBox cmbCountry;
		private System.Windows.Forms.Label lblKnow;
		private System.Windows.Forms.Label lblCountry;
		private System.Windows.Forms.TextBox txtLastName;
		private System.Windows.Forms.Label lblLastname;
		private System.Windows.Forms.TextBox txtCompany;
		private System.Windows.Forms.Label lblCompany;
		private System.Windows.Forms.TextBox txtFirstName;
		private System.Windows.Forms.Label lblFirstName;
		private System.Windows.Forms.TextBox txtEmail;
		private System.Windows.Forms.Label lblEmail;
		private System.Windows.Forms.Label lblReqConfirmEmail;
		private System.Windows.Forms.TextBox txtConfirmEmail;
		private System.Windows.Forms.Label lblConfirmEmail;
		/// <summary> 
		/// Variable nécessaire au concepteur.
		/// </summary>
		private System.ComponentModel.Container components = null;
		#endregion

		#region Constructors
		public FormUC()
		{
			InitializeComponent();
		}
		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Nettoyage des ressources utilisées.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region InitializeComponent()
		private void InitializeComponent()
		{
			this.lblReqKnow = new System.Windows.Forms.Label();
			this.lblReqCountry = new System.Windows.Forms.Label();
			this.lblReqLastname = new System.Windows.Forms.Label();
			this.lblReqEmail = new System.Windows.Forms.Label();
			this.chkAccept = new System.Windows.Forms.CheckBox();
			this.cmbKnow = new System.Windows.Forms.ComboBox();
			this.cmbCountry = new System.Windows.Forms.ComboBox();
			this.lblKnow = new System.Windows.Forms.Label();
			this.lblCountry = new System.Windows.Forms.Label();
			this.txtLastName = new System.Windows.Forms.TextBox();
			this.lblLastname = new System.Windows.Forms.Label();
			this.txtCompany = new System.Windows.Forms.TextBox();
			this.lblCompany = new System.Windows.Forms.Label();
			this.txtFirstName = new System.Windows.Forms.TextBox();
			this.lblFirstName = new System.Windows.Forms.Label();
			this.txtEmail = new System.Windows.Forms.TextBox();
			this.lblEmail = new System.Windows.Forms.Label();
			this.lblReqConfirmEmail = new System.Windows.Forms.Label();
			this.txtConfirmEmail = new System.Windows.Forms.TextBox();
			this.lblConfirmEmail = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblReqKnow
			// 
			this.lblReqKnow.AutoSize = true;
			this.lblReqKnow.Location = new System.Drawing.Point(336, 180);
			this.lblReqKnow.Name = "lblReqKnow";
			this.lblReqKnow.Size = new System.Drawing.Size(9, 16);
			this.lblReqKnow.TabIndex = 50;
			this.lblReqKnow.Text = "*";
			// 
			// lblReqCountry
			// 
			this.lblReqCountry.AutoSize = true;
			this.lblReqCountry.Location = new System.Drawing.Point(336, 148);
			this.lblReqCountry.Name = "lblReqCountry";
			this.lblReqCountry.Size = new System.Drawing.Size(9, 16);
			this.lblReqCountry.TabIndex = 49;
			this.lblReqCountry.Text = "*";
			// 
			// lblReqLastname
			// 
			this.lblReqLastname.AutoSize = true;
			this.lblReqLastname.Location = new System.Drawing.Point(336, 64);
			this.lblReqLastname.Name = "lblReqLastname";
			this.lblReqLastname.Size = new System.Drawing.Size(9, 16);
			this.lblReqLastname.TabIndex = 48;
			this.lblReqLastname.Text = "*";
			// 
			// lblReqEmail
			// 
			this.lblReqEmail.AutoSize = true;
			this.lblReqEmail.Location = new System.Drawing.Point(336, 12);
			this.lblReqEmail.Name = "lblReqEmail";
			this.lblReqEmail.Size = new System.Drawing.Size(9, 16);
			this.lblReqEmail.TabIndex = 47;
			this.lblReqEmail.Text = "*";
			// 
			// chkAccept
			// 
			this.chkAccept.Location = new System.Drawing.Point(44, 204);
			this.chkAccept.Name = "chkAccept";
			this.chkAccept.Size = new System.Drawing.Size(316, 24);
			this.chkAccept.TabIndex = 41;
			this.chkAccept.Text = "I allow ZalvaVo to transmit information to other companies.";
			// 
			// cmbKnow
			// 
			this.cmbKnow.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbKnow.Location = new System.Drawing.Point(208, 176);
			this.cmbKnow.Name = "cmbKnow";
			this.cmbKnow.Size = new System.Drawing.Size(121, 21);
			this.cmbKnow.Sorted = true;
			this.cmbKnow.TabIndex = 39;
			// 
			// cmbCountry
			// 
			this.cmbCountry.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbCountry.Location = new System.Drawing.Point(208, 148);
			this.cmbCountry.Name = "cmbCountry";
			this.cmbCountry.Size = new System.Drawing.Size(121, 21);
			this.cmbCountry.Sorted = true;
			this.cmbCountry.TabIndex = 38;
			// 
			// lblKnow
			// 
			this.lblKnow.AutoSize = true;
			this.lblKnow.Location = new System.Drawing.Point(44, 180);
			this.lblKnow.Name = "lblKnow";
			this.lblKnow.Size = new System.Drawing.Size(160, 16);
			this.lblKnow.TabIndex = 44;
			this.lblKnow.Text = "Where did you get this control :";
			// 
			// lblCountry
			// 
			this.lblCountry.AutoSize = true;
			this.lblCountry.Location = new System.Drawing.Point(44, 148);
			this.lblCountry.Name = "lblCountry";
			this.lblCountry.Size = new System.Drawing.Size(50, 16);
			this.lblCountry.TabIndex = 43;
			this.lblCountry.Text = "Country :";
			// 
			// txtLastName
			// 
			this.txtLastName.Location = new System.Drawing.Point(208, 64);
			this.txtLastName.Name = "txtLastName";
			this.txtLastName.Size = new System.Drawing.Size(121, 20);
			this.txtLastName.TabIndex = 33;
			this.txtLastName.Text = "";
			// 
			// lblLastname
			// 
			this.lblLastname.AutoSize = true;
			this.lblLastname.Location = new System.Drawing.Point(44, 64);
			this.lblLastname.Name = "lblLastname";
			this.lblLastname.Size = new System.Drawing.Size(60, 16);
			this.lblLastname.TabIndex = 42;
			this.lblLastname.Text = "Lastname :";
			// 
			// txtCompany
			// 
			this.txtCompany.Location = new System.Drawing.Point(208, 120);
			this.txtCompany.Name = "txtCompany";
			this.txtCompany.Size = new System.Drawing.Size(121, 20);
			this.txtCompany.TabIndex = 36;
			this.txtCompany.Text = "";
			// 
			// lblCompany
			// 
			this.lblCompany.AutoSize = true;
			this.lblCompany.Location = new System.Drawing.Point(44, 120);
			this.lblCompany.Name = "lblCompany";
			this.lblCompany.Size = new System.Drawing.Size(59, 16);
			this.lblCompany.TabIndex = 40;
			this.lblCompany.Text = "Company :";
			// 
			// txtFirstName
			// 
			this.txtFirstName.Location = new System.Drawing.Point(208, 92);
			this.txtFirstName.Name = "txtFirstName";
			this.txtFirstName.Size = new System.Drawing.Size(121, 20);
			this.txtFirstName.TabIndex = 35;
			this.txtFirstName.Text = "";
			// 
			// lblFirstName
			// 
			this.lblFirstName.AutoSize = true;
			this.lblFirstName.Location = new System.Drawing.Point(44, 92);
			this.lblFirstName.Name = "lblFirstName";
			this.lblFirstName.Size = new System.Drawing.Size(61, 16);
			this.lblFirstName.TabIndex = 37;
			this.lblFirstName.Text = "Firstname :";
			// 
			// txtEmail
			// 
			this.txtEmail.Location = new System.Drawing.Point(208, 12);
			this.txtEmail.Name = "txtEmail";
			this.txtEmail.Size = new System.Drawing.Size(121, 20);
			this.txtEmail.TabIndex = 29;
			this.txtEmail.Text = "";
			// 
			// lblEmail
			// 
			this.lblEmail.AutoSize = true;
			this.lblEmail.Location = new System.Drawing.Point(44, 12);
			this.lblEmail.Name = "lblEmail";
			this.lblEmail.Size = new System.Drawing.Size(41, 16);
			this.lblEmail.TabIndex = 34;
			this.lblEmail.Text = "e-Mail :";
			// 
			// lblReqConfirmEmail
			// 
			this.lblReqConfirmEmail.AutoSize = true;
			this.lblReqConfirmEmail.Location = new System.Drawing.Point(336, 36);
			this.lblReqConfirmEmail.Name = "lblReqConfirmEmail";
			this.lblReqConfirmEmail.Size = new System.Drawing.Size(9, 16);
			this.lblReqConfirmEmail.TabIndex = 47;
			this.lblReqConfirmEmail.Text = "*";
			// 
			// txtConfirmEmail
			// 
			this.txtConfirmEmail.Location = new System.Drawing.Point(208, 36);
			this.txtConfirmEmail.Name = "txtConfirmEmail";
			this.txtConfirmEmail.Size = new System.Drawing.Size(121, 20);
			this.txtConfirmEmail.TabIndex = 29;
			this.txtConfirmEmail.Text = "";
			// 
			// lblConfirmEmail
			// 
			this.lblConfirmEmail.AutoSize = true;
			this.lblConfirmEmail.Location = new System.Drawing.Point(44, 36);
			this.lblConfirmEmail.Name = "lblConfirmEmail";
			this.lblConfirmEmail.Size = new System.Drawing.Size(82, 16);
			this.lblConfirmEmail.TabIndex = 34;
			this.lblConfirmEmail.Text = "confirm e-Mail :";
			// 
			// FormUC
			// 
			this.Controls.Add(this.lblReqKnow);
			this.Controls.Add(this.lblReqCountry);
			this.Controls.Add(this.lblReqLastname);
			this.Controls.Add(this.lblReqEmail);
			this.Controls.Add(this.chkAccept);
			this.Controls.Add(this.cmbKnow);
			this.Controls.Add(this.cmbCountry);
			this.Controls.Add(this.lblKnow);
			this.Controls.Add(this.lblCountry);
			this.Controls.Add(this.txtLastName);
			this.Controls.Add(this.lblLastname);
			this.Controls.Add(this.txtCompany);
			this.Controls.Add(this.lblCompany);
			this.Controls.Add(this.txtFirstName);
			this.Controls.Add(this.lblFirstName);
			this.Controls.Add(this.txtEmail);
			this.Controls.Add(this.lblEmail);
			this.Controls.Add(this.lblReqConfirmEmail);
			this.Controls.Add(this.txtConfirmEmail);
			this.Controls.Add(this.lblConfirmEmail);
			this.Name = "FormUC";
			this.Size = new System.Drawing.Size(396, 236);
			this.Load += new System.EventHandler(this.FormUC_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Runs before the control is first shown and fills both lists; the CountryCode and
		/// KnowCode setters find nothing until this has run, because the lists start empty.
		/// </summary>
		private void FormUC_Load(object sender, System.EventArgs e)
		{
			PopulateFields();
				// Chained assignment gives every marker the same false value.
				this.lblReqConfirmEmail.Visible = 
				this.lblReqCountry.Visible = 
				this.lblReqEmail.Visible = 
				this.lblReqKnow.Visible = 
				this.lblReqLastname.Visible = false;
		}
		#endregion

		#region private methods
		/// <summary>
		/// Populate fields with data from the resource file "pays.xml"
		/// </summary>
		private void PopulateFields()
		{
			Assembly currentAssembly = this.GetType().Assembly;
			Stream xmlStream = null;
			if(currentAssembly != null)
			{
				// The match is a substring test, so a namespace-prefixed name ending in pays.xml
				// is found; the first matching name wins.
				string[] resNames = currentAssembly.GetManifestResourceNames();
				string xmlResource = String.Empty;
				foreach(string name in resNames)
				{
					if(name.IndexOf("pays.xml") >= 0)
					{
						xmlResource = name;
						break;
					}
				}
				// With no match xmlStream stays null, parsing is skipped and both lists receive
				// their placeholder.
				if(xmlResource.Length > 0)
					xmlStream = currentAssembly.GetManifestResourceStream(xmlResource);

			}
			XmlDocument doc = new XmlDocument();
			// A null resolver keeps external DTDs or entities named in the document from being
			// fetched.
			doc.XmlResolver = null;
			XmlNode countryNode = null;
			XmlNode knowledgeNode = null;
			// An empty stream is handled like a missing one.
			if(xmlStream != null && xmlStream.Length > 0)
			{
				// Only XmlException is caught: a malformed document keeps any section captured
				// before the error, and the finally block closes the stream in every case.
				try
				{
				ushort nodeCounter = 0;
				doc.Load(xmlStream);
				// FirstChild must be the LicenseFormFields element itself; if the document begins
				// with an XML declaration or a comment, the first child is that node and no
				// section is read.
				XmlNode childNode = doc.FirstChild;
				if(String.Compare(childNode.Name, "LicenseFormFields", true) == 0)
				{
					childNode = childNode.FirstChild;
					// The scan stops after two matches, and repeats count too: with country,
					// country, know the loop ends at the second country, which replaces the first,
					// and know is never reached.
					while(childNode != null && nodeCounter < 2)
					{
						// Element names match in any case, for example Country or KNOW.
						switch(childNode.Name.ToLower())
						{
							case "country":
								countryNode = childNode;
								nodeCounter++;
								break;
							case "know":
								knowledgeNode = childNode;
								nodeCounter++;
								break;
						}
						childNode = childNode.NextSibling;
					}
				}
				childNode = null;
				}
				catch(XmlException)
				{
				}
				finally
				{
					doc = null;
					if(xmlStream != null)
						xmlStream.Close();
					xmlStream = null;
				}
			}
			// Called even after a failed parse, so each list receives either its options or one
			// Unavailable entry with code "error".
			PopulateCountry(countryNode);
			PopulateKnowledge(knowledgeNode);
			knowledgeNode = null;
			countryNode = null;
		}

				/// <summary>
		/// Populate the list of countries
		/// </summary>
		/// <param name="node"></param>
		private void PopulateCountry(XmlNode node)
		{
			// A section with no children is handled like a missing one.
			if(node != null && node.HasChildNodes)
			{
				XmlNode childNode = node.FirstChild;
				while(childNode != null)
				{
					// Children that are not option elements, such as comments, are skipped.
					if(String.Compare(childNode.Name, "option", true) == 0)
					{
						ComboItem country = new ComboItem();

						country.label = childNode.InnerText;
						XmlAttribute valueAttribute = childNode.Attributes["value"];
						if(valueAttribute != null)
							country.code = valueAttribute.Value;
						cmbCountry.Items.Add(country);
					}
					childNode = childNode.NextSibling;
				}
			}
			else
			{
				ComboItem country = new ComboItem();
				country.code = "error";
				country.label = "Unavailable";
				cmbCountry.Items.Add(country);
			}
		}

		/// <summary>
		/// Populate the list of knowledge levels
		/// </summary>
		/// <param name="node"></param>
		private void PopulateKnowledge(XmlNode node)
		{
			// Same logic as PopulateCountry, applied to cmbKnow; that list is sorted, so entries
			// show in label order rather than file order.
			if(node != null && node.HasChildNodes)
			{
				XmlNode childNode = node.FirstChild;
				while(childNode != null)
				{
					if(String.Compare(childNode.Name, "option", true) == 0)
					{
						ComboItem know = new ComboItem();

						know.label = childNode.InnerText;
						XmlAttribute valueAttribute = childNode.Attributes["value"];
						if(valueAttribute != null)
							know.code = valueAttribute.Value;
						cmbKnow.Items.Add(know);
					}
					childNode = childNode.NextSibling;
				}
			}
			else
			{
				ComboItem know = new ComboItem();
				know.code = "error";
				know.label = "Unavailable";
				cmbKnow.Items.Add(know);
			}
		}
		/// <summary>
		/// Check mandatory fields and validate them if OK.
		/// </summary>
		public bool CheckFields()
		{
			bool result = true;
			ArrayList errorMessages = new ArrayList();
			if(this.EmailConfirmation != this.Email)
			{
				lblConfirmEmail.ForeColor = Color.Red;
				lblReqConfirmEmail.Visible = true;
				lblEmail.ForeColor = Color.Red;
				lblReqEmail.Visible = true;
				errorMessages.Add("The email field and its confirmation do not match.");
				result = false;
			}
			else
			{
				// Resetting on success clears the red state left by an earlier failed call.
				lblConfirmEmail.ForeColor = SystemColors.WindowText;
				lblReqConfirmEmail.Visible = false;
				lblEmail.ForeColor = SystemColors.WindowText;
				lblReqEmail.Visible = false;
			}
			if(errorMessages != null && errorMessages.Count > 0)
			{
				// All messages are joined with newlines into one dialog.
				string message = String.Empty;
				foreach(string smessage in errorMessages)
				{
					if(message.Length > 0)
						message += Environment.NewLine;
					message += smessage;
				}
				MessageBox.Show(this, message, "Registration error");
			}
			return result;
		}
		#endregion

		#region accessors
		public string FirstName
		{ get{ return txtFirstName.Text; } set { txtFirstName.Text = value; } }
		public string LastName
		{ get{ return txtLastName.Text; } set { txtLastName.Text = value; } }
		public string Company
		{ get{ return txtCompany.Text; } set { txtCompany.Text = value; } }
		public string Email
		{ get{ return txtEmail.Text; } set { txtEmail.Text = value; } }
		public string EmailConfirmation
		{ get{ return txtConfirmEmail.Text; } set { txtConfirmEmail.Text = value; } }
		/// <summary>
		/// the selected country in the combobox
		/// </summary>
		private ComboItem SelectedCountry
		{
			get
			{
				ComboItem sel;
				// With nothing selected, a default item is returned, so CountryCode and
				// CountryLabel give null.
				if(cmbCountry.SelectedItem != null)
				{
					sel = (ComboItem)cmbCountry.SelectedItem;
				}
				else
					sel = new ComboItem();
				return sel;
			}
		}

		/// <summary>
		/// the selected info means in the combobox
		/// </summary>
		private ComboItem SelectedKnow
		{
			get
			{
				ComboItem sel;
				if(cmbKnow.SelectedItem != null)
				{
					sel = (ComboItem)cmbKnow.SelectedItem;
				}
				else
					sel = new ComboItem();
				return sel;
			}
		}

		public string CountryCode
		{
			get { return SelectedCountry.code; }
			set { 
				// The code match ignores case and selects the first hit; a value that matches no
				// code leaves the current selection as it was, and null selects the first item
				// whose code is null.
				foreach(ComboItem country in this.cmbCountry.Items)
				{
					if(String.Compare(country.code, value, true) == 0)
					{
						cmbCountry.SelectedItem = country;
						break;
					}
				}
			}
		}
		public string CountryLabel
		{
			get { return SelectedCountry.label; }
		}
		public string KnowCode
		{
			get { return SelectedKnow.code; }
			set { 
					// Same matching as CountryCode; setting "error" selects the placeholder when
					// the know section was missing.
					foreach(ComboItem know in this.cmbKnow.Items)
					{
						if(String.Compare(know.code, value, true) == 0)
						{
							cmbKnow.SelectedItem = know;
							break;
						}
					}
			}
		}
		public string KnowLabel
		{
			get { return SelectedKnow.label; }
		}
		/// <summary>
		/// Read-only view of whether the consent checkbox is ticked.
		/// </summary>
		public bool Tiers
		{
			get{ return chkAccept.Checked; }
		}
		#endregion
	}
}
