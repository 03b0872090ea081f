/*
 * Reads a parameter table from an Excel workbook and writes edited values back, using HSSF for
 * .xls and XSSF for .xlsx. GetCDMDataByName picks one of six row readers by comparing the type
 * name with the GlobalTools codes. Each reader loads the workbook's active sheet and turns a fixed
 * band of rows into CDMData items, reading columns C, D, G and H as text through CellToString and
 * recording each item's zero-based row in iPos. UpdateExcelByData uses those iPos values to put
 * each TypeValue back into column H and then rewrites the whole file. GetCDMGJDataByName instead
 * reads single column-H cells of the same layout as numbers, computes per-group lengths and
 * weights through GetEachLiangGJData, and attaches a picture through SetImage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Windows.Media.Imaging;


using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;

using NPOI.HSSF.Util;

namespace IE_WPF_WinForms
{   
    //常规参数展示和修改
    class CDMDataShowAndEdit
    {
        /// <summary>
        /// Only exact, case-sensitive matches count. The "$" codes for Ban and Qiang go to the same
        /// readers as their plain codes. Any other name returns an empty list without opening a
        /// file.
        /// </summary>
        public static List<CDMData> GetCDMDataByName(CDMTypeAndPath typeAndPath)
        {
            if (typeAndPath.TypeName == GlobalTools.m_strTypeCodeZhu)
            {
                return GetZhuData(typeAndPath.Path);
            }
            else if (typeAndPath.TypeName == GlobalTools.m_strTypeCodeLiang)
            {
                return GetLiangData(typeAndPath.Path);
            }
            else if (typeAndPath.TypeName == GlobalTools.m_strTypeCodeBan || typeAndPath.TypeName == GlobalTools.m_strTypeCodeBanSpecial)
            {
                return GetBanData(typeAndPath.Path);
            }
            else if (typeAndPath.TypeName == GlobalTools.m_strTypeCodeQiang || typeAndPath.TypeName == GlobalTools.m_strTypeCodeQiangSpecial)
            {
                return GetQiangData(typeAndPath.Path);
            }
            else if (typeAndPath.TypeName == GlobalTools.m_strTypeCodeLouti)
            {
                return GetLoutiData(typeAndPath.Path);
            }
            else if (typeAndPath.TypeName == GlobalTools.m_strTypeCodeZhuang)
            {
                return GetZhuangData(typeAndPath.Path);
            }
            return new List<CDMData>();
        }

        /// <summary>
        /// Reads sheet rows 3 to 80 (zero-based 2 to 79), giving 78 items. The six readers differ
        /// only in the last row of this loop.
        /// </summary>
        private static List<CDMData> GetZhuData(string sPath)
        {
            bool bIsXLS = true;

            // A path containing ".xlsx" anywhere in it is read with XSSF. Every other path goes to
            // HSSF, which expects the older binary .xls format.
            if (sPath.Contains(".xlsx"))
            {
                bIsXLS = false;
            }
            ISheet sheet = null;
            // FileShare.ReadWrite lets the file be read while another program holds it open for
            // writing. The workbook constructor parses the whole stream, so the sheet stays usable
            // after the using block closes the file.
            using (FileStream sfile = File.Open(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (bIsXLS)
                {
                   
                    HSSFWorkbook wk = new HSSFWorkbook(sfile);
                    // ActiveSheetIndex is the sheet that was selected when the workbook was last
                    // saved, which need not be the first sheet.
                    int activeSheetIndex = wk.ActiveSheetIndex;

                    sheet = wk.GetSheetAt(activeSheetIndex);
                }
                else
                {
                    XSSFWorkbook wk = new XSSFWorkbook(sfile);
                    int activeSheetIndex = wk.ActiveSheetIndex;

                    sheet = wk.GetSheetAt(activeSheetIndex);
                }
                sfile.Close();
            }

            List<CDMData> cDMDatas = new List<CDMData>();
            // i is the one-based sheet row and GetRow takes a zero-based index, hence i - 1 (i = 3
            // reads index 2).
            for (int i = 3; i <= 80; i++)
            {
                CDMData cDMData = new CDMData();
                // iPos is the raw zero-based row, which UpdateExcelByData later uses to find the
                // cell to overwrite.
                cDMData.iPos = i - 1;
                // Zero-based cell indices 2, 3, 6 and 7 are columns C, D, G and H. Columns E and F
                // are not read.
                cDMData.TypeCode = CellToString(sheet.GetRow(i - 1).GetCell(2));
                cDMData.TypeName = CellToString(sheet.GetRow(i - 1).GetCell(3));
                cDMData.Unit = CellToString(sheet.GetRow(i - 1).GetCell(6));
                cDMData.TypeValue = CellToString(sheet.GetRow(i - 1).GetCell(7));

                cDMDatas.Add(cDMData);
            }
            return cDMDatas;
        }


        /// <summary>
        /// Same steps as GetZhuData over sheet rows 3 to 59, giving 57 items.
        /// </summary>
        private static List<CDMData> GetLiangData(string sPath)
        {
            bool bIsXLS = true;

            if (sPath.Contains(".xlsx"))
            {
                bIsXLS = false;
            }
            ISheet sheet = null;
            using (FileStream sfile = File.Open(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (bIsXLS)
                {

                    HSSFWorkbook wk = new HSSFWorkbook(sfile);
                    int activeSheetIndex = wk.ActiveSheetIndex;

                    sheet = wk.GetSheetAt(activeSheetIndex);
                }
                else
                {
                    XSSFWorkbook wk = new XSSFWorkbook(sfile);
                    int activeSheetIndex = wk.ActiveSheetIndex;

                    sheet = wk.GetSheetAt(activeSheetIndex);
                }
                sfile.Close();
            }

            List<CDMData> cDMDatas = new List<CDMData>();
            for (int i = 3; i <= 59; i++)
            {
                CDMData cDMData = new CDMData();
                cDMData.iPos = i - 1;
                cDMData.TypeCode = CellToString(sheet.GetRow(i - 1).GetCell(2));
                cDMData.TypeName = CellToString(sheet.GetRow(i - 1).GetCell(3));
                cDMData.Unit = CellToString(sheet.GetRow(i - 1).GetCell(6));
                cDMData.TypeValue = CellToString(sheet.GetRow(i - 1).GetCell(7));

                cDMDatas.Add(cDMData);
            }
            return cDMDatas;
        }

        /// <summary>
        /// Same steps as GetZhuData over sheet rows 3 to 66, giving 64 items. Used for both Ban
        /// codes.
        /// </summary>
        private static List<CDMData> GetBanData(string sPath)
        {
            bool bIsXLS = true;

            if (sPath.Contains(".xlsx"))
            {
                bIsXLS = false;
            }
            ISheet sheet = null;
            using (FileStream sfile = File.Open(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (bIsXLS)
                {

                    HSSFWorkbook wk = new HSSFWorkbook(sfile);
                    int activeSheetIndex = wk.ActiveSheetIndex;

                    sheet = wk.GetSheetAt(activeSheetIndex);
                }
                else
                {
                    XSSFWorkbook wk = new XSSFWorkbook(sfile);
                    int activeSheetIndex = wk.ActiveSheetIndex;

                    sheet = wk.GetSheetAt(activeSheetIndex);
                }
                sfile.Close();
            }

            List<CDMData> cDMDatas = new List<CDMData>();
            for (int i = 3; i <= 66; i++)
            {
                CDMData cDMData = new CDMData();
                cDMData.iPos = i - 1;
                cDMData.TypeCode = CellToString(sheet.GetRow(i - 1).GetCell(2));
                cDMData.TypeName = CellToString(sheet.GetRow(i - 1).GetCell(3));
                cDMData.Unit = CellToString(sheet.GetRow(i - 1).GetCell(6));
                cDMData.TypeValue = CellToString(sheet.GetRow(i - 1).GetCell(7));

                cDMDatas.Add(cDMData);
            }
            return cDMDatas;
        }


        /// <summary>
        /// Same steps as GetZhuData over sheet rows 3 to 79, giving 77 items. Used for both Qiang
        /// codes.
        /// </summary>
        private static List<CDMData> GetQiangData(string sPath)
        {
            bool bIsXLS = true;

            if (sPath.Contains(".xlsx"))
            {
                bIsXLS = false;
            }
            ISheet sheet = null;
            using (FileStream sfile = File.Open(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (bIsXLS)
                {

                    HSSFWorkbook wk = new HSSFWorkbook(sfile);
                    int activeSheetIndex = wk.ActiveSheetIndex;

                    sheet = wk.GetSheetAt(activeSheetIndex);
                }
                else
                {
                    XSSFWorkbook wk = new XSSFWorkbook(sfile);
                    int activeSheetIndex = wk.ActiveSheetIndex;

                    sheet = wk.GetSheetAt(activeSheetIndex);
                }
                sfile.Close();
            }

            List<CDMData> cDMDatas = new List<CDMData>();
            for (int i = 3; i <= 79; i++)
            {
                CDMData cDMData = new CDMData();
                cDMData.iPos = i - 1;
                cDMData.TypeCode = CellToString(sheet.GetRow(i - 1).GetCell(2));
                cDMData.TypeName = CellToString(sheet.GetRow(i - 1).GetCell(3));
                cDMData.Unit = CellToString(sheet.GetRow(i - 1).GetCell(6));
                cDMData.TypeValue = CellToString(sheet.GetRow(i - 1).GetCell(7));

                cDMDatas.Add(cDMData);
            }
            return cDMDatas;
        }


        /// <summary>
        /// Parses with the current culture's number format. Null or text that does not parse yields
        /// 0.
        /// </summary>
        static double StrToDouble(string strData)
        {
            double dTempNum = 0.0;
            if (double.TryParse(strData, out dTempNum))
            {

            }else
            {
                dTempNum = 0.0;
            }
            return dTempNum;
        }

        /// <summary>
        /// Numeric cells give their stored value, and text cells are parsed by StrToDouble. Formula
        /// cells use their cached result. Unknown, Blank and every other type (Boolean, Error) give
        /// 0.
        /// </summary>
        static double CellToDouble(ICell cell)
        {
            double dTempNum = 0.0;
            switch (cell.CellType)
            {
                case CellType.Unknown:
                    break;
                case CellType.Numeric:
                    dTempNum = cell.NumericCellValue;
                    break;
                case CellType.String:
                    dTempNum = StrToDouble(cell.StringCellValue);
                    break;
                case CellType.Formula:
                    // A formula with a text result throws on NumericCellValue. The text is then
                    // parsed instead; an error result gives 0.
                    try
                    {
                        dTempNum = cell.NumericCellValue;
                    }
                    catch (Exception)
                    {
                        dTempNum = cell.CachedFormulaResultType == CellType.String ? StrToDouble(cell.StringCellValue) : 0;
                    }
                    break;
                case CellType.Blank:
                    break;
                default:
                    break;
            }
            return dTempNum;
        }

        /// <summary>
        /// Same steps as GetZhuData over sheet rows 3 to 79, giving 77 items.
        /// </summary>
        private static List<CDMData> GetLoutiData(string sPath)
        {
            bool bIsXLS = true;

            if (sPath.Contains(".xlsx"))
            {
                bIsXLS = false;
            }
            ISheet sheet = null;
            using (FileStream sfile = File.Open(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (bIsXLS)
                {

                    HSSFWorkbook wk = new HSSFWorkbook(sfile);
                    int activeSheetIndex = wk.ActiveSheetIndex;

                    sheet = wk.GetSheetAt(activeSheetIndex);
                }
                else
                {
                    XSSFWorkbook wk = new XSSFWorkbook(sfile);
                    int activeSheetIndex = wk.ActiveSheetIndex;

                    sheet = wk.GetSheetAt(activeSheetIndex);
                }
                sfile.Close();
            }

            List<CDMData> cDMDatas = new List<CDMData>();
            for (int i = 3; i <= 79; i++)
            {
                CDMData cDMData = new CDMData();
                cDMData.iPos = i - 1;
                cDMData.TypeCode = CellToString(sheet.GetRow(i - 1).GetCell(2));
                cDMData.TypeName = CellToString(sheet.GetRow(i - 1).GetCell(3));
                cDMData.Unit = CellToString(sheet.GetRow(i - 1).GetCell(6));
                cDMData.TypeValue = CellToString(sheet.GetRow(i - 1).GetCell(7));

                cDMDatas.Add(cDMData);
            }
            return cDMDatas;
        }

        /// <summary>
        /// Same steps as GetZhuData over sheet rows 3 to 43, giving 41 items.
        /// </summary>
        private static List<CDMData> GetZhuangData(string sPath)
        {
            bool bIsXLS = true;

            if (sPath.Contains(".xlsx"))
            {
                bIsXLS = false;
            }
            ISheet sheet = null;
            using (FileStream sfile = File.Open(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (bIsXLS)
                {

                    HSSFWorkbook wk = new HSSFWorkbook(sfile);
                    int activeSheetIndex = wk.ActiveSheetIndex;

                    sheet = wk.GetSheetAt(activeSheetIndex);
                }
                else
                {
                    XSSFWorkbook wk = new XSSFWorkbook(sfile);
                    int activeSheetIndex = wk.ActiveSheetIndex;

                    sheet = wk.GetSheetAt(activeSheetIndex);
                }
                sfile.Close();
            }

            List<CDMData> cDMDatas = new List<CDMData>();
            for (int i = 3; i <= 43; i++)
            {
                CDMData cDMData = new CDMData();
                cDMData.iPos = i - 1;
                cDMData.TypeCode = CellToString(sheet.GetRow(i - 1).GetCell(2));
                cDMData.TypeName = CellToString(sheet.GetRow(i - 1).GetCell(3));
                cDMData.Unit = CellToString(sheet.GetRow(i - 1).GetCell(6));
                cDMData.TypeValue = CellToString(sheet.GetRow(i - 1).GetCell(7));

                cDMDatas.Add(cDMData);
            }
            return cDMDatas;
        }

        /// <summary>
        /// The text counterpart of CellToDouble, used by every reader and by the gate check in
        /// GetLiangGJData. Unknown, Blank and any other type give an empty string.
        /// </summary>
        static string CellToString(ICell cell)
        {
            string sValue = "";
            switch (cell.CellType)
            {
                case CellType.Unknown:
                    break;
                case CellType.Numeric:
                    // double.ToString() follows the current culture, so the decimal separator in
                    // the returned text depends on the machine's settings.
                    sValue = cell.NumericCellValue.ToString();
                    break;
                case CellType.String:
                    sValue = cell.StringCellValue;
                    break;
                case CellType.Formula:
                    try
                    {
                        sValue = cell.NumericCellValue.ToString();
                    }
                    catch (Exception)
                    {
                        // A cached text result is returned as it is. Any other cached type, such
                        // as an error or boolean, gives an empty string.
                        sValue = cell.CachedFormulaResultType == CellType.String ? cell.StringCellValue : "";
                    }
                    break;
                case CellType.Blank:
                    break;
                default:
                    break;
            }
            return sValue;
        }

        /// <summary>
        /// Reloads the workbook and its active sheet the same way the readers do, changes column H
        /// of each item's iPos row to its TypeValue, and then overwrites the file. The list should
        /// come from a reader run on this same file, because iPos is a raw row index. Errors in
        /// opening, parsing or writing are not caught here and reach the caller; true is returned
        /// only after the write completes.
        /// </summary>
        public static bool UpdateExcelByData(string sPath, List<CDMData> listCDMData)
        {
            bool bIsXLS = true;

            if (sPath.Contains(".xlsx"))
            {
                bIsXLS = false;
            }
            // Both workbook variables are kept so the matching one can be written after the read
            // stream closes. Only the one chosen by bIsXLS is set.
            HSSFWorkbook hssfworkbook = null;
            XSSFWorkbook xssfWorkbook = null;
            ISheet sheet = null;
            using (FileStream sfile = File.Open(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (bIsXLS)
                {
                    hssfworkbook = new HSSFWorkbook(sfile);
                    int activeSheetIndex = hssfworkbook.ActiveSheetIndex;

                    sheet = hssfworkbook.GetSheetAt(activeSheetIndex);
                }
                else
                {
                    xssfWorkbook = new XSSFWorkbook(sfile);
                    int activeSheetIndex = xssfWorkbook.ActiveSheetIndex;

                    sheet = xssfWorkbook.GetSheetAt(activeSheetIndex);
                }
                sfile.Close();
            }

            // Only column H is written, so edits to code, name or unit are not saved. Items
            // sharing an iPos overwrite each other, and the last one in the list wins.
            foreach (CDMData cDM in listCDMData)
            {
                int iRow = cDM.iPos;
                sheet.GetRow(iRow).GetCell(7).SetCellValue(cDM.TypeValue);
            }
            // FileMode.Create truncates the file, so the whole workbook is re-serialised from
            // memory. The read stream is already disposed, which lets the file be reopened here.
            using (FileStream sfile = File.Open(sPath, FileMode.Create, FileAccess.ReadWrite))
            {
                if (bIsXLS)
                {
                    hssfworkbook.Write(sfile);
                }
                else
                {

                    xssfWorkbook.Write(sfile);
                }
                sfile.Close();
            }
            return true;
        }

        /// <summary>
        /// Only the plain Liang code produces results. Every other type name, including the Liang
        /// "$" code, gives an empty list.
        /// </summary>
        public static List<CDMDataLiangGJ> GetCDMGJDataByName(CDMTypeAndPath typeAndPath)
        {
            if (typeAndPath.TypeName == GlobalTools.m_strTypeCodeLiang)
            {
                return GetLiangGJData(typeAndPath.Path);
            }
            
            return new List<CDMDataLiangGJ>();
        }


        /// <summary>
        /// Loads the active sheet as GetZhuData does and reads fixed column-H cells. It builds up
        /// to nine group items, skipping any whose count is under 0.001, then adds one stirrup
        /// item. The order is fixed: three top groups, three bottom groups, three side groups,
        /// stirrups.
        /// </summary>
        private static List<CDMDataLiangGJ> GetLiangGJData(string sPath)
        {
            bool bIsXLS = true;

            if (sPath.Contains(".xlsx"))
            {
                bIsXLS = false;
            }
            ISheet sheet = null;
            using (FileStream sfile = File.Open(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (bIsXLS)
                {

                    HSSFWorkbook wk = new HSSFWorkbook(sfile);
                    int activeSheetIndex = wk.ActiveSheetIndex;

                    sheet = wk.GetSheetAt(activeSheetIndex);
                }
                else
                {
                    XSSFWorkbook wk = new XSSFWorkbook(sfile);
                    int activeSheetIndex = wk.ActiveSheetIndex;

                    sheet = wk.GetSheetAt(activeSheetIndex);
                }
                sfile.Close();
            }

            
            List<CDMDataLiangGJ> cDMDatas = new List<CDMDataLiangGJ>();

            // Sheet row 47 (index 46) gates the whole calculation. When it reads as empty text,
            // nothing else is read and an empty list is returned.
            string sS = CellToString(sheet.GetRow(46).GetCell(7));
            if (sS == "")
            {
                return cDMDatas;
            }
           
            string sL1 = CellToString(sheet.GetRow(14).GetCell(7));
            string sGJLevel = CellToString(sheet.GetRow(17).GetCell(7));
            string sZdGJ = CellToString(sheet.GetRow(18).GetCell(7));

            // dB is passed to GetEachLiangGJData as d17H and is also subtracted from the stirrup
            // sides. dH2 - dH1 is the span used in every length and count.
            double dB = CellToDouble(sheet.GetRow(16).GetCell(7));
            double dH1 = CellToDouble(sheet.GetRow(25).GetCell(7));
            double dH2 = CellToDouble(sheet.GetRow(29).GetCell(7));

            // d49H and d50H (sheet rows 49 and 50) are compared with 40 × diameter, one at each
            // end of a group.
            double d49H = CellToDouble(sheet.GetRow(48).GetCell(7));
            double d50H = CellToDouble(sheet.GetRow(49).GetCell(7));

            double dTopCornerDim = CellToDouble(sheet.GetRow(64).GetCell(7));
            double dTopMiddleNumber = CellToDouble(sheet.GetRow(65).GetCell(7));
            double dTopMiddleDim = CellToDouble(sheet.GetRow(66).GetCell(7));
            double dTopLowerNumber = CellToDouble(sheet.GetRow(67).GetCell(7));
            double dTopLowerDim = CellToDouble(sheet.GetRow(68).GetCell(7));

            double dBottomCornerDim = CellToDouble(sheet.GetRow(70).GetCell(7));
            double dBottomMiddleNumber = CellToDouble(sheet.GetRow(71).GetCell(7));
            double dBottomMiddleDim = CellToDouble(sheet.GetRow(72).GetCell(7));
            double dBottomUpperNumber = CellToDouble(sheet.GetRow(73).GetCell(7));
            double dBottomUpperDim = CellToDouble(sheet.GetRow(74).GetCell(7));

            double dSide1Number = CellToDouble(sheet.GetRow(76).GetCell(7));
            double dSide1Dim = CellToDouble(sheet.GetRow(77).GetCell(7));

            double dSide2Number = CellToDouble(sheet.GetRow(79).GetCell(7));
            double dSide2Dim = CellToDouble(sheet.GetRow(80).GetCell(7));

            double dSide3Number = CellToDouble(sheet.GetRow(82).GetCell(7));
            double dSide3Dim = CellToDouble(sheet.GetRow(83).GetCell(7));

            CDMDataLiangGJ cDMData = null;
            // Both corner groups use a fixed count of 2. All the other groups take their count
            // from the sheet.
            string typeCode = "上部上排角筋";
            double  iNum =2;
            double dD = dTopCornerDim;
            cDMData = GetEachLiangGJData(typeCode, sGJLevel, iNum, dD, d49H, d50H, dB, dH1, dH2);

            // Null means the group's count was under 0.001, so the group is left out of the list.
            if (cDMData != null)
            {
                cDMDatas.Add(new CDMDataLiangGJ(cDMData));
            }
            
            typeCode = "上部上排中间钢筋";
            iNum = dTopMiddleNumber;
            dD = dTopMiddleDim;
            cDMData = GetEachLiangGJData(typeCode, sGJLevel, iNum, dD, d49H, d50H, dB, dH1, dH2);
            if (cDMData != null)
            {
                cDMDatas.Add(new CDMDataLiangGJ(cDMData));
            }
            typeCode = "上部下排钢筋";
            iNum = dTopLowerNumber;
            dD = dTopLowerDim;
            cDMData = GetEachLiangGJData(typeCode, sGJLevel, iNum, dD, d49H, d50H, dB, dH1, dH2);
            if (cDMData != null)
            {
                cDMDatas.Add(new CDMDataLiangGJ(cDMData));
            }
            typeCode = "下部下排角筋";
            iNum = 2;
            dD = dBottomCornerDim;
            cDMData = GetEachLiangGJData(typeCode, sGJLevel, iNum, dD, d49H, d50H, dB, dH1, dH2);
            if (cDMData != null)
            {
                cDMDatas.Add(new CDMDataLiangGJ(cDMData));
            }
            typeCode = "下部下排中间钢筋";
            iNum = dBottomMiddleNumber;
            dD = dBottomMiddleDim;
            cDMData = GetEachLiangGJData(typeCode, sGJLevel, iNum, dD, d49H, d50H, dB, dH1, dH2);
            if (cDMData != null)
            {
                cDMDatas.Add(new CDMDataLiangGJ(cDMData));
            }
            typeCode = "下部上排钢筋";
            iNum = dBottomUpperNumber;
            dD = dBottomUpperDim;
            cDMData = GetEachLiangGJData(typeCode, sGJLevel, iNum, dD, d49H, d50H, dB, dH1, dH2);
            if (cDMData != null)
            {
                cDMDatas.Add(new CDMDataLiangGJ(cDMData));
            }
            // The three side groups share one type code. They appear as separate items with the
            // same name and the same picture.
            typeCode = "侧面构造纵筋";
            iNum = dSide1Number;
            dD = dSide1Dim;
            cDMData = GetEachLiangGJData(typeCode, sGJLevel, iNum, dD, d49H, d50H, dB, dH1, dH2);
            if (cDMData != null)
            {
                cDMDatas.Add(new CDMDataLiangGJ(cDMData));
            }
            typeCode = "侧面构造纵筋";
            iNum = dSide2Number;
            dD = dSide2Dim;
            cDMData = GetEachLiangGJData(typeCode, sGJLevel, iNum, dD, d49H, d50H, dB, dH1, dH2);
            if (cDMData != null)
            {
                cDMDatas.Add(new CDMDataLiangGJ(cDMData));
            }
            typeCode = "侧面构造纵筋";
            iNum = dSide3Number;
            dD = dSide3Dim;
            cDMData = GetEachLiangGJData(typeCode, sGJLevel, iNum, dD, d49H, d50H, dB, dH1, dH2);
            if (cDMData != null)
            {
                cDMDatas.Add(new CDMDataLiangGJ(cDMData));
            }
            //框架梁箍筋
            double d_KJL_Dim = CellToDouble(sheet.GetRow(85).GetCell(7));
            // Rows 86 to 90 (indices 85 to 89) give the stirrup diameter, d_KJL_Number and
            // d_KJL_KSFLJMQ, both of which are used as divisors in the count. d_KJL_B and d_KJL_H
            // come from rows 33 and 34.
            double d_KJL_Number = CellToDouble(sheet.GetRow(86).GetCell(7));
            double d_KJL_WJMJ = CellToDouble(sheet.GetRow(87).GetCell(7));
            double d_KJL_KSFLJMQ = CellToDouble(sheet.GetRow(88).GetCell(7));
            double d_KJL_KSFLJMZ = CellToDouble(sheet.GetRow(89).GetCell(7));
            double d_KJL_H = CellToDouble(sheet.GetRow(33).GetCell(7));
            double d_KJL_B = CellToDouble(sheet.GetRow(32).GetCell(7));

            // Without a middle spacing no stirrup count can be formed, so the stirrups are left out
            // like a group with no bars.
            if (d_KJL_KSFLJMQ < 0.999)
            {
                return cDMDatas;
            }
            CDMDataLiangGJ cDMDataKJL_GJ = new CDMDataLiangGJ();
            typeCode = "箍筋";
            cDMDataKJL_GJ.TypeCode = typeCode;
            // The stirrup level comes from sheet row 19 (sZdGJ), not from the sGJLevel that the
            // groups use.
            cDMDataKJL_GJ.Level = sZdGJ;
            cDMDataKJL_GJ.Diameter = d_KJL_Dim.ToString();

            double dRet = 0.0;
            // The first zone is 2 × d_KJL_H, but never less than 500, and is divided by
            // d_KJL_Number. The remaining span is divided by d_KJL_KSFLJMQ. Example with H 300,
            // Number 100, KSFLJMQ 200 and span 6000: 600 > 500, so the count is 600/100 + 1 +
            // (6000 - 600)/200 + 1 = 6 + 1 + 27 + 1 = 35.
            if (2.0 *d_KJL_H>500)
            {

                if (d_KJL_Number > 0.999)
                {
                    iNum = (2.0 * d_KJL_H) / d_KJL_Number+1.0+(dH2-dH1- 2.0 * d_KJL_H)/ d_KJL_KSFLJMQ+1;
                }
                else
                {
                    // When d_KJL_Number is under 0.999 the first zone is dropped, and the span
                    // less 2 × dB is divided by d_KJL_KSFLJMQ alone. With dB 25 this gives (6000 -
                    // 50)/200 + 1 = 30.75.
                    iNum = (dH2-dH1 - 2.0 * dB) / d_KJL_KSFLJMQ + 1;
                }
            }
            else
            {
                if (d_KJL_Number > 0.999)
                {
                    iNum = (500.0) / d_KJL_Number + 1.0 + (dH2-dH1 -  500) / d_KJL_KSFLJMQ + 1;
                }
                else
                {
                    iNum = (dH2-dH1 - 2.0 * dB) / d_KJL_KSFLJMQ + 1;
                }
            }

            // The int cast truncates, so 30.75 becomes 30. The value stays a double for the
            // multiplication below.
            iNum = (int)iNum;
            cDMDataKJL_GJ.Number = iNum.ToString();

            // The sides are reduced by 2 × dB each, and the per-piece length is then divided by
            // 1000. Example with B 250, H 500, dB 25 and diameter 8: 2·200 + 2·450 = 1300, plus
            // 217.12 gives 1517.12, which becomes 1.51712.
            dRet=2.0 * (d_KJL_B-2.0*dB) + 2.0 * (d_KJL_H -2.0 * dB);
            dRet +=  27.14 * d_KJL_Dim;
            //需加上90度弯钩长     27.14 * d_KJL_Dim
            dRet /= 1000.0;
            // With 1.51712 and 35 pieces, the total is 53.0992 and the weight is 64 × 0.00617 ×
            // 53.0992 ≈ 20.968.
            double d_KJL_Tab = dRet * iNum;
            double d_KJL_Weight = d_KJL_Dim * d_KJL_Dim * 0.00617 * d_KJL_Tab;
            // Length is shown rounded to three decimals, but AllLength and the weight use the
            // unrounded per-piece value.
            cDMDataKJL_GJ.Length = dRet.ToString("f3");
            cDMDataKJL_GJ.AllLength = d_KJL_Tab.ToString("f3");
            cDMDataKJL_GJ.AllWeight = d_KJL_Weight.ToString("f3");
            cDMDataKJL_GJ.dWeight = d_KJL_Weight;

            SetImage(ref cDMDataKJL_GJ, typeCode);
            cDMDatas.Add(new CDMDataLiangGJ(cDMDataKJL_GJ));
            

            return cDMDatas;
        }

        /// <summary>
        /// Computes one group's per-piece length, total length and weight. The arguments are
        /// positional: the caller passes dB as d17H, dH1 as d26H and dH2 as d30H. Each end gets 40
        /// × dDim when that is within its end value (d49H for one end, d50H for the other).
        /// Otherwise that end is its end value less d17H, plus 15 × dDim. The span d30H - d26H is
        /// always added.
        /// </summary>
        static CDMDataLiangGJ GetEachLiangGJData(string sTypeCode, string sLevel, double dNumber, double dDim, double d49H, double d50H, double d17H, double d26H, double d30H)
        {
            CDMDataLiangGJ cDMData = new CDMDataLiangGJ();
            cDMData.TypeCode = sTypeCode;
            cDMData.Level = sLevel;
            cDMData.Diameter = dDim.ToString();
            cDMData.Number = dNumber.ToString();
            // A count below 0.001, such as a blank cell read as 0, returns null so the caller
            // skips the group. The fields set above are then discarded.
            if (dNumber < 0.001)
            {
                return null;
            }

            double d_Len = 0.0;

            double d_LWC = 40;
            double d_LWC_Dim = d_LWC * dDim;
            // An end exactly 40 × diameter long still takes the straight anchorage.
            if (d_LWC_Dim <= d49H && d_LWC_Dim <= d50H)
            {
                // Example with dDim 20, so 40 × 20 = 800. With d49H 900, d50H 1000 and span 6000,
                // both ends fit: 800 + 6000 + 800 = 7600.
                d_Len = d_LWC * dDim + (d30H - d26H) + d_LWC * dDim;
            }
            else if (d_LWC_Dim > d49H && d_LWC_Dim <= d50H)
            {
                // Only the d49H end is short. With d49H 600, d17H 25, d50H 1000 and span 6000: 600
                // - 25 + 300 + 6000 + 800 = 7675.
                d_Len = d49H - d17H + 15.0 * dDim + (d30H - d26H) + d_LWC_Dim;
            }
            else if (d_LWC_Dim <= d49H && d_LWC_Dim > d50H)
            {
                d_Len = d_LWC_Dim + (d30H - d26H) + (d50H - d17H) + 15.0 * dDim;
            }
            else if (d_LWC_Dim > d49H && d_LWC_Dim > d50H)
            {
                // Both ends are short, so each end uses its own value less d17H, plus 15 × dDim.
                d_Len = d49H - d17H + 15.0 * dDim +  (d30H - d26H) + (d50H - d17H) + 15.0 * dDim;
            }

            // 7600 becomes 7.600. With 3 pieces the total is 22.8 and the weight is 400 × 0.00617
            // × 22.8 ≈ 56.270.
            d_Len = d_Len / 1000.0;
            double d_Tab = d_Len * dNumber;
            double d_Weight = dDim * dDim * 0.00617 * d_Tab;
            cDMData.Length = d_Len.ToString("f3");
            cDMData.AllLength = d_Tab.ToString("f3");
            cDMData.AllWeight = d_Weight.ToString("f3");
            cDMData.dWeight =  d_Weight;
            SetImage(ref cDMData, sTypeCode);
            return cDMData;
        }

        /// <summary>
        /// Looks for "&lt;startup folder&gt;\图形引擎配图\&lt;type code&gt;.png" and loads it into
        /// ImageSource when the file exists. If no picture is found, ImageSource is left as it was.
        /// </summary>
        static void SetImage(ref CDMDataLiangGJ liangGJ, string sTypeCode)
        {
            string sImageName = System.Windows.Forms.Application.StartupPath;
            
            sImageName = sImageName + "\\图形引擎配图\\" + sTypeCode + ".png";
            if (File.Exists(sImageName))
            {
                System.Windows.Media.ImageSource img = new BitmapImage(new Uri(sImageName, UriKind.Absolute));
                liangGJ.ImageSource = img;
            }
        }

    }
}
