/*
 * A WPF window that lists reinforcement quantities as a grid, with one row per dictionary key and
 * one column per diameter. The caller passes the diameter set and the per-key totals through
 * SetData. When the window loads, ShowTableDataDetail rebuilds the rows and columns from them.
 * Each row is an ExpandoObject whose member names match the column header strings, so each column
 * binds to its own header text.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace IE_WPF_WinForms
{
    /// <summary>
    /// UserControlADMGJLDetail.xaml 的交互逻辑
    /// </summary>
    public partial class UserControlADMGJLDetail : Window
    {
        SortedSet<int> m_setDia = new SortedSet<int>();//直径类型
        /// <summary>
        /// SetData must run before Loaded fires, since ShowTableDataDetail enumerates this
        /// dictionary.
        /// </summary>
        private Dictionary<string, SortedDictionary<int, double>> m_dicLevelToDiaDetail = null;// 存储钢筋信息   楼层+级别 到 直径->总量的键值对表格

        private ObservableCollection<ExpandoObject> m_itemsQiang = new ObservableCollection<ExpandoObject>();//定义表格数据 墙

        public UserControlADMGJLDetail()
        {
            InitializeComponent();

            Loaded += UserControlADMGJLDetail_Loaded;
        }

        private void UserControlADMGJLDetail_Loaded(object sender, RoutedEventArgs e)
        {
            ShowTableDataDetail( ref dataGridQiang, ref m_itemsQiang, ref m_dicLevelToDiaDetail);
        }

        public void SetData(SortedSet<int> setDia, Dictionary<string, SortedDictionary<int, double>> dicLevelToDiaDetail)
        {
            m_setDia = setDia;
            m_dicLevelToDiaDetail = dicLevelToDiaDetail;
        }

        private void ShowTableDataDetail( ref DataGrid dataGrid, ref ObservableCollection<ExpandoObject> itemsData, ref Dictionary<string, SortedDictionary<int, double>> dicTypeToGCL)
        {
            itemsData.Clear();
            dataGrid.Columns.Clear();

            // Adds one row per key, in the dictionary's enumeration order, holding only its label
            // at first.
            foreach (var item in dicTypeToGCL)
            {
                dynamic expandoData = new ExpandoObject();
                expandoData.TypeData = item.Key;
                itemsData.Add(expandoData);
            }

            // The summary row is appended last, so the running column sum has covered every other
            // row by the time it is reached.
            dynamic expandoDataAll = new ExpandoObject();
            string strZongGangJinLiang = "总钢筋量";
            expandoDataAll.TypeData = strZongGangJinLiang;
            itemsData.Add(expandoDataAll);

            dataGrid.Columns.Add(new DataGridTextColumn { Header = "类型", Binding = new System.Windows.Data.Binding("TypeData") });

            // 设置数据绑定为表格的ItemsSource
            dataGrid.ItemsSource = itemsData;


            // 直径处理
            foreach (var itemDia in m_setDia)
            {
                string strDia = "直径" + itemDia + "(t)";
                // Diameter 0 gets its own header instead of a diameter label.
                if (itemDia == 0)
                {
                    strDia = "不同牌号总量(t)";
                }

                double allDiaGCL = 0.0;

                foreach (IDictionary<string, object> itemDatas in itemsData)
                {
                    if (itemDatas.Count == 0)
                        continue;

                    // Expando members keep insertion order, so First() is always TypeData, the row
                    // label used as the lookup key.
                    string strRowValue = itemDatas.First().Value.ToString();

                    double nData = 0;
                    if (dicTypeToGCL.ContainsKey(strRowValue) && dicTypeToGCL[strRowValue].ContainsKey(itemDia))
                    {
                        nData = dicTypeToGCL[strRowValue][itemDia];
                        // Values are stored as three-decimal strings, e.g. 1.23456 becomes
                        // "1.235".
                        itemDatas.Add(strDia, nData.ToString("f3"));
                    }
                    else if (strRowValue == strZongGangJinLiang)
                    {
                        // The summary cell holds the sum of the rows above it. For example, rows
                        // of 1.2 and 0.5 give "1.700".
                        itemDatas.Add(strDia, allDiaGCL.ToString("f3"));
                    }
                    else
                    {
                        itemDatas.Add(strDia, nData.ToString("f3"));
                    }

                    // Rows with no entry for this diameter add 0 to the sum, as does the summary
                    // row itself.
                    allDiaGCL += nData;
                }

                dataGrid.Columns.Add(new DataGridTextColumn { Header = strDia, Binding = new System.Windows.Data.Binding(strDia) });
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
