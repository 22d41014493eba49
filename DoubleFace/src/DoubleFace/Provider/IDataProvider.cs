using System.Xml;

namespace ZalvaVo.DoubleFace.Data
{
	public interface IDataProvider : IXmlProvider
	{
		/// <summary>
		/// Redeclares XmlString with a setter, since the base interface only reads it.
		/// </summary>
		string XmlString {get;set;}
		string DataId{get;set;}		
	}

	public interface IXmlProvider
	{
		XmlNode Xml{get; set;}
		string XmlString {get;} //wil be used for auto generated string
	}
}
