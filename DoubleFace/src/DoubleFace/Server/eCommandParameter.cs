namespace ZalvaVo.DoubleFace.Server
{
	/// <summary>
	/// used with commands 110,120,130
	/// data retrieval is defined by XMLID under commands 140,150
	/// </summary>
	public enum eCommandParameter
	{
		AI_ID		=10,	//u10000  ! aiID parameter used to ID sounding session where DSinstance exists
		SRC_ID  	=20,	//u20000  ! datasource id
		SRC_VAL 	=30,	//u30000  ! datasource value to use
		PING_STR	=40,	//u40000  ! string to pong...
		CLASSNAME	=50,	//u50000  ! class to use to instantiate aiID
		XMLDATA		=60 	//u60000  ! a dataset code 

			
	}
}
