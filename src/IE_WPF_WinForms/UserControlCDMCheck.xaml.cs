/*
 * Checks a folder tree of Excel workbooks against a rule on the ratio of bottom to top beam bars,
 * and lists the files that fail or cannot be read. The user picks a folder and a level. The check
 * button then starts a worker thread. It collects .xls and .xlsx files recursively and reads fixed
 * cells from each workbook's active sheet. It computes bottom-to-top bar area ratios for two
 * sections and appends failing files to a shared result list. Progress, the final grid and the
 * summary reach the window through the Dispatcher. The level combo supplies the fallback limit
 * used when a sheet's own level cell names no level.
 */
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IE_WPF_WinForms
{
    /// <summary>
    /// UserControlCDMCheck.xaml 的交互逻辑
    /// </summary>
    public partial class UserControlCDMCheck : Window
    {
        /// <summary>
        /// One row of the result grid. Only files that fail or cannot be parsed get a row, and
        /// sValue holds the failing ratio text, empty for parse errors.
        /// </summary>
        public class StructResult
        {
            public int iIndex { get; set; }
            public string sName { get; set; }
            public string sPath { get; set; }
            public string sTips { get; set; }
            public string sValue { get; set; }
        }
        /// <summary>
        /// These maps go from level text to rule tip and to minimum ratio. The Loaded handler fills
        /// both with the same three keys, and the selection handler relies on that.
        /// </summary>
        Dictionary<string, string> m_dicLevelToTips = new Dictionary<string, string>();
        Dictionary<string, double> m_dicLevelToRange = new Dictionary<string, double>();
        Dictionary<string, string> m_dicNameToPath = new Dictionary<string, string>();
        /// <summary>
        /// Minimum bottom-to-top ratio from the selected level, used when a workbook's level cell
        /// contains none of the three level characters.
        /// </summary>
        double m_dRange = 0.3;
        /// <summary>
        /// The worker thread fills this during a scan, and it is bound to the grid only after the
        /// scan ends. It is cleared on the UI thread at the start of each scan.
        /// </summary>
        List<StructResult> m_listStruResult = new List<StructResult>();
        Thread m_threadCheck;
        public UserControlCDMCheck()
        {
            InitializeComponent();

            this.Loaded += UserControlCDMCheck_Loaded;
        }

        private void UserControlCDMCheck_Loaded(object sender, RoutedEventArgs e)
        {
            List<string> listRule = new List<string>();
            listRule.Add("GB50011 - 2010《建筑抗震设计规范》");
            comboRule.ItemsSource = listRule;
            comboRule.SelectedIndex = 0;
            
            List<string> listLevel = new List<string>();
            listLevel.Add("一级");
            listLevel.Add("二级");
            listLevel.Add("三级");
            comboLevel.ItemsSource = listLevel;
            // Setting the index raises SelectionChanged before the maps below are filled, so the
            // handler finds no key. The tip and range are therefore set directly at the end of
            // this method.
            comboLevel.SelectedIndex = 0;

            m_dicLevelToTips.Add("一级", "梁端截面的底面和顶面纵向钢筋配筋量的比值，一级不应小于0.5。");
            m_dicLevelToTips.Add("二级", "梁端截面的底面和顶面纵向钢筋配筋量的比值，二、三级不应小于0.3。");
            m_dicLevelToTips.Add("三级", "梁端截面的底面和顶面纵向钢筋配筋量的比值，二、三级不应小于0.3。");
            labelLevelTips.Content = m_dicLevelToTips[listLevel[0]];

            m_dicLevelToRange.Add("一级", 0.5);
            m_dicLevelToRange.Add("二级", 0.3);
            m_dicLevelToRange.Add("三级", 0.3);
            m_dRange = m_dicLevelToRange[listLevel[0]];
        }

        private void BtnChooseCDM_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cancelling leaves the previous path in the label, which CheckThread later reads
                // as the folder to scan.
                VistaFolderBrowserDialog dialog = new VistaFolderBrowserDialog();
                if (dialog.ShowDialog() == true)
                {
                    string stringPath = dialog.SelectedPath;
                    labelCDMPath.Content = stringPath;
                }
            }
            catch (Exception err)
            {
                System.Windows.Forms.MessageBox.Show("发生错误！" + err.Message, "错误");
            }
        }

        private void ComboLevel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboLevel.SelectedItem != null)
            {
                string sLevel = comboLevel.SelectedItem.ToString();
                // Guards against the event raised during loading, before the maps hold any keys.
                // The range map is read without its own check because it has the same keys.
                if (m_dicLevelToTips.ContainsKey(sLevel))
                {
                    labelLevelTips.Content = m_dicLevelToTips[sLevel];
                    m_dRange = m_dicLevelToRange[sLevel];
                }
            }
        }

        private void BtnCheck_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Runs the scan off the UI thread so the progress bar can repaint; every control
                // access inside must go through the Dispatcher. A click during a scan is ignored.
                if (m_threadCheck != null && m_threadCheck.IsAlive)
                {
                    return;
                }
                m_threadCheck = new Thread(CheckThread);
                m_threadCheck.Start();
            }
            catch (Exception err)
            {
                System.Windows.MessageBox.Show("发生错误！" + err.Message, "错误");
            }
        }
        void CheckThread()
        {
            string foldPath = "";
            // Invoke blocks until the UI thread has read the label and cleared the results, so the
            // folder path is set before the check below.
            this.Dispatcher.Invoke(() =>
            {
                foldPath = labelCDMPath.Content.ToString();
                m_listStruResult.Clear();
            });

            if (foldPath == "" || Directory.Exists(foldPath) == false)
            {
                System.Windows.MessageBox.Show("请选择CDM集路径");
                return;
            }

            List<string> listStrPath = new List<string>();
            m_dicNameToPath.Clear();
            // Fills m_dicNameToPath with workbook name to full path across all subfolders, while
            // listStrPath receives every file regardless of type.
            getDirectory(foldPath, ref listStrPath, ref m_dicNameToPath);
            ProgressInit();
            ProgressSet(m_dicNameToPath.Count);

            int i = 0;
            // Each workbook is checked in turn on this thread, and the bar advances after each
            // file.
            foreach(KeyValuePair<string, string> it in m_dicNameToPath)
            {
                string sName = it.Key;
                string sPath = it.Value;

                CountEachCheck(sName, sPath);
                ProgressBegin(++i, "读取CDM文件夹", "文件");
            }
            // Forces the finished text even when no files were found: with a maximum of 0 the call
            // takes the equal branch and never divides.
            ProgressBegin(m_dicNameToPath.Count, "读取CDM文件夹", "文件");
            this.Dispatcher.Invoke(() =>
            {
                // Clearing first makes the grid re-read the same list instance, which raises no
                // change notices of its own.
                dataGridCheckResult.ItemsSource = null;
                dataGridCheckResult.ItemsSource = m_listStruResult;

                string sTips = "一共审查" + m_dicNameToPath.Count.ToString() + "个文件.";
                sTips += "存在错误的有" + m_listStruResult.Count.ToString() + "个.";
                labelTips.Content = sTips;
                ProgressEnd(sTips);
            });

            System.Windows.Forms.MessageBox.Show("成功！", "提示");
        }
        /// <summary>
        /// Makes the text and bar visible and resets them; ProgressSet then gives the real maximum
        /// once the file count is known.
        /// </summary>
        void ProgressInit()
        {
            this.Dispatcher.Invoke(() =>
            {
                tb.Visibility = Visibility.Visible;
                pb.Visibility = Visibility.Visible;
                pb.Minimum = 0;
                pb.Value = 0;
                pb.Maximum = 1;
                tb.Text = "";
            });
        }
        void ProgressSet(int iSetMax)
        {
            this.Dispatcher.Invoke(() =>
            {
                pb.Minimum = 0;
                pb.Value = 0;
                pb.Maximum = 1;

                pb.Maximum = iSetMax;
                pb.Value = 0;
            });
        }
        /// <summary>
        /// Shows step i of the bar's maximum. When i reaches the maximum the text says processing
        /// is done; otherwise it gives a whole-number percentage.
        /// </summary>
        void ProgressBegin(int i, string sDescripe, string sObject)
        {
            this.Dispatcher.Invoke(() =>
            {
                pb.Value = i;
                string sSetTips = "";
                if (i == pb.Maximum)
                {
                    sSetTips = sDescripe + ":一共要处理" + pb.Maximum + "个" + sObject + ",已经处理完成";
                }
                else
                {
                    // pb.Maximum is a double, so the division is floating point and the cast
                    // truncates: 3 of 8 gives 300 / 8 = 37.5, shown as 37%.
                    sSetTips = sDescripe + ":一共要处理" + pb.Maximum + "个" + sObject + ",正在处理第" + i.ToString() + "个" + sObject + ",完成" + (int)((i * 100) / pb.Maximum) + "%";
                }
                tb.Text = sSetTips;
            });
        }
        /// <summary>
        /// Replaces the progress text with the summary, and the bar keeps its last value.
        /// </summary>
        void ProgressEnd(string sDescripe)
        {
            this.Dispatcher.Invoke(() =>
            {
                tb.Text = sDescripe;
            });
        }
        /// <summary>
        /// Always returns true; the outcome is recorded only by adding a row to m_listStruResult.
        /// iIndex numbers failing rows only, so it runs 1, 2, 3 with no gaps. A file that cannot
        /// be read gets the parse-error row.
        /// </summary>
        bool CountEachCheck(string sName, string sPath)
        {
            // The false start value never decides the outcome on its own, since CountLiang sets
            // this on every path that returns true.
            bool bIsValid = false;
            string sTipsValue = "";
            bool bCount = false;
            try
            {
                bCount = CountLiang(sPath, ref bIsValid, ref sTipsValue);
            }
            catch (Exception)
            {
                // bCount stays false, so the file is listed as a parse error.
            }

            StructResult structResult = new StructResult();
            structResult.iIndex = m_listStruResult.Count + 1;
            structResult.sPath = sPath;
            structResult.sName = sName;
            structResult.sValue = sTipsValue;
            if (bCount == false)
            {
                structResult.sTips = "解析错误,包含空数据";
                m_listStruResult.Add(structResult);
            }
            else if(bIsValid == false)
            {
                structResult.sTips = "不合规范";
                m_listStruResult.Add(structResult);
            }
            return true;
        }
        /// <summary>
        /// Returns false when a top area is effectively zero, so the ratio cannot be formed;
        /// otherwise returns true with bValid telling pass or fail and sValue holding the failing
        /// ratio to three decimals.
        /// </summary>
        bool CountLiang(string sPath, ref bool bValid, ref string sValue)
        {
            // The format is chosen from the path text. Any path containing .xlsx opens with the
            // XSSF reader, and everything else with the HSSF reader for the older binary format.
            bool bEXCEL2003 = true;//excel2003 or 2007
            if (sPath.Contains(".xlsx"))
            {
                bEXCEL2003 = false;
            }
            ISheet sheetOne = null;
            // FileShare.ReadWrite lets a workbook that is open in another program still be read.
            using (FileStream file = File.Open(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if(bEXCEL2003 == true)
                {
                    NPOI.HSSF.UserModel.HSSFWorkbook hssfworkbook = new NPOI.HSSF.UserModel.HSSFWorkbook(file);
                    // Reads the sheet that was active when the workbook was saved, which is not
                    // necessarily the first.
                    int iEXCELSheet = hssfworkbook.ActiveSheetIndex;
                    sheetOne = hssfworkbook.GetSheetAt(iEXCELSheet);
                }
                else
                {
                    NPOI.XSSF.UserModel.XSSFWorkbook xssfworkbook = new NPOI.XSSF.UserModel.XSSFWorkbook(file);
                    int iEXCELSheet = xssfworkbook.ActiveSheetIndex;
                    sheetOne = xssfworkbook.GetSheetAt(iEXCELSheet);
                }
                
                file.Close();
            }


            // Row and cell indexes are zero-based, so row 14 cell 7 is H15 in Excel. A missing row
            // or cell throws here, and CountEachCheck reports the file as a parse error.
            string sLevel = CellToString(sheetOne.GetRow(14).GetCell(7));
            // The sheet's own level wins over the combo: text containing 一 gives 0.5, 二 or 三 gives
            // 0.3, and anything else keeps the selected level's limit.
            double dLimiting = m_dRange;
            if (sLevel.Contains("一"))
            {
                dLimiting = 0.5;
            }
            else if (sLevel.Contains("二") || sLevel.Contains("三"))
            {
                dLimiting = 0.3;
            }
            // First section: top bars come from H65 to H69 and bottom bars from H71 to H75, with
            // H70 not read.
            double dTopCornerDim1 = CellToDouble(sheetOne.GetRow(64).GetCell(7));
            double dTopMiddleNumber1 = CellToDouble(sheetOne.GetRow(65).GetCell(7));
            double dTopMiddleDim1 = CellToDouble(sheetOne.GetRow(66).GetCell(7));
            double dTopLowerNumber1 = CellToDouble(sheetOne.GetRow(67).GetCell(7));
            double dTopLowerDim1 = CellToDouble(sheetOne.GetRow(68).GetCell(7));
            double dBottomCornerDim1 = CellToDouble(sheetOne.GetRow(70).GetCell(7));
            double dBottomMiddleNumber1 = CellToDouble(sheetOne.GetRow(71).GetCell(7));
            double dBottomMiddleDim1 = CellToDouble(sheetOne.GetRow(72).GetCell(7));
            double dBottomUpperNumber1 = CellToDouble(sheetOne.GetRow(73).GetCell(7));
            double dBottomUpperDim1 = CellToDouble(sheetOne.GetRow(74).GetCell(7));

            // Second section, same layout 27 rows lower: top bars from H92 to H96 and bottom bars
            // from H98 to H102.
            double dTopCornerDim2 = CellToDouble(sheetOne.GetRow(91).GetCell(7));
            double dTopMiddleNumber2 = CellToDouble(sheetOne.GetRow(92).GetCell(7));
            double dTopMiddleDim2 = CellToDouble(sheetOne.GetRow(93).GetCell(7));
            double dTopLowerNumber2 = CellToDouble(sheetOne.GetRow(94).GetCell(7));
            double dTopLowerDim2 = CellToDouble(sheetOne.GetRow(95).GetCell(7));
            double dBottomCornerDim2 = CellToDouble(sheetOne.GetRow(97).GetCell(7));
            double dBottomMiddleNumber2 = CellToDouble(sheetOne.GetRow(98).GetCell(7));
            double dBottomMiddleDim2 = CellToDouble(sheetOne.GetRow(99).GetCell(7));
            double dBottomUpperNumber2 = CellToDouble(sheetOne.GetRow(100).GetCell(7));
            double dBottomUpperDim2 = CellToDouble(sheetOne.GetRow(101).GetCell(7));

            // Bar area is pi times half the diameter squared. Corners count as two bars, and the
            // other groups use their count cells. For example, top corners and 2 middle bars all
            // of 20 give 628.3 + 628.3 = 1256.6, and bottom corners of 20 alone give 628.3. That
            // is a ratio of 0.5, which passes a 0.5 limit.
            double dAreaBottom = Math.Pow(dBottomCornerDim1 * 0.5, 2) * System.Math.PI * 2 + Math.Pow(dBottomMiddleDim1 * 0.5, 2) * System.Math.PI * dBottomMiddleNumber1
                + Math.Pow(dBottomUpperDim1 * 0.5, 2) * System.Math.PI * dBottomUpperNumber1;
            double dAreaTop = Math.Pow(dTopCornerDim1 * 0.5, 2) * System.Math.PI * 2 + Math.Pow(dTopMiddleDim1 * 0.5, 2) * System.Math.PI * dTopMiddleNumber1
                + Math.Pow(dTopLowerDim1 * 0.5, 2) * System.Math.PI * dTopLowerNumber1;
            // Below 0.0001 the top area is treated as empty, which the caller reports as a
            // parse error rather than a failure.
            if (dAreaTop < 0.0001)
            {
                return false;
            }
            // Ratio is the bottom bars' area over the top bars'; e.g. 0.4 against a first-grade
            // limit of 0.5 fails and is shown as "0.400".
            double dDrop = (dAreaBottom) / (dAreaTop);
            if (dDrop < dLimiting)
            {
                bValid = false;
                sValue = dDrop.ToString("f3");
                return true;
            }

            // The second section is checked only when the first passes, so sValue reports the
            // ratio of the first failing section.
            dAreaBottom = Math.Pow(dBottomCornerDim2 * 0.5, 2) * 3.14 * 2 + Math.Pow(dBottomMiddleDim2 * 0.5, 2) * 3.14 * dBottomMiddleNumber2
                + Math.Pow(dBottomUpperDim2 * 0.5, 2) * 3.14 * dBottomUpperNumber2;
            dAreaTop = Math.Pow(dTopCornerDim2 * 0.5, 2) * 3.14 * 2 + Math.Pow(dTopMiddleDim2 * 0.5, 2) * 3.14 * dTopMiddleNumber2
                + Math.Pow(dTopLowerDim2 * 0.5, 2) * 3.14 * dTopLowerNumber2;
            if (dAreaTop < 0.0001)
            {
                return false;
            }
            dDrop = (dAreaBottom) / (dAreaTop);
            if (dDrop < dLimiting)
            {
                bValid = false;
                sValue = dDrop.ToString("f3");
                return true;
            }

            // Both sections met the limit, and sValue stays as passed in.
            bValid = true;
            return true;
        }
        
        /// <summary>
        /// Blank, boolean and error cells fall through the switch and give an empty string, which
        /// matches no level and keeps the combo's limit.
        /// </summary>
        string CellToString(ICell cell)
        {
            string strData = "";
            switch (cell.CellType)
            {
                case CellType.Numeric:
                    strData = cell.NumericCellValue.ToString();
                    break;
                case CellType.String:
                    strData = cell.StringCellValue;
                    break;
                case CellType.Formula:
                    // A formula with a text result throws on NumericCellValue, so the string value
                    // is taken instead; an error result gives "".
                    try
                    {
                        strData = cell.NumericCellValue.ToString();
                    }
                    catch (Exception)
                    {
                        strData = cell.CachedFormulaResultType == CellType.String ? cell.StringCellValue : "";
                    }
                    break;
            }
            return strData;
        }
        /// <summary>
        /// Mirrors CellToString: blank and other cell types give 0, so an empty count or diameter
        /// adds no area instead of failing the file.
        /// </summary>
        double CellToDouble(ICell cell)
        {
            double strData = 0;
            switch (cell.CellType)
            {
                case CellType.Numeric:
                    strData = cell.NumericCellValue;
                    break;
                case CellType.String:
                    strData =  StrToDouble(cell.StringCellValue);
                    break;
                case CellType.Formula:
                    try
                    {
                        strData = cell.NumericCellValue;
                    }
                    catch (Exception)
                    {
                        strData = cell.CachedFormulaResultType == CellType.String ? StrToDouble(cell.StringCellValue) : 0;
                    }
                    break;
            }
            return strData;
        }
        /// <summary>
        /// Text that does not parse under the current culture becomes 0.
        /// </summary>
        double StrToDouble(string strData)
        {
            double dData = 0;
            if(double.TryParse(strData, out dData) == false)
            {
                dData = 0;
            }
            return dData;
        }

        /// <summary>
        /// Depth-first: a folder's files are added before those of its subfolders, so when names
        /// repeat the one found first is kept.
        /// </summary>
        public static void getDirectory(string path, ref List<string> listStrPath, ref Dictionary<string, string> dicNameToPath)
        {
            getFileName(path, ref listStrPath, ref dicNameToPath);
            DirectoryInfo dyInfo = new DirectoryInfo(path);
            foreach (DirectoryInfo item in dyInfo.GetDirectories())
            {
                getDirectory(item.FullName, ref listStrPath, ref dicNameToPath);
            }
        }
        public static void getFileName(string path, ref List<string> listStrPath, ref Dictionary<string, string> dicNameToPath)
        {
            DirectoryInfo dy = new DirectoryInfo(path);
            foreach (FileInfo item in dy.GetFiles())
            {
                listStrPath.Add(item.FullName);
                // Only workbooks are checked.
                if (item.Extension.ToLower() != ".xls" && item.Extension.ToLower() != ".xlsx")
                {
                    continue;
                }
                string s = item.Name;
                // The key is the name without extension, so a.xls and a.xlsx in the same tree
                // collide.
                s = s.Replace(item.Extension, "");
                // Skips the ~$ owner files Office creates beside workbooks that are open.
                if (s.Contains("~$"))
                {
                    continue;
                }

                // A repeated name is reported and skipped, keeping the earlier path; during a scan
                // the box is shown from the worker thread.
                if(dicNameToPath.ContainsKey(s))
                {
                    System.Windows.Forms.MessageBox.Show("发生错误！存在重复excel文件名！" + s, "错误");
                    continue;
                }
                dicNameToPath[s] = item.FullName;
            }
            return;
        }
    }
    internal class CDMTypeAndPath
    {
        public string TypeName { get; set; }
        public string Path { get; set; }
    }
    internal class CDMData
    {
        public int iPos { get; set; }
        public string TypeCode { get; set; }
        public string TypeName { get; set; }
        public string Unit { get; set; }
        public string TypeValue { get; set; }
    }
    internal class CDMDataLiangGJ
    {
        public CDMDataLiangGJ()
        {
            dWeight = 0;
        }
        /// <summary>
        /// Copies every property; ImageSource is a reference, so both objects share one image.
        /// </summary>
        public CDMDataLiangGJ(CDMDataLiangGJ setData)
        {
            TypeCode = setData.TypeCode;
            Level = setData.Level;
            Diameter = setData.Diameter;
            Number = setData.Number;
            Length = setData.Length;
            AllLength = setData.AllLength;
            AllWeight = setData.AllWeight;
            dWeight = setData.dWeight;
            ImageSource = setData.ImageSource;
        }

        public string TypeCode { get; set; }
        public string Level { get; set; }
        public ImageSource ImageSource { get; set; }
        public string Diameter { get; set; }
        public string Number { get; set; }
        public string Length { get; set; }
        public string AllLength { get; set; }
        public string AllWeight { get; set; }
        public double dWeight { get; set; }
    }
}
