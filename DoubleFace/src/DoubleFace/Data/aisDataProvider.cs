/*
 * Stores data-provider objects as XML files in a data folder, one file per data id, and rebuilds
 * them through reflection. GetProvider maps the id to a file with FileName and reads the classname
 * attribute of /Zalvavo/aiObject, or falls back to the given class name. It then creates the class
 * through CreateProvider and hands the new object its DataId and the aiObject node. GetProviderXml
 * and SetProviderXml read or assign the provider's XmlString, and the latter saves it back through
 * SetProvider, which writes XmlString to the id's file. The extension argument must match across
 * these calls for them to address the same file.
 */
namespace ZalvaVo.DoubleFace.Data
{
	using System;
	using System.IO;
	using System.Reflection;
	using System.Xml;

	using ZalvaVo.DoubleFace.Utils;

	public class aisDataProvider
	{
		/// <summary>
		/// Has no dot; FileName adds one, so the default name ends in ".config", the same name
		/// aisCommandManager builds for that id.
		/// </summary>
		public const string cEXTENSION = "config";

		private aisDataProvider()
		{
		}

		public static string GetProviderXml(string dataId, string dataSrc, string className)
		{
			return GetProviderXml(dataId, dataSrc, className, cEXTENSION);
		}

		public static string GetProviderXml(string dataId, string dataSrc, string className, string ext)
		{
			string xml = string.Empty;
			// Without a provider, or with one lacking IDataProvider or XmlString, the result stays
			// an empty string.
			object prov = GetProvider(dataId, dataSrc, className, ext);
			if (prov != null)
			{
				Type type = prov.GetType();
				// The interface is matched by its full name, ignoring case.
				Type exType = type.GetInterface("ZalvaVo.DoubleFace.Data.IDataProvider", true);
				if (exType != null)
				{
					PropertyInfo pi = exType.GetProperty("XmlString");
					if (pi != null)
					{
						xml = (string)pi.GetValue(prov, null);
					}
				}
			}
			return xml;
		}

		public static bool SetProviderXml(string dataId, string dataSrc, string className, string xml)
		{
			return SetProviderXml(dataId, dataSrc, className, xml, cEXTENSION);
		}

		public static bool SetProviderXml(string dataId, string dataSrc, string className, string xml, string ext)
		{
			bool status = false;
			object prov = GetProvider(dataId, dataSrc, className, ext);
			if (prov != null)
			{
				Type type = prov.GetType();
				Type exType = type.GetInterface("ZalvaVo.DoubleFace.Data.IDataProvider", true);
				if (exType != null)
				{
					PropertyInfo pi = exType.GetProperty("XmlString");
					if (pi != null)
					{
						// XmlString is assigned first because SetProvider writes that property to
						// the file named from the DataId that GetProvider assigned.
						pi.SetValue(prov, xml, null);
						status = SetProvider((IDataProvider)prov, dataSrc, ext);
					}
				}
			}
			return status;
		}

		public static bool SetProvider(IDataProvider provider, string dataFolder)
		{
			return SetProvider(provider, dataFolder, cEXTENSION);
		}

		public static bool SetProvider(IDataProvider provider, string dataFolder, string ext)
		{
			bool status = false;
			// dataFolder must be non-null; a missing folder is created below.
			string fullPath = Path.GetFullPath(dataFolder);
			try	//	this block is to insure appdomain based exceptions
			{
				if (!Directory.Exists(fullPath))
				{
					Directory.CreateDirectory(fullPath);
				}
				fullPath = Path.Combine(fullPath, FileName(provider.DataId, ext));
				XmlDocument xmlDoc = new XmlDocument();
				try	//this block is to insure the disposal of objects
				{
					// Parsing first means a malformed XmlString throws XmlException before
					// anything is written; Save replaces an existing file.
					xmlDoc.LoadXml(provider.XmlString);
					xmlDoc.Save(fullPath);
					// status turns true only once Save completes; failures leave this method as
					// exceptions.
					status = true;
				}
				catch (XmlException)
				{
					throw;
				}
				finally
				{
					xmlDoc = null;
				}
			}
			catch (ApplicationException)	//	re-throw
			{
				throw;
			}
			return status;
		}

		public static void DeleteProvider(string dataId, string dataFolder)
		{
			DeleteProvider(dataId, dataFolder, cEXTENSION);
		}

		public static void DeleteProvider(string dataId, string dataFolder, string ext)
		{
			string fullPath = null;
			if (dataFolder != null)
				fullPath = Path.GetFullPath(dataFolder);
			// A missing folder or file is ignored without error.
			if (fullPath != null && Directory.Exists(fullPath))
			{
				fullPath = Path.Combine(fullPath, FileName(dataId, ext));
				if (File.Exists(fullPath))
				{
					File.Delete(fullPath);
				}
			}
		}

		private static object GetProvider(string dataId, string dataFolder, string className)
		{
			return GetProvider(dataId, dataFolder, className, cEXTENSION);
		}

