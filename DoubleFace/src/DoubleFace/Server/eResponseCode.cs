namespace ZalvaVo.DoubleFace.Server
{
	public enum  eResponseCode:int
	{
		/*Data Read Send result codes and classifications*/
		NOP_OK		=200,//NOP no result to share  with all commands !
		/// <summary>
		/// One reply code serves both HELO and PING, which share command value 110.
		/// </summary>
		HELO		=220, //pong to HELO, PING
		SRCSEND		=230, //Xtra info on a previous GETSRC command
		SRCSET		=240, //Status of SETSRC command
		DATASEND	=250, //return value of a GETDATA command
		DATASET		=260, //Status of ret value of a SETDATA command
		
		VOID		=500,
		NODATA		=504,
		NOTSET		=505,


		UNKNOWN		=400,
		EXTERNAL_RESP=221, //external response formats are not respected...

    }
}
