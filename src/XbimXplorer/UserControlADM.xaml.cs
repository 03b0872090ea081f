/*
 * Totals a volume (dGCL) and a second quantity (dMBL) for building parts, where each part is one
 * spreadsheet file somewhere under a chosen folder. Choosing a folder starts a worker thread. The
 * thread indexes every file by its name without extension, then CountGCL splits each name into
 * class code and floor and reads fixed cells of the workbook with NPOI, using the Count* method
 * that the class code selects. Each result is stored as one StruEachGCL. The records are then
 * grouped per class into type → floor → sum dictionaries, and on the UI thread the grand totals go
 * into text boxes and each group into a DataGrid with one column per floor. Every run clears the
 * shared lists, sets and dictionaries first, and every read or write of a control from the worker
 * goes through Dispatcher.Invoke.
 */
using System;
using System.Dynamic;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Win32 = Microsoft.Win32;
using System.IO;
using System.Windows.Media.Media3D;

using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;

using IE_WPF_WinForms;

namespace XbimXplorer
{
    /// <summary>
    /// Interaction logic for UserControlADM.xaml
    /// </summary>
    public partial class UserControlADM : Window
    {
        /// <summary>
        /// Row sources for the six DataGrids. ShowTableData clears and refills each one with one
        /// ExpandoObject per type key plus a final total row, and the grid binds to the collection
        /// directly.
        /// </summary>
        ObservableCollection<ExpandoObject> m_itemsZhu = new ObservableCollection<ExpandoObject>();
        ObservableCollection<ExpandoObject> m_itemsLiang = new ObservableCollection<ExpandoObject>();
        ObservableCollection<ExpandoObject> m_itemsBan = new ObservableCollection<ExpandoObject>();
        ObservableCollection<ExpandoObject> m_itemsQiang = new ObservableCollection<ExpandoObject>();
        ObservableCollection<ExpandoObject> m_itemsLouti = new ObservableCollection<ExpandoObject>();
        ObservableCollection<ExpandoObject> m_itemsZhuang = new ObservableCollection<ExpandoObject>();

        //3D打印文件全名与路径对应
        Dictionary<string, string> m_dicNameToPath = new Dictionary<string, string>();
        /// <summary>
        /// The worker running CountGCLThread. BtClickCDMPath checks IsAlive, so only one count runs
        /// at a time.
        /// </summary>
        System.Threading.Thread m_threadCount;
        //根据类型构件编号找到路径、构件类型以及构件工程量
        List<StruEachGCL> m_listStruEachGCL = new List<StruEachGCL>();
        private string m_sFloor = "";

        /// <summary>
        /// Class codes compared with the first '-' separated part of each file name. CountGJGCL
        /// uses them to pick the reader and CountGCL uses them to pick the group. The Liang, Ban
        /// and Qiang groups also accept a second code from GlobalTools.
        /// </summary>
        private string m_strTypeCodeZhu = "A21201";
        private string m_strTypeCodeLiang = "A21001";
        private string m_strTypeCodeBan = "A21101";
        private string m_strTypeCodeQiang = "A21301";
        private string m_strTypeCodeLouti = "A21401";
        private string m_strTypeCodeZhuang = "A21601";

        /// <summary>
        /// Fixed type keys for the groups whose readers produce a single type. CountGJGCL writes
        /// them into sType and CountGCL uses them as the only dictionary key of those groups, so
        /// both places must use the same text.
        /// </summary>
        private string m_sZhuType = "矩形柱";
        private string m_sBanType = "矩形板";
        private string m_sLoutiType = "单跑楼梯";
        private string m_sZhuangType = "方桩";

        /// <summary>
        /// Every floor number seen in a file name, kept in ascending order. ShowTableData makes one
        /// column per entry in every grid, so a floor found in any group appears in all of them.
        /// </summary>
        private SortedSet<int> m_setFloor = new SortedSet<int>();
        /// <summary>
        /// For each group: type key → floor → summed volume. CountGCL recreates the type keys each
        /// run, and a floor entry exists only when some file of that type lies on that floor.
        /// </summary>
        private Dictionary<string, SortedDictionary<int, double>> m_dicTypeToGCLZhu = new Dictionary<string, SortedDictionary<int, double>>();
        private Dictionary<string, SortedDictionary<int, double>> m_dicTypeToGCLLiang = new Dictionary<string, SortedDictionary<int, double>>();
        private Dictionary<string, SortedDictionary<int, double>> m_dicTypeToGCLBan = new Dictionary<string, SortedDictionary<int, double>>();
        private Dictionary<string, SortedDictionary<int, double>> m_dicTypeToGCLQiang = new Dictionary<string, SortedDictionary<int, double>>();
        private Dictionary<string, SortedDictionary<int, double>> m_dicTypeToGCLLouti = new Dictionary<string, SortedDictionary<int, double>>();
        private Dictionary<string, SortedDictionary<int, double>> m_dicTypeToGCLZhuang = new Dictionary<string, SortedDictionary<int, double>>();


        /// <summary>
        /// Floor number → value that CountLiang, CountQiang and CountQiangSpecial subtract from a
        /// height cell when working out dMBL. A floor absent from the map gives 0.
        /// </summary>
        private Dictionary<int, double> m_mapBanHeight = new Dictionary<int, double>();


        /// <summary>
        /// The floor map is filled in the Loaded handler, not here.
        /// </summary>
        public UserControlADM()
        {
            InitializeComponent();
            Loaded += UserControlADM_Loaded;
        }

