/*
 * Ranks trace severity from Critical at 0 to Report at 6.
 */
namespace ZalvaVo.DoubleFace.Utils
{
	public enum aieTraceLevel
	{
		Critical=0,
		Error=1,
		Warning=2,
		InformationLevel1=3,
		InformationLevel2=4,
		InformationLevel4=5,
		Report=6
	}
}
