/*
 * Locates and, when asked, creates per-application registry keys under
 * HKEY_LOCAL_MACHINE\Software\ZalvaVo. The ZalvaVo root is opened writable or created on first use
 * and then cached. GetKey looks up an application entry and a named key beneath it, matching names
 * case-insensitively, and GetKeyValue reads that key's default value.
 */
using Microsoft.Win32;

namespace ZalvaVo.DoubleFace.Utils
{
	public class aisRegistry
	{
		/// <summary>
		/// Cached root key; it stays null until ZalvaVoKey is first read.
		/// </summary>
		static Microsoft.Win32.RegistryKey m_zalvaVoKey=null;

		private aisRegistry()
		{
		}

		public static Microsoft.Win32.RegistryKey ZalvaVoKey
		{
			get
			{
				if(m_zalvaVoKey==null)
				{
					//check if ZalvaVo key exists
					bool exists=false;
					string adminEntry="ZalvaVo";
					Microsoft.Win32.RegistryKey adminKey=Microsoft.Win32.Registry.LocalMachine;
					Microsoft.Win32.RegistryKey Software;

					//open the software key
					Software=adminKey.OpenSubKey("Software",true);
					//check if ZalvaVo exists
					foreach(string stmp in Software.GetSubKeyNames())
						if(string.Compare(stmp,adminEntry,true)==0)
						{exists=true;break;}

					if(exists)
						m_zalvaVoKey=Software.OpenSubKey(adminEntry,true);
					else
						m_zalvaVoKey=Software.CreateSubKey(adminEntry);
				}	
				return m_zalvaVoKey;
			}
		}

		public static string GetKeyValue(string appEntry,string keyName)
		{
			Microsoft.Win32.RegistryKey subKey=GetKey(appEntry,keyName);
			object ob=null;
			// Reads the key's unnamed default value; a missing key or value gives an empty string.
			if(subKey!=null)
				ob=subKey.GetValue("");
			if(ob==null)
				return string.Empty;
			else
				return ob.ToString();
		}
	
		public static Microsoft.Win32.RegistryKey GetKey(string appEntry,string keyName)
		{
			return GetKey(appEntry,keyName,false);
		}

		public static Microsoft.Win32.RegistryKey GetKey(string appEntry,string keyName,bool create)
		{
			bool exists=false; 
			Microsoft.Win32.RegistryKey subKey=null;
			
			//loop all ZalvaVoKey subkeys
			foreach(string sTmp in ZalvaVoKey.GetSubKeyNames())
				if(string.Compare(sTmp,appEntry,true)==0)
				{exists=true;break;}


			if(exists)
			{
				subKey=ZalvaVoKey.OpenSubKey(appEntry,true);
				// Reset before the flag is reused to search the application entry for keyName.
				exists=false;
				foreach(string sTmp in subKey.GetSubKeyNames())
					if(string.Compare(sTmp,keyName,true)==0)
					{exists=true;break;}

				// An existing key opens writable; a missing one is created only when create is
				// true, otherwise null is returned.
				if(exists) //already exists
					subKey=subKey.OpenSubKey(keyName,true);
				else if(create)
					subKey=subKey.CreateSubKey(keyName);
				else
					subKey=null;
			}
			else if(create)
			{
				// With create true and no application entry, both levels are created in one pass.
				subKey=ZalvaVoKey.CreateSubKey(appEntry);
				subKey=subKey.CreateSubKey(keyName);
			}

			return subKey;
		}


	} //class aisRegistry
}
