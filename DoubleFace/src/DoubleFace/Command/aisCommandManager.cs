/*
 * Finds a command handler for a data id and passes a command message to it through reflection.
 * HandleCommand asks GetManager, which turns the id into a file name inside the data folder.
 * GetManager reads the classname attribute of /Zalvavo/aiObject there, or falls back to the given
 * class name, and keeps only the assembly part after the first comma. GetTypeManagerInstance loads
 * that assembly through GetAssembly and creates its first ICommandManager type, whose public
 * HandleCommand method is then invoked by name.
 */
namespace ZalvaVo.DoubleFace.Command
{
	using System;
	using System.IO;
	using System.Reflection;
	using System.Xml;
	using ZalvaVo.DoubleFace.Server;
	using ZalvaVo.DoubleFace.Utils;

	public class aisCommandManager
	{
		/// <summary>
		/// Includes the leading dot; FileName appends it as is.
		/// </summary>
		public const string cEXTENSION = ".config";
		
		private aisCommandManager()
		{
		}

		public static Answer HandleCommand(string dataId, string dataSrc, string className, Message cmdMsg)
		{
			Answer resp = null;
			ICommandManager mngr = GetManager(dataId, dataSrc, className);
			if (mngr != null)
			{
				// The method is found by name, so one that returns something other than an Answer
				// yields null through the cast below.
				MethodInfo mi = mngr.GetType().GetMethod("HandleCommand");
				object handled = null;
				if (mi != null)
				{
					handled = mi.Invoke(mngr, new object[]{cmdMsg});
				}
				resp = handled as Answer;
			}
			return resp;
		}

		private static ICommandManager GetManager(string dataId, string dataFolder, string className)
		{
			ICommandManager mngr = null;
			
			string fullPath = null;
			if (dataFolder != null)
				fullPath = Path.GetFullPath(dataFolder);
			if (fullPath != null && Directory.Exists(fullPath))
			{
				fullPath = Path.Combine(fullPath, FileName(dataId));
				if (File.Exists(fullPath))
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.Load(fullPath);
					XmlNode osNode = xmlDoc.SelectSingleNode("/Zalvavo/aiObject");
					if (osNode != null && osNode.Attributes.Count > 0)
					{
						XmlAttribute attr = osNode.Attributes["classname"];
						string cls = attr != null ? attr.Value : string.Empty;
						if (cls == null || cls.Length <= 0)
						{
							cls = className;
						}
						if (cls != null && cls.Length > 0)
						{
							int sPos = cls.IndexOf(",");
							// For "Ns.Type, MyLib" this yields "MyLib"; without a comma, or with
							// one at position 0, the name is empty and GetAssembly returns null.
							string assName = sPos > 0 ? cls.Substring(sPos + 1).Trim() : "";
							mngr = GetTypeManagerInstance(assName);
						}
					}
				}
				else if (className != null && className.Length > 0)
				{
					// No config file: the caller's className supplies the assembly name instead.
					int sPos = className.IndexOf(",");
					string assName = sPos > 0 ? className.Substring(sPos + 1).Trim() : "";
					mngr = GetTypeManagerInstance(assName);
				}
			}
			return mngr;
		}

		private static ICommandManager	GetTypeManagerInstance(string assemblyName)
		{
			ICommandManager mngr = null;
			Assembly ass = GetAssembly(assemblyName);
			if (ass != null)
			{
				Type[] types = ass.GetTypes();
				foreach (Type cls in types)
				{
					if (cls.GetInterface("ICommandManager") != null)
					{
						// Only types with a public parameterless constructor qualify, and the loop
						// stops at the first instance created.
						ConstructorInfo c = cls.GetConstructor(new Type[]{});
						if (c != null)
						{
							mngr = Activator.CreateInstance(cls) as ICommandManager;
							if (mngr != null)
							{
								break;
							}
						}
					}
				}
			}
			return mngr;
		}

		private static Assembly GetAssembly(string assemblyName)
		{
			Assembly ass = null;
			if (assemblyName != null && assemblyName.Length > 0)
			{
				try
				{
					// A FileNotFoundException from Load leaves the result null; any other
					// exception propagates.
					ass = Assembly.Load(assemblyName);
					aisTrace.Log
						(
						aieTraceLevel.InformationLevel4, 
						aieTraceSource.Server, 
						"Late binding Assembly " + assemblyName + ": \"" + (ass != null ? ass.ToString() : "null") + "\"");
				}
				catch (FileNotFoundException)
				{
				}
				catch (ApplicationException)
				{
					throw;
				}
			}
			return ass;
		}

		private static string FileName(string decId)
		{
			return decId.Replace("http://","").Replace('/','-').Replace(" ","").Replace("_","").Replace(".","").ToLower() + cEXTENSION;
		}
	}
}
