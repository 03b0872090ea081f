/*
 * Reads two folder trees of Excel sheets (one sheet per item, one tree before a change and one
 * after), totals two quantities (GCL and MBL) per category, sub-type and floor for each tree, and
 * shows the old, new and difference tables plus a list of items flagged as changed. The compare
 * button starts a worker thread that calls CountGCL on the first folder and then on the second.
 * Each read sends every file through CountEachGCL and CountGJGCL, which picks a per-category Count
 * method from the code before the first dash in the file name. CountGCL groups the entries into
 * type-by-floor dictionaries, copies them into the Old or New fields and fills that side's grids,
 * so the first folder must be read before CountCompare and CountChangeData run. Controls are
 * touched from the worker only through Dispatcher.Invoke, and m_setFloor gathers floor numbers
 * across both reads to define the table columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;

using System.IO;

using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.Dynamic;
using System.Collections.ObjectModel;

using System.Threading;
using IE_WPF_WinForms;

namespace XbimXplorer
{
    /// <summary>
    /// UserControlADMChange.xaml 的交互逻辑
    /// </summary>
    public partial class UserControlADMChange : Window
    {
        /// <summary>
        /// Row sources for the old-folder grids, one per category; each ExpandoObject is a row with
        /// a TypeData key plus one FloorNumN key per floor column, as built by ShowTableData.
        /// </summary>
        ObservableCollection<ExpandoObject> m_itemsZhu = new ObservableCollection<ExpandoObject>();
        ObservableCollection<ExpandoObject> m_itemsLiang = new ObservableCollection<ExpandoObject>();
        ObservableCollection<ExpandoObject> m_itemsBan = new ObservableCollection<ExpandoObject>();
        ObservableCollection<ExpandoObject> m_itemsQiang = new ObservableCollection<ExpandoObject>();
        ObservableCollection<ExpandoObject> m_itemsLouti = new ObservableCollection<ExpandoObject>();
        ObservableCollection<ExpandoObject> m_itemsZhuang = new ObservableCollection<ExpandoObject>();

        /// <summary>
        /// Row sources for the new-folder grids, filled by ShowTableData when CountGCL runs with
        /// false.
        /// </summary>
        ObservableCollection<ExpandoObject> m_itemsZhuNew = new ObservableCollection<ExpandoObject>();
        ObservableCollection<ExpandoObject> m_itemsLiangNew = new ObservableCollection<ExpandoObject>();
        ObservableCollection<ExpandoObject> m_itemsBanNew = new ObservableCollection<ExpandoObject>();
        ObservableCollection<ExpandoObject> m_itemsQiangNew = new ObservableCollection<ExpandoObject>();
        ObservableCollection<ExpandoObject> m_itemsLoutiNew = new ObservableCollection<ExpandoObject>();
        ObservableCollection<ExpandoObject> m_itemsZhuangNew = new ObservableCollection<ExpandoObject>();

        /// <summary>
        /// Row sources for the difference grids, filled by ShowTableDataCompare with new minus old
        /// per type and floor.
        /// </summary>
        ObservableCollection<ExpandoObject> m_itemsZhuChange = new ObservableCollection<ExpandoObject>();
        ObservableCollection<ExpandoObject> m_itemsLiangChange = new ObservableCollection<ExpandoObject>();
        ObservableCollection<ExpandoObject> m_itemsBanChange = new ObservableCollection<ExpandoObject>();
        ObservableCollection<ExpandoObject> m_itemsQiangChange = new ObservableCollection<ExpandoObject>();
        ObservableCollection<ExpandoObject> m_itemsLoutiChange = new ObservableCollection<ExpandoObject>();
        ObservableCollection<ExpandoObject> m_itemsZhuangChange = new ObservableCollection<ExpandoObject>();


        /// <summary>
        /// getFileName fills this map and refuses duplicates; it is cleared before each folder is
        /// read, so it holds only the folder being counted.
        /// </summary>
        Dictionary<string, string> m_dicNameToPath = new Dictionary<string, string>();             //所有excel文件 Name和Path
        /// <summary>
        /// One entry per counted file: the name parts taken by CountEachGCL, the two quantities
        /// returned by the Count methods and the change flag read by GetChangeData. The copy
        /// constructor copies every field; CountChangeData uses it when moving flagged entries into
        /// m_listStruEachGCLChange.
        /// </summary>
        private struct StruEachGCL
        {
            public string sHcdmclassNumber;
            public string sHcdmclass;
            public string sFloor;
            public int iFloor;
            public double dGCL;
            public double dMBL;         //计算模板量 暂时
            public string sFullPath;
            public string sType;
            public bool bChange;
            public StruEachGCL(StruEachGCL setData)
            {
                this.sHcdmclassNumber = setData.sHcdmclassNumber;
                this.sHcdmclass = setData.sHcdmclass;
                this.sFloor = setData.sFloor;
                this.iFloor = setData.iFloor;
                this.dGCL = setData.dGCL;
                this.dMBL = setData.dMBL;
                this.sFullPath = setData.sFullPath;
                this.sType = setData.sType;
                this.bChange = setData.bChange;                
            }
        };

        /// <summary>
        /// Category totals of dGCL from the first folder, set by CountGCL(true) and subtracted in
        /// CountCompare.
        /// </summary>
        double m_dZhuAllOld = 0d;
        double m_dLiangAllOld = 0d;
        double m_dBanAllOld = 0d;
        double m_dQiangAllOld = 0d;
        double m_dLoutiAllOld = 0d;
        double m_dZhuangAllOld = 0d;

        /// <summary>
        /// Category totals of dGCL from the second folder, set by CountGCL(false); CountCompare
        /// subtracts the Old totals from these.
        /// </summary>
        double m_dZhuAllNew = 0d;
        double m_dLiangAllNew = 0d;
        double m_dBanAllNew = 0d;
        double m_dQiangAllNew = 0d;
        double m_dLoutiAllNew = 0d;
        double m_dZhuangAllNew = 0d;

        /// <summary>
        /// Category totals of dMBL from the first folder, set alongside the dGCL totals.
        /// </summary>
        double m_dZhuMBLOld = 0d;
        double m_dLiangMBLOld = 0d;
        double m_dBanMBLOld = 0d;
        double m_dQiangMBLOld = 0d;
        double m_dLoutiMBLOld = 0d;
        double m_dZhuangMBLOld = 0d;

        /// <summary>
        /// Category totals of dMBL from the second folder, compared against the Old fields in
        /// CountCompare.
        /// </summary>
        double m_dZhuMBLNew = 0d;
        double m_dLiangMBLNew = 0d;
        double m_dBanMBLNew = 0d;
        double m_dQiangMBLNew = 0d;
        double m_dLoutiMBLNew = 0d;
        double m_dZhuangMBLNew = 0d;

        /// <summary>
        /// Entries for the folder currently being read; CountGCL clears it first, so after a full
        /// comparison it holds only the second folder's entries.
        /// </summary>
        List<StruEachGCL> m_listStruEachGCL = new List<StruEachGCL>();
        /// <summary>
        /// Filled by CountChangeData from entries whose bChange is set; BtClickDetailData reads it,
        /// so it stays empty until a comparison has finished.
        /// </summary>
        List<StruEachGCL> m_listStruEachGCLChange = new List<StruEachGCL>();       //变更的数据
        private string m_sFloor = "";
        /// <summary>
        /// Category codes matched against the first dash-separated part of each file name;
        /// CountGJGCL and CountGCL branch on these together with the two GlobalTools codes for the
        /// Ban and Qiang variants.
        /// </summary>
        private string m_strTypeCodeZhu = "A21201";
        private string m_strTypeCodeLiang = "A21001";
        private string m_strTypeCodeBan = "A21101";
        private string m_strTypeCodeQiang = "A21301";
        private string m_strTypeCodeLouti = "A21401";
        private string m_strTypeCodeZhuang = "A21601";


        /// <summary>
        /// Fixed sub-type keys for categories with a single grid row; CountGJGCL assigns them and
        /// CountGCL adds the same keys. m_sZhuangType also marks the Zhuang dictionary for the
        /// non-positive-floor filter in both table builders.
        /// </summary>
        private string m_sZhuType = "矩形柱";
        private string m_sBanType = "矩形板";
        private string m_sLoutiType = "单跑楼梯";
        private string m_sZhuangType = "方桩";

        /// <summary>
        /// Ordered set of every floor seen since the comparison started; it is cleared only in
        /// CDMCompareThread, so the new-folder and difference tables get columns for floors from
        /// both folders.
        /// </summary>
        private SortedSet<int> m_setFloor = new SortedSet<int>();       //记录每个文件的楼层号
        /// <summary>
        /// Working dictionaries for the read in progress, mapping sub-type name to floor number to
        /// summed dGCL. CountGCL clears them and adds new inner SortedDictionary objects on every
        /// run, which keeps the inner data of the Old and New copies apart.
        /// </summary>
        private Dictionary<string, SortedDictionary<int, double>> m_dicTypeToGCLZhu = new Dictionary<string, SortedDictionary<int, double>>();
        private Dictionary<string, SortedDictionary<int, double>> m_dicTypeToGCLLiang = new Dictionary<string, SortedDictionary<int, double>>();
        private Dictionary<string, SortedDictionary<int, double>> m_dicTypeToGCLBan = new Dictionary<string, SortedDictionary<int, double>>();
        private Dictionary<string, SortedDictionary<int, double>> m_dicTypeToGCLQiang = new Dictionary<string, SortedDictionary<int, double>>();
        private Dictionary<string, SortedDictionary<int, double>> m_dicTypeToGCLLouti = new Dictionary<string, SortedDictionary<int, double>>();
        private Dictionary<string, SortedDictionary<int, double>> m_dicTypeToGCLZhuang = new Dictionary<string, SortedDictionary<int, double>>();
        /// <summary>
        /// Floor number to the value CountLiang subtracts from the Liang height when working out
        /// dMBL; a floor that is not in the map subtracts 0.
        /// </summary>
        private Dictionary<int, double> m_mapBanHeight = new Dictionary<int, double>();

        /// <summary>
        /// Snapshot of the working dictionaries after the first folder is read; the outer
        /// dictionary is a new copy, and the inner SortedDictionary objects are the ones built in
        /// that run.
        /// </summary>
        private Dictionary<string, SortedDictionary<int, double>> m_dicTypeToGCLZhuOld = new Dictionary<string, SortedDictionary<int, double>>();
        private Dictionary<string, SortedDictionary<int, double>> m_dicTypeToGCLLiangOld = new Dictionary<string, SortedDictionary<int, double>>();
        private Dictionary<string, SortedDictionary<int, double>> m_dicTypeToGCLBanOld = new Dictionary<string, SortedDictionary<int, double>>();
        private Dictionary<string, SortedDictionary<int, double>> m_dicTypeToGCLQiangOld = new Dictionary<string, SortedDictionary<int, double>>();
        private Dictionary<string, SortedDictionary<int, double>> m_dicTypeToGCLLoutiOld = new Dictionary<string, SortedDictionary<int, double>>();
        private Dictionary<string, SortedDictionary<int, double>> m_dicTypeToGCLZhuangOld = new Dictionary<string, SortedDictionary<int, double>>();


        /// <summary>
        /// Snapshot after the second folder is read, used by the new-folder grids and as the
        /// minuend in ShowTableDataCompare.
        /// </summary>
        private Dictionary<string, SortedDictionary<int, double>> m_dicTypeToGCLZhuNew = new Dictionary<string, SortedDictionary<int, double>>();
        private Dictionary<string, SortedDictionary<int, double>> m_dicTypeToGCLLiangNew = new Dictionary<string, SortedDictionary<int, double>>();
        private Dictionary<string, SortedDictionary<int, double>> m_dicTypeToGCLBanNew = new Dictionary<string, SortedDictionary<int, double>>();
        private Dictionary<string, SortedDictionary<int, double>> m_dicTypeToGCLQiangNew = new Dictionary<string, SortedDictionary<int, double>>();
        private Dictionary<string, SortedDictionary<int, double>> m_dicTypeToGCLLoutiNew = new Dictionary<string, SortedDictionary<int, double>>();
        private Dictionary<string, SortedDictionary<int, double>> m_dicTypeToGCLZhuangNew = new Dictionary<string, SortedDictionary<int, double>>();


        public UserControlADMChange()
        {
            InitializeComponent();
            // Registers the handler that fills m_mapBanHeight; CountLiang reads that map, so it
            // has to be filled before a comparison runs.
            this.Loaded += new RoutedEventHandler(UserControlADMChange_Loaded);
        }
        private void UserControlADMChange_Loaded(object sender, RoutedEventArgs e)
        {
            // Floors -2, -1 and 1 to 27 get entries, and the loop covers 2 to 24 inclusive. Floor
            // 0 and any floor above 27 are left out, so CountLiang subtracts nothing for them.
            m_mapBanHeight.Add(-2, 800.0);
            m_mapBanHeight.Add(-1, 150.0);
            m_mapBanHeight.Add(1, 180.0);
            for (int i = 2; i <= 24; i++)
            {
                m_mapBanHeight.Add(i, 130.0);
            }
            m_mapBanHeight.Add(25, 120.0);
            m_mapBanHeight.Add(26, 120.0);
            m_mapBanHeight.Add(27, 120.0);
        }
        void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Lets the user choose the first folder. The path is kept only as the label's content,
        /// which CDMCompareThread reads back through the dispatcher; cancelling keeps the previous
        /// path.
        /// </summary>
        void BtClickCDMPath(object sender, RoutedEventArgs e)
        {
            try
            {
                VistaFolderBrowserDialog folderDialog = new VistaFolderBrowserDialog();
                bool res = folderDialog.ShowDialog();
                if (res != true)
                    return;
                else
                {
                    string strPath = folderDialog.SelectedPath;
                    CDMPath.Content =strPath;
                }
            }catch(Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("发生错误！" + ex.Message, "错误");
            }
        }
        /// <summary>
        /// Works like BtClickCDMPath but stores the second folder in CDMPathNew.
        /// </summary>
        void BtClickCDMChangePath(object sender, RoutedEventArgs e)
        {
            try
            {
                VistaFolderBrowserDialog folderDialog = new VistaFolderBrowserDialog();
                bool res = folderDialog.ShowDialog();
                if (res != true)
                    return;
                else
                {
                    string strPath = folderDialog.SelectedPath;
                    CDMPathNew.Content = strPath;
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("发生错误！" + ex.Message, "错误");
            }
        }

        /// <summary>
        /// Worker running CDMCompareThread; kept so a later click can check whether a run is still
        /// alive.
        /// </summary>
        Thread m_threadCompare;
        void BtClickCDMCompare(object sender, RoutedEventArgs e)
        {
            try
            {
                // A comparison still running is left to finish; the click is ignored.
                if (m_threadCompare != null && m_threadCompare.IsAlive)
                {
                    return;
                }
                // The work runs off the UI thread, so the window can repaint the progress bar
                // while files are read.
                m_threadCompare = new Thread(new ThreadStart(CDMCompareThread));
                m_threadCompare.Start();               
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("发生错误！" + ex.Message, "错误");
            }
        }

        /// <summary>
        /// Runs the whole comparison on the worker thread: it reads the first folder with
        /// CountGCL(true), then the second with CountGCL(false), then fills the difference grids
        /// and the changed list. The order matters because CountCompare subtracts the Old fields
        /// from the New ones, and CountChangeData reads m_listStruEachGCL, which by then holds the
        /// second folder's entries.
        /// </summary>
        private void CDMCompareThread()
        {   //进度条显示
            this.Dispatcher.Invoke(new System.Action(delegate
            {
                pb.Visibility = System.Windows.Visibility.Visible;
                tb.Visibility = System.Windows.Visibility.Visible;
                CompareResult.Visibility = System.Windows.Visibility.Hidden;
            }));            
            // Cleared once per comparison, so the floor columns come from this run's files only.
            m_setFloor.Clear();
            string foldPath = "";
            this.Dispatcher.Invoke(new Action(delegate
            {
                // Label content belongs to the UI thread, so it is read inside Invoke; Invoke is
                // synchronous, so foldPath is set before the check below.
                foldPath = CDMPath.Content.ToString();
            }));
            // Both folders must have been chosen before the comparison can run.
            if (foldPath == "" || Directory.Exists(foldPath) == false)
            {
                System.Windows.Forms.MessageBox.Show("请选择CDM集路径", "提示");
                return;
            }

            List<string> listStrPath = new List<string>() { };
            // Cleared because getFileName reports an existing name as a duplicate, so names left
            // from an earlier run would block every file.
            m_dicNameToPath.Clear();
            //文件夹下所有excel获取
            getDirectory(foldPath, ref listStrPath, ref m_dicNameToPath);
            // Reads and totals the first folder, storing the results in the Old fields and the old
            // grids.
            CountGCL(true);
            //获取新文件夹下数据
            this.Dispatcher.Invoke(new Action(delegate
            {
                foldPath = CDMPathNew.Content.ToString();
            }));             
            // A missing second folder stops the run here, after the old tables have already been
            // filled.
            if (foldPath == "" || Directory.Exists(foldPath) == false)
            {
                System.Windows.Forms.MessageBox.Show("请选择CDM集路径", "提示");
                return;
            }
            // Both collections are emptied again so that only the second folder's files are
            // counted.
            listStrPath.Clear();
            m_dicNameToPath.Clear();
            //文件夹下所有excel获取
            getDirectory(foldPath, ref listStrPath, ref m_dicNameToPath);
            CountGCL(false);
            //计算新的文件改变数据
            CountCompare();
            // Must run after CountGCL(false), since it scans m_listStruEachGCL for flagged entries
            // of the second folder.
            CountChangeData();
            System.Windows.Forms.MessageBox.Show("成功！", "提示");
        }
        /// <summary>
        /// Shows the progress controls and resets the bar to 0 of 1 with empty text before a folder
        /// read begins.
        /// </summary>
        void ProgressInit()
        {
            this.Dispatcher.Invoke(new System.Action(delegate
            {
                tb.Visibility = System.Windows.Visibility.Visible;
                pb.Visibility = System.Windows.Visibility.Visible;
                pb.Minimum = 0;
                pb.Value = 0;
                pb.Maximum = 1;
                tb.Text = "";
            }));
        }
        /// <summary>
        /// Sets the bar range to 0..iSetMax. With zero files the range becomes 0..0, which
        /// ProgressBegin then shows as finished.
        /// </summary>
        void ProgressSet(int iSetMax)
        {
            this.Dispatcher.Invoke(new System.Action(delegate
            {
                pb.Minimum = 0;
                pb.Value = 0;
                pb.Maximum = 1;
                pb.Maximum = iSetMax;
                pb.Value = 0;
            }));
        }
        /// <summary>
        /// Moves the bar to i and writes the status text. When i equals Maximum the finished text
        /// is used, which also avoids dividing by a zero Maximum; otherwise the percent is i*100
        /// divided by the double Maximum and truncated, so 3 of 8 gives 37.
        /// </summary>
        void ProgressBegin(int i, string sDescripe, string sObject)
        {
            this.Dispatcher.Invoke(new System.Action(delegate
            {
                pb.Value = i;
                string strForPb = "";
                if (i == pb.Maximum)
                {
                    strForPb = sDescripe + ":一共要处理" + pb.Maximum + "个" + sObject + ",已经处理完成";
                }
                else
                {
                    strForPb = sDescripe + ":一共要处理" + pb.Maximum + "个" + sObject + ",正在处理第" + i + "个" + sObject + ",完成" + (int)(i * 100 / pb.Maximum) + "%";
                }
                tb.Text = strForPb;
            }));
        }

        /// <summary>
        /// Lists every changed entry of the last comparison in one message box, one per line, with
        /// its name, floor text and both quantities to three decimals.
        /// </summary>
        private void BtClickDetailData(object sender, RoutedEventArgs e)
        {
            if (m_listStruEachGCLChange.Count == 0)
            {
                System.Windows.Forms.MessageBox.Show("没有变更的构件！", "提示");
                return;
            }
            string sDetail = "";
            foreach (StruEachGCL eachGCL in m_listStruEachGCLChange)
            {
                sDetail = sDetail + eachGCL.sHcdmclassNumber + "  楼层:" + eachGCL.sFloor + "  工程量:" + eachGCL.dGCL.ToString("f3") + "  模板量:" + eachGCL.dMBL.ToString("f3") + "\n";
            }
            System.Windows.Forms.MessageBox.Show(sDetail, "详细数据");
        }
        /// <summary>
        /// Copies the entries whose bChange was set by GetChangeData into m_listStruEachGCLChange
        /// and joins their names with semicolons, so two flagged files give "name1;name2;". It then
        /// hides the progress controls and shows that list, or the no-change text when nothing is
        /// flagged.
        /// </summary>
        private void CountChangeData()
        {
            m_listStruEachGCLChange.Clear();
            string sChangeList = "";
            foreach (StruEachGCL eachGCL in m_listStruEachGCL)
            {
                if (eachGCL.bChange)
                {
                    sChangeList = sChangeList + eachGCL.sHcdmclassNumber + ";";
                    m_listStruEachGCLChange.Add(new StruEachGCL(eachGCL));
                }
            }
            if (sChangeList == "")
            {
                sChangeList = "完全一样";
            }
            //进度条不显示
            this.Dispatcher.Invoke(new System.Action(delegate
            {
                pb.Visibility = System.Windows.Visibility.Hidden;
                tb.Visibility = System.Windows.Visibility.Hidden;
                CompareResult.Visibility = System.Windows.Visibility.Visible;
                CompareResult.Content = sChangeList;
            }));
        }
        /// <summary>
        /// Writes the new-minus-old category totals to the difference text blocks and rebuilds the
        /// six difference grids, all on the UI thread because it touches controls. An old total of
        /// 10.5 and a new one of 12 shows 1.500.
        /// </summary>
        private void CountCompare()
        {
            this.Dispatcher.Invoke(new Action(delegate
            {   //结果统计中计算表格：
                tbZhuCountChange.Text = (m_dZhuAllNew - m_dZhuAllOld).ToString("f3");
                tbBanCountChange.Text = (m_dBanAllNew - m_dBanAllOld).ToString("f3");
                tbQiangAllCountChange.Text = (m_dQiangAllNew - m_dQiangAllOld).ToString("f3");
                tbLiangAllCountChange.Text = (m_dLiangAllNew - m_dLiangAllOld).ToString("f3");
                tbLoutiAllCountChange.Text = (m_dLoutiAllNew - m_dLoutiAllOld).ToString("f3");
                tbZhuangAllCountChange.Text = (m_dZhuangAllNew - m_dZhuangAllOld).ToString("f3");
                tbZhuMBLCountChange.Text = (m_dZhuMBLNew - m_dZhuMBLOld).ToString("f3");
                tbBanMBLCountChange.Text = (m_dBanMBLNew - m_dBanMBLOld).ToString("f3");
                tbQiangMBLAllCountChange.Text = (m_dQiangMBLNew - m_dQiangMBLOld).ToString("f3");
                tbLiangMBLAllCountChange.Text = (m_dLiangMBLNew - m_dLiangMBLOld).ToString("f3");
                tbLoutiMBLAllCountChange.Text = (m_dLoutiMBLNew - m_dLoutiMBLOld).ToString("f3");
                tbZhuangMBLAllCountChange.Text = (m_dZhuangMBLNew - m_dZhuangMBLOld).ToString("f3");

                ShowZhuTableCompare();
                ShowLiangTableCompare();
                ShowBanTableCompare();
                ShowQiangTableCompare();
                ShowLoutiTableCompare();
                ShowZhuangTableCompare();
            }));
        }
        /// <summary>
        /// Reads every file in m_dicNameToPath, then groups the entries by category, sub-type and
        /// floor and sums both quantities per category. The results go to the Old or New fields
        /// depending on bOldOrNew, and that side's text blocks and grids are filled. Reading only
        /// fills m_listStruEachGCL; the per-type dictionaries are built afterwards.
        /// </summary>
        private void CountGCL(bool bOldOrNew)       //true:old false:new
        {
            // Emptied so that each call works on one folder; the previous folder's results survive
            // only in the Old or New snapshots.
            m_listStruEachGCL.Clear();
            m_dicTypeToGCLZhu.Clear();
            m_dicTypeToGCLLiang.Clear();
            m_dicTypeToGCLBan.Clear();
            m_dicTypeToGCLQiang.Clear();
            m_dicTypeToGCLLouti.Clear();
            m_dicTypeToGCLZhuang.Clear();
            //初始化进度条
            ProgressInit();
            // One bar step per file name in the map.
            ProgressSet(m_dicNameToPath.Count);
            string sDescripe = "";
            if (bOldOrNew == true)
            {
                sDescripe = "读取原来的CDM文件夹";
            }
            else
            {
                sDescripe = "读取变更后的CDM文件夹";
            }
            int iNum = 0;
            foreach (KeyValuePair<string, string> kvp in m_dicNameToPath)
            {
                string sName = kvp.Key;
                string sPath = kvp.Value;
                // The return value is ignored: a file that fails is reported inside CountEachGCL
                // and simply leaves no entry, while the bar still advances.
                CountEachGCL(sName, sPath);
                //显示进度条
                ProgressBegin(++iNum, sDescripe, "文件");
            }
            // Forces the finished text, including when the map is empty and the loop never ran.
            ProgressBegin(m_dicNameToPath.Count, sDescripe, "文件");
            // The keys added here fix the grid rows and their order: Liang and Qiang get five rows
            // each, and the other categories get one each. Sub-types outside these keys are
            // remapped or skipped below.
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

            double dZhuAll = 0.0;
            double dLiangAll = 0.0;
            double dBanAll = 0.0;
            double dQiangAll = 0.0;
            double dLoutiAll = 0.0;
            double dZhuangAll = 0.0;

            //计算工程量
            double dZhuMBL = 0.0;
            double dLiangMBL = 0.0;
            double dBanMBL = 0.0;
            double dQiangMBL = 0.0;
            double dLoutiMBL = 0.0;
            double dZhuangMBL = 0.0;
            foreach (StruEachGCL eachGCL in m_listStruEachGCL)
            {
                //计算体积
                double dGCL = eachGCL.dGCL;
                double dMBL = eachGCL.dMBL;
                string sType = eachGCL.sHcdmclass;
                int iFloor = eachGCL.iFloor;
                string sSubType = eachGCL.sType;
                // Each entry is routed by its category code; an entry whose code matches none,
                // such as a file CountGJGCL marked as unknown type, is left out of every total.
                if (sType == m_strTypeCodeZhu)
                {
                    // Zhu, Ban, Louti and Zhuang accept only their single key; any other sub-type
                    // shows a message, and the entry is left out of both the dictionary and the
                    // totals.
                    if (!m_dicTypeToGCLZhu.ContainsKey(sSubType))
                    {
                        System.Windows.MessageBox.Show("存在错误,不包含类型:" + sSubType + ",路径:" + eachGCL.sFullPath);
                        continue;
                    }
                    // A floor key is created at 0 on first use so that += can accumulate; two
                    // entries on floor 3 with 1.2 and 0.8 give 2.0.
                    if (!m_dicTypeToGCLZhu[sSubType].ContainsKey(iFloor))
                    {
                        m_dicTypeToGCLZhu[sSubType].Add(iFloor, 0);
                    }
                    m_dicTypeToGCLZhu[sSubType][iFloor] += dGCL;
                    dZhuAll += dGCL;
                    dZhuMBL += dMBL;
                }
                else if (sType == m_strTypeCodeLiang)
                {
                    // A Liang sub-type that is not among the five keys is counted under "L" rather
                    // than dropped, so its amount still reaches the totals.
                    if(!m_dicTypeToGCLLiang.ContainsKey(sSubType))
                    {
                        sSubType = "L";
                    }
                    if (!m_dicTypeToGCLLiang[sSubType].ContainsKey(iFloor))
                    {
                        m_dicTypeToGCLLiang[sSubType].Add(iFloor, 0);
                    }
                    m_dicTypeToGCLLiang[sSubType][iFloor] += dGCL;
                    dLiangAll += dGCL;
                    dLiangMBL += dMBL;
                }
                else if (sType == m_strTypeCodeBan || sType == GlobalTools.m_strTypeCodeBanSpecial)
                {
                    if (!m_dicTypeToGCLBan.ContainsKey(sSubType))
                    {
                        System.Windows.MessageBox.Show("存在错误,不包含类型:" + sSubType + ",路径:" + eachGCL.sFullPath);
                        continue;
                    }
                    if (!m_dicTypeToGCLBan[sSubType].ContainsKey(iFloor))
                    {
                        m_dicTypeToGCLBan[sSubType].Add(iFloor, 0);
                    }
                    m_dicTypeToGCLBan[sSubType][iFloor] += dGCL;
                    dBanAll += dGCL;
                    dBanMBL += dMBL;
                }
                else if (sType == m_strTypeCodeQiang || sType== GlobalTools.m_strTypeCodeQiangSpecial)
                {
                    // A Qiang sub-type outside the five shapes falls into the "一" row, the same
                    // default that CountQiang assigns.
                    if (!m_dicTypeToGCLQiang.ContainsKey(sSubType))
                    {
                        sSubType = "一";
                    }
                    if (!m_dicTypeToGCLQiang[sSubType].ContainsKey(iFloor))
                    {
                        m_dicTypeToGCLQiang[sSubType].Add(iFloor, 0);
                    }
                    m_dicTypeToGCLQiang[sSubType][iFloor] += dGCL;
                    dQiangAll += dGCL;
                    dQiangMBL += dMBL;
                }
                else if (sType == m_strTypeCodeLouti)
                {
                    if (!m_dicTypeToGCLLouti.ContainsKey(sSubType))
                    {
                        System.Windows.MessageBox.Show("存在错误,不包含类型:" + sSubType + ",路径:" + eachGCL.sFullPath);
                        continue;
                    }
                    if (!m_dicTypeToGCLLouti[sSubType].ContainsKey(iFloor))
                    {
                        m_dicTypeToGCLLouti[sSubType].Add(iFloor, 0);
                    }
                    m_dicTypeToGCLLouti[sSubType][iFloor] += dGCL;
                    dLoutiAll += dGCL;
                    dLoutiMBL += dMBL;
                }
                else if (sType == m_strTypeCodeZhuang)
                {
                    if (!m_dicTypeToGCLZhuang.ContainsKey(sSubType))
                    {
                        System.Windows.MessageBox.Show("存在错误,不包含类型:" + sSubType + ",路径:" + eachGCL.sFullPath);
                        continue;
                    }
                    if (!m_dicTypeToGCLZhuang[sSubType].ContainsKey(iFloor))
                    {
                        m_dicTypeToGCLZhuang[sSubType].Add(iFloor, 0);
                    }
                    m_dicTypeToGCLZhuang[sSubType][iFloor] += dGCL;
                    dZhuangAll += dGCL;
                    dZhuangMBL += dMBL;
                }
            }                        
            //显示过相关的列表，必须显示在线程开启的地方，子线程无法获取控件的真实状态       
            if (bOldOrNew)
            {
                // Totals and snapshots go to the Old fields when the first folder is read.
                m_dZhuAllOld = dZhuAll;
                m_dLiangAllOld = dLiangAll;
                m_dBanAllOld = dBanAll;
                m_dQiangAllOld = dQiangAll;
                m_dLoutiAllOld = dLoutiAll;
                m_dZhuangAllOld = dZhuangAll;
                m_dZhuMBLOld = dZhuMBL;
                m_dLiangMBLOld = dLiangMBL;
                m_dBanMBLOld = dBanMBL;
                m_dQiangMBLOld = dQiangMBL;
                m_dLoutiMBLOld = dLoutiMBL;
                m_dZhuangMBLOld = dZhuangMBL;
                // A new outer Dictionary is made so that the next CountGCL, which clears the
                // working dictionary, leaves this snapshot intact; the inner SortedDictionary
                // objects are shared, but the next run replaces them rather than changing them.
                m_dicTypeToGCLZhuOld = new Dictionary<string, SortedDictionary<int, double>>(m_dicTypeToGCLZhu);
                m_dicTypeToGCLLiangOld = new Dictionary<string, SortedDictionary<int, double>>(m_dicTypeToGCLLiang);
                m_dicTypeToGCLBanOld = new Dictionary<string, SortedDictionary<int, double>>(m_dicTypeToGCLBan);
                m_dicTypeToGCLQiangOld = new Dictionary<string, SortedDictionary<int, double>>(m_dicTypeToGCLQiang);
                m_dicTypeToGCLLoutiOld = new Dictionary<string, SortedDictionary<int, double>>(m_dicTypeToGCLLouti);
                m_dicTypeToGCLZhuangOld = new Dictionary<string, SortedDictionary<int, double>>(m_dicTypeToGCLZhuang);

                // Text blocks for the first folder's totals; Invoke carries the assignments to the
                // UI thread.
                this.Dispatcher.Invoke(new Action(delegate
                    {   //结果统计中计算表格：
                        tbZhuCount.Text = dZhuAll.ToString("f3");
                        tbBanCount.Text = dBanAll.ToString("f3");
                        tbQiangAllCount.Text = dQiangAll.ToString("f3");
                        tbLiangAllCount.Text = dLiangAll.ToString("f3");
                        tbLoutiAllCount.Text = dLoutiAll.ToString("f3");
                        tbZhuangAllCount.Text = dZhuangAll.ToString("f3");
                        tbZhuMBLCount.Text = dZhuMBL.ToString("f3");
                        tbBanMBLCount.Text = dBanMBL.ToString("f3");
                        tbQiangMBLAllCount.Text = dQiangMBL.ToString("f3");
                        tbLiangMBLAllCount.Text = dLiangMBL.ToString("f3");
                        tbLoutiMBLAllCount.Text = dLoutiMBL.ToString("f3");
                        tbZhuangMBLAllCount.Text = dZhuangMBL.ToString("f3");
                }));
            }
            else
            {
                // The same assignments for the second folder; CountCompare subtracts the Old
                // values from these.
                m_dZhuAllNew = dZhuAll;
                m_dLiangAllNew = dLiangAll;
                m_dBanAllNew = dBanAll;
                m_dQiangAllNew = dQiangAll;
                m_dLoutiAllNew = dLoutiAll;
                m_dZhuangAllNew = dZhuangAll;
                m_dZhuMBLNew = dZhuMBL;
                m_dLiangMBLNew = dLiangMBL;
                m_dBanMBLNew = dBanMBL;
                m_dQiangMBLNew = dQiangMBL;
                m_dLoutiMBLNew = dLoutiMBL;
                m_dZhuangMBLNew = dZhuangMBL;
                m_dicTypeToGCLZhuNew = new Dictionary<string, SortedDictionary<int, double>>(m_dicTypeToGCLZhu);
                m_dicTypeToGCLLiangNew = new Dictionary<string, SortedDictionary<int, double>>(m_dicTypeToGCLLiang);
                m_dicTypeToGCLBanNew = new Dictionary<string, SortedDictionary<int, double>>(m_dicTypeToGCLBan);
                m_dicTypeToGCLQiangNew = new Dictionary<string, SortedDictionary<int, double>>(m_dicTypeToGCLQiang);
                m_dicTypeToGCLLoutiNew = new Dictionary<string, SortedDictionary<int, double>>(m_dicTypeToGCLLouti);
                m_dicTypeToGCLZhuangNew = new Dictionary<string, SortedDictionary<int, double>>(m_dicTypeToGCLZhuang);
                this.Dispatcher.Invoke(new Action(delegate
                    {   //结果统计中计算表格：
                        tbZhuCountNew.Text = dZhuAll.ToString("f3");
                        tbBanCountNew.Text = dBanAll.ToString("f3");
                        tbQiangAllCountNew.Text = dQiangAll.ToString("f3");
                        tbLiangAllCountNew.Text = dLiangAll.ToString("f3");
                        tbLoutiAllCountNew.Text = dLoutiAll.ToString("f3");
                        tbZhuangAllCountNew.Text = dZhuangAll.ToString("f3");
                        tbZhuMBLCountNew.Text = dZhuMBL.ToString("f3");
                        tbBanMBLCountNew.Text = dBanMBL.ToString("f3");
                        tbQiangMBLAllCountNew.Text = dQiangMBL.ToString("f3");
                        tbLiangMBLAllCountNew.Text = dLiangMBL.ToString("f3");
                        tbLoutiMBLAllCountNew.Text = dLoutiMBL.ToString("f3");
                        tbZhuangMBLAllCountNew.Text = dZhuangMBL.ToString("f3");

                    }));
            }

            // Rebuilds this side's six grids from the data just stored.
            this.Dispatcher.Invoke(new Action(delegate
            {
                ShowZhuTable(bOldOrNew);
                ShowLiangTable(bOldOrNew);
                ShowBanTable(bOldOrNew);
                ShowQiangTable(bOldOrNew);
                ShowLoutiTable(bOldOrNew);
                ShowZhuangTable(bOldOrNew);
            }));
        }
        private void ShowZhuTable(bool bOldOrNew)
        {
            if (bOldOrNew)
            {
                // Called right after the Old copy is made, so the working dictionary still holds
                // the same inner data as m_dicTypeToGCLZhuOld.
                ShowTableData(ref dataGridZhu, ref m_itemsZhu, ref m_dicTypeToGCLZhu);
            }
            else
            {
                ShowTableData(ref dataGridZhuNew, ref m_itemsZhuNew, ref m_dicTypeToGCLZhuNew);
            }
        }
        private void ShowLiangTable(bool bOldOrNew)
        {
            if (bOldOrNew)
            {
                ShowTableData(ref dataGridLiang, ref m_itemsLiang, ref m_dicTypeToGCLLiangOld);
            }
            else
            {
                ShowTableData(ref dataGridLiangNew, ref m_itemsLiangNew, ref m_dicTypeToGCLLiangNew);
            }
        }
        private void ShowBanTable(bool bOldOrNew)
        {
            if (bOldOrNew)
            {
                ShowTableData(ref dataGridBan, ref m_itemsBan, ref m_dicTypeToGCLBanOld);
            }
            else
            {
                ShowTableData(ref dataGridBanNew, ref m_itemsBanNew, ref m_dicTypeToGCLBanNew);
            }
        }
        private void ShowQiangTable(bool bOldOrNew)
        {
            if (bOldOrNew)
            {
                ShowTableData(ref dataGridQiang, ref m_itemsQiang, ref m_dicTypeToGCLQiangOld);
            }
            else
            {
                ShowTableData(ref dataGridQiangNew, ref m_itemsQiangNew, ref m_dicTypeToGCLQiangNew);
            }
        }
        private void ShowLoutiTable(bool bOldOrNew)
        {
            if (bOldOrNew)
            {
                ShowTableData(ref dataGridLouti, ref m_itemsLouti, ref m_dicTypeToGCLLoutiOld);
            }
            else
            {
                ShowTableData(ref dataGridLoutiNew, ref m_itemsLoutiNew, ref m_dicTypeToGCLLoutiNew);
            }
        }
        private void ShowZhuangTable(bool bOldOrNew)
        {
            if (bOldOrNew)
            {
                ShowTableData(ref dataGridZhuang, ref m_itemsZhuang, ref m_dicTypeToGCLZhuangOld);
            }
            else
            {

                ShowTableData(ref dataGridZhuangNew, ref m_itemsZhuangNew, ref m_dicTypeToGCLZhuangNew);
            }
        }
        /// <summary>
        /// Rebuilds one grid with one row per sub-type key in dictionary order plus a final total
        /// row, one type column, and one column per floor in m_setFloor that holds the summed
        /// quantity to three decimals. The ref parameters are read through but never reassigned.
        /// </summary>
        private void ShowTableData(ref DataGrid dataGrid, ref ObservableCollection<ExpandoObject> itemsData, ref Dictionary<string, SortedDictionary<int, double>> dicTypeToGCL)
        {
            itemsData.Clear();
            dataGrid.Columns.Clear();
            //先添加类型列
            foreach (KeyValuePair<string, SortedDictionary<int, double>> kvp in dicTypeToGCL)
            {
                // TypeData is the first key added, so it is the first pair when the row is read
                // back as an IDictionary below.
                dynamic dynamicType = new ExpandoObject();
                dynamicType.TypeData = kvp.Key;
                itemsData.Add(dynamicType);
            }
            // total row
            dynamic dynamicTotal = new ExpandoObject();
            string sTotal = "总工程量";
            dynamicTotal.TypeData = sTotal;
            itemsData.Add(dynamicTotal);


            dataGrid.Columns.Add(new DataGridTextColumn()
            {
                Header = "类型",
                Binding = new System.Windows.Data.Binding("TypeData")
            });
            // ItemsSource is set before the floor keys exist; the floor columns bind by name to
            // keys added later.
            dataGrid.ItemsSource = itemsData;
            //添加数据列            
            foreach (int iFloorNum in m_setFloor)
            {   //桩只显示非正数楼层
                // A dictionary that holds the Zhuang key is treated as the Zhuang grid and shows
                // floors 0 and below only: with floors {-2,-1,1,2} it gets columns for -2 and -1.
                if (dicTypeToGCL.ContainsKey(m_sZhuangType) && iFloorNum > 0)
                {
                    continue;
                }
                // Column key such as FloorNum-2 for floor -2; the same name is used as the binding
                // path.
                string sAddColumnName = "FloorNum" + iFloorNum;
                double dTotal = 0;      //用于计算总的
                foreach (IDictionary<string, object> item in itemsData)
                {
                    // Skips rows with no keys; every row built above has TypeData, so this only
                    // guards against an empty row.
                    if (item.Count == 0)
                    {
                        continue;
                    }
                    // Reads the row's type name from its first key, TypeData.
                    string sType = item.First().Value.ToString();
                    double value = 0;
                    if (dicTypeToGCL.ContainsKey(sType) && dicTypeToGCL[sType].ContainsKey(iFloorNum))
                    {
                        value = dicTypeToGCL[sType][iFloorNum];
                        item.Add(sAddColumnName, value.ToString("f3"));
                    }
                    else
                    {
                        //目前这里只有总工程量已经0.0情况
                        if (sType == sTotal)
                        {
                            // The total row receives the running sum of the type rows for this
                            // floor: rows of 1.2 and 0.8 give 2.000.
                            item.Add(sAddColumnName, dTotal.ToString("f3"));
                            continue;
                        }
                        // A type with no amount on this floor shows 0.000.
                        value = 0;
                        item.Add(sAddColumnName, value.ToString("f3"));
                    }
                    dTotal += value;
                }
                dataGrid.Columns.Add(new DataGridTextColumn()
                {
                    Header = "楼层" + iFloorNum,
                    Binding = new System.Windows.Data.Binding(sAddColumnName)
                });
            }
        }
        private void ShowZhuTableCompare()
        {
            ShowTableDataCompare(ref dataGridZhuChange, ref m_itemsZhuChange, ref m_dicTypeToGCLZhuOld, ref m_dicTypeToGCLZhuNew);
        }
        private void ShowLiangTableCompare()
        {
            ShowTableDataCompare(ref dataGridLiangChange, ref m_itemsLiangChange, ref m_dicTypeToGCLLiangOld, ref m_dicTypeToGCLLiangNew);
        }
        private void ShowBanTableCompare()
        {
            ShowTableDataCompare(ref dataGridBanChange, ref m_itemsBanChange, ref m_dicTypeToGCLBanOld, ref m_dicTypeToGCLBanNew);
        }
        private void ShowQiangTableCompare()
        {
            ShowTableDataCompare(ref dataGridQiangChange, ref m_itemsQiangChange, ref m_dicTypeToGCLQiangOld, ref m_dicTypeToGCLQiangNew);
        }
        private void ShowLoutiTableCompare()
        {
            ShowTableDataCompare(ref dataGridLoutiChange, ref m_itemsLoutiChange, ref m_dicTypeToGCLLoutiOld, ref m_dicTypeToGCLLoutiNew);
        }
        private void ShowZhuangTableCompare()
        {
            ShowTableDataCompare(ref dataGridZhuangChange, ref m_itemsZhuangChange, ref m_dicTypeToGCLZhuangOld, ref m_dicTypeToGCLZhuangNew);
        }

        /// <summary>
        /// Uses the same layout as ShowTableData, but each cell is the new amount minus the old one
        /// for that type and floor, with a missing entry on either side counted as 0. Rows come
        /// from the old dictionary's keys, and the Zhuang check also looks at the old dictionary.
        /// </summary>
        private void ShowTableDataCompare(ref DataGrid dataGrid, ref ObservableCollection<ExpandoObject> itemsData, ref Dictionary<string, SortedDictionary<int, double>> dicTypeToGCL, ref Dictionary<string, SortedDictionary<int, double>> dicTypeToGCLNew)
        {
            itemsData.Clear();
            dataGrid.Columns.Clear();
            //先添加类型列
            //没有考虑到出现一些在new中，但是在old中没有出现的构件
            foreach (KeyValuePair<string, SortedDictionary<int, double>> kvp in dicTypeToGCL)
            {
                dynamic dynamicType = new ExpandoObject();
                dynamicType.TypeData = kvp.Key;
                itemsData.Add(dynamicType);
            }
            // total row
            dynamic dynamicTotal = new ExpandoObject();
            string sTotal = "总工程量";
            dynamicTotal.TypeData = sTotal;
            itemsData.Add(dynamicTotal);


            dataGrid.Columns.Add(new DataGridTextColumn()
            {
                Header = "类型",
                Binding = new System.Windows.Data.Binding("TypeData")
            });
            dataGrid.ItemsSource = itemsData;
            //添加数据列            
            foreach (int iFloorNum in m_setFloor)
            {
                //桩只显示非正数楼层
                if (dicTypeToGCL.ContainsKey(m_sZhuangType) && iFloorNum > 0)
                {
                    continue;
                }
                string sAddColumnName = "FloorNum" + iFloorNum;

                //在计算工程量和总工程量时，用new的总工程量减去old的总工程量即可
                double dTotal = 0;      //用于计算总的
                //计算差值
                foreach (IDictionary<string, object> item in itemsData)
                {
                    if (item.Count == 0)
                    {
                        continue;
                    }
                    string sType = item.First().Value.ToString();
                    // The total row is reached last, so dTotal already holds the sum of the
                    // differences above it: KL at +0.5 and L at -0.2 give 0.300.
                    if (sType == sTotal)
                    {
                        item.Add(sAddColumnName, dTotal.ToString("f3"));
                        continue;
                    }
                    //计算初原来的
                    double oldValue = 0;
                    if (dicTypeToGCL.ContainsKey(sType) && dicTypeToGCL[sType].ContainsKey(iFloorNum))
                    {
                        oldValue = dicTypeToGCL[sType][iFloorNum];
                    }
                    double newValue = 0;
                    if (dicTypeToGCLNew.ContainsKey(sType) && dicTypeToGCLNew[sType].ContainsKey(iFloorNum))
                    {
                        newValue = dicTypeToGCLNew[sType][iFloorNum];
                    }
                    // An old value of 2.0 and a new value of 2.6 on the same floor show 0.600; a
                    // floor found only in the new data shows its full new amount.
                    double value = newValue - oldValue;
                    item.Add(sAddColumnName, value.ToString("f3"));
                    dTotal += value;
                }
                dataGrid.Columns.Add(new DataGridTextColumn()
                {
                    Header = "楼层" + iFloorNum,
                    Binding = new System.Windows.Data.Binding(sAddColumnName)
                });
            }
        }
        /// <summary>
        /// Turns one file into a StruEachGCL entry. The name must have at least four dash-separated
        /// parts: the first is the category code and the second the floor text, so "A21201-B1-a-b"
        /// gives code A21201 and floor -1. The method shows a message and returns false when the
        /// name is too short or the sheet throws, and only a true result adds an entry to
        /// m_listStruEachGCL.
        /// </summary>
        private bool CountEachGCL(string sName, string sPath)
        {
            string[] subsName = sName.Split('-');
            if (subsName.Count() < 4)
            {
                System.Windows.Forms.MessageBox.Show("发生错误！" + sPath, "错误");
                return false;
            }
            StruEachGCL eachGCL = new StruEachGCL();
            eachGCL.sHcdmclassNumber = sName;
            eachGCL.sHcdmclass = subsName[0];
            eachGCL.sFloor = subsName[1];
            eachGCL.iFloor = GetFloorNum(subsName[1]);
            m_sFloor = eachGCL.sFloor;
            // The floor is recorded before the sheet is read, so a file that then fails still adds
            // a floor column.
            m_setFloor.Add(eachGCL.iFloor);

            string sType = "";
            //---按照类型取计算体积
            //可能需要对不同类型使用不同的方法计算不同的长宽高
            StruAttData attData = new StruAttData();
            // attData starts at 0 and false; each Count method sets dMBL, and GetChangeData can
            // only set bChange to true.
            attData.dMBL = 0;
            attData.bChange = false;
            // A sheet that cannot be read is reported and skipped like a badly named file.
            try
            {
                eachGCL.dGCL = CountGJGCL(eachGCL.sHcdmclass, sPath, ref sType, ref attData);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("发生错误！" + sPath + " " + ex.Message, "错误");
                return false;
            }
            eachGCL.dMBL = attData.dMBL;
            eachGCL.bChange = attData.bChange;
            eachGCL.sType = sType;
            eachGCL.sFullPath = sPath;
            //---
            m_listStruEachGCL.Add(eachGCL);
            return true;
        }
        /// <summary>
        /// Floor text containing a B becomes negative once the B is removed: "B2" gives -2 and "12"
        /// gives 12. Text that does not parse as an integer gives 0, and "B" alone also gives 0.
        /// </summary>
        private int GetFloorNum(string sFloorNum)
        {
            string sFN = sFloorNum;
            if (sFN.Contains("B"))
            {
                sFN = sFN.Replace("B", "");
                return StrToInt(sFN) * -1;
            }
            else
            {
                return StrToInt(sFN);
            }
        }
        /// <summary>
        /// Dispatches on the category code to the matching Count method and returns its quantity.
        /// sType receives the sub-type name, set here for single-row categories and by CountLiang
        /// or CountQiang for theirs. An unrecognised code sets sType to the unknown-type text and
        /// returns 0 without opening the file.
        /// </summary>
        private double CountGJGCL(string sHcdmclass, string sPath, ref string sType, ref StruAttData attData)
        {
            double dValue = 0.0;
            if (sHcdmclass == m_strTypeCodeZhu)
            {
                sType = m_sZhuType;
                return CountZhu(sPath, ref attData);
            }
            else if (sHcdmclass == m_strTypeCodeLiang)
            {
                return CountLiang(sPath, ref sType, ref attData);
            }
            else if (sHcdmclass == m_strTypeCodeBan)
            {
                sType = m_sBanType;
                return CountBan(sPath, ref attData);
            }
            else if (sHcdmclass == GlobalTools.m_strTypeCodeBanSpecial)
            {
                sType = m_sBanType;
                return CountBanSpecial(sPath, ref attData);
            }
            else if (sHcdmclass == m_strTypeCodeQiang)
            {
                return CountQiang(sPath, ref sType, ref attData);
            }
            else if (sHcdmclass == GlobalTools.m_strTypeCodeQiangSpecial)
            {
                return CountQiangSpecial(sPath, ref sType, ref attData);
            }
            else if (sHcdmclass == m_strTypeCodeLouti)
            {
                sType = m_sLoutiType;
                return CountLouti(sPath, ref attData);
            }
            else if (sHcdmclass == m_strTypeCodeZhuang)
            {
                sType = m_sZhuangType;
                return CountZhuang(sPath, ref attData);
            }
            sType = "未知类型";
            return dValue;
        }
        //矩形柱长*宽*高
        private double CountZhu(string sPath, ref StruAttData attData)
        {
            // Any path containing ".xlsx" is read as an XSSF workbook; every other path, .xls
            // included, is read with HSSF. The other Count methods open their files the same way.
            bool bXls = true;
            if (sPath.Contains(".xlsx"))
            {
                bXls = false;
            }
            ISheet sheet = null;
            // FileShare.ReadWrite lets the file be opened while another process has it open for
            // writing. The workbook constructor reads the stream, so the sheet stays usable after
            // the using block closes it.
            using (FileStream fs = File.Open(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (bXls)
                {
                    NPOI.HSSF.UserModel.HSSFWorkbook hssfworkbook = new NPOI.HSSF.UserModel.HSSFWorkbook(fs);
                    // The active sheet is used, not a fixed index.
                    int index = hssfworkbook.ActiveSheetIndex;
                    sheet = hssfworkbook.GetSheetAt(index);
                }
                else
                {
                    XSSFWorkbook xssfworkbook = new XSSFWorkbook(fs);
                    int index = xssfworkbook.ActiveSheetIndex;
                    sheet = xssfworkbook.GetSheetAt(index);
                }
                fs.Close();
            }          
            // Reads the change flag at the row number passed; like every cell read here, it is in
            // column index 7.
            GetChangeData(sheet, 105, ref attData);

            // Three dimensions at row indexes 33 to 35, each divided by 1000 below.
            double dLong = CellToDouble(sheet.GetRow(33).GetCell(7));
            double dWidth = CellToDouble(sheet.GetRow(34).GetCell(7));
            double dHeight = CellToDouble(sheet.GetRow(35).GetCell(7));
            // Formwork is the four sides in m²: 500x500x3000 gives 6.
            attData.dMBL = (dLong / 1000.0 + dWidth / 1000.0) * 2 * dHeight / 1000.0;
            // Sizes of 500, 500 and 3000 give a volume of 0.5*0.5*3 = 0.75.
            return dLong / 1000.0 * dWidth / 1000.0 * dHeight / 1000.0;
        }
        //梁长*宽*高
        private double CountLiang(string sPath, ref string sType, ref StruAttData attData)
        {
            // Reads a Liang sheet: the name cell sets the direction and the sub-type, a coordinate
            // difference gives the length, and both quantities use the width and height from fixed
            // rows.
            bool bXls = true;
            if (sPath.Contains(".xlsx"))
            {
                bXls = false;
            }
            ISheet sheet = null;
            using (FileStream fs = File.Open(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (bXls)
                {
                    NPOI.HSSF.UserModel.HSSFWorkbook hssfworkbook = new NPOI.HSSF.UserModel.HSSFWorkbook(fs);
                    int index = hssfworkbook.ActiveSheetIndex;
                    sheet = hssfworkbook.GetSheetAt(index);
                }
                else
                {
                    XSSFWorkbook xssfworkbook = new XSSFWorkbook(fs);
                    int index = xssfworkbook.ActiveSheetIndex;
                    sheet = xssfworkbook.GetSheetAt(index);
                }
                fs.Close();
            }
            // The name must contain a dash. The part before the first dash selects the coordinate
            // rows, and the text from index 2 onward carries the sub-type.
            string sBeamName = sheet.GetRow(7).GetCell(7).StringCellValue;
            string[] subsBeamName = sBeamName.Split('-');
            // A name without a dash shows a message and returns 0, leaving dMBL at 0 and bChange
            // unread.
            if (subsBeamName.Count() < 2)
            {
                System.Windows.Forms.MessageBox.Show("发生错误！" + sPath, "错误");
                return 0.0;
            }
            double dLong = 0.0;
            double dWidth = CellToDouble(sheet.GetRow(32).GetCell(7));
            double dHeight = CellToDouble(sheet.GetRow(33).GetCell(7));
            //按方向取坐标差作为梁长
            if (subsBeamName[0] == "X" || subsBeamName[0] == "x")
            {
                // "X" or "x" uses the cells at row indexes 25 and 29, and any other direction uses
                // 26 and 30. The difference can be negative, which is why both quantities take
                // absolute values; 6000 - 1000 gives 5000.
                dLong = CellToDouble(sheet.GetRow(29).GetCell(7)) - CellToDouble(sheet.GetRow(25).GetCell(7));
            }
            else
            {
                dLong = CellToDouble(sheet.GetRow(30).GetCell(7)) - CellToDouble(sheet.GetRow(26).GetCell(7));
            }
            //去掉名称末尾的数字得到梁类型
            string sTypeName = sBeamName.Substring(2);
            int iCount = sTypeName.Count();
            int iEnd = iCount - 1;
            // Walks back from the last character to the first non-digit. An empty string leaves
            // iEnd at -1 and sType empty, and a string that is all digits ends with iEnd 0 and
            // keeps its first character, so "12" gives "1".
            for (int i = 0; i < iCount; i++)
            {
                iEnd = iCount - 1 - i;
                if (sTypeName[iEnd] < '0' || sTypeName[iEnd] > '9')
                {
                    break;
                }
            }
            sType = sTypeName.Substring(0, iEnd + 1);
            //模板量需要扣除所在楼层的板厚
            string[] subsFileName = System.IO.Path.GetFileNameWithoutExtension(sPath).Split('-');
            // The floor is parsed again from the file name because this method receives only the
            // path; a name with fewer than four parts shows a message and leaves dMBL at 0.
            if (subsFileName.Count() >= 4)
            {
                int iFloor = GetFloorNum(subsFileName[1]);
                double dBanHeight = 0.0;
                if (m_mapBanHeight.ContainsKey(iFloor))
                {
                    dBanHeight = m_mapBanHeight[iFloor];
                }
                // Two sides of (height minus the floor's map value) plus the bottom width, all
                // times the length and divided by 1e6. Length 5000, width 200 and height 600 on
                // floor 5 (map value 130) give (5000*470*2 + 5000*200)/1e6 = 5.7.
                attData.dMBL = (Math.Abs(dLong * (dHeight - dBanHeight)) * 2 + Math.Abs(dLong * dWidth)) / 1000.0 / 1000.0;
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("计算梁模板梁发生错误！" + sPath, "错误");
            }
            GetChangeData(sheet, 146, ref attData);
            // With the same numbers the volume is 5*0.2*0.6 = 0.6.
            return Math.Abs(dLong / 1000.0 * dWidth / 1000.0 * dHeight / 1000.0);
        }
        //矩形小柱标高高*根部宽度*顶部宽度
        //第34行的标高H:
        //根部宽度B:
        //顶部宽度
        private double CountZhuang(string sPath, ref StruAttData attData)
        {
            bool bXls = true;
            if (sPath.Contains(".xlsx"))
            {
                bXls = false;
            }
            ISheet sheet = null;
            using (FileStream fs = File.Open(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (bXls)
                {
                    NPOI.HSSF.UserModel.HSSFWorkbook hssfworkbook = new NPOI.HSSF.UserModel.HSSFWorkbook(fs);
                    int index = hssfworkbook.ActiveSheetIndex;
                    sheet = hssfworkbook.GetSheetAt(index);
                }
                else
                {
                    XSSFWorkbook xssfworkbook = new XSSFWorkbook(fs);
                    int index = xssfworkbook.ActiveSheetIndex;
                    sheet = xssfworkbook.GetSheetAt(index);
                }
                fs.Close();
            }
            GetChangeData(sheet, 83, ref attData);


            // The height is used as read, unlike the two widths below, which go through MMToM.
            double dHeight = CellToDouble(sheet.GetRow(33).GetCell(7));

            double dWidthRoot = CellToDouble(sheet.GetRow(34).GetCell(7));
            dWidthRoot = MMToM(dWidthRoot);  //换算成米

            double dWidthUp = CellToDouble(sheet.GetRow(41).GetCell(7));
            dWidthUp = MMToM(dWidthUp);  //换算成米

            //下面是体积
            double dValue = dHeight * (dWidthRoot * dWidthRoot - Math.PI * (dWidthUp / 2.0) * (dWidthUp / 2.0));

            //下面是模板量
            attData.dMBL = 4 * dWidthRoot * dHeight;
            // The volume is a square of side dWidthRoot minus a circle of diameter dWidthUp, times
            // the height. Widths of 400 and 200 and a height of 10 give 10*(0.16 - 0.0314), about
            // 1.286, and dMBL 4*0.4*10 = 16.
            return dValue;
        }
        //此处需要比较换算成米,2017年11月2日，需求变
        private double MMToM(double dData)
        {
            // Divides by 1000, so 400 gives 0.4.
            return dData / 1000.0;
        }
        //若行不够，则取得值为0
        private void GetChangeData(ISheet sheet, int iRowIsChange, ref StruAttData attData)
        {//计算变更数据
            // iRowIsChange is treated as a 1-based row number and read at index iRowIsChange-1,
            // and only when the sheet's last row index reaches that row; otherwise bChange stays
            // as it was. A cell whose value truncates to 1 sets the flag, so 1.7 counts while 0
            // and 2 do not.
            int iLastRowNum = sheet.LastRowNum;
            if (iLastRowNum >= iRowIsChange - 1)
            {
                int iRow = (int)CellToDouble(sheet.GetRow(iRowIsChange - 1).GetCell(7));
                if (iRow == 1)
                {
                    attData.bChange = true;
                }
            }
        }
        //向单元格取字符串值
        private string CellToString(ICell cell)
        {
            // Formula cells are read as numeric first; a text result throws and falls back to the
            // string value, and an error result gives "".
            string sData = "";
            switch (cell.CellType)
            {
                case CellType.Numeric:
                    // Numeric values use default double formatting, so 500 gives "500".
                    sData = cell.NumericCellValue.ToString();
                    break;
                case CellType.String:
                    sData = cell.StringCellValue;
                    break;
                case CellType.Formula:
                    try
                    {
                        sData = cell.NumericCellValue.ToString();
                    }
                    catch (Exception)
                    {
                        sData = cell.CachedFormulaResultType == CellType.String ? cell.StringCellValue : "";
                    }
                    break;
                // Blank, boolean and error cells give an empty string.
                default:
                    break;
            }
            return sData;
        }
        //向单元格取double值
        private double CellToDouble(ICell cell)
        {
            // Numeric cells return their value, and text is parsed with StrToDouble, so "12.5"
            // gives 12.5 and "abc" gives 0; any other cell type gives 0.
            double dReturnValue = 0.0;
            switch (cell.CellType)
            {
                case CellType.Numeric:
                    dReturnValue = cell.NumericCellValue;
                    break;
                case CellType.String:
                    dReturnValue = StrToDouble(cell.StringCellValue);
                    break;
                case CellType.Formula:
                    try
                    {
                        dReturnValue = cell.NumericCellValue;
                    }
                    catch (Exception)
                    {
                        // Same fallback as CellToString: a text formula result is parsed as a
                        // number, and any other result gives 0.
                        dReturnValue = cell.CachedFormulaResultType == CellType.String ? StrToDouble(cell.StringCellValue) : 0;
                    }
                    break;
                default:
                    break;
            }
            return dReturnValue;
        }
        private double StrToDouble(string strData)
        {
            double dReturnValue = 0.0;
            // Parsing uses the current culture; text that fails to parse, including empty text,
            // returns 0.
            if (!Double.TryParse(strData, out dReturnValue))
            {
                dReturnValue = 0.0;
            }
            return dReturnValue;
        }
        private int StrToInt(string strData)
        {
            int iReturnValue = 0;
            // Only whole numbers parse: "3" gives 3, while "3.5" and "" give 0.
            if (!Int32.TryParse(strData, out iReturnValue))
            {
                iReturnValue = 0;
            }
            return iReturnValue;
        }
        //长方体体积
        private double CountBan(string sPath, ref StruAttData attData)
        {
            bool bXls = true;
            if (sPath.Contains(".xlsx"))
            {
                bXls = false;
            }
            ISheet sheet = null;
            using (FileStream fs = File.Open(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // Ban sheets come from the first sheet, whatever sheet is active.
                if (bXls)
                {
                    NPOI.HSSF.UserModel.HSSFWorkbook hssfworkbook = new NPOI.HSSF.UserModel.HSSFWorkbook(fs);
                    int index = 0;      //力学模型那一页,
                    sheet = hssfworkbook.GetSheetAt(index);
                }
                else
                {
                    XSSFWorkbook xssfworkbook = new XSSFWorkbook(fs);
                    int index = 0;      //力学模型那一页,
                    sheet = xssfworkbook.GetSheetAt(index);
                }
                fs.Close();
            }
            GetChangeData(sheet, 128, ref attData);
            // Two corner points: the X and Y spans give the plan area, and Z2 alone gives the
            // depth.
            double dPointX1 = CellToDouble(sheet.GetRow(28).GetCell(7));
            double dPointY1 = CellToDouble(sheet.GetRow(29).GetCell(7));
            double dPointZ1 = CellToDouble(sheet.GetRow(30).GetCell(7));
            double dPointX2 = CellToDouble(sheet.GetRow(32).GetCell(7));
            double dPointY2 = CellToDouble(sheet.GetRow(33).GetCell(7));
            double dPointZ2 = CellToDouble(sheet.GetRow(34).GetCell(7));

            // Spans of 3000 by 4000 give 12.
            attData.dMBL = Math.Abs(dPointX2 - dPointX1) / 1000.0 * Math.Abs(dPointY2 - dPointY1) / 1000.0;
            // The area times |Z2|/1000: with Z2 at 120 the volume is 12*0.12 = 1.44.
            return Math.Abs(dPointX2 - dPointX1) / 1000.0 * Math.Abs(dPointY2 - dPointY1) / 1000.0 * Math.Abs(dPointZ2) / 1000.0;
        }
        /// <summary>
        /// Reads a polygonal Ban sheet: a text cell of "(x,y);" pairs gives the outline, whose
        /// shoelace area times a depth cell gives the volume, while the area alone gives dMBL.
        /// </summary>
        private double CountBanSpecial(string sPath, ref StruAttData attData)
        {
            bool bXls = true;
            if (sPath.Contains(".xlsx"))
            {
                bXls = false;
            }
            ISheet sheet = null;
            using (FileStream fs = File.Open(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (bXls)
                {
                    NPOI.HSSF.UserModel.HSSFWorkbook hssfworkbook = new NPOI.HSSF.UserModel.HSSFWorkbook(fs);
                    int index = 0;      //力学模型那一页,
                    sheet = hssfworkbook.GetSheetAt(index);
                }
                else
                {
                    XSSFWorkbook xssfworkbook = new XSSFWorkbook(fs);
                    int index = 0;      //力学模型那一页,
                    sheet = xssfworkbook.GetSheetAt(index);
                }
                fs.Close();
            }
            GetChangeData(sheet, 128, ref attData);
            double dZ11 = CellToDouble(sheet.GetRow(28).GetCell(7));
            double dZ12 = CellToDouble(sheet.GetRow(29).GetCell(7));

            double dZ2 = CellToDouble(sheet.GetRow(30).GetCell(7));
            // The point list is read with CellToString, so a numeric cell here becomes a single
            // number with no comma and yields no points.
            string sPoints = CellToString(sheet.GetRow(32).GetCell(7));
            double dHeight = CellToDouble(sheet.GetRow(34).GetCell(7));

            //解析单元格
            string[] subsPs = sPoints.Split(';');
            List<CDMPt3D> lpts = new List<CDMPt3D>();
            foreach (string sP in subsPs)
            {
                if (sP == "")  //最后一个会是""
                {
                    continue;
                }
                else
                {
                    // Brackets are stripped and each pair is split on the comma; an entry without
                    // exactly two parts is skipped, and StrToInt turns a coordinate such as "1.5"
                    // into 0.
                    string[] subs = sP.Replace("(", "").Replace(")", "").Split(',');
                    if (subs.Count() == 2)
                    {
                        int iX = StrToInt(subs[0]);
                        int iY = StrToInt(subs[1]);
                        CDMPt3D pt = new CDMPt3D(iX, iY, dZ2 - dHeight);
                        lpts.Add(pt);
                    }
                }
            }
            //根据多个点，获取z坐标，计算体积，获取面积
            double dArea = 0;
            int iptcount = lpts.Count();
            // Shoelace sum over consecutive points, with i % count wrapping the last pair back to
            // the first. Fewer than three points give 0, and an empty list skips the loop without
            // an index error.
            for (int i = 1; i <= iptcount; ++i)
            {
                double dPreX = lpts[i % iptcount].m_dX;
                double dPreY = lpts[i % iptcount].m_dY;
                double dNextX = lpts[i - 1].m_dX;
                double dNextY = lpts[i - 1].m_dY;
                dArea += dPreX * dNextY - dPreY * dNextX;
            }
            // The absolute value makes the area independent of point order: (0,0), (4000,0),
            // (4000,3000), (0,3000) gives 12,000,000 in either direction.
            dArea = Math.Abs(dArea) / 2;

            //工程量
            double dValue = dArea / 1000 / 1000 * dHeight / 1000;

            // The area divided by 1e6 gives 12 for that example, and the volume above, area times
            // dHeight/1000, gives 1.8 for a dHeight of 150.
            attData.dMBL = dArea / 1000 / 1000;
            return Math.Abs(dValue);
        }

        /// <summary>
        /// Reads a Qiang sheet: the shape code before the first dash of a text cell picks the
        /// sub-type and the volume formula, and dimensions from fixed rows, each divided by 1000,
        /// feed that formula.
        /// </summary>
        private double CountQiang(string sPath, ref string sType, ref StruAttData attData)
        {
            bool bXls = true;
            if (sPath.Contains(".xlsx"))
            {
                bXls = false;
            }
            ISheet sheet = null;
            using (FileStream fs = File.Open(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (bXls)
                {
                    NPOI.HSSF.UserModel.HSSFWorkbook hssfworkbook = new NPOI.HSSF.UserModel.HSSFWorkbook(fs);
                    int index = hssfworkbook.ActiveSheetIndex;
                    sheet = hssfworkbook.GetSheetAt(index);
                }
                else
                {
                    XSSFWorkbook xssfworkbook = new XSSFWorkbook(fs);
                    int index = xssfworkbook.ActiveSheetIndex;
                    sheet = xssfworkbook.GetSheetAt(index);
                }
                fs.Close();
            }
            GetChangeData(sheet, 251, ref attData);
            string sShapeType = CellToString(sheet.GetRow(29).GetCell(7));
            string[] subsType = sShapeType.Split('-');
            if (subsType.Count() < 1)
            {
                System.Windows.Forms.MessageBox.Show("发生错误！" + sPath + "\nType:" + sShapeType, "错误");
                return 0.0;
            }
            //二级分类
            string strShapeType = subsType[0];
            // A code that does not parse, including an empty first part when the text starts with
            // a dash, becomes 0 and falls to the "一" default.
            int iShapeType = StrToInt(strShapeType);

            if (iShapeType == 1)
            {
                sType = "一";
            }
            else if (iShapeType == 2)
            {
                sType = "L";
            }
            else if (iShapeType == 3)
            {
                sType = "T";
            }
            else if (iShapeType == 4)
            {
                sType = "Z";
            }
            else if (iShapeType == 5)
            {
                sType = "反Z";
            }
            else
            {
                sType = "一";
            }
            double dWallThickness = CellToDouble(sheet.GetRow(30).GetCell(7)) / 1000;

            double dL2 = CellToDouble(sheet.GetRow(31).GetCell(7)) / 1000;
            double dHeight = CellToDouble(sheet.GetRow(33).GetCell(7)) / 1000;
            double dL1 = CellToDouble(sheet.GetRow(34).GetCell(7)) / 1000;
            double dFeetHeight = CellToDouble(sheet.GetRow(35).GetCell(7)) / 1000;
            double dT = CellToDouble(sheet.GetRow(38).GetCell(7)) / 1000;
            double dL3 = CellToDouble(sheet.GetRow(39).GetCell(7)) / 1000;
            double dT1 = CellToDouble(sheet.GetRow(40).GetCell(7)) / 1000;
            double dValue = 0;
            // Code 1, code 2 and anything outside 3 to 5 share one formula, and 4 and 5 share
            // another. For code 1 with thickness 200, dFeetHeight 200, L1 400, L2 600 and height
            // 3000 the volume is (0.3*0.4 + 0.4*0.2)*3 = 0.6.
            if (iShapeType <= 2 || iShapeType > 5)	//一字剪力墙暗柱
            {
                dValue = ((dWallThickness + 0.5 * dFeetHeight) * dL1 + (dL2 - 0.5 * dL1) * dFeetHeight) * dHeight;
            }
            else if (iShapeType == 3)	//T字剪力墙暗柱
            {
                dValue = ((dWallThickness * 2) * dL1 + (dL2 - 0.5 * dL1) * dFeetHeight) * dHeight;
            }
            else if (iShapeType == 4)//Z字剪力墙暗柱
            {
                dValue = ((dWallThickness + 0.5 * dFeetHeight) * dL1 + (dL2 - 0.5 * dL1 - 0.5 * dT1) * dFeetHeight + (dL3 + 0.5 * dFeetHeight) * dT1) * dHeight;
            }
            else if (iShapeType == 5)//反Z字剪力墙暗柱
            {
                dValue = ((dWallThickness + 0.5 * dFeetHeight) * dL1 + (dL2 - 0.5 * dL1 - 0.5 * dT1) * dFeetHeight + (dL3 + 0.5 * dFeetHeight) * dT1) * dHeight;
            }

            //模板量
            attData.dMBL = (dWallThickness + dL1) * 2 * dHeight;
            // dMBL uses the same formula for every shape; with the numbers above it is (0.2 +
            // 0.4)*2*3 = 3.6.
            return dValue;
        }
        /// <summary>
        /// Polygonal Qiang variant with the same shape-code handling as CountQiang, but the outline
        /// comes from a point-list cell. The shoelace area times the thickness gives the volume,
        /// and the perimeter times the thickness gives dMBL.
        /// </summary>
        private double CountQiangSpecial(string sPath, ref string sType, ref StruAttData attData)
        {
            bool bXls = true;
            if (sPath.Contains(".xlsx"))
            {
                bXls = false;
            }
            ISheet sheet = null;
            using (FileStream fs = File.Open(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (bXls)
                {
                    NPOI.HSSF.UserModel.HSSFWorkbook hssfworkbook = new NPOI.HSSF.UserModel.HSSFWorkbook(fs);
                    int index = hssfworkbook.ActiveSheetIndex;
                    sheet = hssfworkbook.GetSheetAt(index);
                }
                else
                {
                    XSSFWorkbook xssfworkbook = new XSSFWorkbook(fs);
                    int index = xssfworkbook.ActiveSheetIndex;
                    sheet = xssfworkbook.GetSheetAt(index);
                }
                fs.Close();
            }
            GetChangeData(sheet, 251, ref attData);
            string sShapeType = CellToString(sheet.GetRow(29).GetCell(7));
            string[] subsType = sShapeType.Split('-');
            if (subsType.Count() < 1)
            {
                System.Windows.Forms.MessageBox.Show("发生错误！" + sPath + "\nType:" + sShapeType, "错误");
                return 0.0;
            }
            //二级分类
            string strShapeType = subsType[0];
            int iShapeType = StrToInt(strShapeType);
            if (iShapeType == 1)
            {
                sType = "一";
            }
            else if (iShapeType == 2)
            {
                sType = "L";
            }
            else if (iShapeType == 3)
            {
                sType = "T";
            }
            else if (iShapeType == 4)
            {
                sType = "Z";
            }
            else if (iShapeType == 5)
            {
                sType = "反Z";
            }
            else
            {
                sType = "一";
            }
            string sPointsLine = CellToString(sheet.GetRow(30).GetCell(7));
            // The thickness stays in the sheet's units here; both results divide it later.
            double dWallThickness = CellToDouble(sheet.GetRow(32).GetCell(7));
            //解析单元格
            string[] subsPs = sPointsLine.Split(';');
            List<CDMPt3D> lpts = new List<CDMPt3D>();
            foreach (string sP in subsPs)
            {
                if (sP == "")  //最后一个会是""
                {
                    continue;
                }
                else
                {
                    string[] subs = sP.Replace("(", "").Replace(")", "").Split(',');
                    if (subs.Count() == 2)
                    {
                        int iX = StrToInt(subs[0]);
                        int iY = StrToInt(subs[1]);
                        CDMPt3D pt = new CDMPt3D(iX, iY, 0);
                        lpts.Add(pt);
                    }
                }
            }
            //根据多个点，获取z坐标，计算体积，获取面积
            double dArea = 0;
            double dMBLength = 0;
            int iptcount = lpts.Count();
            // The same wrapping shoelace loop as CountBanSpecial, which also sums each edge
            // length, with the last edge joining back to the first point.
            for (int i = 1; i <= iptcount; ++i)
            {
                double dPreX = lpts[i % iptcount].m_dX;
                double dPreY = lpts[i % iptcount].m_dY;
                double dNextX = lpts[i - 1].m_dX;
                double dNextY = lpts[i - 1].m_dY;
                dArea += dPreX * dNextY - dPreY * dNextX;
                //求模板长度
                dMBLength += Math.Pow((Math.Pow(dPreX - dNextX, 2) + Math.Pow(dPreY - dNextY, 2)), 0.5);
            }
            dArea = Math.Abs(dArea) / 2;
            // A 1000 by 1000 square with thickness 200 gives an area of 1,000,000 and a volume of
            // 0.2.
            double dValue = dArea / 1000 / 1000 * dWallThickness / 1000;
            //模板量
            attData.dMBL = dMBLength * dWallThickness / 1000 / 1000;
            // A perimeter of 4000 times 200, divided by 1e6, gives a dMBL of 0.8.
            return dValue;
        }
        /// <summary>
        /// Reads a Louti sheet of dimension cells from row indexes 32 to 51 and combines them into
        /// four volume parts and two dMBL parts. dFirSep appears as a divisor, so a zero there
        /// gives an infinite or NaN double rather than an exception.
        /// </summary>
        private double CountLouti(string sPath, ref StruAttData attData)
        {
            bool bXls = true;
            if (sPath.Contains(".xlsx"))
            {
                bXls = false;
            }
            ISheet sheet = null;
            using (FileStream fs = File.Open(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (bXls)
                {
                    NPOI.HSSF.UserModel.HSSFWorkbook hssfworkbook = new NPOI.HSSF.UserModel.HSSFWorkbook(fs);
                    int index = hssfworkbook.ActiveSheetIndex;
                    sheet = hssfworkbook.GetSheetAt(index);
                }
                else
                {
                    XSSFWorkbook xssfworkbook = new XSSFWorkbook(fs);
                    int index = xssfworkbook.ActiveSheetIndex;
                    sheet = xssfworkbook.GetSheetAt(index);
                }
                fs.Close();
            }

            double dYUe = CellToDouble(sheet.GetRow(32).GetCell(7));
            double dWid = CellToDouble(sheet.GetRow(33).GetCell(7));
            double dGao = CellToDouble(sheet.GetRow(34).GetCell(7));
            double dFirSep = CellToDouble(sheet.GetRow(35).GetCell(7));
            double dSecSep = CellToDouble(sheet.GetRow(36).GetCell(7));
            double dLocalx = CellToDouble(sheet.GetRow(39).GetCell(7));
            double dLocaly = CellToDouble(sheet.GetRow(40).GetCell(7));
            double dHigh = CellToDouble(sheet.GetRow(41).GetCell(7));
            double dFirGuai = CellToDouble(sheet.GetRow(43).GetCell(7));
            double dSecGuai = CellToDouble(sheet.GetRow(44).GetCell(7));
            double dThirGuai = CellToDouble(sheet.GetRow(45).GetCell(7));
            double dPaintx = CellToDouble(sheet.GetRow(47).GetCell(7));
            double dPainty = CellToDouble(sheet.GetRow(48).GetCell(7));
            double dPainth = CellToDouble(sheet.GetRow(50).GetCell(7));
            double dTall = CellToDouble(sheet.GetRow(51).GetCell(7));
            // The change flag is read after the dimensions; this order does not affect either
            // result.
            GetChangeData(sheet, 122, ref attData);
            double dPian = (dYUe * 2 + 100) * (dFirGuai - dLocaly) * dSecGuai;
            double dPian1 = (dYUe * 2 + 150) * dLocaly * dHigh;
            double dPian2 = Math.Pow(Math.Pow(dWid, 2) + Math.Pow(dGao, 2), 0.5) * dYUe * dSecSep;
            // dGao/dFirSep * dWid/dFirSep / 2 * dYUe * dFirSep reduces to
            // dGao*dWid*dYUe/(2*dFirSep).
            double dPian3 = dGao / dFirSep * dWid / dFirSep / 2 * dYUe * dFirSep;

            // The four parts are summed and divided by 1000 three times.
            double dValue = (dPian + dPian1 + dPian2 + dPian3) / 1000 / 1000 / 1000;

            //求解模板量
            double dMBPian = (dYUe * 2 + 150) * (dFirGuai - dLocaly) +
        (dYUe * 2 + 150) * (dHigh * 2 + dLocaly);
            double dMBPian2 = Math.Pow(Math.Pow(dWid, 2) + Math.Pow(dGao, 2), 0.5) * dYUe +
        dGao / dFirSep * dWid / dFirSep / 2 * dFirSep * 2 +
        dGao / dFirSep * dYUe * dFirSep;
            // The two dMBL parts are summed and divided by 1000 twice.
            attData.dMBL = (dMBPian + dMBPian2) / 1000 / 1000;
            return dValue;
        }

        /// <summary>
        /// Collects files depth-first: a folder's own files are added before its subfolders are
        /// visited, so when names repeat, the first one reached keeps its entry. A missing path
        /// adds nothing.
        /// </summary>
        public static void getDirectory(string path, ref List<string> listStrPath, ref Dictionary<string, string> dicNameToPath)
        {
            if (!Directory.Exists(path))
            {
                return;
            }
            else
            {
                getFileName(path, ref listStrPath, ref dicNameToPath);
                DirectoryInfo di = new DirectoryInfo(path);
                DirectoryInfo[] dir = di.GetDirectories();

                foreach (DirectoryInfo d in dir)
                {
                    getDirectory(d.FullName, ref listStrPath, ref dicNameToPath);
                }
            }
        }

        /// <summary>
        /// Adds every file path to listStrPath, temporary ones included, and maps each name without
        /// its extension to its path. Files of any extension are taken; a name whose first part is
        /// not a known category code later counts as unknown type and adds to no total.
        /// </summary>
        public static void getFileName(string path, ref List<string> listStrPath, ref Dictionary<string, string> dicNameToPath)
        {
            DirectoryInfo directory = new DirectoryInfo(path);
            FileInfo[] file = directory.GetFiles();
            foreach (FileInfo f in file)
            {
                listStrPath.Add(f.FullName);
                string sName = f.Name;
                if (f.Extension != "")
                {
                    // Replace removes every occurrence of the extension text, not only the ending;
                    // "a.xls" gives "a".
                    sName = sName.Replace(f.Extension, "");
                }
                if (sName.Contains("~$"))   //临时文件跳过
                {
                    continue;
                }
                // A repeated name shows a message and keeps the first path. The dictionary is
                // shared across the whole folder tree, so names in different subfolders collide
                // too.
                if (dicNameToPath.ContainsKey(sName))
                {
                    System.Windows.Forms.MessageBox.Show("发生错误！存在重复excel文件名！" + sName, "错误");
                    continue;
                }
                else
                {
                    dicNameToPath[sName] = f.FullName;
                }
            }
        }

        /// <summary>
        /// Values each Count method returns besides its quantity; passed by ref so the Count
        /// methods can set dMBL and GetChangeData can set bChange on the caller's copy.
        /// </summary>
        private struct StruAttData
        {
            public double dMBL;     //模板量
            public bool bChange;  //是否变更
        }
    }
}
