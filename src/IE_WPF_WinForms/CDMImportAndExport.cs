/*
 * Moves data between .xlsx workbooks and the program, using NPOI's XSSF classes only. ImportExcel
 * opens a workbook and reads from its first sheet to check that it can be accessed. ExportExcel
 * copies a template from the program folder to the target path, clears cell B2 and saves the
 * workbook over the copy. ExcelToDataTable turns the first sheet into a DataTable with
 * letter-named columns. Each method catches any exception, shows its message in a MessageBox and
 * signals failure through its return value (false or null).
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;

using System.Data;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;


namespace IE_WPF_WinForms
{
    class CDMImportAndExport
    {
        #region 常规材料导入导出
        #region Excel  导入  C#导入Excel表，访问数据，同时保存修改

        /// <summary>
        /// Excel 读取
        /// </summary>
        /// <param name="sCDMExcel"></param>
        /// <returns></returns>
        public static bool ImportExcel(string sCDMExcel)
        {
            try
            {
                // The default sharing for this constructor makes the open fail if another program
                // has the file open for writing. That failure lands in the catch below and returns
                // false.
                using (FileStream stream = new FileStream(sCDMExcel, FileMode.Open, FileAccess.Read))
                {

                    XSSFWorkbook workbook = new XSSFWorkbook(stream);//NPOI2008 XSSFWorkbook  2003 HSSFWorkbook

                    ISheet sheet = workbook.GetSheetAt(0);
                    // A sheet without a first row makes this line throw, and the method then
                    // reports the error and returns false.
                    int cols = sheet.GetRow(0).LastCellNum;

                    // Reads cell B2 only. Nothing is kept; the result tells whether the read
                    // succeeded.
                    ICell cell11 = sheet.GetRow(1).GetCell(1);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("访问出错:" + ex.Message, "提示");
                return false;
            }
            return true;
        }


        /// <summary>
        /// Excel 写入
        /// </summary>
        /// <param name="sCDMExcel"></param>
        /// <returns></returns>
        public static bool ExportExcel(string sCDMExcel)
        {
            try
            {
                // The copy overwrites any existing file at sCDMExcel before anything else runs. A
                // missing template makes Copy throw, and the method returns false.
                string sTemplatePath = Application.StartupPath + "\\图形引擎配图\\ZhCDM1.xlsx";
                System.IO.File.Copy(sTemplatePath, sCDMExcel, true);

                IWorkbook wk = null;
                using (FileStream stream = new FileStream(sCDMExcel, FileMode.Open, FileAccess.ReadWrite))
                {

                    wk = new XSSFWorkbook(stream);//NPOI2008 XSSFWorkbook  2003 HSSFWorkbook

                    ISheet sheet = wk.GetSheetAt(0);
                    int cols = sheet.GetRow(0).LastCellNum;

                    // B2 is the only cell changed in the copied template.
                    ICell cell11 = sheet.GetRow(1).GetCell(1);
                    cell11.SetCellValue("");
                }


                // The workbook is already fully loaded and the first stream disposed, so the file
                // can be reopened with FileMode.Create and rewritten from memory.
                using (FileStream sfile = File.Open(sCDMExcel, FileMode.Create, FileAccess.ReadWrite))
                {
                    wk.Write(sfile);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("访问出错:" + ex.Message, "提示");
                return false;
            }
            return true;
        }


        /// <summary>
        /// 读取Excel 转为DataTable
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="iMaxCol"></param>
        /// <returns></returns>
        public static DataTable ExcelToDataTable(string filePath, int iMaxCol = 6)
        {
            // Columns added by name alone are of type string.
            DataTable dtTable = new DataTable();
            try
            {
                using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    XSSFWorkbook workbook = new XSSFWorkbook(stream);//NPOI2008 XSSFWorkbook  2003 HSSFWorkbook
                    ISheet sheet = workbook.GetSheetAt(0);


                    //用A B C来命名列
                    for (int i = 0; i < iMaxCol; i++)
                    {
                        // Column i is named by the letter i places after 'A'. With the default
                        // iMaxCol of 6 the names run from A to F.
                        dtTable.Columns.Add(Convert.ToChar(((int)'A') + i).ToString());
                    }


                    // The enumerator visits only rows that exist in the sheet. Absent rows produce
                    // no DataRow, so table positions can differ from sheet row numbers.
                    System.Collections.IEnumerator rows1 = sheet.GetRowEnumerator();
                    while (rows1.MoveNext())
                    {
                        XSSFRow row = (XSSFRow)rows1.Current;
                        DataRow dr = dtTable.NewRow();
                        // Cells past the row's last cell or past iMaxCol are not set and keep the
                        // new row's default. Sheet columns beyond iMaxCol are dropped.
                        for (int i = 0; i < row.LastCellNum && i < iMaxCol; i++)
                        {
                            ICell cell = row.GetCell(i);
                            if (cell == null)
                            {
                                dr[i] = null;
                            }
                            else
                            {

                                //获取Excel表格指定单元格的值，按照其存储类型进行读取
                                switch (cell.CellType)
                                {
                                    case CellType.Blank:
                                        dr[i] = "";
                                        break;
                                    case CellType.Boolean:
                                        dr[i] = cell.BooleanCellValue;
                                        break;
                                    case CellType.Numeric:
                                        dr[i] = cell.ToString();
                                        break;
                                    case CellType.String:
                                        dr[i] = cell.StringCellValue;
                                        break;
                                    case CellType.Error:
                                        dr[i] = cell.ErrorCellValue;
                                        break;
                                    case CellType.Formula:
                                        try
                                        {
                                            // A formula cell gives its cached numeric result, or
                                            // its cached text. Any other cached result becomes an
                                            // empty string.
                                            dr[i] = cell.NumericCellValue;
                                        }
                                        catch (Exception)
                                        {
                                            dr[i] = cell.CachedFormulaResultType == CellType.String ? cell.StringCellValue : "";
                                        }



                                        break;
                                    default:
                                        dr[i] = "=" + cell.CellFormula;
                                        break;
                                }
                            }
                        }
                        dtTable.Rows.Add(dr);
                    }
                }
            }
            catch (Exception ex)
            {
                // Returns null rather than the rows read before the error.
                MessageBox.Show("访问出错" + ex.Message + filePath, "提示");
                return null;
            }

            return dtTable;
        }
        #endregion
        #endregion
    }
}
