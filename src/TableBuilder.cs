/*
 * Renders a 1-based title matrix and data matrix as HTML tables, using one TableBuilderColumn per
 * data column for visibility, key role, type and width. DrawExcelTable writes both matrices into a
 * single HtmlTable marked for spreadsheet import. DrawTable fills four ASP.NET tables instead: key
 * titles, data titles, key cells and data cells. SetMatrix must run before either method.
 * DrawTable first runs Calculate to fix each column's DispLen in character units, and every pixel
 * width is then DispLen*AscWidth. Blank cells mark merges: blank title cells to the right widen a
 * colspan, and blank key cells below lengthen a rowspan.
 */
using System;
using ICSharpCode.SharpZipLib.Zip;
using System.Web.UI;
using System.Web.UI.WebControls;
namespace Fetch.Common
{
	public class TableBuilder
	{
		/// <summary>
		/// Target tables; DrawKeyTitleTable, DrawDataTitleTable and
		/// DrawKeyTable/DrawKeyTableByDataBind return without drawing when their table is null,
		/// while TblData has no such check.
		/// </summary>
		public Table TblKeyTitle;
		public Table TblDataTitle;
		public Table TblData;
		public Table TblKey;
		/// <summary>
		/// True draws a single template row carrying datafld attributes instead of writing every
		/// data row's values into the table.
		/// </summary>
		public bool TblKeyBind=true;
		public bool TblDataBind=true;
		public Literal XmlTitle;
		public Literal XmlData;
		public System.Web.UI.HtmlControls.HtmlTable ExcelTable;
		public int TitleRowHeight = 21;
		public int DataRowHeight = 22;
		/// <summary>
		/// Pixels per character unit of DispLen; HZRate is passed along with each text when it is
		/// measured by PowerTools.RealLen and Matrix.GetColMaxlen.
		/// </summary>
		public int AscWidth = 8;
		public float HZRate = 1.765F;
		public string CssData = "DataValue";
		public string CssKey = "KeyValue";
		public string CssTitle = "TitleValue";
		public string CssKeyTitle = "KeyTitleValue";
		private Matrix TitleMatrix;
		private Matrix DataMatrix;

		/// <summary>
		/// Cols[i-1] describes matrix column i; a column with HasDispCol shows text from matrix
		/// column i+Cols.Length.
		/// </summary>
		public TableBuilderColumn[] Cols;

		/// <summary>
		/// KeyWidth is in pixels and added in DrawTable, DataWidth is in characters and added in
		/// Calculate; neither is zeroed here, so both add up over repeated DrawTable calls.
		/// </summary>
		public int KeyWidth = 0;
		public int DataWidth = 0;
		public int TitleHeight;
		/// <summary>
		/// Running counter that gives data spans the ids "f0", "f1", ... in the order they are
		/// created.
		/// </summary>
		public int DataDispColCnt = 0;

