/*
 * Names the component a trace message comes from.
 */
namespace ZalvaVo.DoubleFace.Utils
{
	public enum aieTraceSource
	{
		Server=0,
		Client=1,
		Worker=2,
		Other=3,
		Control=4
	}
}
