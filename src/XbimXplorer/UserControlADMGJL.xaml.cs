/*
 * Computes one number per spreadsheet file in a chosen folder, grouped by a code and a floor taken
 * from each file name, and shows the sums in a WPF window. Picking a folder starts a worker thread
 * that walks the folder tree, keys each file by its name without extension, and splits that name
 * on '-' to get the code and the floor. The code selects a reader that pulls fixed cells from one
 * sheet through NPOI and returns one number, and for the Liang and Qiang codes also a subtype.
 * CountGCL then sums the records per subtype and floor into member dictionaries and, through the
 * Dispatcher, fills text boxes and DataGrids; Qiang sheets also feed a grade-by-diameter table
 * that a separate button shows. All shared collections are cleared at the start of each count, and
 * every UI access from the worker goes through Dispatcher.Invoke.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using IE_WPF_WinForms;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System.Dynamic;

namespace XbimXplorer
{
    public partial class UserControlADMGJL : System.Windows.Window
    {
        public struct StructGJDetail
        {
            public string sHcdmclassNumber;
            public string sGJType;
            public string sType;
            public int iFloor;
            public int iDiameter;
            public int iLevel;
        }

        public UserControlADMGJL()
        {
            InitializeComponent();
            this.Loaded += UserControlADMGJL_Loaded;
        }
        void UserControlADMGJL_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Worker that runs CountGJLThread; kept so BtClickCDMPath can tell whether a count is
        /// still in progress.
        /// </summary>
        Thread m_threadCount;
        /// <summary>
        /// Lets the user pick the folder to count. The chosen path is written into the CDMPath
        /// label before the thread starts, because CountGJLThread reads the folder back from that
        /// label rather than receiving it as an argument.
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
                VistaFolderBrowserDialog dialog = new VistaFolderBrowserDialog();
                if (dialog.ShowDialog() == true)
                {
                    string foldPath = dialog.SelectedPath;//foldPath为该文件夹的绝对路径   
                    this.CDMPath.Content = foldPath;
                    // Each accepted click starts a new thread; together with the IsAlive check
                    // above, at most one count started from here runs at a time.
                    m_threadCount = new Thread(new ThreadStart(CountGJLThread));
                    m_threadCount.Start();
                }
            }
            catch (Exception ex)
            {
                // Only the dialog and the thread start are covered here; an exception raised later
                // inside CountGJLThread happens on the worker thread and is not caught by this
                // handler.
                System.Windows.Forms.MessageBox.Show("发生错误！" + ex.Message, "错误");
            }
        }       
        
        /// <summary>
        /// Row collections for the result grids; each row is an ExpandoObject whose first member,
        /// TypeData, is the row label and whose later members are added per floor or diameter
        /// column.
        /// </summary>
        ObservableCollection<ExpandoObject> m_itemsZhu = new ObservableCollection<ExpandoObject>();
        ObservableCollection<ExpandoObject> m_itemsLiang = new ObservableCollection<ExpandoObject>();
        ObservableCollection<ExpandoObject> m_itemsBan = new ObservableCollection<ExpandoObject>();
        ObservableCollection<ExpandoObject> m_itemsQiang = new ObservableCollection<ExpandoObject>();
        ObservableCollection<ExpandoObject> m_itemsLouti = new ObservableCollection<ExpandoObject>();
        /// <summary>
        /// File name without extension mapped to full path, filled by getFileName; a name already
        /// present is reported and the later file skipped, so each name is read at most once per
        /// count.
        /// </summary>
        Dictionary<string, string> m_dicNameToPath = new Dictionary<string, string>();
        /// <summary>
        /// One record per file that CountEachGCL parsed and read: the whole name, the code and
        /// floor text taken from it, the floor as a number, the computed quantity, the subtype set
        /// by the reader and the path.
        /// </summary>
        private struct StruEachGCL
        {
            public string sHcdmclassNumber;
            public string sHcdmclass;
            public string sFloor;
            public int iFloor;
            public double dGCL;
            public string sFullPath;
            public string sType;
        }
        /// <summary>
        /// Filled by CountEachGCL during the reading loop and summed by CountGCL only afterwards,
        /// so aggregation starts after every file has been read.
        /// </summary>
        List<StruEachGCL> m_listStruEachGCL = new List<StruEachGCL>();
        /// <summary>
        /// Overwritten by each parsed file, so after a count it holds the floor text of the last
        /// file in m_dicNameToPath's enumeration order; that single value is what the floor text
        /// boxes show.
        /// </summary>
        string m_sFloor = "";//楼层
        /// <summary>
        /// The first '-' segment of a file name is compared against these codes to choose the
        /// reader and the result table; a code matching none gives quantity 0 and the record is
        /// left out of every total.
        /// </summary>
        string m_strTypeCodeZhu = "A21201";
        string m_strTypeCodeLiang = "A21001";
        string m_strTypeCodeBan = "A21101";
        string m_strTypeCodeQiang = "A21301";
        string m_strTypeCodeLouti = "A21401";
        /// <summary>
        /// Fixed subtype labels for the Zhu, Ban and Louti codes, whose readers return no subtype
        /// of their own; each is also the only key seeded in its result dictionary.
        /// </summary>
        string m_sZhuType = "矩形柱";
        string m_sBanType = "矩形板";
        string m_sLoutiType = "单跑楼梯";
        /// <summary>
        /// Every floor number seen in a file name, including files that later failed to read;
        /// SortedSet keeps it ascending, so negative basement floors come first and set the column
        /// order of the per-floor tables.
        /// </summary>
        SortedSet<int> m_setFloor = new SortedSet<int>();
        /// <summary>
        /// Diameters with a positive integer value from Qiang sheets, plus 0 once any was added; 0
        /// stands for the per-grade total and sorts first.
        /// </summary>
        SortedSet<int> m_setDia = new SortedSet<int>();
        /// <summary>
        /// Grade label to diameter to summed amount, fed only by CountQiang through
        /// AddLevelAndDiaData; key 0 of each inner dictionary is the total over that grade's
        /// diameters.
        /// </summary>
        Dictionary<string, SortedDictionary<int, double>> m_dicLevelToDiaDetail = new Dictionary<string, SortedDictionary<int, double>>();

        /// <summary>
        /// Subtype to floor to summed quantity, one dictionary per code. CountGCL seeds the subtype
        /// keys after reading and before summing, so a row appears for every seeded subtype even
        /// when no file matched it.
        /// </summary>
        Dictionary<string, SortedDictionary<int, double>> m_dicTypeToGCLZhu = new Dictionary<string, SortedDictionary<int, double>>();
        Dictionary<string, SortedDictionary<int, double>> m_dicTypeToGCLLiang = new Dictionary<string, SortedDictionary<int, double>>();
        Dictionary<string, SortedDictionary<int, double>> m_dicTypeToGCLBan = new Dictionary<string, SortedDictionary<int, double>>();
        Dictionary<string, SortedDictionary<int, double>> m_dicTypeToGCLQiang = new Dictionary<string, SortedDictionary<int, double>>();
        Dictionary<string, SortedDictionary<int, double>> m_dicTypeToGCLLouti = new Dictionary<string, SortedDictionary<int, double>>();

        /// <summary>
        /// Worker-thread body. The folder has to be read through Dispatcher.Invoke because CDMPath
        /// belongs to the UI thread; the rest of the work runs off that thread so the progress bar
        /// can repaint.
        /// </summary>
        void CountGJLThread()
        {
            string foldPath = "";
            this.Dispatcher.Invoke(new System.Action(() =>
            {
                foldPath = CDMPath.Content.ToString();                
            }));

            List<string> strPathList = new List<string>();
            // m_dicNameToPath survives between runs; clearing it first keeps files from an earlier
            // folder out of this count and out of the duplicate-name check.
            m_dicNameToPath.Clear();
            getDirectory(foldPath, ref strPathList, ref m_dicNameToPath);

            CountGCL();

            // Reached after CountGCL's final synchronous Invoke has filled the window; the message
            // appears even if some files were reported as errors, since CountEachGCL only shows
            // its own box and moves on.
            System.Windows.Forms.MessageBox.Show("成功！", "提示");
        }
        /// <summary>
        /// Rebuilds all results from m_dicNameToPath. Order matters: state is cleared, every file
        /// is read into m_listStruEachGCL (Qiang files also feed the grade table), subtype keys are
        /// seeded, records are summed per subtype and floor, and finally one Invoke writes totals
        /// and tables to the UI.
        /// </summary>
        void CountGCL()
        {
            m_setFloor.Clear();
            m_listStruEachGCL.Clear();
            
            m_dicTypeToGCLZhu.Clear();
            m_dicTypeToGCLLiang.Clear();
            m_dicTypeToGCLBan.Clear();
            m_dicTypeToGCLQiang.Clear();
            m_dicTypeToGCLLouti.Clear();
            m_dicLevelToDiaDetail.Clear();

            List<string> slevelList = new List<string>();
            // The three grades are seeded so they head the grade table in this order; grade labels
            // built from Qiang sheets that differ from these are appended as further rows by
            // AddLevelAndDiaData.
            slevelList.Add("一级钢");
            slevelList.Add("二级钢");
            slevelList.Add("三级钢");
            foreach (string sLevel in slevelList)
            {
                m_dicLevelToDiaDetail.Add(sLevel, new SortedDictionary<int, double>());
            }
            m_setDia.Clear();

            ProgressInit();
            ProgressSet(m_dicNameToPath.Count);
            int i = 0;
            foreach (KeyValuePair<string, string> kvp in m_dicNameToPath)
            {
                string sName = kvp.Key;
                string sPath = kvp.Value;
                CountEachGCL(sName, sPath);
                // i is incremented before reporting, so after the first file the bar reads 1 of N.
                ProgressBegin(++i, "读取CDM文件夹", "文件");
            }
            // Repeats the final step so the completed message also appears when the folder held no
            // files: with count 0 the maximum is 0 and i equals Maximum.
            ProgressBegin(m_dicNameToPath.Count, "读取CDM文件夹", "文件");                                 
            // The summing loop below indexes these dictionaries by the record's subtype without a
            // key check. Zhu, Ban and Louti records carry their fixed label, and Liang and Qiang
            // subtypes outside the seeded keys are mapped to L and 一 before the lookup.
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
            

            // Running totals per subtype for the summary text boxes; the same amounts also go into
            // the per-floor dictionaries.
            double dZhuAll = 0;
            
            double dLiangKL = 0;
            double dLiangXL = 0;
            double dLiangLL = 0;
            double dLiangLLK = 0;
            double dLiangL = 0;
            double dLiangAll = 0;
            
            double dBan = 0;
           
            double dQiangOne = 0;
            double dQiangL = 0;
            double dQiangT = 0;
            double dQiangZ = 0;
            double dQiangRZ = 0;
            double dQiangAll = 0;

            double dLoutiAll = 0;

            foreach (StruEachGCL itemStruEachGCL in m_listStruEachGCL)
            {
                double dGCL = itemStruEachGCL.dGCL;
                string sHcdmclass = itemStruEachGCL.sHcdmclass;
                int iFloor = itemStruEachGCL.iFloor;
                if (sHcdmclass == m_strTypeCodeZhu)
                {
                    string sType_zhu = itemStruEachGCL.sType;
                    // A floor key is created only when a record exists for that subtype on that
                    // floor; ShowTableData shows 0.000 for the missing ones.
                    if (!m_dicTypeToGCLZhu[sType_zhu].ContainsKey(iFloor))
                    {
                        m_dicTypeToGCLZhu[sType_zhu].Add(iFloor, 0);
                    }
                    m_dicTypeToGCLZhu[sType_zhu][iFloor] += dGCL;
                    dZhuAll += dGCL;
                }
                else if (sHcdmclass == m_strTypeCodeLiang)
                {
                    string sType_Liang = itemStruEachGCL.sType;
                    if (sType_Liang == "KL")
                    {
                        dLiangKL += dGCL;
                    }
                    else if (sType_Liang == "XL")
                    {
                        dLiangXL += dGCL;
                    }
                    else if (sType_Liang == "LL")
                    {
                        dLiangLL += dGCL;
                    }
                    else if (sType_Liang == "LLK")
                    {
                        dLiangLLK += dGCL;
                    }
                    else if (sType_Liang == "L")
                    {
                        dLiangL += dGCL;
                    }
                    else
                    {
                        // Any other subtype is counted as L, e.g. an empty subtype left by
                        // CountLiang when the type cell has no '-', or "1" from an all-digit type
                        // such as X-12.
                        dLiangL += dGCL;
                        sType_Liang = "L";
                    }

                    if (!m_dicTypeToGCLLiang[sType_Liang].ContainsKey(iFloor))
                    {
                        m_dicTypeToGCLLiang[sType_Liang].Add(iFloor, 0);
                    }
                    m_dicTypeToGCLLiang[sType_Liang][iFloor] += dGCL;
                    dLiangAll += dGCL;
                }
                else if (sHcdmclass == m_strTypeCodeBan)
                {
                    string sType_Ban = itemStruEachGCL.sType;
                    if (!m_dicTypeToGCLBan[sType_Ban].ContainsKey(iFloor))
                    {
                        m_dicTypeToGCLBan[sType_Ban].Add(iFloor, 0);
                    }
                    m_dicTypeToGCLBan[sType_Ban][iFloor] += dGCL;
                    dBan += dGCL;
                }
                else if (sHcdmclass == m_strTypeCodeQiang)
                {
                    string sType_Qiang = itemStruEachGCL.sType;
                    if (sType_Qiang == "一")
                    {
                        dQiangOne += dGCL;
                    }
                    else if (sType_Qiang == "L")
                    {
                        dQiangL += dGCL;
                    }
                    else if (sType_Qiang == "T")
                    {
                        dQiangT += dGCL;
                    }
                    else if (sType_Qiang == "Z")
                    {
                        dQiangZ += dGCL;
                    }
                    else if (sType_Qiang == "反Z")
                    {
                        dQiangRZ += dGCL;
                    }
                    else
                    {
                        // CountQiang returns only the five keys above, so this branch maps
                        // anything else to 一 and keeps the dictionary lookup below from failing.
                        dQiangOne += dGCL;
                        sType_Qiang = "一";
                    }
                    if (!m_dicTypeToGCLQiang[sType_Qiang].ContainsKey(iFloor))
                    {
                        m_dicTypeToGCLQiang[sType_Qiang].Add(iFloor, 0);
                    }
                    m_dicTypeToGCLQiang[sType_Qiang][iFloor] += dGCL;
                    dQiangAll += dGCL;
                }
                else if (sHcdmclass == m_strTypeCodeLouti)
                {
                    string sType_Louti = itemStruEachGCL.sType;
                    if (!m_dicTypeToGCLLouti[sType_Louti].ContainsKey(iFloor))
                    {
                        m_dicTypeToGCLLouti[sType_Louti].Add(iFloor, 0);
                    }
                    m_dicTypeToGCLLouti[sType_Louti][iFloor] += dGCL;
                    dLoutiAll += dGCL;
                }


            }

            // Synchronous: the worker waits here until the UI thread has written the totals and
            // rebuilt the tables. The floor boxes show m_sFloor, the floor text of the last file
            // read, not a range.
            this.Dispatcher.Invoke(new System.Action(() =>
            {
                string sFloor = m_sFloor;
                this.tbBanFloor.Text = sFloor;
                this.tbBanCount.Text = dBan.ToString("f3");

                this.tbQiangFloor.Text = sFloor;
                this.tbQiangOneCount.Text = dQiangOne.ToString("f3");
                this.tbQiangLCount.Text = dQiangL.ToString("f3");
                this.tbQiangTCount.Text = dQiangT.ToString("f3");
                this.tbQiangZCount.Text = dQiangZ.ToString("f3");
                this.tbQiangRZCount.Text = dQiangRZ.ToString("f3");
                this.tbQiangAllCount.Text = dQiangAll.ToString("f3");
                


                this.tbLiangFloor.Text = sFloor;
                this.tbLiangKLCount.Text = dLiangKL.ToString("f3");
                this.tbLiangXLCount.Text = dLiangXL.ToString("f3");
                this.tbLiangLLCount.Text = dLiangLL.ToString("f3");
                this.tbLiangLLKCount.Text = dLiangLLK.ToString("f3");
                this.tbLiangLCount.Text = dLiangL.ToString("f3");
                this.tbLiangAllCount.Text = dLiangAll.ToString("f3");
                this.tbLoutiAllCount.Text = dLoutiAll.ToString("f3");

                ShowZhuTable();
                ShowLiangTable();
                ShowBanTable();
                ShowQiangTable();
                ShowLoutiTable();

            }));
        }
        /// <summary>
        /// Shows the progress text and bar and resets the bar to 0 of 1 before the file count is
        /// known.
        /// </summary>
        void ProgressInit()
        {
            this.Dispatcher.Invoke(new System.Action(() =>
            {
                this.tb.Visibility = Visibility.Visible;
                this.pb.Visibility = Visibility.Visible;
                this.pb.Minimum = 0;
                this.pb.Value = 0;
                this.pb.Maximum = 1;
                this.tb.Text = "";                
            }));
        }
        /// <summary>
        /// Sets the bar's maximum to the number of files to read; ProgressBegin compares against
        /// this maximum to decide when the work is finished.
        /// </summary>
        void ProgressSet(int iSetMax)
        {
            this.Dispatcher.Invoke(new System.Action(() =>
            {
                this.pb.Minimum = 0;
                this.pb.Value = 0;
                this.pb.Maximum = 1;
                this.pb.Maximum = iSetMax;
                this.pb.Value = 0;
            }));
        }
        /// <summary>
        /// Moves the bar to i and writes the status text. The percentage is i × 100 divided by the
        /// double maximum, then truncated: 3 of 8 gives 300 / 8 = 37.5, shown as 37%. When i equals
        /// the maximum the text reports completion instead.
        /// </summary>
        void ProgressBegin(int i, string sDescripe, string sObject)
        {
            this.Dispatcher.Invoke(new System.Action(() =>
            {
                this.pb.Value = i;
                string sData = "";
                if (i == this.pb.Maximum)
                {
                    sData = sDescripe + ":一共要处理" + pb.Maximum + "个" + sObject + ",已经处理完成";
                }
                else
                {
                    sData = sDescripe + ":一共要处理" + pb.Maximum + "个" + sObject + ",正在处理第" + i.ToString() + "个" + sObject
                    + ",完成" + (int)(i * 100 / pb.Maximum) + "%";
                }
                this.tb.Text = sData;
            }));
        }
        private void ShowZhuTable()
        {
        }
        /// <summary>
        /// Each of these passes its own grid, row collection and subtype dictionary to
        /// ShowTableData; all of them take their columns from m_setFloor.
        /// </summary>
        private void ShowLiangTable()
        {
            ShowTableData(ref this.dataGridLiang, ref m_itemsLiang, ref m_dicTypeToGCLLiang);
        }
        private void ShowBanTable()
        {
            ShowTableData(ref this.dataGridBan, ref m_itemsBan, ref m_dicTypeToGCLBan);
        }
        private void ShowQiangTable()
        {
            ShowTableData(ref this.dataGridQiang, ref m_itemsQiang, ref m_dicTypeToGCLQiang);
        }
        private void ShowLoutiTable()
        {
            ShowTableData(ref this.dataGridLouti, ref m_itemsLouti, ref m_dicTypeToGCLLouti);
        }
        /// <summary>
        /// Rebuilds a grid as a subtype × floor table. Rows are created from the dictionary's keys
        /// plus a final total row, then one column per floor in m_setFloor's ascending order is
        /// added, and every row gets a formatted value for that column.
        /// </summary>
        void ShowTableData(ref System.Windows.Controls.DataGrid dataGrid, ref ObservableCollection<ExpandoObject> itemsData, ref Dictionary<string, SortedDictionary<int, double>> dicTypeToGCL)
        {
            itemsData.Clear();
            dataGrid.Columns.Clear();
            foreach (KeyValuePair<string, SortedDictionary<int, double>> kvp in dicTypeToGCL)
            {
                dynamic dyItem = new ExpandoObject();
                dyItem.TypeData = kvp.Key;
                itemsData.Add(dyItem);
            }

            dynamic dyItemTotal = new ExpandoObject();
            string sTotal = "总钢筋量";
            dyItemTotal.TypeData = sTotal;
            itemsData.Add(dyItemTotal);



            dataGrid.Columns.Add(new DataGridTextColumn { Header = "类型", Binding = new System.Windows.Data.Binding("TypeData") });


            dataGrid.ItemsSource = itemsData;
            // For each floor the rows are visited in order and dZongGJGCL accumulates their
            // values; because the total row is last, it receives the sum of all subtype rows.
            // Example: KL 1.200 and L 0.500 on floor 3, others absent, gives 1.700 in the total
            // row.
            foreach (int iKey in m_setFloor)
            {
                string FloorNumKey = "FloorNum" + iKey;
                double dZongGJGCL = 0;
                foreach (IDictionary<string, object> item in itemsData)
                {
                    if (item.Count == 0)
                    {
                        continue;
                    }
                    // The row label is read from the row's first member, TypeData, which was its
                    // only member when the row was created.
                    string sHcdmclass = item.First().Value.ToString();
                    double dValue = 0;
                    if (dicTypeToGCL.ContainsKey(sHcdmclass))
                    {
                        // A subtype with no entry for this floor still gets 0.000, so every row
                        // has a value for every column.
                        if (dicTypeToGCL[sHcdmclass].ContainsKey(iKey))
                        {
                            dValue = dicTypeToGCL[sHcdmclass][iKey];
                            item.Add(FloorNumKey, dValue.ToString("f3"));
                        }
                        else
                        {
                            item.Add(FloorNumKey, dValue.ToString("f3"));
                        }
                    }
                    else if (sHcdmclass == sTotal)
                    {
                        item.Add(FloorNumKey, dZongGJGCL.ToString("f3"));
                    }
                    else
                    {
                        item.Add(FloorNumKey, dValue.ToString("f3"));
                    }
                    dZongGJGCL += dValue;
                }
                // The header shows 楼层 plus the floor number, and the binding reads the member just
                // added to each row, e.g. FloorNum5 for floor 5.
                dataGrid.Columns.Add(new DataGridTextColumn { Header = "楼层" + iKey, Binding = new System.Windows.Data.Binding(FloorNumKey) });
            }
            
        }

        /// <summary>
        /// Parses one file name and reads its sheet. The name must have at least four '-' parts;
        /// part 0 is the code and part 1 the floor, e.g. A21001-B2-… gives code A21001 and floor
        /// −2. Parts from index 2 on are not used here. Returns false after showing a message for a
        /// short name or a failed read.
        /// </summary>
        bool CountEachGCL(string sName, string sPath)
        {
            
            string[] sNameList = sName.Split('-');
            if (sNameList.Count() < 4)
            {
                // Names with fewer than four '-' parts are reported with their path and produce no
                // record and no floor.
                System.Windows.Forms.MessageBox.Show("发生错误！" + sPath, "错误");
                return false;
            }
            StruEachGCL itemStruEachGCL = new StruEachGCL();
            itemStruEachGCL.sHcdmclassNumber = sName;
            itemStruEachGCL.sHcdmclass = sNameList[0];
            itemStruEachGCL.sFloor = sNameList[1];
            itemStruEachGCL.iFloor = GetFloorNum(sNameList[1]);
            // The floor is recorded before the sheet is read, so a file that then fails still adds
            // its floor column and becomes m_sFloor.
            m_sFloor = itemStruEachGCL.sFloor;
            m_setFloor.Add(itemStruEachGCL.iFloor);

            string sType = "";
            // A sheet that cannot be read is reported and skipped like a badly named file.
            try
            {
                // Exceptions from the readers, such as a missing row or cell, a non-text type cell
                // or an unreadable file, all end up in the catch below.
                itemStruEachGCL.dGCL = CountGJGCL(itemStruEachGCL.sHcdmclass, sPath, ref sType);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("发生错误！" + sPath + " " + ex.Message, "错误");
                return false;
            }
            itemStruEachGCL.sType = sType;
            itemStruEachGCL.sFullPath = sPath;
            m_listStruEachGCL.Add(itemStruEachGCL);
            

            return true;
        }
        /// <summary>
        /// 地下室都是小数排在地上层数前
        /// </summary>
        /// <param name="sFloorNum"></param>
        /// <returns></returns>
        int GetFloorNum(string sFloorNum)
        {
            // Any B in the text marks a basement and is removed, then the rest is parsed: B2 gives
            // −2, 5 gives 5. Text that does not parse as an integer, such as 3F, gives 0, and so
            // does B alone (0 × −1).
            string sNum = sFloorNum;
            if (sNum.Contains('B'))
            {
                sNum = sNum.Replace("B", "");
                return StrToInt(sNum) * (-1);
            }
            else
            {
                return StrToInt(sNum);
            }
        }
        /// <summary>
        /// 读取xls，获取信钢筋量
        /// </summary>
        /// <param name="sHcdmclass"></param>
        /// <param name="sPath"></param>
        /// <returns></returns>
        double CountGJGCL(string sHcdmclass, string sPath, ref string sType)
        {
            // Chooses the reader by code. Zhu, Ban and Louti get their fixed subtype here;
            // CountLiang and CountQiang set sType themselves. An unrecognised code returns 0 with
            // 未知类型, which CountGCL's summing loop matches to no table.
            double dWGJ = 0;
            if (sHcdmclass == m_strTypeCodeZhu)
            {
                sType = m_sZhuType;
                return CountZhu(sPath);
            }
            else if (sHcdmclass == m_strTypeCodeLiang)
            {
                return CountLiang(sPath, ref sType);
            }
            else if (sHcdmclass == m_strTypeCodeBan)
            {
                sType = m_sBanType;
                return CountBan(sPath);
            }
            else if (sHcdmclass == m_strTypeCodeQiang)
            {
                return CountQiang(sPath, ref sType);
            }
            else if (sHcdmclass == m_strTypeCodeLouti)
            {
                sType = m_sLoutiType;
                return CountLouti(sPath);
            }
            sType = "未知类型";
            return dWGJ;
        }

        /// <summary>
        /// Reads the active sheet of a workbook; any path containing .xlsx is opened as XSSF and
        /// everything else as the older HSSF format. The three values come from column H,
        /// zero-based rows 17–19, and are multiplied after dividing each by 1000: 3000, 500, 600
        /// give 3 × 0.5 × 0.6 = 0.9.
        /// </summary>
        double CountZhu(string sPath)
        {
            bool bIs03 = true;
            if (sPath.Contains(".xlsx"))
            {
                bIs03 = false;
            }

            ISheet sheet = null;

            // FileShare.ReadWrite lets the file be opened while another program holds it open for
            // writing.
            using (FileStream fileStream = System.IO.File.Open(sPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite))
            {
                if (bIs03)
                {
                    HSSFWorkbook excelHssfwk = new HSSFWorkbook(fileStream);
                    int sheetIndex = excelHssfwk.ActiveSheetIndex;
                    sheet = excelHssfwk.GetSheetAt(sheetIndex);
                }
                else
                {
                    NPOI.XSSF.UserModel.XSSFWorkbook excelXssfwk = new NPOI.XSSF.UserModel.XSSFWorkbook(fileStream);
                    int sheetIndex = excelXssfwk.ActiveSheetIndex;
                    sheet = excelXssfwk.GetSheetAt(sheetIndex);
                }
                // The sheet is used only after this close, relying on the workbook constructor
                // having read the stream.
                fileStream.Close();
            }

            // NPOI's GetRow and GetCell return null for rows or cells that do not exist, which
            // makes this line throw; CountEachGCL then reports the file.
            double dHeight = CellToDouble(sheet.GetRow(17).GetCell(7));//高度  
            double sectionB = CellToDouble(sheet.GetRow(18).GetCell(7));
            double sectionH = CellToDouble(sheet.GetRow(19).GetCell(7));
            double dVolume = dHeight / 1000 * sectionB / 1000 * sectionH / 1000;
            return dVolume;
        }
        /// <summary>
        /// Reads the type text from zero-based row 7, which must be a text cell because
        /// StringCellValue is used directly. A type with no '-' is reported and gives 0 with sType
        /// left as the caller passed it.
        /// </summary>
        double CountLiang(string sPath, ref string sType)
        {
            bool bIs03 = true;
            if (sPath.Contains(".xlsx"))
            {
                bIs03 = false;
            }

            ISheet sheet = null;

            using (FileStream fileStream = System.IO.File.Open(sPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite))
            {
                if (bIs03)
                {
                    HSSFWorkbook excelHssfwk = new HSSFWorkbook(fileStream);
                    int sheetIndex = excelHssfwk.ActiveSheetIndex;
                    sheet = excelHssfwk.GetSheetAt(sheetIndex);
                }
                else
                {
                    NPOI.XSSF.UserModel.XSSFWorkbook excelXssfwk = new NPOI.XSSF.UserModel.XSSFWorkbook(fileStream);
                    int sheetIndex = excelXssfwk.ActiveSheetIndex;
                    sheet = excelXssfwk.GetSheetAt(sheetIndex);
                }
                fileStream.Close();
            }

            string sTypeAll = sheet.GetRow(7).GetCell(7).StringCellValue;
            string[] sTypeAllList = sTypeAll.Split('-');
            if (sTypeAllList.Count() < 2)
            {
                System.Windows.Forms.MessageBox.Show("发生错误！" + sPath, "错误");
                return 0;
            }
            double dSpan = 0;

            double sectionB = CellToDouble(sheet.GetRow(32).GetCell(7));//梁宽 
            double sectionH = CellToDouble(sheet.GetRow(33).GetCell(7));//梁高 

            // The first type part selects which pair of rows holds the two end values: X or x uses
            // rows 29 and 25, anything else rows 30 and 26. Math.Abs in the return makes their
            // order irrelevant: a difference of 6000 with 300 and 600 gives 6 × 0.3 × 0.6 = 1.08.
            if (sTypeAllList[0] == "X" || sTypeAllList[0] == "x")
            {
                dSpan = CellToDouble(sheet.GetRow(29).GetCell(7)) - CellToDouble(sheet.GetRow(25).GetCell(7));//跨度 
            }
            else
            {
                dSpan = CellToDouble(sheet.GetRow(30).GetCell(7)) - CellToDouble(sheet.GetRow(26).GetCell(7));//跨度                
            }
            // Drops the first two characters, then the loop finds the last non-digit so trailing
            // digits are cut off: X-KL12 becomes KL12, then KL. If every character is a digit the
            // loop never breaks and imax ends at 0, so X-12 gives "1"; an empty remainder leaves
            // imax at −1 and an empty subtype.
            string sTypeFront = sTypeAll.Substring(2);
            int itotal = sTypeFront.Count();
            int imax = itotal - 1;
            for (int i = 0; i < itotal; ++i)
            {
                imax = itotal - 1 - i;
                if (sTypeFront[imax] < '0' || sTypeFront[imax] > '9')
                {
                    break;
                }
            }
            sType = sTypeFront.Substring(0, imax + 1);
            return Math.Abs(dSpan / 1000 * sectionB / 1000 * sectionH / 1000);
        }
        /// <summary>
        /// Converts a cell to text: numbers use double.ToString, text is returned as is, and blank,
        /// boolean, error and unknown cells give an empty string.
        /// </summary>
        string CellToString(ICell cell)
        {
            string str = "";
            switch (cell.CellType)
            {
                case CellType.Blank:
                    break;
                case CellType.Boolean:
                    break;
                case CellType.Error:
                    break;
                case CellType.Formula:
                    // A formula cell whose cached result is not numeric throws here and is read as
                    // text instead; an error result gives "".
                    try
                    {
                        str = cell.NumericCellValue.ToString();
                    }
                    catch (Exception)
                    {
                        str = cell.CachedFormulaResultType == CellType.String ? cell.StringCellValue : "";
                    }
                    break;
                case CellType.Numeric:
                    str = cell.NumericCellValue.ToString();
                    break;
                case CellType.String:
                    str = cell.StringCellValue;
                    break;
                case CellType.Unknown:
                    break;

            }
            return str;
        }
        /// <summary>
        /// Converts a cell to a number: numeric cells as stored, text cells parsed through
        /// StrToDouble, and blank, boolean, error and unknown cells as 0.
        /// </summary>
        double CellToDouble(ICell cell)
        {
            double dVal = 0;
            switch (cell.CellType)
            {
                case CellType.Blank:
                    break;
                case CellType.Boolean:
                    break;
                case CellType.Error:
                    break;
                case CellType.Formula:
                    try
                    {
                        dVal = cell.NumericCellValue;
                    }
                    catch (Exception)
                    {
                        // A formula cell with text is parsed as a number, giving 0 if it cannot be
                        // parsed; an error result gives 0.
                        dVal = cell.CachedFormulaResultType == CellType.String ? StrToDouble(cell.StringCellValue) : 0;
                    }
                    break;
                case CellType.Numeric:
                    dVal = cell.NumericCellValue;
                    break;
                case CellType.String:
                    dVal = StrToDouble(cell.StringCellValue);
                    break;
                case CellType.Unknown:
                    break;

            }
            return dVal;
        }
        /// <summary>
        /// Parses with the current culture; null, empty or non-numeric text gives 0, so a bad cell
        /// counts as zero instead of stopping the file.
        /// </summary>
        double StrToDouble(string strData)
        {
            double dRet = 0;
            if (!double.TryParse(strData, out dRet))
            {
                dRet = 0;
            }
            return dRet;
        }
        /// <summary>
        /// Like StrToDouble but integer only: text such as 2.0 or 2.5 does not parse and gives 0.
        /// </summary>
        int StrToInt(string strData)
        {
            int iRet = 0;
            if (!int.TryParse(strData, out iRet))
            {
                iRet = 0;
            }
            return iRet;
        }
        /// <summary>
        /// 读取xls，计算板钢筋量
        /// </summary>
        /// <param name="sPath"></param>
        /// <returns></returns>
        double CountBan(string sPath)
        {
            bool bIs03 = true;
            if (sPath.Contains(".xlsx"))
            {
                bIs03 = false;
            }

            ISheet sheet = null;

            using (FileStream fileStream = System.IO.File.Open(sPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite))
            {
                if (bIs03)
                {
                    HSSFWorkbook excelHssfwk = new HSSFWorkbook(fileStream);
                    // Unlike the other readers this always reads the first sheet, not the active
                    // one.
                    int sheetIndex = 0;
                    sheet = excelHssfwk.GetSheetAt(sheetIndex);
                }
                else
                {
                    NPOI.XSSF.UserModel.XSSFWorkbook excelXssfwk = new NPOI.XSSF.UserModel.XSSFWorkbook(fileStream);
                    int sheetIndex = 0;
                    sheet = excelXssfwk.GetSheetAt(sheetIndex);
                }
                fileStream.Close();
            }
            double x1 = CellToDouble(sheet.GetRow(26).GetCell(7));//x1
            double y1 = CellToDouble(sheet.GetRow(27).GetCell(7));//y1
            double z1 = CellToDouble(sheet.GetRow(28).GetCell(7));
            double x = CellToDouble(sheet.GetRow(30).GetCell(7));//x
            double y = CellToDouble(sheet.GetRow(31).GetCell(7));//y
            double height = CellToDouble(sheet.GetRow(32).GetCell(7));

            // The difference of rows 30 and 26, the difference of rows 31 and 27 and row 32 are
            // each divided by 1000 and multiplied: (0, 0) to (4000, 3000) with 120 gives 4 × 3 ×
            // 0.12 = 1.44.
            double dVolume = Math.Abs((x - x1) / 1000 * (y - y1) / 1000 * height / 1000);
            return dVolume;
        }
        /// <summary>
        /// Reads a Qiang sheet, sets the subtype from the first '-' part of row 29 and returns a
        /// sum of five terms, each of which is also added to the grade table. The part is parsed as
        /// an integer: 1 gives 一, 2 L, 3 T, 4 Z, 5 反Z, and anything else, including text that is
        /// not an integer, gives 一.
        /// </summary>
        double CountQiang(string sPath, ref string sType)
        {
            bool bIs03 = true;
            if (sPath.Contains(".xlsx"))
            {
                bIs03 = false;
            }

            ISheet sheet = null;

            using (FileStream fileStream = System.IO.File.Open(sPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite))
            {
                if (bIs03)
                {
                    HSSFWorkbook excelHssfwk = new HSSFWorkbook(fileStream);
                    int sheetIndex = excelHssfwk.ActiveSheetIndex;
                    sheet = excelHssfwk.GetSheetAt(sheetIndex);
                }
                else
                {
                    NPOI.XSSF.UserModel.XSSFWorkbook excelXssfwk = new NPOI.XSSF.UserModel.XSSFWorkbook(fileStream);
                    int sheetIndex = excelXssfwk.ActiveSheetIndex;
                    sheet = excelXssfwk.GetSheetAt(sheetIndex);
                }
                fileStream.Close();
            }

            string sTypeAll = CellToString(sheet.GetRow(29).GetCell(7));
            string[] sTypeAllList = sTypeAll.Split('-');
            if (sTypeAllList.Count() < 1)
            {
                System.Windows.Forms.MessageBox.Show("发生错误！" + sPath + "\nType:" + sTypeAll, "错误");
                return 0;
            }
            string sFirst = sTypeAllList[0];
            int QiangType = StrToInt(sFirst);
            if (QiangType == 1)
            {
                sType = "一";
            }
            else if (QiangType == 2)
            {
                sType = "L";
            }
            else if (QiangType == 3)
            {
                sType = "T";
            }
            else if (QiangType == 4)
            {
                sType = "Z";
            }
            else if (QiangType == 5)
            {
                sType = "反Z";
            }
            else
            {
                sType = "一";
            }

            // Wall height stays in mm, like the 119.6 × diameter it is added to.
            double wall_height = CellToDouble(sheet.GetRow(33).GetCell(7));
            double sectionH = CellToDouble(sheet.GetRow(86).GetCell(7));
            double sectionH1 = CellToDouble(sheet.GetRow(87).GetCell(7));
            double sectionH2 = CellToDouble(sheet.GetRow(88).GetCell(7));
            double sectionH3 = CellToDouble(sheet.GetRow(89).GetCell(7));
            double sectionH3d = CellToDouble(sheet.GetRow(90).GetCell(7));
            double sectionH3dH = CellToDouble(sheet.GetRow(91).GetCell(7));

            double reinfVN1 = CellToDouble(sheet.GetRow(98).GetCell(7));
            CellToDouble(sheet.GetRow(99).GetCell(7));
            double reinfVN1Rebarsn = CellToDouble(sheet.GetRow(100).GetCell(7));
            double reinfVN1Rebarsm = CellToDouble(sheet.GetRow(101).GetCell(7));
            double reinfVN2Rebar1 = CellToDouble(sheet.GetRow(102).GetCell(7));
            double reinfVN2Rebar2 = CellToDouble(sheet.GetRow(103).GetCell(7));
            double reinfVN2Rebar3 = CellToDouble(sheet.GetRow(104).GetCell(7));
            double reinfVN2Rebar4 = CellToDouble(sheet.GetRow(105).GetCell(7));
            double reinfVN2Rebar5 = CellToDouble(sheet.GetRow(106).GetCell(7));
            double reinfVN2Rebar6 = CellToDouble(sheet.GetRow(107).GetCell(7));
            double reinfVN2Rebar7 = CellToDouble(sheet.GetRow(108).GetCell(7));

            double reinfVN2 = CellToDouble(sheet.GetRow(112).GetCell(7));
            CellToDouble(sheet.GetRow(113).GetCell(7));
            double reinfVN2Rebarsn = CellToDouble(sheet.GetRow(114).GetCell(7));
            double reinfVN2Rebarsm = CellToDouble(sheet.GetRow(115).GetCell(7));
            double reinfVN3Rebar1 = CellToDouble(sheet.GetRow(116).GetCell(7));
            double reinfVN3Rebar2 = CellToDouble(sheet.GetRow(117).GetCell(7));
            double reinfVN3Rebar3 = CellToDouble(sheet.GetRow(118).GetCell(7));
            double reinfVN3Rebar4 = CellToDouble(sheet.GetRow(119).GetCell(7));

            // Each term has the form d × d × 0.00617 × (length expression) / 1000, with d read
            // from the sheet. The first term with d = 12, wall height 3000 and row 86 = 10 gives
            // 144 × 0.00617 × (1435.2 + 3000) × 10 / 1000 ≈ 39.406.
            double dRet = sectionH1 * sectionH1 * 0.00617 * ((119.6 * sectionH1 + wall_height) * sectionH / 1000) +
                         sectionH3 * sectionH3 * 0.00617 * ((119.6 * sectionH3 + wall_height) * sectionH2 / 1000) +
                         sectionH3dH * sectionH3dH * 0.00617 * ((119.6 * sectionH3dH + wall_height) * sectionH3d / 1000) +
                         reinfVN1 * reinfVN1 * 0.00617 * ((reinfVN1Rebarsn + reinfVN1Rebarsm) * (reinfVN2Rebar1 + reinfVN2Rebar2 + reinfVN2Rebar3 + reinfVN2Rebar4 + reinfVN2Rebar5 + reinfVN2Rebar6 + reinfVN2Rebar7) / 1000) +
                         reinfVN2 * reinfVN2 * 0.00617 * (reinfVN2Rebarsn * (reinfVN2Rebarsm + reinfVN3Rebar1 + reinfVN3Rebar2 + reinfVN3Rebar3 + reinfVN3Rebar4) / 1000);


            // The grade texts from rows 18–20 get 钢 appended to form the grade key; text such as
            // 二级 becomes 二级钢 and matches a seeded row, while anything else starts a new row.
            string reinfVN1RebarG = CellToString(sheet.GetRow(18).GetCell(7));
            string reinfVN2ReinforceG = CellToString(sheet.GetRow(19).GetCell(7));
            string reinfVN3ReinforceG = CellToString(sheet.GetRow(20).GetCell(7));

            string reinfVN1RebarGLevel = reinfVN1RebarG + "钢";
            string reinfVN2ReinforceGLevel = reinfVN2ReinforceG + "钢";
            string reinfVN3ReinforceGLevel = reinfVN3ReinforceG + "钢";

            int iDia0;
            double dJineng0;

            // The five terms of dRet are recorded again by grade and diameter: the first three
            // under the grade from row 18, the fourth under row 19 and the fifth under row 20, so
            // the grade table sums to the same total. The int cast truncates, so a diameter of
            // 12.5 is filed under 12.
            iDia0 = (int)sectionH1;
            dJineng0 = sectionH1 * sectionH1 * 0.00617 * ((119.6 * sectionH1 + wall_height) * sectionH / 1000);
            AddLevelAndDiaData(reinfVN1RebarGLevel, iDia0, dJineng0);

            iDia0 = (int)sectionH3;
            dJineng0 = sectionH3 * sectionH3 * 0.00617 * ((119.6 * sectionH3 + wall_height) * sectionH2 / 1000);
            AddLevelAndDiaData(reinfVN1RebarGLevel, iDia0, dJineng0);

            iDia0 = (int)sectionH3dH;
            dJineng0 = sectionH3dH * sectionH3dH * 0.00617 * ((119.6 * sectionH3dH + wall_height) * sectionH3d / 1000);
            AddLevelAndDiaData(reinfVN1RebarGLevel, iDia0, dJineng0);

            iDia0 = (int)reinfVN1;
            dJineng0 = reinfVN1 * reinfVN1 * 0.00617 * ((reinfVN1Rebarsn + reinfVN1Rebarsm) * (reinfVN2Rebar1 + reinfVN2Rebar2 + reinfVN2Rebar3 + reinfVN2Rebar4 + reinfVN2Rebar5 + reinfVN2Rebar6 + reinfVN2Rebar7) / 1000);
            AddLevelAndDiaData(reinfVN2ReinforceGLevel, iDia0, dJineng0);

            iDia0 = (int)reinfVN2;
            dJineng0 = reinfVN2 * reinfVN2 * 0.00617 * (reinfVN2Rebarsn * (reinfVN2Rebarsm + reinfVN3Rebar1 + reinfVN3Rebar2 + reinfVN3Rebar3 + reinfVN3Rebar4) / 1000);
            AddLevelAndDiaData(reinfVN3ReinforceGLevel, iDia0, dJineng0);

            return dRet;
        }
        /// <summary>
        /// Adds one amount to a grade's diameter and to that grade's total at key 0. The grade row
        /// is created even when the diameter is 0 or negative, but such amounts are dropped, which
        /// keeps key 0 for the total only. Example: 39.4 at diameter 12 and 10.0 at 8 give {0:
        /// 49.4, 8: 10.0, 12: 39.4}.
        /// </summary>
        void AddLevelAndDiaData(string sLevel, int iDia, double dDiaGJL)
        {
            if (!m_dicLevelToDiaDetail.ContainsKey(sLevel))
            {
                m_dicLevelToDiaDetail.Add(sLevel, new SortedDictionary<int, double>());
            }
            if (iDia <= 0)
            {
                return;
            }
            if (!m_dicLevelToDiaDetail[sLevel].ContainsKey(iDia))
            {
                m_dicLevelToDiaDetail[sLevel].Add(iDia, 0);
            }
            m_dicLevelToDiaDetail[sLevel][iDia] += dDiaGJL;
            if (!m_setDia.Contains(iDia))
            {
                m_setDia.Add(iDia);
            }
            //合计项
            if (!m_dicLevelToDiaDetail[sLevel].ContainsKey(0))
            {
                m_dicLevelToDiaDetail[sLevel].Add(0, 0);
            }
            m_dicLevelToDiaDetail[sLevel][0] += dDiaGJL;
            if (!m_setDia.Contains(0))
            {
                m_setDia.Add(0);
            }
        }
        /// <summary>
        /// Maps a grade word to a number; anything unrecognised, including empty text, gives 1.
        /// </summary>
        int GetLevel(string sLevel)
        {
            int iReturn = 1;
            if (sLevel == "-")
            {
                iReturn = 1;
            }
            else if (sLevel == "二")
            {
                iReturn = 2;
            }
            else if (sLevel == "三")
            {
                iReturn = 3;
            }
            else if (sLevel == "四")
            {
                iReturn = 4;
            }
            return iReturn;
        }

        /// <summary>
        /// Reads column H of a Louti sheet and returns the sum of three terms of the form 0.00617 ×
        /// c² × length / 1000, with c taken from rows 60, 63 and 66. Several inputs at rows 17–35
        /// are divided by 1000 through MMToM, but the HReinforce names reread rows 16 and 32–35
        /// without that division, and the formulas below use those later names.
        /// </summary>
        double CountLouti(string sPath)
        {
            bool bIs03 = true;
            if (sPath.Contains(".xlsx"))
            {
                bIs03 = false;
            }

            ISheet sheet = null;

            using (FileStream fileStream = System.IO.File.Open(sPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite))
            {
                if (bIs03)
                {
                    HSSFWorkbook excelHssfwk = new HSSFWorkbook(fileStream);
                    int sheetIndex = excelHssfwk.ActiveSheetIndex;
                    sheet = excelHssfwk.GetSheetAt(sheetIndex);
                }
                else
                {
                    NPOI.XSSF.UserModel.XSSFWorkbook excelXssfwk = new NPOI.XSSF.UserModel.XSSFWorkbook(fileStream);
                    int sheetIndex = excelXssfwk.ActiveSheetIndex;
                    sheet = excelXssfwk.GetSheetAt(sheetIndex);
                }
                fileStream.Close();
            }

            double LoutiType = CellToDouble(sheet.GetRow(13).GetCell(7));
            double ConcreteStrenth = CellToDouble(sheet.GetRow(14).GetCell(7));
            double STEELLevel = CellToDouble(sheet.GetRow(15).GetCell(7));
            double Height = CellToDouble(sheet.GetRow(16).GetCell(7));
            double THickness = CellToDouble(sheet.GetRow(17).GetCell(7));
            THickness=MMToM(THickness);
            double LowerPlateLength = CellToDouble(sheet.GetRow(18).GetCell(7));
            LowerPlateLength = MMToM(LowerPlateLength);
            double Width = CellToDouble(sheet.GetRow(19).GetCell(7));
            Width = MMToM(Width);
            double BearingCapitalLength = CellToDouble(sheet.GetRow(20).GetCell(7));
            BearingCapitalLength = MMToM(BearingCapitalLength);
            double BearingCapitalWidth = CellToDouble(sheet.GetRow(21).GetCell(7));
            double ConcealedCapAngleBarSpacingLength = CellToDouble(sheet.GetRow(22).GetCell(7));
            double ConcealedCapAngleBarSpacingWidth = CellToDouble(sheet.GetRow(23).GetCell(7));
            double ConcealedCapRebarDiameter = CellToDouble(sheet.GetRow(24).GetCell(7));
            double BearingCapDepth = CellToDouble(sheet.GetRow(25).GetCell(7));
            BearingCapDepth = MMToM(BearingCapDepth);
            double BearingCapitalONE = CellToDouble(sheet.GetRow(26).GetCell(7));
            BearingCapitalONE = MMToM(BearingCapitalONE);
            double BearingCapitalTWO = CellToDouble(sheet.GetRow(27).GetCell(7));
            BearingCapitalTWO = MMToM(BearingCapitalTWO);
            double SecundaryBeamReinforceType = CellToDouble(sheet.GetRow(28).GetCell(7));
            double BVertReinforceN1 = CellToDouble(sheet.GetRow(29).GetCell(7));
            double BVertReinforceN2 = CellToDouble(sheet.GetRow(30).GetCell(7));
            double BVertReinforceND1 = CellToDouble(sheet.GetRow(31).GetCell(7));
            double BVertReinforceND2 = CellToDouble(sheet.GetRow(32).GetCell(7));
            BVertReinforceND2 = MMToM(BVertReinforceND2);
            double BVertReinforceDiameter = CellToDouble(sheet.GetRow(33).GetCell(7));
            BVertReinforceDiameter = MMToM(BVertReinforceDiameter);
            double BVertReinforceDiameterND1 = CellToDouble(sheet.GetRow(34).GetCell(7));
            BVertReinforceDiameterND1 = MMToM(BVertReinforceDiameterND1);
            double BVertReinforceDiameterND2 = CellToDouble(sheet.GetRow(35).GetCell(7));
            BVertReinforceDiameterND2 = MMToM(BVertReinforceDiameterND2);
            double StirrupReinforceType = CellToDouble(sheet.GetRow(36).GetCell(7));
            double HReinforceFlag = CellToDouble(sheet.GetRow(16).GetCell(7));
            double HReinforceDiameter = CellToDouble(sheet.GetRow(32).GetCell(7));
            double HReinforceDiameterND1 = CellToDouble(sheet.GetRow(33).GetCell(7));
            double HReinforceDiameterND2 = CellToDouble(sheet.GetRow(34).GetCell(7));
            double HReinforceDiameterND3 = CellToDouble(sheet.GetRow(35).GetCell(7));

            // Row 36 is read again here under a second name.
            double StairsFlag = CellToDouble(sheet.GetRow(36).GetCell(7));
            double dRow39 = CellToDouble(sheet.GetRow(39).GetCell(7));
            double dRow40 = CellToDouble(sheet.GetRow(40).GetCell(7));
            CellToDouble(sheet.GetRow(41).GetCell(7));
            CellToDouble(sheet.GetRow(43).GetCell(7));
            CellToDouble(sheet.GetRow(44).GetCell(7));
            CellToDouble(sheet.GetRow(45).GetCell(7));
            CellToDouble(sheet.GetRow(47).GetCell(7));
            CellToDouble(sheet.GetRow(48).GetCell(7));
            double dRow60 = CellToDouble(sheet.GetRow(60).GetCell(7));
            double dRow61 = CellToDouble(sheet.GetRow(61).GetCell(7));
            double dRow63 = CellToDouble(sheet.GetRow(63).GetCell(7));
            double dRow64 = CellToDouble(sheet.GetRow(64).GetCell(7));
            double dRow66 = CellToDouble(sheet.GetRow(66).GetCell(7));
            double dRow67 = CellToDouble(sheet.GetRow(67).GetCell(7));

            // The ratio is ND1 / √(a² + ND1²) with a = ND2 / (ND3 + 1) × ND3; for a = 4 and ND1 =
            // 3 it is 3 / 5 = 0.6. Dividing lengths by it below enlarges them by 1 / 0.6.
            double sqrt温度筋计算值 = HReinforceDiameterND1 / Math.Pow((Math.Pow((HReinforceDiameterND2 / (HReinforceDiameterND3 + 1) * HReinforceDiameterND3), 2) + Math.Pow(HReinforceDiameterND1, 2)), 0.5);
            double cFF = dRow60;
            double lFF = 28 * cFF;
            double H上部纵筋计算值 = HReinforceDiameterND1 + dRow39;
            double L纵筋弯折竖直计算 = HReinforceDiameterND1 / HReinforceDiameterND3;

            // (int)(x / spacing + 0.999) rounds the quotient up unless it lies within 0.001 above
            // a whole number: 1200 / 150 = 8 stays 8, while 1250 / 150 ≈ 8.33 becomes 9. The same
            // pattern gives the counts in the terms below.
            double SD误差 = (15 * cFF + 0.35 * lFF + H上部纵筋计算值 / 4 / sqrt温度筋计算值 + StairsFlag - HReinforceFlag) * (int)(HReinforceDiameter / dRow61 + 0.999);
            double ZJ误差 = (StairsFlag - HReinforceFlag + HReinforceDiameterND1 / 5 / sqrt温度筋计算值 + L纵筋弯折竖直计算 / sqrt温度筋计算值 + dRow39 - L纵筋弯折竖直计算 + 0.6 * lFF + 15 * cFF) * (int)(HReinforceDiameter / dRow61 + 0.999);
            double HReinforceOneCount = SD误差 + ZJ误差;
            // Converted the same way as the other two terms: 0.00617 × c² × summed length / 1000.
            HReinforceOneCount = 0.00617 * Math.Pow(cFF, 2) * HReinforceOneCount / 1000;

            double cFFND1 = dRow63;
            double lFFND1 = 28 * cFFND1;
            // Math.Max takes the larger of 5 × c and the row-40 half value divided by the ratio,
            // e.g. c = 8, row 40 = 300, ratio 0.6: max(40, 250) = 250.
            double HReinforceND1SD误差 = (Math.Max(5 * cFFND1, dRow40 / 2 / sqrt温度筋计算值) + HReinforceDiameterND1 / sqrt温度筋计算值 + 2 * lFFND1) * (int)(HReinforceDiameter / dRow64 + 0.999);
            double HReinforceND1ZJ误差 = (lFFND1 + dRow39 - HReinforceDiameterND1 / HReinforceDiameterND3 + Math.Max(5 * cFFND1, dRow40 / 2)) * (int)(HReinforceDiameter / dRow64 + 0.999);

            double HReinforceND1Count = HReinforceND1SD误差 + HReinforceND1ZJ误差;
            HReinforceND1Count = 0.00617 * Math.Pow(cFFND1, 2) * HReinforceND1Count / 1000;

            double cFFND2 = dRow66;

            // Three counts, each rounded up with the same +0.999 pattern against the row-67
            // spacing, are added and then multiplied by the row-32 value.
            double HReinforceND2计算值 = (int)((HReinforceDiameterND1 / 5 / sqrt温度筋计算值 + L纵筋弯折竖直计算 / sqrt温度筋计算值) / dRow67 + (dRow39 - L纵筋弯折竖直计算) / dRow67 + 0.999);
            double HReinforceND2计算值1 = (int)(H上部纵筋计算值 / 4 / sqrt温度筋计算值 / dRow67 + 0.999);
            double HReinforceND2计算值2 = (int)(HReinforceDiameterND1 / sqrt温度筋计算值 / dRow67 + dRow39 / dRow67 + 0.999);
            double HReinforceND2Count = (HReinforceND2计算值 + HReinforceND2计算值1 + HReinforceND2计算值2) * HReinforceDiameter;
            HReinforceND2Count = 0.00617 * Math.Pow(cFFND2, 2) * HReinforceND2Count / 1000;

            return HReinforceOneCount + HReinforceND1Count + HReinforceND2Count;
        }
        /// <summary>
        /// Divides by 1000, e.g. 250 gives 0.25.
        /// </summary>
        double MMToM(double dData)
        {
            return dData / 1000;
        }
        //遍历文件夹及文件
        public static void getDirectory(string path, ref List<string> listStrPath, ref Dictionary<string, string> dicNameToPath)
        {

            // A folder's files are registered before those of its subfolders, depth first, so when
            // two folders hold the same file name, the one met first here is kept.
            getFileName(path, ref listStrPath, ref dicNameToPath);
            //获取该文件夹下的子文件夹
            DirectoryInfo dirInfo = new DirectoryInfo(path);
            foreach (DirectoryInfo subDirInfo in dirInfo.GetDirectories())
            {
                //递归调用自己，以遍历子文件夹
                getDirectory(subDirInfo.FullName, ref listStrPath, ref dicNameToPath);
            }
        }
        //遍历文件
        public static void getFileName(string path, ref List<string> listStrPath, ref Dictionary<string, string> dicNameToPath)
        {
            // Registers every file of one folder. All paths go into listStrPath, including
            // temporary ones; dicNameToPath gets the name without extension, which CountEachGCL
            // later splits on '-'. Files of any type are registered; one that is not a readable
            // workbook fails only when a reader opens it.
            DirectoryInfo folder = new DirectoryInfo(path);

            foreach (FileInfo file in folder.GetFiles())
            {
                listStrPath.Add(file.FullName);
                string sName = file.Name;
                if (file.Extension != "")
                {
                    // Replace removes every occurrence of the extension text, not only the
                    // trailing one; for A21001-1-a-b.xls the result is A21001-1-a-b.
                    sName = sName.Replace(file.Extension, "");
                }
                // Names containing ~$ are skipped before the duplicate check, so they never clash
                // with the real file.
                if (sName.Contains("~$"))//excel打开时的临时文件
                {
                    continue;
                }
                if (dicNameToPath.ContainsKey(sName))
                {
                    // Shown from the worker thread, it blocks the walk until dismissed; the first
                    // file with this name stays registered.
                    System.Windows.Forms.MessageBox.Show("发生错误！存在重复excel文件名！" + sName, "错误");
                    continue;
                }
                dicNameToPath[sName] = file.FullName;
            }
        }

        /// <summary>
        /// Opens the detail window with the diameter set and grade table from the last count. After
        /// the window is closed, the Qiang grid is rebuilt as a grade × diameter table in place of
        /// its per-floor view, and it stays that way until the next count.
        /// </summary>
        private void BtnGJQiangDetail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UserControlADMGJLDetail detailWindow = new UserControlADMGJLDetail();
                detailWindow.SetData(m_setDia, m_dicLevelToDiaDetail);
                detailWindow.ShowDialog();
                ShowTableDataDetail(ref this.dataGridQiang, ref m_itemsQiang, ref m_dicLevelToDiaDetail);
            }
            catch (Exception ec)
            {
                System.Windows.Forms.MessageBox.Show("发生错误！" + ec.Message, "错误");
            }
        }
        /// <summary>
        /// Same row and total-row layout as ShowTableData, but the columns come from m_setDia. Key
        /// 0 sorts first, so the per-grade total column 不同牌号总量(t) leads, followed by one 直径N(t)
        /// column per diameter, e.g. 直径12(t). In the total row each column holds the sum over all
        /// grade rows.
        /// </summary>
        void ShowTableDataDetail(ref System.Windows.Controls.DataGrid dataGrid, ref ObservableCollection<ExpandoObject> itemsData, ref Dictionary<string, SortedDictionary<int, double>> dicTypeToGCL)
        {
            itemsData.Clear();
            dataGrid.Columns.Clear();
            foreach (KeyValuePair<string, SortedDictionary<int, double>> kvp in dicTypeToGCL)
            {
                dynamic dyItem = new ExpandoObject();
                dyItem.TypeData = kvp.Key;
                itemsData.Add(dyItem);
            }

            dynamic dyItemTotal = new ExpandoObject();
            string sTotal = "总钢筋量";
            dyItemTotal.TypeData = sTotal;
            itemsData.Add(dyItemTotal);



            dataGrid.Columns.Add(new DataGridTextColumn { Header = "类型", Binding = new System.Windows.Data.Binding("TypeData") });


            dataGrid.ItemsSource = itemsData;
            foreach (int iKey in m_setDia)
            {
                string DiaNumKey = "直径" + iKey + "(t)";
                if (iKey == 0)
                {
                    DiaNumKey = "不同牌号总量(t)";
                }
                double dZongGJGCL = 0;
                foreach (IDictionary<string, object> item in itemsData)
                {
                    if (item.Count == 0)
                    {
                        continue;
                    }
                    string sHcdmclass = item.First().Value.ToString();
                    double dValue = 0;
                    if (dicTypeToGCL.ContainsKey(sHcdmclass))
                    {
                        if (dicTypeToGCL[sHcdmclass].ContainsKey(iKey))
                        {
                            dValue = dicTypeToGCL[sHcdmclass][iKey];
                            item.Add(DiaNumKey, dValue.ToString("f3"));
                        }
                        else
                        {
                            item.Add(DiaNumKey, dValue.ToString("f3"));
                        }
                    }
                    else if (sHcdmclass == sTotal)
                    {
                        item.Add(DiaNumKey, dZongGJGCL.ToString("f3"));
                    }
                    else
                    {
                        item.Add(DiaNumKey, dValue.ToString("f3"));
                    }
                    dZongGJGCL += dValue;
                }
                dataGrid.Columns.Add(new DataGridTextColumn { Header = DiaNumKey, Binding = new System.Windows.Data.Binding(DiaNumKey) });
            }
        }
    }
}
