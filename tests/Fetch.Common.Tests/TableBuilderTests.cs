/*
 * Builds a small Matrix-fed TableBuilder with one key column and two data columns, draws it as
 * four Web Forms tables and as one HTML table, and checks the rendered markup, widths, column
 * spans and row spans.
 */
using System;
using System.IO;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Xunit;

namespace Fetch.Common.Tests
{
    public class TableBuilderTests
    {
        // One key column and two data columns under one Chinese title whose second cell is blank
        private static TableBuilder NewBuilder()
        {
            // Only id and pay get title text; bonus keeps the empty string every Matrix cell
            // starts with.
            Matrix title = new Matrix(1, new string[] { "id", "pay", "bonus" });
            title[1, "id"] = "编号";
            title[1, "pay"] = "应发工资明细";
            Matrix data = new Matrix(3, new string[] { "id", "pay", "bonus" });
            data[1, 1] = "A01"; data[1, 2] = "1200.50"; data[1, 3] = "300";
            // Row 2's key cell stays empty, which lets the key of row 1 span both rows.
            data[2, 2] = "980.00"; data[2, 3] = "20";
            data[3, 1] = "A02"; data[3, 2] = "1500.00"; data[3, 3] = "0";

            TableBuilder builder = new TableBuilder();
            builder.SetMatrix(title, data);
            builder.Cols[0].IsKey = true;
            builder.Cols[0].DataType = typeof(string);
            builder.Cols[1].DataType = typeof(decimal);
            builder.Cols[2].DataType = typeof(int);
            return builder;
        }

        private static string Render(Control control)
        {
            StringWriter sw = new StringWriter();
            control.RenderControl(new HtmlTextWriter(sw));
            return sw.ToString();
        }

        [Fact]
        public void DrawTableWidensChineseTitleAndMergesBlankTitleCell()
        {
            TableBuilder builder = NewBuilder();
            builder.TblKeyTitle = new Table();
            builder.TblDataTitle = new Table();
            builder.TblData = new Table();
            builder.TblKey = new Table();
            builder.DrawTable();

            Assert.Equal(11, builder.Cols[1].DispLen);
            Assert.Equal(6, builder.Cols[2].DispLen);
            string title = Render(builder.TblDataTitle);
            // The blank bonus title merges into pay's title cell, giving ColSpan 2.
            Assert.Contains("ColSpan=\"2\"", title);
            Assert.Contains("应发工资明细", title);
            Assert.Contains("width:136", title);
            Assert.Contains("编号", Render(builder.TblKeyTitle));
            string data = Render(builder.TblData);
            Assert.Contains("datafld=\"col1\"", data);
            Assert.Contains("datafld=\"col2\"", data);
            Assert.Contains("datafld=\"col0\"", Render(builder.TblKey));
            // The key table's width is its display length times AscWidth.
            Assert.Contains("width:" + builder.Cols[0].DispLen * builder.AscWidth + ";", Render(builder.TblKey));
        }

        [Fact]
        public void DrawExcelTableSpansKeyRowsAndTitleColumns()
        {
            TableBuilder builder = NewBuilder();
            builder.ExcelTable = new HtmlTable();
            builder.DrawExcelTable();

            // One title row plus three data rows.
            Assert.Equal(4, builder.ExcelTable.Rows.Count);
            Assert.Equal(2, builder.ExcelTable.Rows[0].Cells[1].ColSpan);
            Assert.Equal(2, builder.ExcelTable.Rows[1].Cells[0].RowSpan);
            // Row 2 has no key cell of its own, as A01 spans down into it, so its first cell is
            // pay.
            Assert.Equal("980.00", builder.ExcelTable.Rows[2].Cells[0].InnerText);
            // The int column's cells carry the x:num attribute with the value.
            Assert.Equal("20", builder.ExcelTable.Rows[2].Cells[1].Attributes["x:num"]);
            Assert.Contains("<td", Render(builder.ExcelTable));

            // a hidden key column has neither title nor data cells
            builder = NewBuilder();
            builder.Cols[0].Visible = false;
            builder.ExcelTable = new HtmlTable();
            builder.DrawExcelTable();
            // With the key hidden, title and data rows hold just the two data columns, and pay
            // comes first.
            Assert.Equal(2, builder.ExcelTable.Rows[1].Cells.Count);
            Assert.Equal("1200.50", builder.ExcelTable.Rows[1].Cells[0].InnerText);
        }
    }
}
