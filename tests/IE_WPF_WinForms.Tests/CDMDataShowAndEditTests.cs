/*
 * Exercises CDMDataShowAndEdit on workbooks built during the test in a temporary folder. xUnit
 * creates a new instance for each test, so each test gets its own folder, which Dispose removes.
 * Every cell holds its column letter and zero-based row, so an expected value names exactly the
 * cell it must come from. The tests check how many property rows each type code yields and from
 * which columns, how formula results in column H are read, and that an edit changes only its own
 * cell in both .xls and .xlsx files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace IE_WPF_WinForms.Tests
{
    /// <summary>
    /// The property rows of a component and the write-back of an edit, on sheets made here.
    /// </summary>
    public class CDMDataShowAndEditTests : IDisposable
    {
        /// <summary>
        /// A GUID in the name keeps concurrent tests from sharing a folder.
        /// </summary>
        private readonly string m_sFolder = Path.Combine(Path.GetTempPath(), "cdm-tests-" + Guid.NewGuid().ToString("N"));

        public CDMDataShowAndEditTests()
        {
            Directory.CreateDirectory(m_sFolder);
        }

        public void Dispose()
        {
            // The recursive delete also removes the workbooks the test wrote.
            Directory.Delete(m_sFolder, true);
        }

        /// <summary>
        /// A sheet of 100 rows whose cells in columns A–H read "&lt;column&gt;&lt;zero-based row&gt;".
        /// </summary>
        private string MakeSheet(string sName)
        {
            string sPath = Path.Combine(m_sFolder, sName);
            // The extension picks the format: .xlsx gives XSSF, and any other name gives the older
            // HSSF .xls format.
            IWorkbook workbook = sName.EndsWith(".xlsx") ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("CDM");
            for (int iRow = 0; iRow < 100; iRow++)
            {
                IRow row = sheet.CreateRow(iRow);
                for (int iCol = 0; iCol < 8; iCol++)
                {
                    // For example, zero-based row 11 in column C reads "C11".
                    row.CreateCell(iCol).SetCellValue((char)('A' + iCol) + iRow.ToString());
                }
            }
            using (FileStream stream = File.Create(sPath))
            {
                workbook.Write(stream);
            }
            return sPath;
        }

        private static List<CDMData> Read(string sTypeCode, string sPath)
        {
            CDMTypeAndPath typeAndPath = new CDMTypeAndPath();
            typeAndPath.TypeName = sTypeCode;
            typeAndPath.Path = sPath;
            return CDMDataShowAndEdit.GetCDMDataByName(typeAndPath);
        }

        /// <summary>
        /// These are the counts the reader must return; a trailing $ keeps the count for A21101 and
        /// A21301 but gives no rows at all for A21001.
        /// </summary>
        [Theory]
        [InlineData("A21201", 78)]
        [InlineData("A21001", 57)]
        [InlineData("A21101", 64)]
        [InlineData("A21101$", 64)]
        [InlineData("A21301", 77)]
        [InlineData("A21301$", 77)]
        [InlineData("A21401", 77)]
        [InlineData("A21601", 41)]
        [InlineData("A21001$", 0)]
        public void PropertyRowsComeFromColumnsCDGHOfTheTypesRange(string sTypeCode, int iRowCount)
        {
            string sPath = MakeSheet(sTypeCode + "-3-L1-X-a.xlsx");

            List<CDMData> listData = Read(sTypeCode, sPath);

            Assert.Equal(iRowCount, listData.Count);
            // Because the cell text carries the zero-based row, iPos is that row index: item 0
            // reads "C2", "D2", "G2" and "H2" from row index 2.
            for (int i = 0; i < iRowCount; i++)
            {
                CDMData data = listData[i];
                Assert.Equal(i + 2, data.iPos);
                Assert.Equal("C" + data.iPos, data.TypeCode);
                Assert.Equal("D" + data.iPos, data.TypeName);
                Assert.Equal("G" + data.iPos, data.Unit);
                Assert.Equal("H" + data.iPos, data.TypeValue);
            }
        }

        [Fact]
        public void AFormulaInColumnHShowsItsTextResultAndAnErrorResultShowsEmpty()
        {
            string sPath = MakeSheet("A21201-3-Z1-a.xlsx");
            IWorkbook workbook;
            using (FileStream stream = File.OpenRead(sPath))
            {
                workbook = new XSSFWorkbook(stream);
            }
            IFormulaEvaluator evaluator = workbook.GetCreationHelper().CreateFormulaEvaluator();
            ICell cellText = workbook.GetSheetAt(0).GetRow(2).GetCell(7);
            // Row 2's H cell becomes a text formula and row 3's a division by zero; both are
            // evaluated so that the file stores cached results.
            cellText.SetCellFormula("\"C\"&30");
            evaluator.EvaluateFormulaCell(cellText);
            ICell cellError = workbook.GetSheetAt(0).GetRow(3).GetCell(7);
            cellError.SetCellFormula("1/0");
            evaluator.EvaluateFormulaCell(cellError);
            using (FileStream stream = File.Create(sPath))
            {
                workbook.Write(stream);
            }

            // Rows start at index 2, so items 0, 1 and 2 are the text formula, the error and the
            // untouched H4.
            List<CDMData> listData = Read(GlobalTools.m_strTypeCodeZhu, sPath);

            Assert.Equal("C30", listData[0].TypeValue);
            Assert.Equal("", listData[1].TypeValue);
            Assert.Equal("H4", listData[2].TypeValue);
        }

        [Theory]
        [InlineData("A21201-3-Z1-a.xlsx")]
        [InlineData("A21201-3-Z1-a.xls")]
        public void AnEditedValueIsWrittenToColumnHOfItsRow(string sName)
        {
            string sPath = MakeSheet(sName);
            List<CDMData> listData = Read(GlobalTools.m_strTypeCodeZhu, sPath);
            // Item 10 is row index 12, so the edit replaces the text "H12" in that row's H cell.
            listData[10].TypeValue = "450";

            Assert.True(CDMDataShowAndEdit.UpdateExcelByData(sPath, listData));

            List<CDMData> listAgain = Read(GlobalTools.m_strTypeCodeZhu, sPath);
            Assert.Equal(12, listAgain[10].iPos);
            Assert.Equal("450", listAgain[10].TypeValue);
            // The neighbouring rows keep their text, so only the edited row changed.
            Assert.Equal("H11", listAgain[9].TypeValue);
            Assert.Equal("H13", listAgain[11].TypeValue);
            using (FileStream stream = File.OpenRead(sPath))
            {
                // WorkbookFactory detects .xls or .xlsx from the stream, so both cases are read
                // back the same way.
                IWorkbook workbook = WorkbookFactory.Create(stream);
                // Columns A–G of row 12 still hold their original text, and row 0, which lies
                // outside the read range, keeps H0.
                IRow row = workbook.GetSheetAt(0).GetRow(12);
                for (int iCol = 0; iCol < 7; iCol++)
                {
                    Assert.Equal((char)('A' + iCol) + "12", row.GetCell(iCol).StringCellValue);
                }
                Assert.Equal("H0", workbook.GetSheetAt(0).GetRow(0).GetCell(7).StringCellValue);
            }
        }
    }
}
