/*
 * Per-column settings that TableBuilder reads: role, visibility, widths in characters, data type,
 * and edit and binding attributes.
 */
using System;
using System.Collections.Specialized;

namespace Fetch.Common
{
	/// <summary>
	/// Summary description for TableBuilderColumn.
	/// </summary>
	public class TableBuilderColumn
	{
		public ListDictionary Attributes = new ListDictionary();
		private string _DataFormat;
		public int ColId;
		/// <summary>
		/// MaxLen 0 means no cap; a non-zero FixLen makes Calculate leave DispLen as set; DataLen
		/// is a minimum width.
		/// </summary>
		public int MaxLen = 0;
		public int FixLen = 0;
		public int DataLen = 0;
		public int DispLen = 0;
		public Type DataType;
		public string Align = "left";
		private bool _AllowEdit = false;
		public string EditControl = "Text1";
		public bool NullAble = false;
		public bool HasDispCol = false;
		public bool IsKey = false;
		public bool Visible = true;
		public bool AllowEdit
		{
			get
			{
				return  _AllowEdit;
			}
			set
			{
				_AllowEdit = value;
			}
		}
		public string DataFormat
		{
			get
			{
				return  _DataFormat;
			}
			set
			{
				_DataFormat = value;
				// Set DataType first; for example, "yyyy-MM-dd" on a DateTime column sets DataLen
				// to 10.
				if (DataType == System.Type.GetType("System.DateTime")) DataLen = value.Length;
			}
		}
		public TableBuilderColumn()
		{
		}
	}
}