		public TableBuilder()
		{
		}
		/// <summary>
		/// A null data matrix leaves earlier matrices in place; a title whose column count differs
		/// from Cols.Length is rejected and nothing is stored.
		/// </summary>
		public void SetMatrix(Matrix title,Matrix data)
		{
			if (data == null)return;
			if (Cols == null)
			{
				// Default columns are visible, non-key and have no DataType, so callers normally
				// fill Cols before drawing.
				Cols = new TableBuilderColumn[data.ColCount];
				for (int i=0;i<Cols.Length;i++) Cols[i] = new TableBuilderColumn();
			}
			if (title != null && title.ColCount != Cols.Length) return;
			TitleMatrix = title;
			DataMatrix = data;
		}
		public void DrawExcelTable()
		{
			ExcelTable.Attributes.Add("x:str",null);
			ExcelTable.Border = 1;
			ExcelTable.CellPadding = 0;
			ExcelTable.CellSpacing = 0;
			ExcelTable.Style.Add("border-collapse" , " collapse");
			ExcelTable.Style.Add("table-layout" , "fixed");
			for (int i=1;i<=TitleMatrix.RowCount;i++)
			{
				System.Web.UI.HtmlControls.HtmlTableRow tr = new System.Web.UI.HtmlControls.HtmlTableRow();
				ExcelTable.Rows.Add(tr);
				// Key title cells appear only in the first title row and span every title row, so
				// later rows emit non-key cells only.
				if (i == 1)
				{
					for (int j=1;j<=Cols.Length;j++) if (Cols[j-1].Visible&&Cols[j-1].IsKey)
						{
							System.Web.UI.HtmlControls.HtmlTableCell td = new System.Web.UI.HtmlControls.HtmlTableCell();
							td.InnerText = TitleMatrix[1,j].ToString();
							td.Align = "center";
							td.NoWrap = false;
							td.RowSpan = TitleMatrix.RowCount;
							td.Style["vertical-align"] = "middle";
							td.Attributes["class"] = "xl27";
							tr.Cells.Add(td);
						}
				}
				int col = 1;
				// Example: non-key titles "Sales","","","Cost" give "Sales" a colspan of 3 and
				// then "Cost"; hidden columns are skipped without ending a span.
				for (int j=1;j<=Cols.Length;j++) if (Cols[j-1].Visible&&!Cols[j-1].IsKey)
					{
						int cs = 1;
						int ds = Cols[j-1].DispLen;
						System.Web.UI.HtmlControls.HtmlTableCell td = new System.Web.UI.HtmlControls.HtmlTableCell();
						td.InnerText = TitleMatrix[i,j].ToString();
						td.Align = "center";
						td.NoWrap = true;
						td.Style["vertical-align"] = "middle";
						td.Attributes["class"] = "xl27";
						// Step past the current column to scan for blanks; the j-- below undoes
						// the step past the cell that stopped the scan, so the outer j++ lands on
						// it.
						j++;
						for(; j<=Cols.Length; j++) if (Cols[j-1].Visible)
								if (TitleMatrix[i,j].ToString()=="")
								{
									cs++;
									ds += Cols[j-1].DispLen;
								}
								else
								{
									break;
								}
						j--;
						if (cs != 1) td.ColSpan = cs;
						tr.Cells.Add(td);
					}
			}
			
			for (int i=1;i<=DataMatrix.RowCount;i++)
			{
				System.Web.UI.HtmlControls.HtmlTableRow tr = new System.Web.UI.HtmlControls.HtmlTableRow();
				ExcelTable.Rows.Add(tr);
				// Key cells appear only where the value is non-empty; example: "A","","","B" gives
				// "A" a rowspan of 3 and "B" a rowspan of 1, and the blank rows emit no key cell.
				for (int j=1;j<=Cols.Length;j++) if (Cols[j-1].Visible&&Cols[j-1].IsKey && DataMatrix[i,j].ToString()!="")
					{
						System.Web.UI.HtmlControls.HtmlTableCell td = new System.Web.UI.HtmlControls.HtmlTableCell();
						int cs = 1;
						for(int s = i+1; s<=DataMatrix.RowCount; s++)
							if (DataMatrix[s,j].ToString()=="") cs++;
							else break;
						if (cs>1)td.RowSpan = cs;
						td.Style["vertical-align"] = "middle";
						td.Attributes["class"] = "xl27";
						// Only merged cells may wrap, since they have the height of several rows.
						if (cs == 1) td.NoWrap = true;
						else td.NoWrap = false;
						td.InnerText = DataMatrix[i,j].ToString();
						tr.Cells.Add(td);
					}
				for (int j=1;j<=Cols.Length;j++) if (Cols[j-1].Visible&&!Cols[j-1].IsKey)
					{
						System.Web.UI.HtmlControls.HtmlTableCell td = new System.Web.UI.HtmlControls.HtmlTableCell();
						td.NoWrap = true;
						td.InnerText = DataMatrix[i,j].ToString();
						// DataType must be set on every visible non-key column, because its full
						// name picks the class and alignment here.
						switch (Cols[j-1].DataType.FullName)
						{
							case "System.DateTime":
								td.Attributes["class"] = "xl27";
								td.Align = "center";
								break;
							case "System.String":
								td.Attributes["class"] = "xl28";
								td.Align = "center";
								break;
							case "System.Int16":
							case "System.Int32":
							case "System.Int64":
								td.Attributes["class"] = "xl25";
								// x:num carries the value text so the cell is read as a number,
								// not text.
								td.Attributes["x:num"] = DataMatrix[i,j].ToString();
								td.Align = "center";
								break;
							default:
								td.Attributes["class"] = "xl28";
								td.Attributes["x:num"] = DataMatrix[i,j].ToString();
								td.Align = "right";
								break;
						}
						tr.Cells.Add(td);
					}
			}
		}
		/// <summary>
		/// Calculate must come first, because every draw method reads DispLen. Example: 2 title
		/// rows at 21 px give TitleHeight 44, and one key column of DispLen 10 adds 81 to KeyWidth.
		/// </summary>
		public void DrawTable()
		{
			Calculate();
			if (TblKeyBind) DrawKeyTableByDataBind();
			else DrawKeyTable();
			if (!TblDataBind) DrawNotBindDataTable();
			else DrawDataTable();
			DrawKeyTitleTable();
			DrawDataTitleTable();
			TitleHeight = TitleMatrix.RowCount * (TitleRowHeight+1);
			for (int i=0;i<Cols.Length;i++) if (Cols[i].Visible && Cols[i].IsKey) KeyWidth+=Cols[i].DispLen*AscWidth + 1;
		}
		/// <summary>
		/// Columns that are hidden or have a non-zero FixLen keep their preset DispLen and add
		/// nothing to DataWidth. For the rest, the title width comes from the last title row, or
		/// from the first row when that cell is blank. The data width is the widest value, raised
		/// to DataLen and then to at least 3. DispLen is raised to the larger of the two, never
		/// lowered, and then cut to MaxLen. Type minimums are applied after that cut, so they can
		/// exceed MaxLen. Example: title "Qty" (3) and widest data 4 on an Int32 column give 4,
		/// then 6.
		/// </summary>
		private void Calculate()
		{
			for (int i=1;i<=Cols.Length;i++) if (Cols[i-1].FixLen == 0 && Cols[i-1].Visible)
				{
					int wtitle;
					string str = TitleMatrix[TitleMatrix.RowCount,i].ToString();
					if (str == "")
					{
						str = TitleMatrix[1,i].ToString();
						wtitle = PowerTools.RealLen(str,HZRate);
					}
					else wtitle = PowerTools.RealLen(str,HZRate);
					
					int wdata;
					// Only cells that start a rowspan are measured: the inner loop skips the blank
					// rows below each one, just as DrawKeyTable merges them.
					if (Cols[i-1].IsKey && !TblKeyBind) 
					{//If this is key cols and use Html to discribe, that should descirbe each cell one by one
						wdata = 0;
						int cs = 1;
						for (int j=1;j<=DataMatrix.RowCount;j++)
						{
							string hs = DataMatrix[j,i].ToString();
							// Measure the text that is shown, which comes from the display column.
							if (Cols[i-1].HasDispCol)
								hs = DataMatrix[j,i+Cols.Length].ToString();
							j++;
							for(; j<=DataMatrix.RowCount; j++) if (DataMatrix[j,i].ToString()=="") cs++;
								else break;
							j--;
							int len = PowerTools.RealLen(hs,HZRate);
							if (len>wdata) wdata=len;
							cs=1;
						}
					}
					else if (Cols[i-1].HasDispCol) wdata = DataMatrix.GetColMaxlen(i+Cols.Length,HZRate);
					else wdata = DataMatrix.GetColMaxlen(i,HZRate);
					if (wdata<Cols[i-1].DataLen) wdata = Cols[i-1].DataLen;
					if (wdata<3) wdata = 3;
					
					int w;
					if (wdata>wtitle)w=wdata;
					else w=wtitle;
					if (Cols[i-1].DispLen<w)Cols[i-1].DispLen = w;
					if (Cols[i-1].MaxLen!=0 && Cols[i-1].DispLen>Cols[i-1].MaxLen) 
						Cols[i-1].DispLen=Cols[i-1].MaxLen;
					
					if (Cols[i-1].DataType==typeof(Int16)
						||Cols[i-1].DataType==typeof(Int32)
						||Cols[i-1].DataType==typeof(Int64)
						||Cols[i-1].DataType==typeof(UInt16)
						||Cols[i-1].DataType==typeof(UInt32)
						||Cols[i-1].DataType==typeof(UInt64))
						if (Cols[i-1].DispLen<6) Cols[i-1].DispLen = 6;
					
					if (Cols[i-1].DataType==typeof(Single)
						||Cols[i-1].DataType==typeof(Decimal)
						||Cols[i-1].DataType==typeof(Double))
						if (Cols[i-1].DispLen<9) Cols[i-1].DispLen = 9;
					if (Cols[i-1].DataType==typeof(DateTime))
						if (Cols[i-1].DispLen<10) Cols[i-1].DispLen = 10;

					// Adds this column's width in characters, key columns included.
					DataWidth+=Cols[i-1].DispLen;
				}
		}
		/// <summary>
		/// Builds one template row with an empty span for each visible non-key column and writes no
		/// data values. datafld names the field "col" plus the zero-based matrix column. Example:
		/// with 5 columns, column j=2 with HasDispCol gets datafld "col6", dataindex "2" and
		/// dispindex "7".
		/// </summary>
		private void DrawDataTable()
		{
			TableRow tr = new TableRow();
			tr.EnableViewState = false;
			tr.Style.Add("height",DataRowHeight.ToString());
			for (int j=1;j<=Cols.Length;j++) if (Cols[j-1].Visible&&!Cols[j-1].IsKey)
				{
					TableCell td = new TableCell();
					td.EnableViewState = false;
					WebControl wc = new WebControl(HtmlTextWriterTag.Span);
					wc.EnableViewState = false;
					wc.Attributes.Add("NOWRAP","true");
					if (Cols[j-1].AllowEdit)wc.Attributes["editcontrol"] = Cols[j-1].EditControl;
					// Copied after editcontrol, so a custom attribute of the same name replaces
					// it; each value is cast to string.
					foreach (string s in Cols[j-1].Attributes.Keys)
						wc.Attributes[s]=(string)Cols[j-1].Attributes[s];
					wc.Style.Add("overflow","hidden");
					td.Style["width"] = (Cols[j-1].DispLen*AscWidth).ToString() + "px";
					wc.Style.Add("width",(Cols[j-1].DispLen*AscWidth).ToString() + "px");
					// The span is 3 px shorter than the row.
					wc.Style.Add("height",(DataRowHeight-3).ToString());
					if (CssData != "") td.Attributes.Add("class",CssData);
					wc.Attributes["dataindex"] = j.ToString();
					if (Cols[j-1].HasDispCol)
					{
						wc.Attributes["datafld"] = "col" + (j-1+Cols.Length).ToString();
						wc.Attributes["dispindex"] = (j+Cols.Length).ToString();
					}
					else
					{
						wc.Attributes["datafld"] = "col" + (j-1).ToString();
						wc.Attributes["dispindex"] = j.ToString();
					}
					wc.Attributes["id"] = "f"+DataDispColCnt.ToString();
					if (Cols[j-1].NullAble)wc.Attributes["nullAble"] = "yes";
					else wc.Attributes["nullAble"] = "no";
					wc.Attributes["dataType"] = Cols[j-1].DataType.FullName;
					DataDispColCnt++;
					td.Controls.Add(wc);
					if (Cols[j-1].DataType.FullName == "System.Single" || Cols[j-1].DataType.FullName == "System.Decimal" || Cols[j-1].DataType.FullName == "System.Double") 
						td.Attributes.Add("Align","Right");
					tr.Cells.Add(td);
				}
			TblData.Rows.Add(tr);
		}
		/// <summary>
		/// Writes one row per data row with values as literal text; here dataindex holds the row
		/// number, not the column number, and display columns are not used.
		/// </summary>
		private void DrawNotBindDataTable()
		{
			for (int i=1;i<=DataMatrix.RowCount;i++)
			{
				TableRow tr = new TableRow();
				tr.Style.Add("height",DataRowHeight.ToString());
				tr.EnableViewState = false;
				for (int j=1;j<=Cols.Length;j++) if (!Cols[j-1].IsKey && Cols[j-1].Visible)
					{
						TableCell td = new TableCell();
						td.EnableViewState = false;
						WebControl wc = new WebControl(HtmlTextWriterTag.Span);
						wc.EnableViewState = false;
						wc.Attributes.Add("NOWRAP","true");
						wc.Style.Add("overflow","hidden");
						td.Style["width"] = (Cols[j-1].DispLen*AscWidth).ToString() + "px";
						wc.Style.Add("width",(Cols[j-1].DispLen*AscWidth).ToString() + "px");
						wc.Style.Add("height",(DataRowHeight-3).ToString());
						if (CssData != "") td.Attributes.Add("class",CssData);
						wc.Attributes["dataindex"] = i.ToString();
						Literal l = new Literal();
						wc.Controls.Add(l);
						// The cast needs each data cell to hold a string.
						l.Text = (string)DataMatrix[i,j];						
						wc.Attributes["id"] = "f"+DataDispColCnt.ToString();
						DataDispColCnt++;
						td.Controls.Add(wc);
						if (Cols[j-1].DataType.FullName == "System.Single" || Cols[j-1].DataType.FullName == "System.Decimal" || Cols[j-1].DataType.FullName == "System.Double") 
							td.Attributes.Add("Align","Right");
						tr.Cells.Add(td);
					}
				TblData.Rows.Add(tr);
			}
		}
		/// <summary>
		/// Every data row adds a TableRow. A key cell is written where the value is non-empty, and
		/// on the first row even when it is blank. It is merged over the blank rows below it
		/// through a RowSpan attribute, and its height is cs*DataRowHeight.
		/// </summary>
		private void DrawKeyTable()
		{
			if (TblKey == null) return;
			for (int i=1;i<=DataMatrix.RowCount;i++)
			{
				TableRow tr = new TableRow();
				tr.EnableViewState = false;
				for (int j=1;j<=Cols.Length;j++) if (Cols[j-1].IsKey && Cols[j-1].Visible)
					if (DataMatrix[i,j].ToString()!="" || i == 1)
					{
						TableCell td = new TableCell();
						int cs = 1;
						int o;
						for(o = i+1; o<=DataMatrix.RowCount; o++) if (DataMatrix[o,j].ToString()=="") cs++; 
							else break;
						if (cs > 1) td.Attributes.Add("RowSpan",cs.ToString());
						WebControl wc = new WebControl(HtmlTextWriterTag.Span);
						wc.EnableViewState = false;
						Literal l = new Literal();
						l.EnableViewState = false;
						// Merging follows the key column itself, but the shown text comes from the
						// display column.
						if (Cols[j-1].HasDispCol)l.Text = DataMatrix[i,j+Cols.Length].ToString();
						else l.Text = DataMatrix[i,j].ToString();
						td.Controls.Add(l);
						if (CssKey != "") td.Attributes.Add("class",CssKey);
						if (cs == 1)
							td.Attributes.Add("NOWRAP", "true");
						else
							td.Attributes.Add("NOWRAP", "false");
						td.Style.Add("height", (cs*DataRowHeight).ToString());
						td.Style.Add("width", (Cols[j-1].DispLen*AscWidth).ToString());
						tr.Cells.Add(td);
					}
				TblKey.Rows.Add(tr);

			}
		}

