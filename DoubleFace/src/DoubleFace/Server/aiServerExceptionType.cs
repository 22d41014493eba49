namespace ZalvaVo.DoubleFace.Server //namesspace for other module to be included
{
	/// <summary>
	/// Unknown covers every server failure other than a port already in use.
	/// </summary>
	public enum aiServerExceptionType
	{
		PortAlreadyInUse,
		Unknown
	}
}
