/*
 * Joins SQL condition fragments with AND, each wrapped in parentheses; EndString adds the WHERE
 * keyword only when some condition exists.
 */
using System;
using System.Text;

namespace Fetch.Common
{
	/// <summary>
	/// WhereBuilder 的摘要说明。
	/// </summary>
	public class WhereBuilder
	{
		private StringBuilder sb=new StringBuilder();

		public WhereBuilder()
		{
		}
	
		public void AddAnd(string clause)
		{
            if (clause == null || clause.Trim() == string.Empty)
                return;
            
            // Example: AddAnd("a=1") then AddAnd("b=2") yields " ( a=1 )  AND ( b=2 ) "; null or
            // blank clauses are skipped.
            if (sb.Length != 0)
                sb.Append(" AND ( ").Append(clause).Append(" ) ");
			else
				sb.Append(" ( ").Append(clause).Append(" ) ");
		}
			
		public void AddAnd(WhereBuilder clause)
		{
            if (clause == null || clause.Length == 0)
                return;

            // Another builder's text is wrapped once more, so its conditions act as one term.
            if (sb.Length != 0)
                sb.Append(" AND ( ").Append(clause.sb.ToString()).Append(" ) ");
			else
				sb.Append(" ( ").Append(clause.sb.ToString()).Append(" ) ");
		}

		public long Length
		{
			get { return sb.Length; }
		}

		public override string ToString()
		{
			return sb.ToString();
		}

		public string EndString()
		{
			if(sb.Length==0)
				return "";
			
			return " WHERE "+ sb.ToString();
		}

		public void Clear()
		{
			sb.Length=0;
		}
	}
}
