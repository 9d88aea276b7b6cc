/*
 * A grid of objects addressed by row with a numeric or named column.
 */
namespace Fetch.Common
{
	/// <summary>
	/// IMatrix 的摘要说明。
	/// </summary>
	public interface IMatrix
	{
		int RowCount{get;}
		int ColCount{get;}
		object this [int  row, int col]{get;set;}
		object this [int  row, string col]{get;set;}
	}
}
