namespace ZalvaVo.DoubleFace.Server
{
	public enum  eCommandCode:int
	{
		/*Received from client*/
		NOP    			=100, //no command to execute, can also be used as ping

		/* Session Informations*/
		HELO  			=110,
		/// <summary>
		/// Shares value 110 with HELO, so once cast the two cannot be told apart.
		/// </summary>
		PING  			=110,


		/*Data Manipulation sommands*/
		GETSRC			=120, //Get value from data source 
		SETSRC			=130, //Set and Run Data source with speciied value

		GETDATA			=140, //Get Data (xml bytes) ! api may change if binary data
		SETDATA			=150, //Set Data (xml bytes) ! api may change if binary data

		EXTERNAL		=111 //external commands are not handled by aiServer
	}
}
