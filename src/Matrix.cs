/*
 * A fixed-size grid of objects addressed from 1 by row and column number or by row and column
 * name; every cell starts as an empty string, which GetColMaxlen relies on when it calls ToString.
 */
using System;

namespace Fetch.Common
{
	/// <summary>
	/// 以行号、列号(均从1开始)或列名访问的二维表格，TableBuilder的数据来源
	/// </summary>
	public class Matrix : IMatrix
	{
		private object[,] cells;
		private string[] colNames;

		public Matrix(int rowCount, string[] colNames)
		{
			this.colNames = colNames;
			cells = new object[rowCount, colNames.Length];
			for (int i = 0; i < rowCount; i++)
				for (int j = 0; j < colNames.Length; j++)
					cells[i, j] = "";
		}

		public int RowCount
		{
			get { return cells.GetLength(0); }
		}

		public int ColCount
		{
			get { return cells.GetLength(1); }
		}

		public object this[int row, int col]
		{
			get { return cells[row - 1, col - 1]; }
			set { cells[row - 1, col - 1] = value; }
		}

		public object this[int row, string col]
		{
			// An unknown name makes IndexOf return -1, which maps to column 0 and falls outside
			// the 1-based indexer.
			get { return this[row, Array.IndexOf(colNames, col) + 1]; }
			set { this[row, Array.IndexOf(colNames, col) + 1] = value; }
		}

		/// <summary>
		/// 该列各单元格中最大的显示宽度
		/// </summary>
		public int GetColMaxlen(int col, float hzRate)
		{
			int max = 0;
			for (int i = 1; i <= RowCount; i++)
			{
				int len = PowerTools.RealLen(this[i, col].ToString(), hzRate);
				if (len > max) max = len;
			}
			return max;
		}
	}
}
