/*
 * Runs one property mapping in either direction, given the adapter and both objects, and reports
 * its direction and its async flag.
 */
namespace ElneTia.Interfaces
{
	public interface IPropertyMapping<in TAdapter, in TLeft, in TRight>
	{
		void MapLeftToRight(TAdapter adapter, TLeft left, TRight right);
		void MapRightToLeft(TAdapter adapter, TRight right, TLeft left);
		MappingDirectionality MappingDirectionality { get; }
		bool IsAsync { get; set; }
	}
}
