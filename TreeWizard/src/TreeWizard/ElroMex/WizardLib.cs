using System;
using Microsoft.Win32;
using ZalvaVo.DoubleFace.Utils;

namespace ElroMex
{
	/// <summary>
	/// ElroMex's registration helper: this installation's registration code for a control and its version,
	/// the key that the registration server returned for it and the user's e-mail, kept in the registry under
	/// Software\ZalvaVo\[control]\[major.minor]. It makes no key itself.
	/// </summary>
	internal class WizardLib
	{
		private const string cCODE = "RegistrationCode";
		private const string cKEY = "Key";
		private const string cKEY_CODE = "KeyCode";
		private const string cEMAIL = "Email";

		private string	m_ctrlName;
		private byte	m_ctrlId;
		private byte	m_majVers;
		private byte	m_minVers;

		public WizardLib(string ctrlName, byte ctrlId, byte majVers, byte minVers)
		{
			m_ctrlName= ctrlName;
			m_ctrlId= ctrlId;
			m_majVers= majVers;
			m_minVers= minVers;
		}

		/// <summary>
		/// The registration code of this installation, made once and kept
		/// </summary>
		public string RegistrationKey
		{
			get
			{
				// Without a registry key the code is empty, which Proceed treats as an install
				// failure.
				RegistryKey key= Key;
				if (key == null)
				{
					return string.Empty;
				}
				string code= (string)key.GetValue(cCODE, string.Empty);
				// The code is made on first read and stored, so later reads return the same one.
				// For example, control 4 at version 1.0 gives "4-1.0-" followed by 32 uppercase
				// hex digits.
				if (code.Length == 0)
				{
					code= string.Format("{0}-{1}.{2}-{3}", m_ctrlId, m_majVers, m_minVers, Guid.NewGuid().ToString("N").ToUpper());
					key.SetValue(cCODE, code);
				}
				return code;
			}
		}

		/// <summary>
		/// True when a key that the registration server returned is registered for the registration code
		/// </summary>
		public bool CheckState()
		{
			// A key counts only if it is stored alongside the current code, so a key saved for a
			// different code is ignored.
			string code= RegistrationKey;
			RegistryKey key= Key;
			return code.Length > 0
				&&  ((string)key.GetValue(cKEY, string.Empty)).Length > 0
				&&  code == (string)key.GetValue(cKEY_CODE, string.Empty);
		}

		public bool Evaluable
		{
			get
			{
				return !CheckState();
			}
		}

		public string Email
		{
			get
			{
				return (string)Key.GetValue(cEMAIL, string.Empty);
			}
			set
			{
				Key.SetValue(cEMAIL, value);
			}
		}

		/// <summary>
		/// Keeps a key that the registration server returned for the registration code
		/// </summary>
		public bool RegisterKey(string regKey)
		{
			if (regKey == null  ||  regKey.Length == 0)
			{
				return false;
			}
			string code= RegistrationKey;
			RegistryKey key= Key;
			key.SetValue(cKEY, regKey);
			key.SetValue(cKEY_CODE, code);
			// Reads the value back to confirm the write.
			return regKey == (string)key.GetValue(cKEY);
		}

		private RegistryKey Key
		{
			get
			{
				// Each access asks aisRegistry again, naming the subkey "major.minor", e.g. "1.0".
				return aisRegistry.GetKey(m_ctrlName, string.Format("{0}.{1}", m_majVers, m_minVers), true);
			}
		}
	}
}