		/// <summary>
		/// j is zero-based here, so "col"+j names the same field as "col"+(j-1) in the 1-based
		/// loops.
		/// </summary>
		private void DrawKeyTableByDataBind()
		{
			if (TblKey == null) return;
			TableRow tr = new TableRow();
			tr.EnableViewState = false;
			tr.Style.Add("height",DataRowHeight.ToString());
			for (int j=0;j<Cols.Length;j++) if (Cols[j].Visible && Cols[j].IsKey)
				{
					TableCell td = new TableCell();
					td.EnableViewState = false;
					WebControl wc = new WebControl(HtmlTextWriterTag.Span);
					wc.EnableViewState = false;
					wc.Attributes.Add("NOWRAP","true");
					wc.Attributes.Add("selection","0");
					wc.Style.Add("overflow","hidden");
					if (CssKey != "") td.Attributes.Add("class",CssKey);
					wc.Style.Add("width", (Cols[j].DispLen*AscWidth).ToString());
					if (Cols[j].HasDispCol) wc.Attributes.Add("datafld","col" + (j+Cols.Length));
					else wc.Attributes.Add("datafld","col" + j);
					td.Controls.Add(wc);
					tr.Cells.Add(td);
				}
			TblKey.Rows.Add(tr);
		}
		/// <summary>
		/// One row as tall as all title rows together; only the first title row's text is shown for
		/// each key column.
		/// </summary>
		private void DrawKeyTitleTable()
		{
			if (TblKeyTitle == null ) return;
			TableRow tr = new TableRow();
			tr.EnableViewState = false;
			tr.Style.Add("height",(TitleMatrix.RowCount*TitleRowHeight).ToString());
			for( int i=1; i<=Cols.Length; i++) if ( Cols[i-1].Visible && Cols[i-1].IsKey )
			{
				TableCell td = new TableCell();
				td.EnableViewState = false;
				WebControl wc = new WebControl(HtmlTextWriterTag.Span);
				wc.EnableViewState = false;
				Literal l = new Literal();
				l.EnableViewState = false;
				l.Text = TitleMatrix[1,i].ToString();
				td.Controls.Add(l);
				td.Attributes["NOWRAP"] = "false";
				if (CssKeyTitle != "") td.Attributes.Add("class",CssKeyTitle);
				td.Style.Add("height",(TitleMatrix.RowCount*TitleRowHeight).ToString());
				td.Style.Add("width",(Cols[i-1].DispLen*AscWidth).ToString());
				td.Style.Add("overflow","hidden");
				td.Attributes.Add("vAlign","middle");
				tr.Cells.Add(td);
			}
			TblKeyTitle.Rows.Add(tr);			
		}
		/// <summary>
		/// One row per title row, merged across blank cells as in DrawExcelTable; a merged span's
		/// width is the sum of its columns' DispLen. Each row ends with an extra cell 20 px wide.
		/// </summary>
		private void DrawDataTitleTable()
		{
			if (TblDataTitle == null) return;
			for(int i=1;i<=TitleMatrix.RowCount;i++)
			{
				TableRow tr = new TableRow();
				tr.EnableViewState = false;
				tr.Style.Add("height",TitleRowHeight.ToString());
				for( int j=1; j<=Cols.Length; j++) if ( Cols[j-1].Visible && !Cols[j-1].IsKey )
					{
						int cs = 1;
						int wd = Cols[j-1].DispLen;
						TableCell td = new TableCell();
						td.EnableViewState = false;
						WebControl wc = new WebControl(HtmlTextWriterTag.Span);
						wc.EnableViewState = false;
						td.Style.Add("height",TitleRowHeight.ToString());
						Literal l = new Literal();
						l.EnableViewState = false;
						l.Text = TitleMatrix[i,j].ToString();
						if (CssTitle != "") td.Attributes.Add("class",CssTitle);
						j++;
						for(; j<=Cols.Length; j++) if (Cols[j-1].Visible)
								if (TitleMatrix[i,j].ToString()=="")
								{
									cs++;
									wd += Cols[j-1].DispLen;
								}
								else
								{
									break;
								}
						j--;
						wc.Controls.Add(l);
						wc.Attributes.Add("NOWRAP","true");
						wc.Style.Add("width",(wd*AscWidth).ToString());
						wc.Style.Add("height","19px");
						if (cs != 1)td.Attributes.Add("ColSpan",cs.ToString());
						td.Controls.Add(wc);
						tr.Cells.Add(td);
					}
				TableCell end = new TableCell();
				WebControl wend = new WebControl(HtmlTextWriterTag.Span);
				wend.Style.Add("Width","20px");
				end.Controls.Add(wend);
				end.VerticalAlign = VerticalAlign.Middle;
				tr.Cells.Add(end);
				TblDataTitle.Rows.Add(tr);
			}
		}
	}
}
