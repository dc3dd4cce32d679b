// Stand-in for outside engine code (EvdeFen.Sql): the paging contract of a result set.
namespace EvdeFen.Sql
{
	/// <summary>A result read page by page.</summary>
	internal interface IPageResult
	{
		bool SetIndexWithinPage(int index);
		int GetRowsInPage();
		int GetCacheSize();
		void SetCacheSize(int size);
		bool MoveToFirstPage();
		bool NextPage();
	}
}
