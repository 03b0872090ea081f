/*
 * Builds a one-row sheet holding a numeric formula, a text formula, an error formula and a plain
 * string, and evaluates them all so the file keeps cached results. It then checks that
 * ExcelToDataTable returns the strings "2", "C30", empty and "D1" under columns named A to D.
 */
using System;
using System.Data;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace IE_WPF_WinForms.Tests
{
    /// <summary>
    /// The table read from the first sheet of a workbook made here.
    /// </summary>
    public class CDMImportAndExportTests
    {
        [Fact]
        public void FormulaCellsGiveTheirNumberTheirTextOrEmptyForAnError()
        {
            string sPath = Path.Combine(Path.GetTempPath(), "cdm-table-" + Guid.NewGuid().ToString("N") + ".xlsx");
            IWorkbook workbook = new XSSFWorkbook();
            IRow row = workbook.CreateSheet("BDM").CreateRow(0);
            row.CreateCell(0).SetCellFormula("1+1");
            row.CreateCell(1).SetCellFormula("\"C\"&30");
            row.CreateCell(2).SetCellFormula("1/0");
            row.CreateCell(3).SetCellValue("D1");
            workbook.GetCreationHelper().CreateFormulaEvaluator().EvaluateAll();
            using (FileStream stream = File.Create(sPath))
            {
                workbook.Write(stream);
            }

            DataTable dtTable = CDMImportAndExport.ExcelToDataTable(sPath, 4);
            // The file is deleted before the asserts, since a failed assert would skip a later
            // delete.
            File.Delete(sPath);

            Assert.Equal(1, dtTable.Rows.Count);
            Assert.Equal("2", dtTable.Rows[0]["A"]);
            Assert.Equal("C30", dtTable.Rows[0]["B"]);
            Assert.Equal("", dtTable.Rows[0]["C"]);
            Assert.Equal("D1", dtTable.Rows[0]["D"]);
        }
    }
}
