namespace ZalvaVo.DoubleFace.Command //namesspace for other module to be included
{
	/// <summary>
	/// Takes one received command message and returns the answer for it.
	/// </summary>
	public interface ICommandManager
	{
		Server.Answer HandleCommand(Server.Message cmdMsg);
	}
}