		private static object GetProvider(string dataId, string dataFolder, string className, string ext)
		{
			object prov = null;
			string fullPath = null;
			if (dataFolder != null)
				fullPath = Path.GetFullPath(dataFolder);
			if (fullPath != null && Directory.Exists(fullPath))
			{
				fullPath = Path.Combine(fullPath, FileName(dataId, ext));
				// A file that exists but has no /Zalvavo/aiObject element with attributes yields
				// null, even when className is given.
				if (File.Exists(fullPath))
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.Load(fullPath);
					XmlNode osNode = xmlDoc.SelectSingleNode("/Zalvavo/aiObject");
					if (osNode != null && osNode.Attributes.Count > 0)
					{
						XmlAttribute attr = osNode.Attributes["classname"];
						string cls = attr != null ? attr.Value : string.Empty;
						// The file's classname wins; className is only the fallback when the
						// attribute is missing or empty.
						if (cls == null || cls.Length <= 0)
						{
							cls = className;
						}
						if (cls != null && cls.Length > 0)
						{
							prov = CreateProvider(cls);
							if (prov != null)
							{
								SetProviderDataId(prov, dataId);
								// DataId is set before the node, and only once creation has
								// succeeded.
								SetProviderXml(prov, osNode);
							}
						}
					}
				}
				else if (className != null && className.Length > 0)
				{
					// No file yet: a fresh provider is made from className with its DataId but no
					// Xml node; SetProviderDataId tolerates a null result.
					prov = CreateProvider(className);
					SetProviderDataId(prov, dataId);
				}
			}
			return prov;
		}

		private static bool SetProviderDataId(object prov, string dataId)
		{
			bool status = false;
			if (prov != null)
			{
				Type type = prov.GetType();
				Type exType = type.GetInterface("ZalvaVo.DoubleFace.Data.IDataProvider", true);
				if (exType != null)
				{
					PropertyInfo pi = exType.GetProperty("DataId");
					if (pi != null)
					{
						pi.SetValue(prov, dataId, null);
						status = true;
					}
				}
			}
			return status;
		}

		private static bool SetProviderXml(object prov, XmlNode node)
		{
			bool status = false;
			if (prov != null)
			{
				Type type = prov.GetType();
				// IXmlProvider is optional; a provider without it keeps no node and false is
				// returned.
				Type exType = type.GetInterface("ZalvaVo.DoubleFace.Data.IXmlProvider", true);
				if (exType != null)
				{
					PropertyInfo pi = exType.GetProperty("Xml");
					if (pi != null)
					{
						pi.SetValue(prov, node, null);
						status = true;
					}
				}
			}
			return status;
		}

		private static object CreateProvider(string className)
		{
			object created = null;

			// className must be non-null; both callers check it before calling.
			if (className.Length > 0)
			{
				// A FileNotFoundException while loading leaves the result null; other exceptions
				// propagate.
				try
				{
					int sPos = className.IndexOf(",");
					// Example: "My.Prov, MyLib" gives cName "My.Prov" and aName "MyLib"; "My.Prov"
					// alone leaves aName empty.
					string cName = sPos > 0 ? className.Substring(0, sPos).Trim() : className.Trim();
					string aName = sPos > 0 ? className.Substring(sPos + 1).Trim() : "";

					if (aName.Length > 0)
					{
						Assembly ass = Assembly.Load(aName);
						aisTrace.Log(aieTraceLevel.InformationLevel4, aieTraceSource.Server, "Late binding Assembly "+aName+": \"" + (ass != null ? ass.ToString() : "null") + "\"");
						// The type is looked up ignoring case and must implement IDataProvider
						// before Activator creates it with its public parameterless constructor.
						Type clsType = ass.GetType(cName, false, true);
						aisTrace.Log(aieTraceLevel.InformationLevel4, aieTraceSource.Server, "Late binding type "+cName+": \"" + (clsType != null ? clsType.ToString() : "null") + "\"");
						if (clsType != null)
						{
							Type ifType = clsType.GetInterface("ZalvaVo.DoubleFace.Data.IDataProvider", true);
							aisTrace.Log(aieTraceLevel.InformationLevel1, aieTraceSource.Server, "Interface implemented: \"" + (ifType!=null?ifType.FullName:"null") + "\"");
							if (ifType != null)
							{
								created = Activator.CreateInstance(clsType);
								aisTrace.Log(aieTraceLevel.InformationLevel1, aieTraceSource.Server, "Instanciating object: \"" + (created!=null?created.ToString():"null") + "\"");
							}
						}
					}
					else
					{
						// Without an assembly name, Type.GetType searches only the calling
						// assembly and mscorlib, and the interface check here is case-sensitive.
						Type prvType = System.Type.GetType(cName, false, true);
						if (prvType != null)
						{
							Type ifType = prvType.GetInterface("ZalvaVo.DoubleFace.Data.IDataProvider");
							if (ifType != null)
							{
								created = Activator.CreateInstance(prvType);
							}
						}
					}
				}
				catch (FileNotFoundException)
				{
				}
				catch (ApplicationException)
				{
					throw;
				}
			}
			return created;
		}

		public static string FileName(string decId)
		{
			return FileName(decId, cEXTENSION);
		}

		public static string FileName(string decId, string ext)
		{
			return decId.Replace("http://","").Replace('/','-').Replace(" ","").Replace("_","").Replace(".","").ToLower() + "." + ext;
		}
	}
}
