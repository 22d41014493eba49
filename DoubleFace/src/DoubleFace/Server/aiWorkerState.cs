/*
 * Lists the three states a worker can be in: Alive, NotStarted or NotInitialized.
 */
namespace ZalvaVo.DoubleFace.Server
{
	public enum aiWorkerState
	{
		Alive,
		NotStarted,
		NotInitialized
	}
}