        private void UserControlADM_Loaded(object sender, RoutedEventArgs e)
        {
            // Keys are written as sums, so 11 + 12 is floor 23. The keys filled here run from 23
            // down to -2 with no gaps. Add throws on a duplicate key, so this handler must run
            // only once per window.
            m_mapBanHeight.Add(11 + 12, 120);
            m_mapBanHeight.Add(10 + 12, 120);
            m_mapBanHeight.Add(9 + 12, 120);
            m_mapBanHeight.Add(8 + 12, 110);
            m_mapBanHeight.Add(7 + 12, 100);
            m_mapBanHeight.Add(6 + 12, 110);
            m_mapBanHeight.Add(5 + 12, 110);
            // Adds 100 for each floor from 16 down to 5, which is twelve entries meeting the 17
            // added above and the 4 added below.
            for (int i = 4 + 12; i >= 5; i--)
            {
                m_mapBanHeight.Add(i, 100);
            }
            m_mapBanHeight.Add(4, 110);
            m_mapBanHeight.Add(3, 120);
            m_mapBanHeight.Add(2, 120);
            m_mapBanHeight.Add(1, 180);
            m_mapBanHeight.Add(0, 180);
            m_mapBanHeight.Add(-1, 350);
            m_mapBanHeight.Add(-2, 300);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Runs on the UI thread: it picks a folder, shows it in the CDMPath label and starts
        /// CountGCLThread. The label is set before the thread starts because the thread reads the
        /// folder back from the label. Exceptions from the dialog or from the thread start are
        /// shown in a message box.
        /// </summary>
        private void BtClickCDMPath(object sender, RoutedEventArgs e)
        {
            // A count still running keeps its folder; the click is ignored.
            if (m_threadCount != null && m_threadCount.IsAlive)
            {
                return;
            }
            try
            {
                VistaFolderBrowserDialog okd = new VistaFolderBrowserDialog();
                if (okd.ShowDialog() == true)
                {
                    //暂时使用绝对地址
                    String sPath = okd.SelectedPath;
                    CDMPath.Content = sPath;

                    // A new thread is made for each run; the check above guarantees the previous
                    // one has finished.
                    m_threadCount = new System.Threading.Thread(CountGCLThread);
                    m_threadCount.Start();
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("发生错误！" + ex.Message, "错误");
            }
        }

        /// <summary>
        /// One record per file that CountEachGCL parsed and read. It holds the name parts, the
        /// floor both as text and as the number from GetFloorNum, the volume (dGCL), the dMBL
        /// value, the path, and the type key that decides the record's row in its grid.
        /// </summary>
        private struct StruEachGCL
        {
            public string sHcdmclassNumber;
            public string sHcdmclass;
            public string sFloor;
            public int iFloor;
            public double dGCL;
            public double dMBL;
            public string sFullPath;

            public string sType;

        }

        /// <summary>
        /// Body of the worker thread. It fetches the folder path from the label on the UI thread
        /// and rebuilds the name-to-path index recursively. Then it runs CountGCL, which does the
        /// reading and pushes results back through the dispatcher.
        /// </summary>
        private void CountGCLThread()
        {
            //读取信息
            string foldPath = "";

            // Invoke blocks until the lambda has run, so foldPath is set before the walk below
            // begins.
            this.Dispatcher.Invoke(new Action(() => {
                foldPath = CDMPath.Content.ToString();
            }));


            List<string> listStrPath = new List<string>();
            // Cleared before each walk so that files from a previously chosen folder are not
            // counted again.
            m_dicNameToPath.Clear();
            getDirectory(foldPath, ref listStrPath, ref m_dicNameToPath);

            //计算并且显示

            CountGCL();

            System.Windows.Forms.MessageBox.Show("成功！", "提示");
        }

        /// <summary>
        /// Walks depth-first: files of the folder itself come first, then each subfolder in the
        /// order GetDirectories returns them. Both collections are passed by ref but only added to,
        /// never replaced. A folder that cannot be listed makes GetFiles or GetDirectories throw.
        /// </summary>
        public static void getDirectory(string path, ref List<string> listStrPath, ref Dictionary<string, string> dicNameToPath)
        {
            getFileName(path, ref listStrPath, ref dicNameToPath); // 调用 getFileName方法      

            DirectoryInfo di = new DirectoryInfo(path);
            DirectoryInfo[] dirs = di.GetDirectories();

            foreach (DirectoryInfo dirInfo in dirs)
            {
                getDirectory(dirInfo.FullName, ref listStrPath, ref dicNameToPath);//递归调用 getDirectory(path, ref listStrPath)主要是为了把文件夹里面的子文件夹里面的文件找出来
            }
        }

        /// <summary>
        /// Adds every file path to listStrPath and keys dicNameToPath by the file name with its
        /// extension text removed, so "A21201-3-a-1.xlsx" becomes "A21201-3-a-1". Names containing
        /// "~$" are left out of the index. When a second file reduces to the same key, a message
        /// box names it and the first path found is kept. Files of any extension are indexed, so
        /// CountGCL will try to read them as well.
        /// </summary>
        public static void getFileName(string path, ref List<string> listStrPath, ref Dictionary<string, string> dicNameToPath)
        {
            DirectoryInfo dir = new DirectoryInfo(path);
            FileInfo[] file = dir.GetFiles();
            foreach (FileInfo fi in file)
            {
                listStrPath.Add(fi.FullName);
                string fileName = fi.Name;
                if (fi.Extension != "")
                {
                    // Replace removes every occurrence of the extension text in the name, not only
                    // the trailing one.
                    fileName = fileName.Replace(fi.Extension, "");
                }
                if (!fileName.Contains("~$"))
                {
                    if (dicNameToPath.ContainsKey(fileName))
                    {
                        System.Windows.Forms.MessageBox.Show("发生错误！存在重复excel文件名！" + fileName, "错误");
                    }
                    else
                    {
                        dicNameToPath[fileName] = fi.FullName;
                    }
                }
            }
        }
        /// <summary>
        /// Shows the text block and progress bar, resets the bar to 0 of 1 and empties the text. It
        /// is called once at the start of CountGCL, before ProgressSet.
        /// </summary>
        private void ProgressInit()
        {
            this.Dispatcher.Invoke(new Action(() => {
                tb.Visibility = Visibility.Visible;
                pb.Visibility = Visibility.Visible;
                pb.Minimum = 0;
                pb.Value = 0;
                pb.Maximum = 1;

                tb.Text = "";
            }));

        }

        /// <summary>
        /// Sets the bar range to 0..iSetMax with the value back at 0. With zero files the maximum
        /// becomes 0, which ProgressBegin treats as already complete.
        /// </summary>
        private void ProgressSet(int iSetMax)
        {
            this.Dispatcher.Invoke(new Action(() => {
                pb.Minimum = 0;
                pb.Value = 0;
                pb.Maximum = 1;
                pb.Maximum = iSetMax;
                pb.Value = 0;
            }));
        }

        /// <summary>
        /// Moves the bar to i and writes a status line. When i equals the maximum the text reports
        /// completion. Otherwise it shows the count and the percentage, computed as i * 100 divided
        /// by the double Maximum and then truncated, so 3 of 8 gives 37%. This is called from the
        /// worker, so each call waits for the UI thread.
        /// </summary>
        private void ProgressBegin(int i, string sDescripe, string sObject)
        {
            this.Dispatcher.Invoke(new Action(() => {
                pb.Value = i;
                string s = "";
                if (i == pb.Maximum)
                {
                    s = sDescripe + ":一共要处理" + pb.Maximum + "个" + sObject + ",已经处理完成";
                }
                else
                {
                    s = sDescripe + ":一共要处理" + pb.Maximum + "个" + sObject + ",正在处理第" + i.ToString() + "个" + sObject + ",完成" + (int)(i * 100 / pb.Maximum) + "%";
                }
                //进行横纵请按的显示
                tb.Text = s;
            }));
        }

        /// <summary>
        /// Runs on the worker thread. It clears all per-run state, reads every indexed file through
        /// CountEachGCL with a progress step per file, and seeds each group's type keys. It then
        /// folds every record into its group by class code and type, and hands the grand totals and
        /// tables to the UI thread. Records whose class code matches no group are skipped here,
        /// although their floor was already added to m_setFloor.
        /// </summary>
        private void CountGCL()
        {
            m_setFloor.Clear();
            m_listStruEachGCL.Clear();
            m_dicTypeToGCLZhu.Clear();
            m_dicTypeToGCLLiang.Clear();
            m_dicTypeToGCLBan.Clear();
            m_dicTypeToGCLQiang.Clear();
            m_dicTypeToGCLLouti.Clear();
            m_dicTypeToGCLZhuang.Clear();

            ProgressInit();
            // The bar gets one step per indexed file.
            ProgressSet(m_dicNameToPath.Count);
            //遍历所有文件，分析基本信息
            int iIndex = 0;
            // Files are read in the dictionary's enumeration order, and a file that fails still
            // advances the bar.
            foreach (var element in m_dicNameToPath)
            {
                string sName = element.Key;
                string sPath = element.Value;

                CountEachGCL(sName, sPath);

                ProgressBegin(++iIndex, "读取CDM文件夹", "文件");
            }
            // Reports completion again after the loop. With an empty folder this is the only
            // progress report and ends at 0 of 0.
            ProgressBegin(m_dicNameToPath.Count, "读取CDM文件夹", "文件");
            //分组计算每层工程量

            m_dicTypeToGCLZhu.Add(m_sZhuType, new SortedDictionary<int, double>());

            m_dicTypeToGCLLiang.Add("KL", new SortedDictionary<int, double>());
            m_dicTypeToGCLLiang.Add("XL", new SortedDictionary<int, double>());
            m_dicTypeToGCLLiang.Add("LL", new SortedDictionary<int, double>());
            m_dicTypeToGCLLiang.Add("LLK", new SortedDictionary<int, double>());
            m_dicTypeToGCLLiang.Add("L", new SortedDictionary<int, double>());

            m_dicTypeToGCLBan.Add(m_sBanType, new SortedDictionary<int, double>());

            m_dicTypeToGCLQiang.Add("一", new SortedDictionary<int, double>());
            m_dicTypeToGCLQiang.Add("L", new SortedDictionary<int, double>());
            m_dicTypeToGCLQiang.Add("T", new SortedDictionary<int, double>());
            m_dicTypeToGCLQiang.Add("Z", new SortedDictionary<int, double>());
            m_dicTypeToGCLQiang.Add("反Z", new SortedDictionary<int, double>());

            m_dicTypeToGCLLouti.Add(m_sLoutiType, new SortedDictionary<int, double>());

            m_dicTypeToGCLZhuang.Add(m_sZhuangType, new SortedDictionary<int, double>());

            //总工程量统计
            double dZhu = 0, dLiang = 0, dLiangKL = 0, dLiangXL = 0, dLiangLL = 0, dLiangLLK = 0, dLiangL = 0, dBan = 0, dQiang = 0, dQiangY = 0, dQiangL = 0, dQiangT = 0, dQiangZ = 0, dQiangFZ = 0, dLouti = 0, dZhuang = 0;
            //总模板量统计
            double dZhuMBL = 0, dLiangMBL = 0, dBanMBL = 0, dQiangMBL = 0, dLoutiMBL = 0, dZhuangMBL = 0;
            // Each branch adds the record's volume to its type and floor, and adds both volume and
            // dMBL to the group's grand totals.
            foreach (var item in m_listStruEachGCL)
            {
                double dGCL = item.dGCL;
                double dMBL = item.dMBL;
                string sHcdmclass = item.sHcdmclass;
                int iFloor = item.iFloor;


                if (sHcdmclass == m_strTypeCodeZhu)
                {
                    string sTempType = item.sType;

                    // Creates the floor entry on first use and then adds to it, so several files
                    // on one floor are summed: two files on floor 3 with 0.6 and 0.4 give 1.0.
                    if (!m_dicTypeToGCLZhu[sTempType].ContainsKey(iFloor))
                    {
                        m_dicTypeToGCLZhu[sTempType].Add(iFloor, 0.0);
                    }
                    m_dicTypeToGCLZhu[sTempType][iFloor] += dGCL;

                    dZhu += dGCL;
                    dZhuMBL += dMBL;
                }
                else if (sHcdmclass == m_strTypeCodeLiang || sHcdmclass == GlobalTools.m_strTypeCodeLiangSpecial)
                {
                    string sTempType = item.sType;
                    if (sTempType == "KL")
                    {
                        dLiangKL += dGCL;
                    }
                    else if (sTempType == "XL")
                    {
                        dLiangXL += dGCL;
                    }
                    else if (sTempType == "LL")
                    {
                        dLiangLL += dGCL;
                    }
                    else if (sTempType == "LLK")
                    {
                        dLiangLLK += dGCL;
                    }
                    else if (sTempType == "L")
                    {
                        dLiangL += dGCL;
                    }
                    else
                    {
                        // Any other type text, including the empty sType left when CountLiang
                        // returns early, is counted as "L" both in the total here and in the
                        // per-floor table.
                        dLiangL += dGCL;
                        sTempType = "L";
                    }

                    if (!m_dicTypeToGCLLiang[sTempType].ContainsKey(iFloor))
                    {
                        m_dicTypeToGCLLiang[sTempType].Add(iFloor, 0.0);
                    }
                    m_dicTypeToGCLLiang[sTempType][iFloor] += dGCL;

                    dLiang += dGCL;
                    dLiangMBL += dMBL;
                }
                else if (sHcdmclass == m_strTypeCodeBan || sHcdmclass == GlobalTools.m_strTypeCodeBanSpecial)
                {
                    string sTempType = item.sType;
                    if (!m_dicTypeToGCLBan[sTempType].ContainsKey(iFloor))
                    {
                        m_dicTypeToGCLBan[sTempType].Add(iFloor, 0.0);
                    }
                    m_dicTypeToGCLBan[sTempType][iFloor] += dGCL;

                    dBan += dGCL;
                    dBanMBL += dMBL;
                }
                else if (sHcdmclass == m_strTypeCodeQiang || sHcdmclass == GlobalTools.m_strTypeCodeQiangSpecial)
                {
                    string sTempType = item.sType;
                    if (sTempType == "一")
                    {
                        dQiangY += dGCL;
                    }
                    else if (sTempType == "L")
                    {
                        dQiangL += dGCL;
                    }
                    else if (sTempType == "T")
                    {
                        dQiangT += dGCL;
                    }
                    else if (sTempType == "Z")
                    {
                        dQiangZ += dGCL;
                    }
                    else if (sTempType == "反Z")
                    {
                        dQiangFZ += dGCL;
                    }
                    else
                    {
                        // Types outside the five keys are counted as "一".
                        dQiangY += dGCL;
                        sTempType = "一";
                    }

                    if (!m_dicTypeToGCLQiang[sTempType].ContainsKey(iFloor))
                    {
                        m_dicTypeToGCLQiang[sTempType].Add(iFloor, 0.0);
                    }
                    m_dicTypeToGCLQiang[sTempType][iFloor] += dGCL;

                    dQiang += dGCL;
                    dQiangMBL += dMBL;
                }
                else if (sHcdmclass == m_strTypeCodeLouti)
                {

                    string sTempType = item.sType;
                    if (!m_dicTypeToGCLLouti[sTempType].ContainsKey(iFloor))
                    {
                        m_dicTypeToGCLLouti[sTempType].Add(iFloor, 0.0);
                    }
                    m_dicTypeToGCLLouti[sTempType][iFloor] += dGCL;

                    dLouti += dGCL;
                    dLoutiMBL += dMBL;
                }
                else if (sHcdmclass == m_strTypeCodeZhuang)
                {

                    string sTempType = item.sType;
                    if (!m_dicTypeToGCLZhuang[sTempType].ContainsKey(iFloor))
                    {
                        m_dicTypeToGCLZhuang[sTempType].Add(iFloor, 0.0);
                    }
                    m_dicTypeToGCLZhuang[sTempType][iFloor] += dGCL;

                    dZhuang += dGCL;
                    dZhuangMBL += dMBL;
                }
            }


            //主线程显示表格
            this.Dispatcher.Invoke(new Action(() => {
                string sFloorNumber = m_sFloor;

                // Totals are shown with three decimals. The dMBL totals appear only in these
                // boxes; the tables hold volumes only.
                tbZhuCount.Text = dZhu.ToString("f3");
                tbBanCount.Text = dBan.ToString("f3");
                tbQiangAllCount.Text = dQiang.ToString("f3");
                tbLiangAllCount.Text = dLiang.ToString("f3");
                tbZhuangAllCount.Text = dZhuang.ToString("f3");
                tbLoutiAllCount.Text = dLouti.ToString("f3");

                tbZhuMBLCount.Text = dZhuMBL.ToString("f3");
                tbLiangMBLAllCount.Text = dLiangMBL.ToString("f3");
                tbBanMBLCount.Text = dBanMBL.ToString("f3");
                tbQiangMBLAllCount.Text = dQiangMBL.ToString("f3");
                tbLoutiMBLAllCount.Text = dLoutiMBL.ToString("f3");
                tbZhuangMBLAllCount.Text = dZhuangMBL.ToString("f3");

                // Each call rebuilds one grid from the group dictionary filled above. The calls
                // run inside the Invoke because they touch controls.
                ShowZhuTable();
                ShowLiangTable();
                ShowBanTable();
                ShowQiangTable();
                ShowLoutiTable();
                ShowZhuangTable();
            }));
        }

        /// <summary>
        /// The six Show*Table methods differ only in which grid, row collection and group
        /// dictionary they pass to ShowTableData.
        /// </summary>
        private void ShowZhuTable()
        {
            ShowTableData(ref dataGridZhu, ref m_itemsZhu, ref m_dicTypeToGCLZhu);
        }

        private void ShowLiangTable()
        {
            ShowTableData(ref dataGridLiang, ref m_itemsLiang, ref m_dicTypeToGCLLiang);
        }

        private void ShowBanTable()
        {
            ShowTableData(ref dataGridBan, ref m_itemsBan, ref m_dicTypeToGCLBan);
        }

        private void ShowQiangTable()
        {
            ShowTableData(ref dataGridQiang, ref m_itemsQiang, ref m_dicTypeToGCLQiang);
        }

        private void ShowLoutiTable()
        {
            ShowTableData(ref dataGridLouti, ref m_itemsLouti, ref m_dicTypeToGCLLouti);
        }

        private void ShowZhuangTable()
        {
            ShowTableData(ref dataGridZhuang, ref m_itemsZhuang, ref m_dicTypeToGCLZhuang);
        }


        /// <summary>
        /// Rebuilds one grid. It adds one row per type key in the dictionary's order, a final
        /// "总工程量" row, a "类型" column, and then one column per floor in m_setFloor. Each cell holds
        /// the three-decimal volume for that type and floor, or 0.000 when there is none. The total
        /// row sums the rows above it, so KL 1.200 and L 0.500 on floor 3 give 1.700. Rows are
        /// ExpandoObjects so that floor members can be added by name and bound by the columns.
        /// </summary>
        private void ShowTableData(ref DataGrid dataGrid, ref ObservableCollection<ExpandoObject> itemsData, ref Dictionary<string, SortedDictionary<int, double>> dicTypeToGCL)
        {
            //清除表格
            itemsData.Clear();
            dataGrid.Columns.Clear();

            //填充构件类型
            foreach (var item in dicTypeToGCL)
            {
                dynamic eo = new ExpandoObject();
                eo.TypeData = item.Key;

                itemsData.Add(eo);
            }

            //添加小计
            dynamic eoAll = new ExpandoObject();
            string sAll = "总工程量";
            eoAll.TypeData = sAll;
            itemsData.Add(eoAll);

            dataGrid.Columns.Add(new DataGridTextColumn()
            {
                Header = "类型",
                Binding = new Binding("TypeData")
            });

            dataGrid.ItemsSource = itemsData;

            //添加楼层表格
            foreach (var layerNumber in m_setFloor)
            {
                // Only the Zhuang dictionary holds m_sZhuangType as a key, so this limits that
                // grid to floors 0 and below while the other grids show every floor.
                if (dicTypeToGCL.ContainsKey(m_sZhuangType) && layerNumber > 0)//对于桩基础只显示负层或者零层工程量
                {
                    continue;
                }


                // Floor -2 gives the member "FloorNum-2" and floor 3 gives "FloorNum3". The column
                // added below binds to the same name.
                string sTempLayerKey = "FloorNum" + layerNumber;

                //根据算出来的楼层进行构件分类依次添加
                double dAll = 0;
                // Rows are visited in insertion order, so the total row, which was added last,
                // sees dAll only after every type row on this floor has been added to it.
                foreach (IDictionary<string, object> obj in itemsData)
                {
                    if (obj.Count > 0)
                    {
                        //获取子元素
                        string sTempType = obj.First().Value.ToString();

                        double dGJGCLValue = 0.0;

                        if (dicTypeToGCL.ContainsKey(sTempType) && dicTypeToGCL[sTempType].ContainsKey(layerNumber))
                        {
                            dGJGCLValue = dicTypeToGCL[sTempType][layerNumber];
                            obj.Add(sTempLayerKey, dGJGCLValue.ToString("f3"));
                        }
                        else if (sTempType == sAll)
                        {
                            obj.Add(sTempLayerKey, dAll.ToString("f3"));
                        }
                        else//当处理的构件类型不存在的时候填0
                        {
                            obj.Add(sTempLayerKey, dGJGCLValue.ToString("f3"));
                        }

                        // For the total row dGJGCLValue stays 0, so that row does not change dAll.
                        dAll += dGJGCLValue;
                    }
                }

                dataGrid.Columns.Add(new DataGridTextColumn()
                {
                    Header = "楼层" + layerNumber,
                    Binding = new Binding(sTempLayerKey)
                });
            }
        }

        /// <summary>
        /// Parses one file name and reads its workbook into a StruEachGCL. The name must have at
        /// least four '-' parts: part 0 is the class code and part 1 is the floor. It returns false
        /// after a message box when the name is too short or when reading throws. An unknown class
        /// code still adds a record, with volume 0.
        /// </summary>
        private bool CountEachGCL(string sName, string sPath)
        {
            //首先做名称分离
            string[] hcdmclasses = sName.Split('-');
            //名称正确性差错
            if (hcdmclasses.Count() < 4)
            {
                System.Windows.Forms.MessageBox.Show("发生错误！" + sPath, "错误");
                return false;
            }

            //分离楼层信息
            StruEachGCL seg = new StruEachGCL();
            seg.sHcdmclassNumber = sName;
            seg.sHcdmclass = hcdmclasses[0];
            seg.sFloor = hcdmclasses[1];

            seg.iFloor = GetFloorNum(hcdmclasses[1]);

            // Keeps only the floor text of the last file parsed.
            m_sFloor = seg.sFloor;

            // Added before the workbook is read, so a floor still gets a column when its only file
            // fails below.
            m_setFloor.Add(seg.iFloor);

            //计算工程量//文件全名

            string sType = "";
            double dMBL = 0.0;
            // A sheet that cannot be read is reported and skipped like a badly named file.
            try
            {
                seg.dGCL = CountGJGCL(seg.sHcdmclass, sPath, ref sType, ref dMBL);//输入类型名称  //计算工程量
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("发生错误！" + sPath + " " + ex.Message, "错误");
                return false;
            }
            seg.dMBL = dMBL;
            seg.sType = sType;
            seg.sFullPath = sPath;

            //添加至链表
            m_listStruEachGCL.Add(seg);

            return true;
        }

        /// <summary>
        /// Converts floor text to a number. Every "B" is removed and the rest is negated, so "B2"
        /// gives -2 while "12" gives 12. Text that does not parse gives 0, and "B" alone gives 0 as
        /// well.
        /// </summary>
        private int GetFloorNum(string sFloorNum)
        {
            string sFloor = sFloorNum;
            if (sFloor.Contains("B"))
            {
                sFloor = sFloor.Replace("B", "");
                return StrToInt(sFloor) * -1;
            }
            return StrToInt(sFloor);
        }

        /// <summary>
        /// Picks the reader by class code. For the fixed-type groups sType is set here; the other
        /// readers set it themselves. An unknown code sets "未知类型" and returns 0 without opening the
        /// file, leaving dMBL at the 0 passed in.
        /// </summary>
        private double CountGJGCL(string sHcdmclass, string sPath, ref string sType, ref double dMBL)
        {

            double dValue = 0;
            if (sHcdmclass == m_strTypeCodeZhu)
            {
                sType = m_sZhuType;
                return CountZhu(sPath, ref dMBL);
            }
            else if (sHcdmclass == m_strTypeCodeLiang)
            {
                return CountLiang(sPath, ref sType, ref dMBL);
            }
            else if (sHcdmclass == GlobalTools.m_strTypeCodeLiangSpecial)
            {
                return CountLiangSpecial(sPath, ref sType, ref dMBL);
            }
            else if (sHcdmclass == m_strTypeCodeBan)
            {
                sType = m_sBanType;
                return CountBan(sPath, ref dMBL);
            }
            else if (sHcdmclass == GlobalTools.m_strTypeCodeBanSpecial)
            {
                sType = m_sBanType;
                return CountBanSpecial(sPath, ref dMBL);
            }
            else if (sHcdmclass == m_strTypeCodeQiang)
            {
                return CountQiang(sPath, ref sType, ref dMBL);
            }
            else if (sHcdmclass == GlobalTools.m_strTypeCodeQiangSpecial)
            {
                return CountQiangSpecial(sPath, ref sType, ref dMBL);
            }
            else if (sHcdmclass == m_strTypeCodeLouti)
            {
                sType = m_sLoutiType;
                return CountLouti(sPath, ref dMBL);
            }
            else if (sHcdmclass == m_strTypeCodeZhuang)
            {
                sType = m_sZhuangType;
                return CountZhuang(sPath, ref dMBL);
            }
            else
            {
                sType = "未知类型";
            }

            return dValue;
        }

        private double CountZhu(string sPath, ref double dMBL)
        {
            // Any path containing ".xlsx" is read with XSSFWorkbook and every other path with
            // HSSFWorkbook. A file that is not a workbook makes the constructor throw, which
            // CountEachGCL reports. The same loading code is repeated in every Count* reader.
            bool bIsOldVersion = true;//发现是2003版本则切换接口
            if (sPath.Contains(".xlsx"))
            {
                bIsOldVersion = false;
            }
            ISheet sheet = null;
            // The sheet is used after the stream is closed, so this depends on the workbook having
            // loaded its content when it was constructed.
            using (FileStream fs = File.Open(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (bIsOldVersion)//2003
                {
                    HSSFWorkbook workbook = new HSSFWorkbook(fs);
                    int sheetIndex = workbook.ActiveSheetIndex;
                    sheet = workbook.GetSheetAt(sheetIndex);
                }
                else//2007
                {
                    XSSFWorkbook workbook = new XSSFWorkbook(fs);
                    int sheetIndex = workbook.ActiveSheetIndex;
                    sheet = workbook.GetSheetAt(sheetIndex);
                }
                fs.Close();
            }

            //读取长宽高
            double dL = CellToDouble(sheet.GetRow(33).GetCell(7)) / 1000;
            double dW = CellToDouble(sheet.GetRow(34).GetCell(7)) / 1000;
            double dH = CellToDouble(sheet.GetRow(35).GetCell(7)) / 1000;

            // Cells of 400, 500 and 3000 give a volume of 0.4 × 0.5 × 3 = 0.6 and a dMBL of (0.4 +
            // 0.5) × 2 × 3 = 5.4.
            dMBL = ((dL + dW) * 2) * dH;

            return dL * dW * dH;
        }

        /// <summary>
        /// Reads a type text from column H of row 8 and three lengths, and takes the section length
        /// as the difference of two cells. The values stay unscaled until the end, where dMBL is
        /// divided by 10⁶ and the volume by 10⁹. When the text has no '-', a message is shown and 0
        /// is returned with sType and dMBL left as passed in.
        /// </summary>
        private double CountLiang(string sPath, ref string sType, ref double dMBL)
        {
            bool bIsOldVersion = true;//发现是2003版本则切换接口
            if (sPath.Contains(".xlsx"))
            {
                bIsOldVersion = false;
            }
            ISheet sheet = null;
            using (FileStream fs = File.Open(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (bIsOldVersion)//2003
                {
                    HSSFWorkbook workbook = new HSSFWorkbook(fs);
                    int sheetIndex = workbook.ActiveSheetIndex;
                    sheet = workbook.GetSheetAt(sheetIndex);
                }
                else//2007
                {
                    XSSFWorkbook workbook = new XSSFWorkbook(fs);
                    int sheetIndex = workbook.ActiveSheetIndex;
                    sheet = workbook.GetSheetAt(sheetIndex);
                }
                fs.Close();
            }

            //读取比较工程量：
            string sDirType = sheet.GetRow(7).GetCell(7).StringCellValue;
            string[] sPrefix = sDirType.Split('-');
            if (sPrefix.Count() < 2)
            {
                System.Windows.Forms.MessageBox.Show("发生错误！" + sPath, "错误");
                return 0;
            }

            double dBlockSectionLength = 0;//分块段长度

            double dBlockLength = CellToDouble(sheet.GetRow(32).GetCell(7));
            double dBlockGaoDu = CellToDouble(sheet.GetRow(33).GetCell(7));
            // A prefix of "X" or "x" takes the section length from rows 30 and 26 (indices 29 and
            // 25); any other prefix uses rows 31 and 27.
            if (sPrefix[0] == "X" || sPrefix[0] == "x")//x-e.g科目楼项目地下室底板,方便编写不同构件的代码
            {
                dBlockSectionLength = CellToDouble(sheet.GetRow(29).GetCell(7)) - CellToDouble(sheet.GetRow(25).GetCell(7));
            }
            else
            {
                dBlockSectionLength = CellToDouble(sheet.GetRow(30).GetCell(7)) - CellToDouble(sheet.GetRow(26).GetCell(7));
            }
            // Drops the first two characters, so "A-KL12" leaves "KL12" and "X-" leaves "".
            string sLiangCode = sDirType.Substring(2);


            //提取类型
            int iLen = sLiangCode.Count();
            int iIndex = iLen - 1;
            for (int i = 0; i < iLen; i++)
            {
                iIndex = iLen - 1 - i;
                if (sLiangCode[iIndex] >= '0' && sLiangCode[iIndex] <= '9')
                {
                    //to do nothing for
                }
                else
                {
                    //if meet not number char jump out
                    break;
                }
            }
            sType = sLiangCode.Substring(0, iIndex + 1);

            //计算支模板面积，仅仅针对加腋而言，算出来的结果了加腋尖端的模板面积没有算进来可以忽略
            string[] hcdmclasses = Path.GetFileNameWithoutExtension(sPath).Split('-');
            if (hcdmclasses.Count() >= 4)
            {
                int iChengdiFloor = GetFloorNum(hcdmclasses[1]);
                double dBanH = 0;
                if (m_mapBanHeight.ContainsKey(iChengdiFloor))
                {
                    dBanH = m_mapBanHeight[iChengdiFloor];
                }
                // A floor missing from the map subtracts 0. With a section of 6000, a row-34 cell
                // of 600 and a row-33 cell of 300 on floor 3 (map value 120), dMBL is (6000 × 480
                // × 2 + 6000 × 300) / 10⁶ = 7.56, and the volume below is 6 × 0.3 × 0.6 = 1.08.
                dMBL = ((Math.Abs(dBlockSectionLength * (dBlockGaoDu - dBanH))) * 2 + Math.Abs(dBlockSectionLength * dBlockLength)) / 1000 / 1000;
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("计算梁模板梁发生错误！" + sPath, "错误");
            }

            //返回体积
            return Math.Abs(dBlockSectionLength / 1000 * dBlockLength / 1000 * dBlockGaoDu / 1000);
        }

        /// <summary>
        /// Loads the workbook and checks the row-8 text for a '-' as CountLiang does, but always
        /// sets sType to "L". The volume comes from a polygon: row 30 (index 29) lists points as
        /// "(x,y)" separated by ';', the polygon's area times the row-34 value gives the volume,
        /// and the area alone gives dMBL.
        /// </summary>
        private double CountLiangSpecial(string sPath, ref string sType, ref double dMBL)
        {
            bool bIsOldVersion = true;//发现是2003版本则切换接口
            if (sPath.Contains(".xlsx"))
            {
                bIsOldVersion = false;
            }
            ISheet sheet = null;
            using (FileStream fs = File.Open(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (bIsOldVersion)//2003
                {
                    HSSFWorkbook workbook = new HSSFWorkbook(fs);
                    int sheetIndex = workbook.ActiveSheetIndex;
                    sheet = workbook.GetSheetAt(sheetIndex);
                }
                else//2007
                {
                    XSSFWorkbook workbook = new XSSFWorkbook(fs);
                    int sheetIndex = workbook.ActiveSheetIndex;
                    sheet = workbook.GetSheetAt(sheetIndex);
                }
                fs.Close();
            }

            string[] sPrefix = sheet.GetRow(7).GetCell(7).StringCellValue.Split('-');
            if (sPrefix.Count() < 2)
            {
                System.Windows.Forms.MessageBox.Show("发生错误！" + sPath, "错误");
                return 0;
            }

            //直接用长宽面积算出来即可
            string sArea = CellToString(sheet.GetRow(29).GetCell(7));
            double dBlockGaoDu = CellToDouble(sheet.GetRow(33).GetCell(7));
            sType = "L";//后续可能有变化


            // Each ';' part loses its parentheses and must split into exactly two numbers; other
            // parts are skipped. Coordinates go through StrToInt, so a decimal or otherwise
            // unparsable coordinate becomes 0.
            string[] sAreas = sArea.Split(';');
            List<CDMPt3D> cdmPt3Ds = new List<CDMPt3D>();
            foreach (var sPt in sAreas)
            {
                if (sPt == "")
                {
                    continue;
                }

                string[] sCoord = sPt.Replace("(", "").Replace(")", "").Split(',');//示例：(0,111900),(148765,111900),(148765,0),(-9265,0),(-9265,111700),(0,111700)
                if (sCoord.Count() == 2)
                {
                    int iData1 = StrToInt(sCoord[0]);
                    int iData2 = StrToInt(sCoord[1]);

                    CDMPt3D pttemp = new CDMPt3D(iData1, iData2, 0);//For 一次性
                    cdmPt3Ds.Add(pttemp);
                }
            }

            //计算面积
            double dTotalMianJi = 0;

            int iAreaCount = cdmPt3Ds.Count();
            // Shoelace sum over every edge; iArea % iAreaCount closes the polygon by pairing the
            // last point with the first. For (0,0);(1000,0);(1000,1000);(0,1000) the sum is
            // -2,000,000, so the area is 1,000,000, which is 1 after dividing by 1000 twice. A
            // height cell of 200 then gives a volume of 0.2. With no points the area stays 0.
            for (int iArea = 1; iArea <= iAreaCount; iArea++)
            {
                double x1 = cdmPt3Ds[iArea % iAreaCount].m_dX;
                double y1 = cdmPt3Ds[iArea % iAreaCount].m_dY;
                double x0 = cdmPt3Ds[iArea - 1].m_dX;
                double y0 = cdmPt3Ds[iArea - 1].m_dY;

                dTotalMianJi += (x1 * y0) - (y1 * x0);//顺时针或逆时针计算不影响结果
            }
            dTotalMianJi = Math.Abs(dTotalMianJi) / 2;
            dMBL = dTotalMianJi / 1000 / 1000;
            return (dTotalMianJi / 1000 / 1000) * dBlockGaoDu / 1000;
        }

        /// <summary>
        /// Returns the text of a cell. Numbers are converted with double.ToString in the current
        /// culture. A formula gives its numeric result; if that read throws, the string result is
        /// used when the cached type is String, and "" otherwise. Blank, boolean and error cells
        /// give "". A null cell throws.
        /// </summary>
        private string CellToString(ICell cell)
        {
            string data = "";
            switch (cell.CellType)
            {
                case CellType.Numeric:
                    data = cell.NumericCellValue.ToString();
                    break;
                case CellType.String:
                    data = cell.StringCellValue;
                    break;
                case CellType.Formula:
                    try
                    {
                        data = cell.NumericCellValue.ToString();
                    }
                    catch (Exception)
                    {
                        data = cell.CachedFormulaResultType == CellType.String ? cell.StringCellValue : "";
                    }
                    break;
                default:
                    break;
            }
            return data;
        }

        /// <summary>
        /// Handles the same cases as CellToString but returns a number. Text goes through
        /// StrToDouble, so unparsable text, blanks, booleans and error cells all give 0.
        /// </summary>
        private double CellToDouble(ICell cell)
        {
            double data = 0.0;
            switch (cell.CellType)
            {
                case CellType.Numeric:
                    data = cell.NumericCellValue;
                    break;
                case CellType.String:
                    data = StrToDouble(cell.StringCellValue);
                    break;
                case CellType.Formula:
                    try
                    {
                        data = cell.NumericCellValue;
                    }
                    catch (Exception)
                    {
                        data = cell.CachedFormulaResultType == CellType.String ? StrToDouble(cell.StringCellValue) : 0;
                    }
                    break;
                default:
                    break;
            }
            return data;
        }

        /// <summary>
        /// double.TryParse uses the current culture, and failure gives 0.
        /// </summary>
        private double StrToDouble(string strData)
        {
            double dData = 0.0;
            if (!double.TryParse(strData, out dData))
            {
                dData = 0;
            }
            return dData;
        }

        /// <summary>
        /// Failure gives 0, so "B", "12.5" and "" all become 0.
        /// </summary>
        private int StrToInt(string strData)
        {
            int iData = 0;
            if (!int.TryParse(strData, out iData))
            {
                iData = 0;
            }
            return iData;
        }

        /// <summary>
        /// Reads sheet 0 rather than the active sheet. The footprint is the rectangle between the
        /// min and max X and Y cells, and dMBL is its area after dividing by 1000 twice. The volume
        /// multiplies that area by the max Z cell over 1000, not by a Z difference. X from 0 to
        /// 6000, Y from 0 to 4000 and max Z 120 give dMBL 24 and volume 2.88. Abs makes the order
        /// of min and max irrelevant.
        /// </summary>
        private double CountBan(string sPath, ref double dMBL)
        {
            bool bIsOldVersion = true;//发现是2003版本则切换接口
            if (sPath.Contains(".xlsx"))
            {
                bIsOldVersion = false;
            }
            ISheet sheet = null;
            using (FileStream fs = File.Open(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (bIsOldVersion)//2003
                {
                    HSSFWorkbook workbook = new HSSFWorkbook(fs);
                    int sheetIndex = 0;
                    sheet = workbook.GetSheetAt(sheetIndex);
                }
                else//2007
                {
                    XSSFWorkbook workbook = new XSSFWorkbook(fs);
                    int sheetIndex = 0;
                    sheet = workbook.GetSheetAt(sheetIndex);
                }
                fs.Close();
            }
            //计算矩形板工程量单独写，和矩形柱的工程量计算思路忽略坐标直接选择
            //在ECC里面进行的标尺定位思路有些差错
            double dMinX = CellToDouble(sheet.GetRow(28).GetCell(7));
            double dMinY = CellToDouble(sheet.GetRow(29).GetCell(7));
            double dMinZ = CellToDouble(sheet.GetRow(30).GetCell(7));//没有用到
            double dMaxX = CellToDouble(sheet.GetRow(32).GetCell(7));
            double dMaxY = CellToDouble(sheet.GetRow(33).GetCell(7));
            double dMaxZ = CellToDouble(sheet.GetRow(34).GetCell(7));

            //算出的面积=2次算标尺定位导致的误差，暂时忽略...；
            dMBL = Math.Abs((dMaxX - dMinX) / 1000 * (dMaxY - dMinY) / 1000);

            return Math.Abs((dMaxX - dMinX) / 1000 * (dMaxY - dMinY) / 1000 * dMaxZ / 1000);
        }

        /// <summary>
        /// Reads sheet 0. The polygon text is in row 33 (index 32) and the height in row 35 (index
        /// 34); area, dMBL and volume follow CountLiangSpecial. The Z given to each point uses the
        /// min Z cell and the height, but the area uses only X and Y. Abs keeps the volume
        /// non-negative even for a negative height cell.
        /// </summary>
        private double CountBanSpecial(string sPath, ref double dMBL)
        {
            bool bIsOldVersion = true;//发现是2003版本则切换接口
            if (sPath.Contains(".xlsx"))
            {
                bIsOldVersion = false;
            }
            ISheet sheet = null;
            using (FileStream fs = File.Open(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (bIsOldVersion)//2003
                {
                    HSSFWorkbook workbook = new HSSFWorkbook(fs);
                    int sheetIndex = 0;
                    sheet = workbook.GetSheetAt(sheetIndex);
                }
                else//2007
                {
                    XSSFWorkbook workbook = new XSSFWorkbook(fs);
                    int sheetIndex = 0;
                    sheet = workbook.GetSheetAt(sheetIndex);
                }
                fs.Close();
            }
            //计算不表准板工程量单独写，和矩形柱的工程量计算思路忽略坐标直接选择
            //在ECC里面进行的标尺定位思路有些差错
            double dMinX = CellToDouble(sheet.GetRow(28).GetCell(7));
            double dMinY = CellToDouble(sheet.GetRow(29).GetCell(7));
            double dMinZ = CellToDouble(sheet.GetRow(30).GetCell(7));
            string sArea = CellToString(sheet.GetRow(32).GetCell(7));
            double dBlockGaoDu = CellToDouble(sheet.GetRow(34).GetCell(7));

            string[] sAreas = sArea.Split(';');
            List<CDMPt3D> cdmPt3Ds = new List<CDMPt3D>();
            foreach (var sPt in sAreas)
            {
                if (sPt == "")
                {
                    continue;
                }

                string[] sCoord = sPt.Replace("(", "").Replace(")", "").Split(',');//示例：(0,111900),(148765,111900),(148765,0),(-9265,0),(-9265,111700),(0,111700)
                if (sCoord.Count() == 2)
                {
                    int iData1 = StrToInt(sCoord[0]);
                    int iData2 = StrToInt(sCoord[1]);

                    CDMPt3D pttemp = new CDMPt3D(iData1, iData2, dMinZ - dBlockGaoDu);//For 一次性
                    cdmPt3Ds.Add(pttemp);
                }
            }

            //计算面积
            double dTotalMianJi = 0;

            int iAreaCount = cdmPt3Ds.Count();
            for (int iArea = 1; iArea <= iAreaCount; iArea++)
            {
                double x1 = cdmPt3Ds[iArea % iAreaCount].m_dX;
                double y1 = cdmPt3Ds[iArea % iAreaCount].m_dY;
                double x0 = cdmPt3Ds[iArea - 1].m_dX;
                double y0 = cdmPt3Ds[iArea - 1].m_dY;

                dTotalMianJi += (x1 * y0) - (y1 * x0);//顺时针或逆时针计算不影响结果
            }
            dTotalMianJi = Math.Abs(dTotalMianJi) / 2;//因为减去坐标0.0点。面积叉积公式的准确性发挥了关键性作用!
            dMBL = dTotalMianJi / 1000 / 1000;
            return Math.Abs((dTotalMianJi / 1000 / 1000) * dBlockGaoDu / 1000);
        }

        /// <summary>
        /// Reads a type code from row 30 (index 29): the text before the first '-' is parsed as an
        /// integer. Codes 1 to 5 map to "一", "L", "T", "Z" and "反Z", and anything else, including 0
        /// from unparsable text, maps to "一". Cells from rows 31 to 41, each divided by 1000, then
        /// enter the volume formula chosen by that code. dMBL uses three of those cells and the
        /// floor map value.
        /// </summary>
        private double CountQiang(string sPath, ref string sType, ref double dMBL)
        {
            bool bIsOldVersion = true;//发现是2003版本则切换接口
            if (sPath.Contains(".xlsx"))
            {
                bIsOldVersion = false;
            }
            ISheet sheet = null;
            using (FileStream fs = File.Open(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (bIsOldVersion)//2003
                {
                    HSSFWorkbook workbook = new HSSFWorkbook(fs);
                    int sheetIndex = workbook.ActiveSheetIndex;
                    sheet = workbook.GetSheetAt(sheetIndex);
                }
                else//2007
                {
                    XSSFWorkbook workbook = new XSSFWorkbook(fs);
                    int sheetIndex = workbook.ActiveSheetIndex;
                    sheet = workbook.GetSheetAt(sheetIndex);
                }
                fs.Close();
            }

            //读取比较工程量： A+ B - T*挖1填0-L*挖2填0  + T*上不同 + L*胖瘦不同

            string sQiangType = CellToString(sheet.GetRow(29).GetCell(7));
            string[] sPrefix = sQiangType.Split('-');
            if (sPrefix.Count() < 1)
            {
                System.Windows.Forms.MessageBox.Show("发生错误！" + sPath + "\nType:" + sQiangType, "错误");
                return 0;
            }

            string sBlockSecondType = sPrefix[0];
            int iType = StrToInt(sBlockSecondType);

            if (iType == 1)
            {
                sType = "一";
            }
            else if (iType == 2)
            {
                sType = "L";
            }
            else if (iType == 3)
            {
                sType = "T";
            }
            else if (iType == 4)
            {
                sType = "Z";
            }
            else if (iType == 5)
            {
                sType = "反Z";
            }
            else
            {
                sType = "一";//为什么会写第一呢
            }

            //一字墙
            double dA1Value = CellToDouble(sheet.GetRow(30).GetCell(7)) / 1000;
            double dA2Value = CellToDouble(sheet.GetRow(31).GetCell(7)) / 1000;
            double dA3Value = CellToDouble(sheet.GetRow(33).GetCell(7)) / 1000;
            double dA4Value = CellToDouble(sheet.GetRow(34).GetCell(7)) / 1000;
            double dA5Value = CellToDouble(sheet.GetRow(35).GetCell(7)) / 1000;
            double dA6Value = CellToDouble(sheet.GetRow(38).GetCell(7)) / 1000;
            double dA7Value = CellToDouble(sheet.GetRow(39).GetCell(7)) / 1000;
            double dA8Value = CellToDouble(sheet.GetRow(40).GetCell(7)) / 1000;

            double dCountVolume = 0;

            // Codes 1, 2 and anything outside 1 to 5 share the first formula, and codes 4 and 5
            // share the last one. With A1 2, A2 0.1, A3 3, A4 0.2 and A5 0.2 the first formula
            // gives ((2 + 0.1) × 0.2 + (0.1 − 0.1) × 0.2) × 3 = 1.26.
            if (iType <= 2 || (iType > 5))
            {
                dCountVolume = ((dA1Value + 0.5 * dA5Value) * dA4Value + (dA2Value - 0.5 * dA4Value) * dA5Value) * dA3Value;
            }
            else if (iType == 3)
            {
                dCountVolume = ((dA1Value * 2) * dA4Value + (dA2Value - 0.5 * dA4Value) * dA5Value) * dA3Value;
            }
            else if (iType == 4)
            {
                dCountVolume = ((dA1Value + 0.5 * dA5Value) * dA4Value + (dA2Value - 0.5 * dA4Value - 0.5 * dA7Value) * dA5Value + (dA8Value + 0.5 * dA5Value) * dA7Value) * dA3Value;
            }
            else if (iType == 5)
            {
                dCountVolume = ((dA1Value + 0.5 * dA5Value) * dA4Value + (dA2Value - 0.5 * dA4Value - 0.5 * dA7Value) * dA5Value + (dA8Value + 0.5 * dA5Value) * dA7Value) * dA3Value;
            }

            //计算模板面积
            string[] hcdmclasses = Path.GetFileNameWithoutExtension(sPath).Split('-');
            double dChengdiH = 0.0;//承台高度
            if (hcdmclasses.Count() >= 4)
            {
                int iChengdiFloor = GetFloorNum(hcdmclasses[1]);
                if (m_mapBanHeight.ContainsKey(iChengdiFloor))
                {
                    dChengdiH = m_mapBanHeight[iChengdiFloor];
                }
            }
            // The map value is divided by 1000 to match the converted cells. With the values above
            // on floor 3 (map value 120), dMBL is (2 + 0.2) × 2 × (3 − 0.12) = 12.672.
            dMBL = (dA1Value + dA4Value) * 2 * (dA3Value - dChengdiH / 1000);

            return dCountVolume;
        }

        /// <summary>
        /// Uses the same type code as CountQiang. The volume is the area of the polygon in row 31
        /// (index 30) times the row-33 height, computed as in CountLiangSpecial, and dMBL uses the
        /// polygon's perimeter.
        /// </summary>
        private double CountQiangSpecial(string sPath, ref string sType, ref double dMBL)
        {
            bool bIsOldVersion = true;//发现是2003版本则切换接口
            if (sPath.Contains(".xlsx"))
            {
                bIsOldVersion = false;
            }
            ISheet sheet = null;
            using (FileStream fs = File.Open(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (bIsOldVersion)//2003
                {
                    HSSFWorkbook workbook = new HSSFWorkbook(fs);
                    int sheetIndex = workbook.ActiveSheetIndex;
                    sheet = workbook.GetSheetAt(sheetIndex);
                }
                else//2007
                {
                    XSSFWorkbook workbook = new XSSFWorkbook(fs);
                    int sheetIndex = workbook.ActiveSheetIndex;
                    sheet = workbook.GetSheetAt(sheetIndex);
                }
                fs.Close();
            }

            //读取比较工程量： A+ B - T*挖1填0-L*挖2填0  + T*上不同 + L*胖瘦不同

            string sQiangType = CellToString(sheet.GetRow(29).GetCell(7));
            string[] sPrefix = sQiangType.Split('-');
            if (sPrefix.Count() < 1)
            {
                System.Windows.Forms.MessageBox.Show("发生错误！" + sPath + "\nType:" + sQiangType, "错误");
                return 0;
            }

            string sBlockSecondType = sPrefix[0];
            int iType = StrToInt(sBlockSecondType);

            if (iType == 1)
            {
                sType = "一";
            }
            else if (iType == 2)
            {
                sType = "L";
            }
            else if (iType == 3)
            {
                sType = "T";
            }
            else if (iType == 4)
            {
                sType = "Z";
            }
            else if (iType == 5)
            {
                sType = "反Z";
            }
            else
            {
                sType = "一";//为什么会写第一呢
            }

            double dCountVolume = 0;
            //直接用长宽面积算出来即可

            string sArea = CellToString(sheet.GetRow(30).GetCell(7));

            double dBlockGaoDu = CellToDouble(sheet.GetRow(32).GetCell(7));

            string[] sAreas = sArea.Split(';');
            List<CDMPt3D> cdmPt3Ds = new List<CDMPt3D>();
            foreach (var sPt in sAreas)
            {
                if (sPt == "")
                {
                    continue;
                }

                string[] sCoord = sPt.Replace("(", "").Replace(")", "").Split(',');//示例：(0,111900),(148765,111900),(148765,0),(-9265,0),(-9265,111700),(0,111700)
                if (sCoord.Count() == 2)
                {
                    int iData1 = StrToInt(sCoord[0]);
                    int iData2 = StrToInt(sCoord[1]);

                    CDMPt3D pttemp = new CDMPt3D(iData1, iData2, 0);//For 一次性
                    cdmPt3Ds.Add(pttemp);
                }
            }

            //计算面积
            double dTotalMianJi = 0;
            double dTotalChangdu = 0;

            int iAreaCount = cdmPt3Ds.Count();
            for (int iArea = 1; iArea <= iAreaCount; iArea++)
            {
                double x1 = cdmPt3Ds[iArea % iAreaCount].m_dX;
                double y1 = cdmPt3Ds[iArea % iAreaCount].m_dY;
                double x0 = cdmPt3Ds[iArea - 1].m_dX;
                double y0 = cdmPt3Ds[iArea - 1].m_dY;

                dTotalMianJi += (x1 * y0) - (y1 * x0);//顺时针或逆时针计算不影响结果
                // Edge length by Pythagoras, summed into the perimeter.
                dTotalChangdu += Math.Pow((Math.Pow(x1 - x0, 2) + Math.Pow(y1 - y0, 2)), 0.5);
            }
            dTotalMianJi = Math.Abs(dTotalMianJi) / 2;//因为减去坐标0.0点。面积叉积公式的准确性发挥了关键性作用!
            dCountVolume = (dTotalMianJi / 1000 / 1000) * dBlockGaoDu / 1000;

            //计算支模板面积
            double dChengdiH = 0.0;//承台高度
            string[] hcdmclasses = Path.GetFileNameWithoutExtension(sPath).Split('-');
            if (hcdmclasses.Count() >= 4)
            {
                int iChengdiFloor = GetFloorNum(hcdmclasses[1]);
                if (m_mapBanHeight.ContainsKey(iChengdiFloor))
                {
                    dChengdiH = m_mapBanHeight[iChengdiFloor];
                }
            }
            // Perimeter times (height − map value), both unscaled, then divided by 1000 twice. A
            // 1000 × 1000 square (perimeter 4000) with height 3000 on floor 3 (map value 120)
            // gives 4000 × 2880 / 10⁶ = 11.52, and its volume is 1 × 3 = 3.
            dMBL = (dTotalChangdu) * (dBlockGaoDu - dChengdiH) / 1000 / 1000;//(长或宽的计算)

            return dCountVolume;
        }

        /// <summary>
        /// Reads cells from rows 33 to 58 (indices 32 to 57) of the active sheet, all unscaled, and
        /// combines them into four volume terms and two dMBL terms. The volume is divided by 1000
        /// three times and dMBL twice. Reads whose result is discarded still need their row and
        /// cell to exist. Row 36 (index 35) is a divisor, so 0 there gives a non-finite double
        /// rather than an exception.
        /// </summary>
        private double CountLouti(string sPath, ref double dMBL)
        {
            bool bIsOldVersion = true;//发现是2003版本则切换接口
            if (sPath.Contains(".xlsx"))
            {
                bIsOldVersion = false;
            }
            ISheet sheet = null;
            using (FileStream fs = File.Open(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (bIsOldVersion)//2003
                {
                    HSSFWorkbook workbook = new HSSFWorkbook(fs);
                    int sheetIndex = workbook.ActiveSheetIndex;
                    sheet = workbook.GetSheetAt(sheetIndex);
                }
                else//2007
                {
                    XSSFWorkbook workbook = new XSSFWorkbook(fs);
                    int sheetIndex = workbook.ActiveSheetIndex;
                    sheet = workbook.GetSheetAt(sheetIndex);
                }
                fs.Close();
            }


            double dA1Value = CellToDouble(sheet.GetRow(32).GetCell(7));
            double dA2Value = CellToDouble(sheet.GetRow(33).GetCell(7));
            double dA3Value = CellToDouble(sheet.GetRow(34).GetCell(7));
            double dA4Value = CellToDouble(sheet.GetRow(35).GetCell(7));
            double dA5Value = CellToDouble(sheet.GetRow(36).GetCell(7));
            CellToDouble(sheet.GetRow(39).GetCell(7));
            double dA7Value = CellToDouble(sheet.GetRow(40).GetCell(7));
            double dA8Value = CellToDouble(sheet.GetRow(41).GetCell(7));
            double dA9Value = CellToDouble(sheet.GetRow(43).GetCell(7));
            double dA10Value = CellToDouble(sheet.GetRow(44).GetCell(7));
            CellToDouble(sheet.GetRow(45).GetCell(7));
            double dA12Value = CellToDouble(sheet.GetRow(47).GetCell(7));
            double dA13Value = CellToDouble(sheet.GetRow(48).GetCell(7));
            CellToDouble(sheet.GetRow(50).GetCell(7));
            CellToDouble(sheet.GetRow(51).GetCell(7));
            double dA16Value = CellToDouble(sheet.GetRow(56).GetCell(7));
            double dA17Value = CellToDouble(sheet.GetRow(57).GetCell(7));

            //斜面面积计算
            double dDeltaSlope = (dA1Value * 2 + 100) * (dA9Value - dA7Value) * dA10Value; // 减去平台降板的部分
            double dSlope = (dA1Value * 2 + 150) * dA7Value * dA8Value + dDeltaSlope;
            //梯梁面积
            double dTard = Math.Pow((Math.Pow(dA2Value, 2) + Math.Pow(dA3Value, 2)), 0.5) * dA1Value * dA5Value;
            //单根梯带面积
            double dSingleTard = dA3Value / dA4Value * dA2Value / dA4Value / 2 * dA1Value * dA4Value;//  直角三角形
            //平台梁面积
            double dLevelBeam = dA12Value * dA13Value * dA3Value + dA16Value * dA17Value * dA3Value;

            double dCountVolume = (dSlope + dTard + dSingleTard + dLevelBeam) / 1000 / 1000 / 1000;

            //计算支模板面积
            double dDeltaSlopeNew = (dA1Value * 2 + 150) * (dA9Value - dA7Value) + (dA1Value * 2 + 150) * (dA8Value * 2 + dA7Value);
            double dTardNew = Math.Pow((Math.Pow(dA2Value, 2) + Math.Pow(dA3Value, 2)), 0.5) * dA1Value + dA3Value / dA4Value * dA2Value / dA4Value / 2 * dA4Value * 2 + dA3Value / dA4Value * dA1Value * dA4Value;
            dMBL = (dDeltaSlopeNew + dTardNew) / 1000 / 1000;

            return dCountVolume;
        }

        /// <summary>
        /// The height from row 34 is used as read, while the diameter and wall from rows 35 and 42
        /// go through MMToM. Volume is height × (D² − π(t/2)²) and dMBL is 4 × D × height. Height
        /// 10, D 400 and t 100 give D 0.4 and t 0.1, so the volume is 10 × (0.16 − 0.00785) ≈
        /// 1.5215 and dMBL is 16.
        /// </summary>
        private double CountZhuang(string sPath, ref double dMBL)
        {
            bool bIsOldVersion = true;//发现是2003版本则切换接口
            if (sPath.Contains(".xlsx"))
            {
                bIsOldVersion = false;
            }
            ISheet sheet = null;
            using (FileStream fs = File.Open(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (bIsOldVersion)//2003
                {
                    HSSFWorkbook workbook = new HSSFWorkbook(fs);
                    int sheetIndex = workbook.ActiveSheetIndex;
                    sheet = workbook.GetSheetAt(sheetIndex);
                }
                else//2007
                {
                    XSSFWorkbook workbook = new XSSFWorkbook(fs);
                    int sheetIndex = workbook.ActiveSheetIndex;
                    sheet = workbook.GetSheetAt(sheetIndex);
                }
                fs.Close();
            }

            //桩高
            double dPileHeight = CellToDouble(sheet.GetRow(33).GetCell(7));
            //直径
            double dPileDi = CellToDouble(sheet.GetRow(34).GetCell(7));
            dPileDi = MMToM(dPileDi);
            //壁厚
            double dPileBih = CellToDouble(sheet.GetRow(41).GetCell(7));
            dPileBih = MMToM(dPileBih);

            //计算体积 dPi = 3.1415926535897932384626
            double dTotalVolume = dPileHeight * (Math.Pow(dPileDi, 2) - Math.PI * (Math.Pow(dPileBih / 2, 2)));  //灌注桩桩体面积公式 = 桩高度*( Pow(直径，2) - Pi * (Pow(壁厚/2,2))  )


            //计算模板面积
            dMBL = 4 * dPileDi * dPileHeight;

            return dTotalVolume;
        }

        /// <summary>
        /// Divides by 1000.
        /// </summary>
        private double MMToM(double dData)
        {
            return dData / 1000;
        }
    }
}
