/*
 * Requires a readable and writable string Key on each implementing item.
 */
namespace ZalvaVo
{
	public interface ICollectionItem
	{
		string Key{get;set;}
	}
}
