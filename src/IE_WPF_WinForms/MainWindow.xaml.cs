/*
 * Turns a chosen folder of workbooks into 3D components shown in OCCViewer tabs, then lets the
 * user browse, filter, edit and replay them by date. ImportCDM_Click maps workbook names to paths;
 * on the threaded path DrawGraphMultiThread splits them into task buckets, DrawEachGraph picks a
 * Draw method from each name's first hyphen-separated part, and each Draw method reads fixed
 * column-H cells into a CDMCompoment numbered by AddComponentLocked. Results go into shared
 * collections guarded by lockThis, then reach the viewer and tree through Dispatcher.Invoke. Tree
 * or viewer double-clicks highlight a component and fill the grids, and ButtonRefreshExcel_Click
 * writes edits back and redraws in update mode.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using XbimXplorer;

namespace IE_WPF_WinForms
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        #region Manage Data Binding FOR XAML USE ONLY
        /// <summary>
        /// Raised by RaisePropertyChanged with a property name so XAML bindings re-read that
        /// property. The Is...Enabled properties further down have no setters, so bindings learn of
        /// their changes only through the explicit raises in AvaliabiltyOfOperationToolbarChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raise a property changed event. The parameter is the name (as a string) 
        /// of the property that has changed. 
        /// </summary>
        protected void RaisePropertyChanged(string thePropertyName)
        {
            // With no subscriber the event field is null, and invoking a null delegate would throw
            // NullReferenceException, so the raise is skipped.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(thePropertyName));
            }
        }

        //for the sake of simplicity, we define all properties needed for data binding here
        //in a real world application, we would seperate these into isolated view modles
        private string myStatusBarText;
        /// <summary>
        /// Hint text for the status bar. The setter is private, so only the constructor and the
        /// toolbar MouseEnter and MouseLeave handlers in this class change it.
        /// </summary>
        public string StatusBarText
        {
            get { return myStatusBarText; }
            private set
            {
                myStatusBarText = value;
                RaisePropertyChanged("StatusBarText");
            }
        }
        private bool isHlrOffPushed;
        /// <summary>
        /// One of a pair with IsHlrOnPushed: HiddenOffBtn_Click and HiddenOnBtn_Click always set
        /// one true and the other false, and the constructor starts with the On button pushed.
        /// </summary>
        public bool IsHlrOffPushed
        {
            get { return isHlrOffPushed; }
            set
            {
                isHlrOffPushed = value;
                RaisePropertyChanged("IsHlrOffPushed");
            }
        }

        private bool isHlrOnPushed;
        /// <summary>
        /// Opposite of IsHlrOffPushed; both setters raise their own notification, so two bindings
        /// refresh on each toggle.
        /// </summary>
        public bool IsHlrOnPushed
        {
            get { return isHlrOnPushed; }
            set
            {
                isHlrOnPushed = value;
                RaisePropertyChanged("IsHlrOnPushed");
            }
        }

        private bool isZoomWinEnabled;
        /// <summary>
        /// Cleared by ZoomWindowBtn_Click when a zoom-window drag starts and set again by
        /// OnZoomingFinished, which OnViewerChanged hooks to the selected viewer's ZoomingFinished
        /// event, so the button is disabled while that viewer is zooming.
        /// </summary>
        public bool IsZoomWinEnabled
        {
            get { return isZoomWinEnabled; }
            set
            {
                isZoomWinEnabled = value;
                RaisePropertyChanged("IsZoomWinEnabled");
            }
        }

        /// <summary>
        /// Resolves the viewer of the selected tab on every access instead of caching it, so it
        /// follows tab switches and closes. It returns null when no tab exists, when the selected
        /// content isn't a WindowsFormsHost, or when the host's child isn't an OCCViewer. Most
        /// handlers test for null; the import and replay paths read it directly and so need a view
        /// tab to be open.
        /// </summary>
        private OCCViewer ActiveViewer
        {
            get
            {
                if (!IsDocumentOpen)
                {
                    return null;
                }
                // SelectedContent is the Content of the selected TabItem, which NewView sets to a
                // WindowsFormsHost wrapping the viewer.
                System.Windows.Forms.Integration.WindowsFormsHost host =
                    ViewPanel.SelectedContent as System.Windows.Forms.Integration.WindowsFormsHost;
                if (host == null)
                {
                    return null;
                }
                return host.Child as OCCViewer;
            }
        }

        /// <summary>
        /// The second viewer, placed in contentCtrl by MainWindow_Loaded, which shows one component
        /// at a time after a double-click. It doesn't depend on the tabs, so closing every tab
        /// leaves it available; it is null before Loaded has set contentCtrl.Content.
        /// </summary>
        private OCCViewer ComponentViewer
        {
            get
            {

                System.Windows.Forms.Integration.WindowsFormsHost host =
                    contentCtrl.Content as System.Windows.Forms.Integration.WindowsFormsHost;
                if (host != null)
                {
                    return host.Child as OCCViewer;
                }
                return null;
            }
        }

        /// <summary>
        /// True while at least one view tab exists. NewView and CloseCommand_Executed raise its
        /// notification after changing ViewPanel.Items, and CloseCommand_CanExecute uses it to
        /// enable the close command.
        /// </summary>
        public bool IsDocumentOpen
        {
            get
            {
                return this.ViewPanel.Items.Count > 0;
            }
        }
        #endregion

        #region Data
        /// <summary>
        /// Set at the end of MainWindow_Loaded. Every check box handler returns early while it is
        /// false, so Checked and Unchecked events raised while XAML initialises don't reach
        /// ShowGJTypeData before the filter set and viewers exist.
        /// </summary>
        private bool m_bInit;
        /// <summary>
        /// Folder picked in ImportCDM_Click; ButtonRefreshExcel_Click derives the backup folder
        /// path from it.
        /// </summary>
        private string m_sFoldPath;
        /// <summary>
        /// Backup folder, built as m_sFoldPath plus a fixed suffix; deleted and rebuilt on the
        /// first edit after each import.
        /// </summary>
        private string m_sFoldPathOrign;
        /// <summary>
        /// Set true when an import completes and cleared after a successful backup, so the folder
        /// is copied once per import, just before the first edit is written.
        /// </summary>
        private bool m_bImportCDMOrign;
        /// <summary>
        /// Last ID handed out by AddComponentLocked under lockThis. Reset to 0 when a new folder is
        /// chosen, so the first component of each import gets ID 1.
        /// </summary>
        private int m_iComponentID;
        /// <summary>
        /// True only while ButtonRefreshExcel_Click redraws one edited component.
        /// AddComponentLocked then keeps the component's existing ID and sends it straight to the
        /// active viewer.
        /// </summary>
        private bool m_bUpdateMode;
        /// <summary>
        /// Chooses the import path. True runs ImportCDMDataThread on a new thread and adds
        /// components to the viewer after all are read; false runs ImportCDMData on the UI thread,
        /// where AddComponentLocked adds each component to the viewer as soon as it is read.
        /// </summary>
        private bool m_bMultiThread;
        /// <summary>
        /// Offsets parsed from textBoxOffset as "x,y" at each import and added by OffsetData; only
        /// the beam readers DrawLiang and DrawLiangSpecial apply them. Text without exactly one
        /// comma keeps the previous values, which start at 0.
        /// </summary>
        private double m_dOffsetX;
        private double m_dOffsetY;
        public enum MyEnumColorCall
        {
            ERed = 0,
            EGreen = 1,
            EBlue = 2,
            EYello = 3,
        }

        private static ReaderWriterLockSlim m_lockVisit = new ReaderWriterLockSlim();
        /// <summary>
        /// Guards the ID counter in AddComponentLocked and the registration block in DrawEachGraph,
        /// so an ID and the collections it is stored in stay consistent across worker threads.
        /// Being static, it is shared by every MainWindow instance.
        /// </summary>
        private static object lockThis = new object();
        /// <summary>
        /// A TaskScheduler that runs queued tasks on thread-pool threads while keeping at most
        /// maxDegreeOfParallelism pool callbacks draining its queue. QueueTask appends to _tasks
        /// and starts another callback when fewer than the limit are active; each callback takes
        /// tasks in FIFO order until the queue is empty and then lowers the count.
        /// DrawGraphMultiThread creates one with a limit of 100, above the at most 10 tasks it
        /// starts.
        /// </summary>
        public class LimitedConcurrencyLevelTaskScheduler : TaskScheduler
        {
            /// <summary>
            /// Per-thread flag that is true only on a pool thread inside this scheduler's drain
            /// loop. TryExecuteTaskInline refuses inlining wherever it is false, so tasks only run
            /// on threads the scheduler itself occupies.
            /// </summary>
            [ThreadStatic]
            private static bool _currentThreadIsProcessingItems;
            /// <summary>
            /// FIFO queue of tasks not yet taken by a callback. Every access happens under
            /// lock(_tasks), and the same lock protects _delegatesQueuedOrRunning.
            /// </summary>
            private readonly LinkedList<Task> _tasks = new LinkedList<Task>();

            /// <summary>
            /// Upper bound on concurrent drain callbacks, also reported through
            /// MaximumConcurrencyLevel.
            /// </summary>
            private readonly int _maxDegreeOfParallelism;

            /// <summary>
            /// Number of drain callbacks queued or running. It is raised in QueueTask and lowered
            /// by a callback that finds the queue empty, both under lock(_tasks), so it stays
            /// between 0 and the limit.
            /// </summary>
            private int _delegatesQueuedOrRunning = 0;

            public LimitedConcurrencyLevelTaskScheduler(int maxDegreeOfParallelism)
            {
                // A limit below 1 would never let QueueTask start a callback, so queued tasks
                // would never run.
                if (maxDegreeOfParallelism < 1) throw new ArgumentOutOfRangeException("maxDegreeOfParallelism");
                _maxDegreeOfParallelism = maxDegreeOfParallelism;
            }

            public int CurrentCount
            {
                get;
                set;
            }
            private int executingCount = 0;

            /// <summary>
            /// Called by TaskFactory.StartNew for each task. With a limit of 2 and three tasks
            /// queued quickly, the first two calls raise the count to 1 and 2 and each start a
            /// callback, the third only appends, and whichever callback finishes its task first
            /// picks the third up.
            /// </summary>
            protected sealed override void QueueTask(Task task)
            {
                lock (_tasks)
                {
                    // Prints the queue length before the append to the console; it doesn't affect
                    // scheduling.
                    System.Console.WriteLine("Task Count : {0} ", _tasks.Count);
                    _tasks.AddLast(task);
                    if (_delegatesQueuedOrRunning < _maxDegreeOfParallelism)
                    {
                        ++_delegatesQueuedOrRunning;
                        // Called while holding the lock, so the raised count and the requested
                        // callback always match; the callback itself runs once the pool schedules
                        // it.
                        NotifyThreadPoolOfPendingWork();
                    }
                }
            }
            private static object executeLock = new object();
            private void NotifyThreadPoolOfPendingWork()
            {
                // UnsafeQueueUserWorkItem doesn't flow the caller's ExecutionContext to the
                // callback; each task still runs with the context it captured, since
                // TryExecuteTask runs it as its own.
                ThreadPool.UnsafeQueueUserWorkItem(_ =>
                {
                    // Note that the current thread is now processing work items.
                    // This is necessary to enable inlining of tasks into this thread.
                    _currentThreadIsProcessingItems = true;
                    try
                    {
                        // Process all available items in the queue.
                        while (true)
                        {
                            Task item;
                            lock (_tasks)
                            {
                                // When there are no more items to be processed,
                                // note that we're done processing, and get out.
                                if (_tasks.Count == 0)
                                {
                                    // The count drops under the same lock QueueTask tests, so a
                                    // task queued at this moment either is seen by this check or
                                    // makes QueueTask start a new callback; no queued task is left
                                    // without a runner.
                                    --_delegatesQueuedOrRunning;
                                    break;
                                }
                                // Get the next item from the queue
                                item = _tasks.First.Value;
                                // Removal happens under the lock so TryDequeue and other callbacks
                                // see a consistent queue; the task then runs after the lock is
                                // released, letting other threads queue meanwhile.
                                _tasks.RemoveFirst();
                            }
                            // Execute the task we pulled out of the queue
                            TryExecuteTask(item);
                        }
                    }
                    // We're done processing items on the current thread
                    finally { _currentThreadIsProcessingItems = false; }
                }, null);
            }

            /// <summary>
            /// Called when a task is waited on or continued synchronously. Inlining is allowed only
            /// on this scheduler's drain threads, so a Task.WaitAll on any other thread blocks
            /// until a callback runs the task.
            /// </summary>
            protected sealed override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
            {
                // If this thread isn't already processing a task, we don't support inlining
                if (!_currentThreadIsProcessingItems) return false;

                // If the task was previously queued, remove it from the queue
                if (taskWasPreviouslyQueued)
                {
                    // The result is ignored: if a callback already removed and started the task,
                    // TryExecuteTask below returns false, because a task runs at most once.
                    TryDequeue(task);
                }
                // Try to run the task.
                return TryExecuteTask(task);
            }

            /// <summary>
            /// Lets the runtime remove a queued task before it starts; it returns false once a
            /// callback has taken the task.
            /// </summary>
            protected sealed override bool TryDequeue(Task task)
            {
                lock (_tasks) return _tasks.Remove(task);
            }

            public sealed override int MaximumConcurrencyLevel { get { return _maxDegreeOfParallelism; } }

            /// <summary>
            /// Lists pending tasks for debuggers. It only tries the lock, so a debugger stopped
            /// while another thread holds _tasks gets NotSupportedException instead of waiting
            /// forever.
            /// </summary>
            protected sealed override IEnumerable<Task> GetScheduledTasks()
            {
                bool lockTaken = false;
                try
                {
                    Monitor.TryEnter(_tasks, ref lockTaken);
                    if (lockTaken) return _tasks.ToArray();
                    else throw new NotSupportedException();
                }
                finally
                {
                    if (lockTaken) Monitor.Exit(_tasks);
                }
            }
        }

        #endregion

        /// <summary>
        /// Number for the next tab header. It only grows, so closing a tab never frees its number
        /// for reuse.
        /// </summary>
        private int myDocumentCounter = 1;                          //view document counter
        /// <summary>
        /// Workbook file name without extension mapped to its full path, filled by getDirectory.
        /// The name is what DrawEachGraph and GetGjTypeFromName parse; a duplicate name keeps the
        /// first path found.
        /// </summary>
        private Dictionary<string, string> m_dicNameToPath = new Dictionary<string, string>();
        /// <summary>
        /// One parsed-name entry per successfully drawn component, linking tree nodes and the
        /// filters to a component ID. Worker threads add under lock(m_listGjType), and UpdateTree
        /// sorts it in place.
        /// </summary>
        private List<GjType> m_listGjType = new List<GjType>();
        /// <summary>
        /// Type code to display name for the tree's type nodes, filled once in MainWindow_Loaded.
        /// Two pairs of codes share a display name, and a code without an entry, such as
        /// m_strTypeCodeLiangSpecial, leaves GjType.TypeName null.
        /// </summary>
        private Dictionary<string, string> m_dicTypeCodeToName = new Dictionary<string, string>();
        /// <summary>
        /// Every component read in the current import, in the order the reader threads finished
        /// them; ImportCDMDataThread adds them to the viewer in this order, and SchSim hides all of
        /// them before a replay.
        /// </summary>
        private List<CDMCompoment> m_listCDMCom = new List<CDMCompoment>();
        /// <summary>
        /// Components grouped by their m_iTime date key. A SortedDictionary enumerates keys in
        /// ascending order, so SchSim shows earlier dates first; components whose date text didn't
        /// parse share key 0 and come first.
        /// </summary>
        private SortedDictionary<int, List<CDMCompoment>> m_dicTimeToCom = new SortedDictionary<int, List<CDMCompoment>>();
        /// <summary>
        /// ID to component, used for highlighting and for the single-component view; only the first
        /// component stored for an ID is kept.
        /// </summary>
        private Dictionary<int, CDMCompoment> m_dicIDToCom = new Dictionary<int, CDMCompoment>();
        /// <summary>
        /// ID to type code and workbook path, used to fill the data grids and to choose the Draw
        /// method and file when an edit is written back.
        /// </summary>
        private Dictionary<int, CDMTypeAndPath> m_dicIDToTypeAndPath = new Dictionary<int, CDMTypeAndPath>();
        /// <summary>
        /// Component currently highlighted in the active viewer. Handlers unhighlight it only when
        /// its m_iComID is not negative, and ImportCDM_Click replaces it with a new empty
        /// component.
        /// </summary>
        private CDMCompoment m_cdmComHighLight = new CDMCompoment();
        /// <summary>
        /// Components the viewer accepted into change mode after an edit; ButtonSubmit_Click takes
        /// each out of change mode and empties the list.
        /// </summary>
        private List<CDMCompoment> m_listCDMComChangeMode = new List<CDMCompoment>();
        /// <summary>
        /// Error messages collected during the folder scan and the import, joined and shown when
        /// ImportCDMDataThread finishes. It is static, written from worker threads under
        /// lock(m_listStrError), and cleared when a new folder is chosen.
        /// </summary>
        private static List<string> m_listStrError = new List<string>();
        /// <summary>
        /// Sets up flags and command bindings only; the viewers and lookup tables are created in
        /// MainWindow_Loaded, once the XAML controls are live.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            StatusBarText = string.Empty;
            IsHlrOffPushed = false;
            // Hidden-line mode starts on; the two flags are always kept as opposites.
            IsHlrOnPushed = true;
            IsZoomWinEnabled = true;
            m_iComponentID = 0;
            m_bUpdateMode = false;
            m_bImportCDMOrign = false;
            // Imports run on a background thread unless this is changed.
            m_bMultiThread = true;
            //handles new command(nothing has to be done here)
            CommandBinding binding = new CommandBinding(IECommands.New);
            // Each binding routes an IECommands command to a handler on this window; only Close
            // gets a CanExecute handler, so the others are always enabled.
            binding.Executed += new ExecutedRoutedEventHandler(NewCommand_Executed);
            CommandBindings.Add(binding);
            //handles close command
            CommandBinding closeBinding = new CommandBinding(IECommands.Close);
            closeBinding.Executed += new ExecutedRoutedEventHandler(CloseCommand_Executed);
            closeBinding.CanExecute += new CanExecuteRoutedEventHandler(CloseCommand_CanExecute);
            CommandBindings.Add(closeBinding);
            //handles quit command
            CommandBinding quitBinding = new CommandBinding(IECommands.Quit);
            quitBinding.Executed += new ExecutedRoutedEventHandler(QuitCommand_Executed);
            CommandBindings.Add(quitBinding);
            //handles about command
            CommandBinding aboutBinding = new CommandBinding(IECommands.About);
            aboutBinding.Executed += new ExecutedRoutedEventHandler(AboutCommand_Executed);
            CommandBindings.Add(aboutBinding);
            //preview key events
            PreviewKeyDown += new KeyEventHandler(OnPreviewKeyDown);
            // Both preview handlers forward to the active viewer, key-down with the key and key-up
            // without it, before a focused child sees the event.
            PreviewKeyUp += new KeyEventHandler(OnPreviewKeyUp);

            // Viewers, lookup tables and the filter set need the window's controls to exist, so
            // they are built on Loaded.
            Loaded += MainWindow_Loaded;


        }

        /// <summary>
        /// Runs once: fills the type-code names, opens the first view tab, creates the side viewer,
        /// fills the colour legend and the type filter, then sets m_bInit. A second run would
        /// throw, since Dictionary.Add rejects the repeated keys.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // From here on each slider change calls SetAllDataTransparency with the new value
            // truncated to an int.
            ModelOpacity.ValueChanged += ModelOpacity_ValueChanged;
            // Display names keyed by type code for the tree's type nodes; both Special codes for
            // Ban and Qiang reuse their plain code's name.
            m_dicTypeCodeToName.Add(GlobalTools.m_strTypeCodeZhu, "矩形柱");
            m_dicTypeCodeToName.Add(GlobalTools.m_strTypeCodeLiang, "连续梁");
            m_dicTypeCodeToName.Add(GlobalTools.m_strTypeCodeBan, "矩形板");
            m_dicTypeCodeToName.Add(GlobalTools.m_strTypeCodeBanSpecial, "矩形板");
            m_dicTypeCodeToName.Add(GlobalTools.m_strTypeCodeQiang, "剪力墙");
            m_dicTypeCodeToName.Add(GlobalTools.m_strTypeCodeQiangSpecial, "剪力墙");
            m_dicTypeCodeToName.Add(GlobalTools.m_strTypeCodeLouti, "楼梯");
            m_dicTypeCodeToName.Add(GlobalTools.m_strTypeCodeZhuang, "桩基");

            //open a default empty view;
            NewView();
            // The side viewer is built like a tab viewer and gets the same double-click handler,
            // but lives in contentCtrl instead of a tab, so ActiveViewer never returns it.
            System.Windows.Forms.Integration.WindowsFormsHost hostPanel = new System.Windows.Forms.Integration.WindowsFormsHost();
            OCCViewer aView = new OCCViewer();
            aView.DoubleClick += OnViewDoubleClick;
            aView.Show();
            hostPanel.Child = aView;
            contentCtrl.Content = hostPanel;
            // White background, given as 0–255 red, green and blue components.
            aView.SetBackgroundColor(255, 255, 255);
            // Legend rows only. These brushes are separate from the MyColor values the Draw
            // methods assign, although each RGB triple here matches the one its Draw method uses.
            List<CompomentColor> listColor = new List<CompomentColor>();
            listColor.Add(new CompomentColor("柱", new SolidColorBrush(Color.FromRgb(255, 255, 200))));
            listColor.Add(new CompomentColor("连续梁", new SolidColorBrush(Color.FromRgb(248, 147, 29))));
            listColor.Add(new CompomentColor("矩形板", new SolidColorBrush(Color.FromRgb(147, 224, 255))));
            listColor.Add(new CompomentColor("剪力墙", new SolidColorBrush(Color.FromRgb(0, 255, 0))));
            listColor.Add(new CompomentColor("楼梯", new SolidColorBrush(Color.FromRgb(0, 128, 255))));
            listColor.Add(new CompomentColor("桩基", new SolidColorBrush(Color.FromRgb(255, 255, 0))));
            dataGridComColor.ItemsSource = listColor;

            // Every type code starts in the shown set; ShowGJTypeData shows only components whose
            // code is in it.
            m_hashSetShowGJType.Add(GlobalTools.m_strTypeCodeZhu);
            m_hashSetShowGJType.Add(GlobalTools.m_strTypeCodeLiang);
            m_hashSetShowGJType.Add(GlobalTools.m_strTypeCodeLiangSpecial);
            m_hashSetShowGJType.Add(GlobalTools.m_strTypeCodeBan);
            m_hashSetShowGJType.Add(GlobalTools.m_strTypeCodeBanSpecial);
            m_hashSetShowGJType.Add(GlobalTools.m_strTypeCodeQiang);
            m_hashSetShowGJType.Add(GlobalTools.m_strTypeCodeQiangSpecial);
            m_hashSetShowGJType.Add(GlobalTools.m_strTypeCodeLouti);
            m_hashSetShowGJType.Add(GlobalTools.m_strTypeCodeZhuang);

            // From now on the check box handlers act.
            m_bInit = true;
        }

        /// <summary>
        /// Shared by every tab viewer and the side viewer, but always reads ActiveViewer, not the
        /// sender. It takes the viewer's ComID, searches the tree for the node with that ID and, if
        /// found, selects it, moves the highlight, refills the side viewer and fills the grids.
        /// With no tab open the first ActiveViewer access throws, and the catch shows the message.
        /// </summary>
        private void OnViewDoubleClick(object sender, EventArgs e)
        {
            try
            {
                int iComID = ActiveViewer.ComID;

                //set treeviewselected
                bool bSetSelect = false;

                PropertyNodeItem itemPro = new PropertyNodeItem();
                TreeViewItem treeViewFind = new TreeViewItem();
                // Only generated top-level containers are searched; ContainerFromItem returns null
                // for items not yet realised, and SetSelect treats null as no match.
                foreach (object i in treeViewCDM.Items)
                {
                    TreeViewItem tItem = (TreeViewItem)treeViewCDM.ItemContainerGenerator.ContainerFromItem(i);
                    if (SetSelect(tItem, iComID, ref itemPro, ref treeViewFind))
                    {
                        // Expanding the floor node makes the selected node visible; SetSelect
                        // already expanded the nodes between them.
                        tItem.IsExpanded = true;
                        bSetSelect = true;
                        break;
                    }
                }

                // If the ID isn't in the tree nothing changes: no highlight, no side-viewer
                // refresh and no grid update.
                if (bSetSelect)
                {
                    treeViewFind.Focus();
                    // The previous component is unhighlighted first so at most one stays
                    // highlighted.
                    if (m_cdmComHighLight.m_iComID >= 0)
                    {
                        ActiveViewer.UnHighLightComponent(m_cdmComHighLight);
                    }

                    // The highlight is recorded only if the viewer accepted it, so the next
                    // unhighlight targets a component the viewer has highlighted.
                    if (ActiveViewer.HighLightComponent(m_dicIDToCom[iComID]))
                    {
                        m_cdmComHighLight = m_dicIDToCom[iComID];
                    }

                    // Side viewer: clear it, add the one component, set an axonometric view, fit,
                    // shade, then reapply m_iTransparency so the component matches the slider.
                    if (this.ComponentViewer != null)
                    {
                        this.ComponentViewer.RemoveAllData();
                        this.ComponentViewer.AddComponent(m_dicIDToCom[iComID]);
                        this.ComponentViewer.AxoView();
                        this.ComponentViewer.FitAll();
                        this.ComponentViewer.Shading();
                        SetComTransparency(m_iTransparency);
                    }

                    // Grids are filled only for components with a recorded workbook; RefreshGJ
                    // relies on this test because it indexes the dictionary directly.
                    if (m_dicIDToTypeAndPath.ContainsKey(iComID))
                    {
                        dataGridCDM.ItemsSource = CDMDataShowAndEdit.GetCDMDataByName(m_dicIDToTypeAndPath[iComID]);
                        RefreshGJ(iComID);
                    }
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

        /// <summary>
        /// Fills dataGridGJ with the bar rows read from the component's workbook and puts their
        /// summed dWeight in the label with three decimals, e.g. weights 1.2 and 3.4567 give 4.657.
        /// With no rows the label keeps its caption without a number. The caller must have checked
        /// that iComID is in m_dicIDToTypeAndPath.
        /// </summary>
        private void RefreshGJ(int iComID)
        {
            List<CDMDataLiangGJ> listGj = CDMDataShowAndEdit.GetCDMGJDataByName(m_dicIDToTypeAndPath[iComID]);
            dataGridGJ.ItemsSource = listGj;
            labelGJL.Content = "本构件钢筋总量(kg)";

            if (listGj.Count > 0)
            {
                double dAll = 0;
                foreach (CDMDataLiangGJ gjData in listGj)
                {
                    dAll += gjData.dWeight;
                }
                labelGJL.Content = "本构件钢筋总量(kg):" + dAll.ToString("f3");
            }
        }


        #region Event Handlers

        private void NewCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            NewView();
        }

        /// <summary>
        /// Creates a WindowsFormsHost with a new OCCViewer as its child, wraps it in a selected
        /// TabItem numbered from myDocumentCounter, and adds it to ViewPanel. The viewer's
        /// ZoomingFinished and AvaliabiltyOfOperationsChanged events are not hooked here;
        /// OnViewerChanged does that when the tab is selected.
        /// </summary>
        private void NewView()
        {
            System.Windows.Forms.Integration.WindowsFormsHost hostPanel = new System.Windows.Forms.Integration.WindowsFormsHost();
            OCCViewer aView = new OCCViewer();
            // Every tab viewer uses the same handler, which acts on the selected tab's viewer.
            aView.DoubleClick += OnViewDoubleClick;
            aView.Show();
            hostPanel.Child = aView;

            TabItem newDoc = new TabItem();
            newDoc.Content = hostPanel;       //content is OCCViewer
            newDoc.IsSelected = true;         //make new document to be active
            newDoc.Header = "视图 " + myDocumentCounter.ToString();     //counter for view document
            myDocumentCounter++;               //increase the document counter
            ViewPanel.Items.Add(newDoc);        //add to the tab item collection
            RaisePropertyChanged("IsDocumentOpen");   //raise event   
        }

        /// <summary>
        /// Removes the selected tab. The count guard makes the command a no-op with no tabs even if
        /// it is invoked while CanExecute reports false.
        /// </summary>
        private void CloseCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (ViewPanel.Items.Count > 0)
            {
                //remove the view
                ViewPanel.Items.Remove(ViewPanel.SelectedItem);
            }
            //raise event
            RaisePropertyChanged("IsDocumentOpen");
        }

        private void CloseCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsDocumentOpen;
        }

        private void QuitCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The import and export handlers below differ only in the ModelFormat value they pass to
        /// the selected tab's viewer; with no tab open they do nothing.
        /// </summary>
        private void ImportBRep_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveViewer != null)
            {
                ActiveViewer.ImportModel(ModelFormat.BREP);
            }
        }

        private void ImportIges_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveViewer != null)
            {
                ActiveViewer.ImportModel(ModelFormat.IGES);
            }
        }

        private void ImportStep_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveViewer != null)
            {
                ActiveViewer.ImportModel(ModelFormat.STEP);
            }
        }

        private void ExportBRep_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveViewer != null)
            {
                ActiveViewer.ExportModel(ModelFormat.BREP);
            }
        }

        private void ExportStep_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveViewer != null)
            {
                ActiveViewer.ExportModel(ModelFormat.STEP);
            }
        }

        private void ExportIges_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveViewer != null)
            {
                ActiveViewer.ExportModel(ModelFormat.IGES);
            }
        }

        private void ExportStl_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveViewer != null)
            {
                ActiveViewer.ExportModel(ModelFormat.STL);
            }
        }
        
        private void ExportVrml_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveViewer != null)
            {
                ActiveViewer.ExportModel(ModelFormat.VRML);
            }
        }
  
        private void ExportImage_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveViewer != null)
            {
                ActiveViewer.ExportModel(ModelFormat.IMAGE);
            }
        }
       
        /// <summary>
        /// The view handlers below each forward one camera or display command to the selected tab's
        /// viewer and do nothing with no tab open.
        /// </summary>
        private void FitAllBtn_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveViewer != null)
            {
                ActiveViewer.FitAll();
            }
        }
        
        /// <summary>
        /// Disables the zoom-window button until the viewer's ZoomingFinished event reaches
        /// OnZoomingFinished.
        /// </summary>
        private void ZoomWindowBtn_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveViewer != null)
            {
                IsZoomWinEnabled = false;
                ActiveViewer.ZoomWindow();
            }
        }

        private void DynamicZoomingBtn_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveViewer != null)
            {
                ActiveViewer.DynamicZooming();
            }
        }
        
        private void DynamicPanningBtn_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveViewer != null)
            {
                ActiveViewer.DynamicPanning();
            }
        }

        private void GlobalPanningBtn_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveViewer != null)
            {
                ActiveViewer.GlobalPanning();
            }
        }
        
        private void FrontBtn_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveViewer != null)
            {
                ActiveViewer.FrontView();
            }
        }
        
        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveViewer != null)
            {
                ActiveViewer.BackView();
            }
        }
        
        private void TopBtn_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveViewer != null)
            {
                ActiveViewer.TopView();
            }
        }
        
        private void BottomBtn_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveViewer != null)
            {
                ActiveViewer.BottomView();
            }
        }
        
        private void LeftBtn_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveViewer != null)
            {
                ActiveViewer.LeftView();
            }
        }
               
        private void RightBtn_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveViewer != null)
            {
                ActiveViewer.RightView();
            }
        }
        
        private void AxoBtn_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveViewer != null)
            {
                ActiveViewer.AxoView();
            }
        }

        private void ResetBtn_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveViewer != null)
            {
                ActiveViewer.Reset();
            }
        }
        
        private void DynamicRotationBtn_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveViewer != null)
            {
                ActiveViewer.DynamicRotation();
            }
        }

        /// <summary>
        /// The toggle pair is set before the null check, so the buttons reflect the choice even
        /// with no tab open.
        /// </summary>
        private void HiddenOffBtn_Click(object sender, RoutedEventArgs e)
        {
            IsHlrOffPushed = true;
            IsHlrOnPushed = false;
            if (ActiveViewer != null)
            {
                ActiveViewer.HiddenOff();
            }
        }
        
        private void HiddenOnBtn_Click(object sender, RoutedEventArgs e)
        {
            IsHlrOffPushed = false;            
            IsHlrOnPushed = true;
            if (ActiveViewer != null)
            {
                ActiveViewer.HiddenOn();
            }
        }
        
        private void AboutCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            AboutDialog aboutDlg = new AboutDialog();
            aboutDlg.ShowDialog();
        }

        private void ToolBar_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Shows a fixed hint while the pointer is over this toolbar; ToolBar_MouseLeave clears it
        /// again.
        /// </summary>
        private void DocumentToolBar_MouseEnter(object sender, MouseEventArgs e)
        {
            StatusBarText = "显示工具栏：作用于当前视图中选中的构件，未选中时作用于全部构件";
        }

        private void ViewToolBar_MouseEnter(object sender, MouseEventArgs e)
        {
            StatusBarText = "视图工具栏：作用于当前视图";
        }

        private void ToolBar_MouseLeave(object sender, MouseEventArgs e)
        {
            StatusBarText = string.Empty;
        }


        /// <summary>
        /// Hooked to the selected viewer's ZoomingFinished event by OnViewerChanged; re-enables the
        /// zoom-window button.
        /// </summary>
        public void OnZoomingFinished(object sender, EventArgs e)
        {
            IsZoomWinEnabled = true;
        }

        /// <summary>
        /// This and the following Is...Enabled properties pass through the active viewer's flags
        /// and are false with no tab open. They have no setter, so bindings see changes only when
        /// AvaliabiltyOfOperationToolbarChanged raises their names.
        /// </summary>
        public bool IsWireframeEnabled
        {
            get
            {
                return ActiveViewer != null && ActiveViewer.IsWireframeEnabled;
            }
        }
        
        private void Wireframe_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveViewer != null)
            {
                ActiveViewer.Wireframe();
            }
        }

        private void Shading_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveViewer != null)
            {
                ActiveViewer.Shading();
            }
        }

        public bool IsShadingEnabled
        {
            get
            {
                return ActiveViewer != null && ActiveViewer.IsShadingEnabled;
            }
        }

        private void Color_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveViewer != null)
            {
                ActiveViewer.Color();
            }
        }

        public bool IsColorEnabled
        {
            get
            {
                return ActiveViewer != null && ActiveViewer.IsColorEnabled;
            }
        }

        private void Material_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveViewer != null)
            {
                ActiveViewer.Material();
            }
        }

        public bool IsMaterialEnabled
        {
            get
            {
                return ActiveViewer != null && ActiveViewer.IsMaterialEnabled;
            }
        }

        private void Transparency_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveViewer != null)
            {
                ActiveViewer.Transparency();
            }
        }

        public bool IsTransparencyEnabled
        {
            get
            {
                return ActiveViewer != null && ActiveViewer.IsTransparencyEnabled;
            }
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveViewer != null)
            {
                ActiveViewer.Delete();
            }
        }

        public bool IsDeleteEnabled
        {
            get
            {
                return ActiveViewer != null && ActiveViewer.IsDeleteEnabled;
            }
        }

        /// <summary>
        /// Raises notifications for all six availability properties at once, so bindings re-read
        /// them from whichever viewer is now active.
        /// </summary>
        private void AvaliabiltyOfOperationToolbarChanged()
        { 
            RaisePropertyChanged("IsWireframeEnabled");
            RaisePropertyChanged("IsShadingEnabled");
            RaisePropertyChanged("IsTransparencyEnabled");
            RaisePropertyChanged("IsColorEnabled");
            RaisePropertyChanged("IsMaterialEnabled");
            RaisePropertyChanged("IsDeleteEnabled");
        }
        
        /// <summary>
        /// Hooked to the selected viewer's AvaliabiltyOfOperationsChanged event by OnViewerChanged.
        /// </summary>
        public void OnAvaliabiltyOfOperationsChanged(object sender, EventArgs e)
        {
            AvaliabiltyOfOperationToolbarChanged();
        }

        /// <summary>
        /// Moves the event subscriptions from the tab being left to the tab being selected, so only
        /// the visible viewer can re-enable the zoom button or change toolbar availability, then
        /// refreshes the availability bindings. Unhooking on leave keeps a viewer from holding two
        /// subscriptions when its tab is selected again. An item whose content isn't a
        /// WindowsFormsHost makes the method return early, skipping the rest.
        /// </summary>
        private void OnViewerChanged(object sender, SelectionChangedEventArgs e)
        {  
            if (e.RemovedItems.Count > 0)
            {
                System.Windows.Forms.Integration.WindowsFormsHost hostPanel = (e.RemovedItems[0] as TabItem).Content as System.Windows.Forms.Integration.WindowsFormsHost;
                if (hostPanel == null)
                    return;
                OCCViewer viewer = hostPanel.Child as OCCViewer;
                if (viewer != null)
                {
                    viewer.ZoomingFinished -= OnZoomingFinished;
                    viewer.AvaliabiltyOfOperationsChanged -= OnAvaliabiltyOfOperationsChanged;
                }
            }

            if (e.AddedItems.Count > 0)
            {
                System.Windows.Forms.Integration.WindowsFormsHost hostPanel = (e.AddedItems[0] as TabItem).Content as System.Windows.Forms.Integration.WindowsFormsHost;
                if (hostPanel == null)
                    return;
                OCCViewer viewer = hostPanel.Child as OCCViewer;
                if (viewer != null)
                {
                    viewer.ZoomingFinished += OnZoomingFinished;
                    viewer.AvaliabiltyOfOperationsChanged += OnAvaliabiltyOfOperationsChanged;
                }
            }

            AvaliabiltyOfOperationToolbarChanged();
        }

        /// <summary>
        /// Forwards every key press in the window to the active viewer, whatever control has focus;
        /// the event is not marked handled, so the focused control still receives it.
        /// </summary>
        private void OnPreviewKeyDown(object sender, KeyEventArgs args)
        {
            if (ActiveViewer != null)
            {
                ActiveViewer.OnKeyDown(args.Key);
            }
        }

        private void OnPreviewKeyUp(object sender, KeyEventArgs args)
        {
            if (ActiveViewer != null)
            {
                ActiveViewer.OnKeyUp();
            }
        }

        #endregion

        /// <summary>
        /// Adds a 50 by 50 grid of identical 300 by 240 by 180 boxes whose centres are 400 apart,
        /// e.g. i = 2, j = 3 gives centre (800, 1200, 0). Each gets a new ID from
        /// AddComponentLocked, which forwards it to the viewer only when m_bMultiThread is false or
        /// update mode is on. It returns true whether or not a viewer is open.
        /// </summary>
        private bool AddComponent()
        {
            if (ActiveViewer != null)
            {
                for (int i = 0; i < 50; i++)
                {
                    for (int j = 0; j < 50; j++)
                    {
                        CDMCompoment cdmCom = new CDMCompoment();
                        cdmCom.m_strNumber = "Hello 123";

                        CDMDataRect newCDMRect = new CDMDataRect();
                        newCDMRect.m_ptCenter = new CDMPt3D(0, 0, 0);
                        newCDMRect.m_ptCenter.m_dX += 400 * i;
                        newCDMRect.m_ptCenter.m_dY += 400 * j;
                        newCDMRect.m_dLen = 300;
                        newCDMRect.m_dWidth = 240;
                        newCDMRect.m_dHeight = 180;
                        cdmCom.m_cdmDataRect = newCDMRect;
                        MyColor myColor = new MyColor();
                        myColor.m_dRed = 107;
                        myColor.m_dGreen = 41;
                        myColor.m_dBlue = 139;
                        cdmCom.m_myColor = myColor;
                        AddComponentLocked(ref cdmCom);
                    }
                }
                return true;
            }

            return true;
        }
        #region EventHandle

        /// <summary>
        /// Acts only on level-3 nodes, the ones carrying a component ID; double-clicking a floor or
        /// type node does nothing. The steps match OnViewDoubleClick after its tree search: move
        /// the highlight, refill the side viewer, then fill the grids.
        /// </summary>
        private void TreeViewCDM_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is TreeView))
            {
                return;
            }
            PropertyNodeItem itemPro = this.treeViewCDM.SelectedItem as PropertyNodeItem;
            // With every view closed there is nothing to highlight the component in.
            if (itemPro == null || ActiveViewer == null)
            {
                return;
            }
            

            // UpdateTree gives level 3 to component nodes; levels 1 and 2 are floor and type
            // groups.
            if (itemPro.Level==3)
            {
                int iComID = itemPro.ComID;

                // Highlighting and the side viewer need the component object while the grids need
                // only its path, so the two lookups are tested separately.
                if (m_dicIDToCom.ContainsKey(iComID))
                {
                    if (m_cdmComHighLight.m_iComID >= 0)
                    {
                        ActiveViewer.UnHighLightComponent(m_cdmComHighLight);
                    }

                    if (ActiveViewer.HighLightComponent(m_dicIDToCom[iComID]))
                    {
                        m_cdmComHighLight = m_dicIDToCom[iComID];
                    }

                    if (this.ComponentViewer != null)
                    {
                        this.ComponentViewer.RemoveAllData();
                        this.ComponentViewer.AddComponent(m_dicIDToCom[iComID]);
                        this.ComponentViewer.AxoView();
                        this.ComponentViewer.FitAll();
                        this.ComponentViewer.Shading();
                        SetComTransparency(m_iTransparency);
                    }
                }

                if (m_dicIDToTypeAndPath.ContainsKey(iComID))
                {
                    dataGridCDM.ItemsSource = CDMDataShowAndEdit.GetCDMDataByName(m_dicIDToTypeAndPath[iComID]);
                    RefreshGJ(iComID);
                }
            }
        }

        //导入CDMB样例工程
        private void ImportCDM_Click(object sender, RoutedEventArgs e)
        {
            // Reads the offset, resets tb and pb, asks for a folder, clears every collection from
            // the last import, scans the folder and starts the import. With the dialog cancelled
            // the previous import stays intact.
            try
            {
                // Parses textBoxOffset as "x,y", e.g. "100,-50" gives m_dOffsetX 100 and
                // m_dOffsetY -50. A part that doesn't parse becomes 0 through StrToDouble, and any
                // other number of commas keeps the previous offsets.
                string[] arrString = textBoxOffset.Text.Split(',');
                if (arrString.Count() == 2)
                {
                    m_dOffsetX = StrToDouble(arrString[0]);
                    m_dOffsetY = StrToDouble(arrString[1]);
                }
                // tb and pb are made visible and reset before the dialog opens, so they stay
                // visible even if it is cancelled.
                this.tb.Visibility = System.Windows.Visibility.Visible;
                this.pb.Visibility = System.Windows.Visibility.Visible;

                ProgressInit();
                VistaFolderBrowserDialog openFileDlg = new VistaFolderBrowserDialog();
                Nullable<bool> result = openFileDlg.ShowDialog();
                // Only an accepted dialog resets state. Clearing the collections and the ID
                // counter together keeps IDs from the previous import from matching new
                // components.
                if (result == true)
                {   
                    m_iComponentID = 0;
                    m_dicNameToPath.Clear();
                    m_listGjType.Clear();
                    m_listCDMCom.Clear();
                    m_dicTimeToCom.Clear();
                    m_dicIDToCom.Clear();
                    m_dicIDToTypeAndPath.Clear();
                    m_listCDMComChangeMode.Clear();
                    m_listStrError.Clear();
                    m_cdmComHighLight = new CDMCompoment();
                                       

                    m_sFoldPath = openFileDlg.SelectedPath;                    

                    // Shows the tree and description panel and collapses the schedule panel, the
                    // same layout ButtonSchSimReturn_Click restores.
                    treeViewCDM.Visibility = System.Windows.Visibility.Visible;
                    treeViewCDM.Width = 300;
                    gridBDMDes.Visibility = System.Windows.Visibility.Visible;
                    gridSchSim.Visibility = System.Windows.Visibility.Collapsed;

                    List<string> listStrPath = new List<string>();
                    m_dicNameToPath.Clear();
                    // Maps every file name under the folder, subfolders included, to its path and
                    // records duplicate names in m_listStrError.
                    getDirectory(m_sFoldPath, ref listStrPath, ref m_dicNameToPath);

                    // The threaded path returns to the UI at once and the reader thread reaches
                    // the UI only through Dispatcher.Invoke; the other path keeps the UI thread
                    // busy until the import ends.
                    if (m_bMultiThread)
                    {
                        // A new Thread is a foreground thread by default, so the process stays
                        // alive until the import finishes even if the window closes.
                        System.Threading.Thread t = new System.Threading.Thread(ImportCDMDataThread);
                        t.Start();
                    }
                    else
                    {
                        ImportCDMData();
                    }
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

        /// <summary>
        /// Resets pb to range 0–1 at value 0 and clears tb. It uses Dispatcher.Invoke so worker
        /// threads can call it; on the UI thread Invoke runs the delegate directly.
        /// </summary>
        private void ProgressInit()
        {
            this.Dispatcher.Invoke(() =>
            {
                this.pb.Minimum = 0;
                this.pb.Value = 0;
                this.pb.Maximum = 1;
                this.tb.Text = "";
            });
        }

        /// <summary>
        /// Sets pb to range 0–iSetMax with value 0, first going through Maximum 1 and Value 0. With
        /// iSetMax 0 the range becomes 0–0.
        /// </summary>
        private void ProgressSet(int iSetMax)
        {
            this.Dispatcher.Invoke(() =>
            {
                this.pb.Minimum = 0;
                this.pb.Value = 0;
                this.pb.Maximum = 1;
                this.pb.Maximum = iSetMax;
                this.pb.Value = 0;
            });
        }

        /// <summary>
        /// Sets pb to step i and writes a message to tb from sDescripe, pb.Maximum and sObject: a
        /// completion message when i equals Maximum, otherwise the step and a percentage truncated
        /// to an int, e.g. i 3 of 8 gives 300 / 8 = 37.5, shown as 37. With Maximum and i both 0
        /// the completion branch is taken, so nothing divides by zero.
        /// </summary>
        private void ProgressBegin(int i, string sDescripe, string sObject)
        {
            this.Dispatcher.Invoke(() =>
            {
                this.pb.Value = i;
                string sDescri = "";
                if (i == this.pb.Maximum)
                {
                    sDescri = sDescripe + ":一共要处理" + this.pb.Maximum + "个" + sObject + ",已经处理完成";
                }
                else
                {
                    sDescri = sDescripe + ":一共要处理" + this.pb.Maximum + "个" + sObject + ",正在处理第" + i.ToString() + "个" + sObject + "," + "完成" + (int)((i * 100) / this.pb.Maximum) + "%";
                }
                this.tb.Text = sDescri;
            });
        }

        /// <summary>
        /// Counts i from 1 to 100 on a new thread, every 200 ms setting pb to i and tb to "i%", so
        /// a full run takes about 20 seconds. Invoke is synchronous, so each update sees the i of
        /// its own step before i++ runs.
        /// </summary>
        private void ProgressTest()
        {
            Thread t = new Thread(() =>
            {
                int i = 1;
                while (i <= 100)
                {
                   this.pb.Dispatcher.Invoke(() => this.pb.Value = i);
                    this.tb.Dispatcher.Invoke(() => this.tb.Text = i.ToString() + "%");
                    System.Threading.Thread.Sleep(200);

                    i++;
                }
            });
            t.Start();
        }

        /// <summary>
        /// Single-threaded import on the UI thread: reads and draws every workbook, applies the
        /// stored transparency, fills dataGridBDM, rebuilds and expands the tree, and arms the
        /// one-time backup. Unlike ImportCDMDataThread it doesn't show the collected error list.
        /// </summary>
        private void ImportCDMData()
        {
            try
            {
                //开始建模
                DrawGraph();
                SetAllDataTransparency(m_iTransparency);
                //填充excel文件描述
                DataTable dtBDM = ExcelToDataTable("data\\excel\\项目BDM属性.xlsx", 4);
                dataGridBDM.ItemsSource = dtBDM.DefaultView;

                //填充左边构件树
                UpdateTree();

                ExpandAll();
                // Arms the backup that ButtonRefreshExcel_Click takes before the first edit.
                m_bImportCDMOrign = true;
                MessageBox.Show("导入CDM集成功", "提示");
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

        /// <summary>
        /// Sequential counterpart of DrawGraphMultiThread: clears the active viewer, then calls
        /// DrawEachGraph for each workbook in m_dicNameToPath order. With m_bMultiThread false each
        /// component reaches the viewer as it is read, and the view is refitted after every 301
        /// files. It calls ActiveViewer directly after the first Invoke, so it must run on the UI
        /// thread, as ImportCDMData does.
        /// </summary>
        private void DrawGraph()
        {
            this.Dispatcher.Invoke(() =>
            {
                ActiveViewer.AxoView();
                ActiveViewer.RemoveAllData();
            });
            m_listGjType.Clear();
            int iClear = 0;
            foreach (KeyValuePair<string, string> kv in m_dicNameToPath)
            {
                string sName = kv.Key;
                string sPath = kv.Value;
                DrawEachGraph(sName, sPath);
                iClear++;
                if (iClear > 300)
                {
                    iClear = 0;
                    ActiveViewer.FitAll();
                    Task.Delay(100);
                }
            }

            ActiveViewer.AxoView();
            ActiveViewer.FitAll();
            ActiveViewer.Shading();
        }
        /// <summary>
        /// Body of the background import thread. DrawGraphMultiThread reads every workbook into the
        /// shared collections; then each component is added to the viewer through its own Invoke
        /// with a step update, so the UI can repaint between additions. Finally the grid and tree
        /// are built on the UI thread, and collected errors and a success message are shown from
        /// this thread.
        /// </summary>
        private void ImportCDMDataThread()
        {
            try
            {
                //开始建模
                DrawGraphMultiThread();
                // When m_bMultiThread is false, AddComponentLocked has already sent every
                // component to the viewer while reading, so this adding loop is skipped.
                if (m_bMultiThread)//多线程所有的工作全放在后台静默线程里面执行
                {
                    ProgressInit();

                    // Counted after every bucket task has finished, so no thread is still adding
                    // to the list.
                    int iAll = m_listCDMCom.Count;
                    ProgressSet(iAll);

                    int i = 0;
                    foreach (CDMCompoment itemCom in m_listCDMCom)
                    {
                        // Invoke waits for the UI thread, and the foreach variable is a new
                        // variable per iteration, so each call adds its own component.
                        this.Dispatcher.Invoke(() =>
                        {
                            ActiveViewer.AddComponent(itemCom);
                        });

                        ProgressBegin(++i, "建模", "模型");
                    }

                    this.Dispatcher.Invoke(() =>
                    {
                        ActiveViewer.AxoView();
                        ActiveViewer.FitAll();
                        ActiveViewer.Shading();
                        // Applies the stored slider value to the components just added and to the
                        // side viewer.
                        SetAllDataTransparency(m_iTransparency);
                    });
                }

                // ItemsSource and tree changes must happen on the UI thread that owns the
                // controls.
                this.Dispatcher.Invoke(() =>
                {
                    DataTable dtBDM = ExcelToDataTable("data\\excel\\项目BDM属性.xlsx", 4);
                    dataGridBDM.ItemsSource = dtBDM.DefaultView;

                    //填充左边构件树
                    UpdateTree();

                    // ExpandAll followed by CollapseAll leaves every generated node collapsed.
                    ExpandAll();
                    CollapseAll();


                    // Set inside the Invoke, so the flag changes on the UI thread, where
                    // ButtonRefreshExcel_Click reads it.
                    m_bImportCDMOrign = true;

                });

                // Errors from getFileName, the readers and ExcelToDataTable are joined, each
                // followed by ";" and a line break, and shown before the success message.
                if (m_listStrError.Count() > 0)
                {
                    string sError = "";
                    foreach (string strTemp in m_listStrError)
                    {
                        sError += strTemp + ";\n";
                    }
                    MessageBox.Show(sError,"错误");
                }
                MessageBox.Show("导入CDM集成功", "提示");
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

        /// <summary>
        /// Reads the first sheet of an .xlsx workbook into a DataTable with one column per letter
        /// up to iMaxCol, e.g. 4 gives A, B, C, D. Each row NPOI enumerates becomes one DataRow;
        /// cells past the row's last cell or past iMaxCol stay empty. Any failure, such as a
        /// missing file, adds a message to m_listStrError and returns the table built so far,
        /// possibly with no columns or rows.
        /// </summary>
        public static DataTable ExcelToDataTable(string filePath, int iMaxCol = 6)
        {
            DataTable dt = new DataTable();
            try
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    NPOI.XSSF.UserModel.XSSFWorkbook xssfworkbook = new NPOI.XSSF.UserModel.XSSFWorkbook(fs);
                    NPOI.SS.UserModel.ISheet sheet = xssfworkbook.GetSheetAt(0);

                    //表头  
                    for (int i = 0; i < iMaxCol; i++)
                    {
                        // Column names run up from "A"; a value above 26 would continue into the
                        // characters after "Z".
                        dt.Columns.Add(Convert.ToChar(((int)'A') + i).ToString());
                    }
                    //数据  
                    System.Collections.IEnumerator rows = sheet.GetRowEnumerator();

                    while (rows.MoveNext())
                    {
                        // The cast requires XSSF rows, so this reads only .xlsx workbooks, while
                        // the Draw methods also open .xls.
                        NPOI.XSSF.UserModel.XSSFRow row = (NPOI.XSSF.UserModel.XSSFRow)rows.Current;
                        DataRow dr = dt.NewRow();
                        for (int i = 0; (i < row.LastCellNum) && (i < iMaxCol); i++)
                        {
                            NPOI.SS.UserModel.ICell cell = row.GetCell(i);
                            if (cell == null)
                            {
                                dr[i] = null;
                                continue;
                            }

                            switch (cell.CellType)
                            {
                                case NPOI.SS.UserModel.CellType.Blank:
                                    dr[i] = "";
                                    break;
                                case NPOI.SS.UserModel.CellType.Boolean:
                                    dr[i] = cell.BooleanCellValue;
                                    break;
                                case NPOI.SS.UserModel.CellType.Numeric:
                                    // Columns are created with the default string type, so the
                                    // numbers, booleans, error codes and formula doubles stored in
                                    // these branches are kept as their text form.
                                    dr[i] = cell.ToString();
                                    break;
                                case NPOI.SS.UserModel.CellType.String:
                                    dr[i] = cell.StringCellValue;
                                    break;
                                case NPOI.SS.UserModel.CellType.Error:
                                    dr[i] = cell.ErrorCellValue;
                                    break;
                                // A formula whose cached value is text makes NumericCellValue
                                // throw. The text is used instead; an error result gives "".
                                case NPOI.SS.UserModel.CellType.Formula:
                                    try
                                    {
                                        dr[i] = cell.NumericCellValue;
                                    }
                                    catch (Exception)
                                    {
                                        dr[i] = cell.CachedFormulaResultType == NPOI.SS.UserModel.CellType.String ? cell.StringCellValue : "";
                                    }
                                    break;
                                // Cell types not listed above get "=" followed by the formula
                                // text.
                                default:
                                    dr[i] = "=" + cell.CellFormula;
                                    break;
                            }
                        }
                        dt.Rows.Add(dr);
                    }
                }
            }
            catch (Exception exc)
            {
                string sError = "访问出错" + exc.Message + filePath;
                m_listStrError.Add(sError);
            }

            return dt;
        }

        /// <summary>
        /// Clears the viewer on the UI thread, deals m_dicNameToPath round-robin into iMaxThread
        /// buckets, runs DrawGraphThread on each bucket as a task, and blocks until all are done.
        /// It must not run on the UI thread: it waits in Task.WaitAll while the tasks call
        /// ProgressBegin through Dispatcher.Invoke, which needs the UI thread free.
        /// </summary>
        private void DrawGraphMultiThread()
        {

            this.Dispatcher.Invoke(() =>
            {
                ActiveViewer.AxoView();
                ActiveViewer.RemoveAllData();
            });
            lock (m_listGjType) m_listGjType.Clear();

            // Ten buckets when there are at least 10 files, otherwise count / 10 + 1, which is 1
            // for 0 to 9 files. For 25 files the buckets get 3, 3, 3, 3, 3, 2, 2, 2, 2, 2 files.
            int iMaxThread = 10;
            int iCount = m_dicNameToPath.Count();
            if (iCount < iMaxThread)
            {
                iMaxThread = iCount / 10 + 1;
            }



            ProgressInit();
            ProgressSet(iCount);
            // One dictionary per bucket, so each task enumerates its own files without locking.
            List<Dictionary<string, string>> listDicData = new List<Dictionary<string, string>>();

            for (int i = 0; i < iMaxThread; i++)
            {
                listDicData.Add(new Dictionary<string, string>());
            }

            int iFile = 0;
            foreach (KeyValuePair<string, string> kv in m_dicNameToPath)
            {
                // File number i goes to bucket i mod iMaxThread; keys stay unique across buckets
                // because they come from one dictionary.
                listDicData[iFile % iMaxThread].Add(kv.Key, kv.Value);
                iFile++;
            }
            List<string> listName = new List<string>();
            List<EventWaitHandle> listEvent = new List<EventWaitHandle>();

            Task[] taskArr = new Task[iMaxThread];
            // The limit of 100 exceeds the bucket count, so QueueTask requests a pool callback for
            // every bucket.
            TaskFactory taskFactory = new TaskFactory(new LimitedConcurrencyLevelTaskScheduler(100));
            int workerThreadsLimit = 0;
            int iocpThreadsLimit = 0;
            // Raises the thread pool's maximum by 100 worker and 100 I/O threads for the rest of
            // the process.
            ThreadPool.GetMaxThreads(out workerThreadsLimit, out iocpThreadsLimit);
            ThreadPool.SetMaxThreads(workerThreadsLimit + 100, iocpThreadsLimit + 100);

            for (int i = 0; i < iMaxThread; i++)
            {
                // Each iteration copies its bucket into a new local, so the lambda captures that
                // iteration's data; the task copies it once more before reading.
                Dictionary<string, string> dicData = new Dictionary<string, string>(listDicData[i]);
                taskArr[i] = taskFactory.StartNew(() => { DrawGraphThread(new Dictionary<string, string>(dicData)); });
            }

            // Blocks until every bucket is done. An exception escaping a task would surface here
            // as AggregateException, but DrawGraphThread catches its own.
            Task.WaitAll(taskArr);


            // Shows the final step once every bucket has finished, whatever order the per-file
            // updates arrived in.
            ProgressBegin(iCount, "读取EXCEL文件", "文件");

            this.Dispatcher.Invoke(() =>
            {
                ActiveViewer.AxoView();
                ActiveViewer.FitAll();
                ActiveViewer.Shading();
            });
        }

        private int test2(object i)
        {
            return 0;
        }

        /// <summary>
        /// Runs DrawGraphThread on the dictionary in the tuple's third item, then sets the tuple's
        /// wait handle so a waiting thread knows the bucket is done, logging the thread name before
        /// and after.
        /// </summary>
        private void selectData(object param)
        {
            Tuple<int, EventWaitHandle, Dictionary<string, string>> t = (Tuple<int, EventWaitHandle, Dictionary<string, string>>)param;
            System.Console.WriteLine(Thread.CurrentThread.Name + "执行开始");
            DrawGraphThread(t.Item3);

            t.Item2.Set();
            System.Console.WriteLine(Thread.CurrentThread.Name + "执行结束");

        }

        private bool Test()
        {
            Thread.Sleep(10000);
            return true;
        }

        /// <summary>
        /// Draws each workbook of a dictionary passed as object and returns 1; the first exception
        /// ends the loop, is shown in a message box, and gives 0.
        /// </summary>
        private int DrawGraphThreadTest(object obj)
        {
            Dictionary<string, string> dicNameToPath = (Dictionary<string, string>)obj;
            try
            {
                int iClear = 0;
                foreach (KeyValuePair<string, string> kv in dicNameToPath)
                {
                    string sName = kv.Key;
                    string sPath = kv.Value;
                    DrawEachGraph(sName, sPath);

                    iClear++;
                    if (iClear > 300)
                    {
                        iClear = 0;
                    }
                }
                return 1;
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
                return 0;
            }
        }

        private void DrawGraphThread(Dictionary<string, string> dicNameToPath)
        {
            // A file that throws, such as one missing a row or cell read by CellToDouble or
            // CellToString, is recorded in m_listStrError and the rest of the bucket is still
            // read. The message box is shown from the worker thread.
            try
            {
                int iClear = 0;
                foreach (KeyValuePair<string, string> kv in dicNameToPath)
                {
                    string sName = kv.Key;
                    string sPath = kv.Value;
                    // The file path is appended to the exception text so the error list names the
                    // workbook that failed.
                    try
                    {
                        DrawEachGraph(sName, sPath);
                    }
                    catch (Exception exc)
                    {
                        lock (m_listStrError) m_listStrError.Add("发生错误！" + exc.Message + sPath);
                    }

                    iClear++;
                    if (iClear > 300)
                    {
                        iClear = 0;
                    }
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

        /// <summary>
        /// Dispatches on the first hyphen-separated part of a workbook name to the matching Draw
        /// method, which reads the geometry and numbers the component. Only on success are the
        /// component, its date group, its tree entry and its ID lookups registered, in one lockThis
        /// block so the collections agree with each other. A first part matching no type code
        /// leaves bResult false, and the file is skipped without an error message.
        /// </summary>
        private bool DrawEachGraph(string sName, string sPath)
        {
            string[] arrSplit = sName.Split('-');
            // Names with fewer than four parts, e.g. "a-b-c", are rejected before any file is
            // opened.
            if (arrSplit.Count() < 4)
            {
                string sError = "发生错误,文件名称错误，编号格式不正确，不能解析！" + sPath;
                lock (m_listStrError) m_listStrError.Add(sError);
                return false;
            }
            string sFirstType = arrSplit[0];
            CDMCompoment cdmCom = new CDMCompoment();
            
            bool bResult = false;
            if (sFirstType == GlobalTools.m_strTypeCodeZhu)
            {
                bResult = DrawZhu(sName, sPath, ref cdmCom);
            }
            else if (sFirstType == GlobalTools.m_strTypeCodeLiang)
            {
                bResult = DrawLiang(sName, sPath, ref cdmCom);
            }
            else if (sFirstType == GlobalTools.m_strTypeCodeLiangSpecial)
            {
                bResult = DrawLiangSpecial(sName, sPath, ref cdmCom);
            }
            else if (sFirstType == GlobalTools.m_strTypeCodeBan)
            {
                bResult = DrawBan(sName, sPath, ref cdmCom);
            }
            else if (sFirstType == GlobalTools.m_strTypeCodeBanSpecial)
            {
                bResult = DrawBanSpecial(sName, sPath, ref cdmCom);
            }
            else if (sFirstType == GlobalTools.m_strTypeCodeQiang)
            {
                bResult = DrawQiang(sName, sPath, ref cdmCom);
            }
            else if (sFirstType == GlobalTools.m_strTypeCodeQiangSpecial)
            {
                bResult = DrawQiangSpecial(sName, sPath, ref cdmCom);
            }
            else if (sFirstType == GlobalTools.m_strTypeCodeLouti)
            {
                bResult = DrawLouti(sName, sPath, ref cdmCom);
            }
            else if (sFirstType == GlobalTools.m_strTypeCodeZhuang)
            {
                bResult = DrawZhuang(sName, sPath, ref cdmCom);
            }
            if (!bResult)
            {
                return false;
            }

            // Stores the type code rather than the display name, so ButtonRefreshExcel_Click can
            // dispatch on it later.
            CDMTypeAndPath cdmTypePath = new CDMTypeAndPath();
            cdmTypePath.TypeName = sFirstType;
            cdmTypePath.Path = sPath;


            // The Draw call above already took lockThis separately inside AddComponentLocked to
            // assign the ID; this section registers the finished component.
            lock (lockThis)
            {

                m_listCDMCom.Add(cdmCom);
                // The first component with a given date key creates that key's list; later ones
                // append to it.
                if (!m_dicTimeToCom.ContainsKey(cdmCom.m_iTime))
                {
                    List<CDMCompoment> listTimeToCom = new List<CDMCompoment>();
                    listTimeToCom.Add(cdmCom);
                    m_dicTimeToCom.Add(cdmCom.m_iTime, listTimeToCom);
                }
                else
                {
                    m_dicTimeToCom[cdmCom.m_iTime].Add(cdmCom);
                }

                GjType gjType = new GjType();
                // The name is parsed again for the tree entry; it passes, since the same four-part
                // test succeeded above.
                if (GetGjTypeFromName(sName, ref gjType))
                {
                    gjType.ComID = cdmCom.m_iComID;
                    lock (m_listGjType) m_listGjType.Add(gjType);
                }
                // An ID is registered only once; the ContainsKey tests keep Add from throwing on a
                // repeated ID.
                if (!m_dicIDToCom.ContainsKey(cdmCom.m_iComID))
                {
                    m_dicIDToCom.Add(cdmCom.m_iComID, cdmCom);
                }

                if (!m_dicIDToTypeAndPath.ContainsKey(cdmCom.m_iComID))
                {
                    m_dicIDToTypeAndPath.Add(cdmCom.m_iComID, cdmTypePath);
                }

                // Progress shows how many components all threads have registered so far; it runs
                // under lockThis, so successive calls never show a smaller count, and each waits
                // for the UI thread.
                ProgressBegin(m_listCDMCom.Count, "读取EXCEL文件", "文件");

            }


            return true;
        }

        /// <summary>
        /// Reads the active sheet and builds a box from a centre, a top height and three sizes in
        /// H30–H36, with its base at top minus height. Centre (1000, 2000), sizes 400 by 600, top
        /// 3000 and height 3000 give corners x 800–1200, y 1700–2300 at z 0 and m_dHeight 3000. The
        /// date text in H104 is read after AddComponentLocked has numbered the component.
        /// </summary>
        private bool DrawZhu(string sName, string sPath, ref CDMCompoment cdmCom)
        {
            // A path containing ".xlsx" is opened with XSSF; anything else is opened as the older
            // binary .xls format with HSSF.
            bool bHSSF = true;
            if (sPath.Contains(".xlsx"))
            {
                bHSSF = false;
            }
            NPOI.SS.UserModel.ISheet sheet = null;
            // FileShare.ReadWrite lets the workbook be read while another program has it open for
            // writing.
            using (FileStream fileStream = File.Open(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (bHSSF)
                {
                    NPOI.HSSF.UserModel.HSSFWorkbook hssfworkbook = new NPOI.HSSF.UserModel.HSSFWorkbook(fileStream);

                    // The active sheet, the one selected when the file was last saved, is read
                    // rather than the first.
                    int sheetIndex = hssfworkbook.ActiveSheetIndex;
                    sheet = hssfworkbook.GetSheetAt(sheetIndex);
                }
                else
                {
                    NPOI.XSSF.UserModel.XSSFWorkbook xssfworkbook = new NPOI.XSSF.UserModel.XSSFWorkbook(fileStream);

                    int sheetIndex = xssfworkbook.ActiveSheetIndex;
                    sheet = xssfworkbook.GetSheetAt(sheetIndex);
                }
                fileStream.Close();
            }

            // NPOI's GetRow and GetCell return null for a row or cell absent from the file, and
            // the converters then throw NullReferenceException; in the threaded import
            // DrawGraphThread records that per file and moves on.
            double dLocMidPointX = CellToDouble(sheet.GetRow(29).GetCell(7)); // H30
            double dLocMidPointY = CellToDouble(sheet.GetRow(30).GetCell(7)); // H31
            double dLocTopPointZ = CellToDouble(sheet.GetRow(31).GetCell(7)); // H32
            double dSideSizeX = CellToDouble(sheet.GetRow(33).GetCell(7)); // H34
            double dSideSizeY = CellToDouble(sheet.GetRow(34).GetCell(7)); // H35
            double dSideSizeZ = CellToDouble(sheet.GetRow(35).GetCell(7)); // H36

            double dMinX = dLocMidPointX - dSideSizeX / 2;
            double dMaxX = dLocMidPointX + dSideSizeX / 2;
            double dMinY = dLocMidPointY - dSideSizeY / 2;
            double dMaxY = dLocMidPointY + dSideSizeY / 2;

            cdmCom.m_strNumber = sName;
            CDMPt3D[] arrCDMPt3d = new CDMPt3D[4];
            // Corners run counter-clockwise seen from above, (min,min), (max,min), (max,max),
            // (min,max), each copied from the previous one with one coordinate changed.
            arrCDMPt3d[0] = new CDMPt3D(dMinX, dMinY, dLocTopPointZ - dSideSizeZ);
            arrCDMPt3d[1] = new CDMPt3D(arrCDMPt3d[0]);
            arrCDMPt3d[1].m_dX = dMaxX;
            arrCDMPt3d[2] = new CDMPt3D(arrCDMPt3d[1]);
            arrCDMPt3d[2].m_dY = dMaxY;
            arrCDMPt3d[3] = new CDMPt3D(arrCDMPt3d[2]);
            arrCDMPt3d[3].m_dX = dMinX;
            cdmCom.m_arrPt3D = arrCDMPt3d;
            cdmCom.m_dHeight = dSideSizeZ;
            MyColor myColor = new MyColor();
            myColor.m_dRed = 255;
            myColor.m_dGreen = 255;
            myColor.m_dBlue = 200;
            cdmCom.m_myColor = myColor;
            // The component is numbered, and shown in single-thread or update mode, before its
            // date fields are set on the same object below.
            AddComponentLocked(ref cdmCom);


            string str = CellToString(sheet.GetRow(103).GetCell(7)); // H104
            cdmCom.m_sTime = GetShowTimeFromStr(str);
            cdmCom.m_iTime = GetTimeFromStr(str);
            return true;

        }

        /// <summary>
        /// Adds the offset taken from textBoxOffset to a point; among the readers only DrawLiang
        /// and DrawLiangSpecial call it, so other types keep their sheet coordinates.
        /// </summary>
        private void OffsetData(ref double dX, ref double dY)
        {
            dX += m_dOffsetX;
            dY += m_dOffsetY;
        }
        /// <summary>
        /// Like DrawZhu, with a square of side H35 around the centre (H31, H32) and the date in
        /// H62. The height from H34 is multiplied by 1000 while the other cells are used as read,
        /// e.g. top 0 and H34 12 give a base at z −12000 and m_dHeight 12000.
        /// </summary>
        private bool DrawZhuang(string sName, string sPath, ref CDMCompoment cdmCom)
        {
            bool bHSSF = true;
            NPOI.SS.UserModel.ISheet sheet = null;
            if (sPath.Contains(".xlsx"))
            {
                bHSSF = false;
            }
            using (FileStream fileStream = File.Open(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (bHSSF)
                {
                    NPOI.HSSF.UserModel.HSSFWorkbook hssfworkbook = new NPOI.HSSF.UserModel.HSSFWorkbook(fileStream);

                    int sheetIndex = hssfworkbook.ActiveSheetIndex;
                    sheet = hssfworkbook.GetSheetAt(sheetIndex);
                }
                else
                {
                    NPOI.XSSF.UserModel.XSSFWorkbook xssfworkbook = new NPOI.XSSF.UserModel.XSSFWorkbook(fileStream);

                    int sheetIndex = xssfworkbook.ActiveSheetIndex;
                    sheet = xssfworkbook.GetSheetAt(sheetIndex);
                }
                fileStream.Close();
            }

            double dLocMidPointX = CellToDouble(sheet.GetRow(30).GetCell(7)); // H31
            double dLocMidPointY = CellToDouble(sheet.GetRow(31).GetCell(7)); // H32
            double dLocTopPointZ = CellToDouble(sheet.GetRow(32).GetCell(7)); // H33
            double dHeight = CellToDouble(sheet.GetRow(33).GetCell(7)); // H34
            // Only the pile length is scaled; the centre, top and diameter keep their sheet
            // values.
            dHeight *= 1000;
            double dDiameter = CellToDouble(sheet.GetRow(34).GetCell(7)); // H35

            double dMinX = dLocMidPointX - dDiameter / 2;
            double dMaxX = dLocMidPointX + dDiameter / 2;
            double dMinY = dLocMidPointY - dDiameter / 2;
            double dMaxY = dLocMidPointY + dDiameter / 2;

            cdmCom.m_strNumber = sName;
            CDMPt3D[] arrCDMPt3d = new CDMPt3D[4];
            arrCDMPt3d[0] = new CDMPt3D(dMinX, dMinY, dLocTopPointZ - dHeight);
            arrCDMPt3d[1] = new CDMPt3D(arrCDMPt3d[0]);
            arrCDMPt3d[1].m_dX = dMaxX;
            arrCDMPt3d[2] = new CDMPt3D(arrCDMPt3d[1]);
            arrCDMPt3d[2].m_dY = dMaxY;
            arrCDMPt3d[3] = new CDMPt3D(arrCDMPt3d[2]);
            arrCDMPt3d[3].m_dX = dMinX;
            cdmCom.m_arrPt3D = arrCDMPt3d;
            cdmCom.m_dHeight = dHeight;

            MyColor myColor = new MyColor();
            myColor.m_dRed = 255;
            myColor.m_dGreen = 255;
            myColor.m_dBlue = 0;
            cdmCom.m_myColor = myColor;

            AddComponentLocked(ref cdmCom);

            string str = CellToString(sheet.GetRow(61).GetCell(7)); // H62
            cdmCom.m_sTime = GetShowTimeFromStr(str);
            cdmCom.m_iTime = GetTimeFromStr(str);

            return true;

        }

        /// <summary>
        /// Builds a rectangular beam whose direction comes from H8, which needs at least two
        /// hyphen-separated parts. For X the far X is H30 and the far Y is start Y plus H33;
        /// otherwise the far X is start X plus H33 and the far Y is H31. Start (0, 0), X, H30 6000
        /// and H33 250 give x 0–6000, y 0–250 before the offset; the base sits at H28 − H34 with
        /// H34 as height, and the date is in H130.
        /// </summary>
        private bool DrawLiang(string sName, string sPath, ref CDMCompoment cdmCom) // 梁水平 现浇-1F-L1-X
        {
            bool bHSSF = true;
            if (sPath.Contains(".xlsx"))
            {
                bHSSF = false;
            }
            NPOI.SS.UserModel.ISheet sheet = null;
            using (FileStream fileStream = File.Open(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (bHSSF)
                {
                    NPOI.HSSF.UserModel.HSSFWorkbook hssfworkbook = new NPOI.HSSF.UserModel.HSSFWorkbook(fileStream);

                    int sheetIndex = hssfworkbook.ActiveSheetIndex;
                    sheet = hssfworkbook.GetSheetAt(sheetIndex);
                }
                else
                {
                    NPOI.XSSF.UserModel.XSSFWorkbook xssfworkbook = new NPOI.XSSF.UserModel.XSSFWorkbook(fileStream);

                    int sheetIndex = xssfworkbook.ActiveSheetIndex;
                    sheet = xssfworkbook.GetSheetAt(sheetIndex);
                }
                fileStream.Close();
            }

            // StringCellValue is read directly, so H8 must be a text cell; NPOI throws for a
            // numeric one.
            string sDirType = sheet.GetRow(7).GetCell(7).StringCellValue;
            string[] arrString = sDirType.Split('-');
            if (arrString.Count() < 2)
            {
                string sError = "梁解析发生错误！" + sPath;
                lock (m_listStrError) m_listStrError.Add(sError);
                return false;
            }
            double dSmallX = CellToDouble(sheet.GetRow(25).GetCell(7)); // H26
            double dSmallY = CellToDouble(sheet.GetRow(26).GetCell(7)); // H27
            double dSmallZ = CellToDouble(sheet.GetRow(27).GetCell(7)); // H28
            double dLenX = CellToDouble(sheet.GetRow(32).GetCell(7)); // H33
            double dLenY = CellToDouble(sheet.GetRow(33).GetCell(7)); // H34

            double dBigX = 0;
            double dBigY = 0;

            string sLiangType = "X";

            // A first part of "X" or "x" marks an X beam; any other value gives the other
            // direction.
            if (arrString[0] == "X" || arrString[0] == "x")
            {
                sLiangType = "X";
                dBigX = CellToDouble(sheet.GetRow(29).GetCell(7)); // H30
                dBigY = dSmallY + dLenX;
            }
            else
            {
                sLiangType = "Y";
                dBigX = dSmallX + dLenX;
                dBigY = CellToDouble(sheet.GetRow(30).GetCell(7)); // H31
            }

            OffsetData(ref dSmallX, ref dSmallY);
            OffsetData(ref dBigX, ref dBigY);

            string sLiangCode = sDirType.Substring(2);

            int iCount = sLiangCode.Count();
            int iIndex = iCount - 1;

            for (int i = 0; i < iCount; i++)
            {
                iIndex = iCount - 1 - i;
                if (sLiangCode[iIndex] < '0' || sLiangCode[iIndex] > '9') break;
            }
            string sFrontString = sLiangCode.Substring(0, iIndex + 1);

            cdmCom.m_strNumber = sName;
            CDMPt3D[] arrCDMPt3d = new CDMPt3D[4];
            arrCDMPt3d[0] = new CDMPt3D(dSmallX, dSmallY, dSmallZ - dLenY);
            arrCDMPt3d[1] = new CDMPt3D(arrCDMPt3d[0]);
            arrCDMPt3d[1].m_dX = dBigX;
            arrCDMPt3d[2] = new CDMPt3D(arrCDMPt3d[1]);
            arrCDMPt3d[2].m_dY = dBigY;
            arrCDMPt3d[3] = new CDMPt3D(arrCDMPt3d[2]);
            arrCDMPt3d[3].m_dX = dSmallX;
            cdmCom.m_arrPt3D = arrCDMPt3d;
            cdmCom.m_dHeight = dLenY;
            MyColor myColor = new MyColor();
            myColor.m_dRed = 248;
            myColor.m_dGreen = 147;
            myColor.m_dBlue = 29;
            cdmCom.m_myColor = myColor;

            // A non-empty H47 asks for bars. Their sizes are the initial values of a new
            // LiangGJPar, and DrawLiangGJ builds bars only for X beams, returning false otherwise,
            // so m_arrArrPt3DGJ is then left unset.
            string sIsOrNoHasGJ = CellToString(sheet.GetRow(46).GetCell(7)); // H47

            CDMPt3D[][] arrArrGJ = null;
            LiangGJPar liangGJPar = new LiangGJPar();
            if (sIsOrNoHasGJ != "" && DrawLiangGJ(sLiangType, liangGJPar, arrCDMPt3d, dLenY, ref arrArrGJ))
            {
                cdmCom.m_arrArrPt3DGJ = arrArrGJ;
            }


            AddComponentLocked(ref cdmCom);

            string str = CellToString(sheet.GetRow(129).GetCell(7)); // H130
            cdmCom.m_sTime = GetShowTimeFromStr(str);
            cdmCom.m_iTime = GetTimeFromStr(str);
            return true;

        }


        /// <summary>
        /// Builds a beam from an outline in H30 written as "(x,y);(x,y);…": empty parts and parts
        /// without exactly one comma are skipped, each point gets the import offset, and all sit at
        /// H28 − H34 with H34 as height. "(0,0);(6000,0);(6000,250);" with offset (100, 0) gives
        /// (100,0), (6100,0), (6100,250). The date is in H130.
        /// </summary>
        private bool DrawLiangSpecial(string sName, string sPath, ref CDMCompoment cdmCom) // 梁水平 现浇-1F-L1-X
        {
            bool bHSSF = true;
            if (sPath.Contains(".xlsx"))
            {
                bHSSF = false;
            }
            NPOI.SS.UserModel.ISheet sheet = null;
            using (FileStream fileStream = File.Open(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (bHSSF)
                {
                    NPOI.HSSF.UserModel.HSSFWorkbook hssfworkbook = new NPOI.HSSF.UserModel.HSSFWorkbook(fileStream);

                    int sheetIndex = hssfworkbook.ActiveSheetIndex;
                    sheet = hssfworkbook.GetSheetAt(sheetIndex);
                }
                else
                {
                    NPOI.XSSF.UserModel.XSSFWorkbook xssfworkbook = new NPOI.XSSF.UserModel.XSSFWorkbook(fileStream);

                    int sheetIndex = xssfworkbook.ActiveSheetIndex;
                    sheet = xssfworkbook.GetSheetAt(sheetIndex);
                }
                fileStream.Close();
            }
           
            // H8 must pass the same direction test as in DrawLiang; a value with fewer than two
            // parts rejects the file even though the outline comes from H30.
            string sDirType = sheet.GetRow(7).GetCell(7).StringCellValue;
            string[] arrString = sDirType.Split('-');
            if (arrString.Count() < 2)
            {
                string sError = "梁解析发生错误！" + sPath;
                lock (m_listStrError) m_listStrError.Add(sError);
                return false;
            }
            double dSmallX = CellToDouble(sheet.GetRow(25).GetCell(7)); // H26
            double dSmallY = CellToDouble(sheet.GetRow(26).GetCell(7)); // H27
            double dSmallZ = CellToDouble(sheet.GetRow(27).GetCell(7)); // H28
            string sData = CellToString(sheet.GetRow(29).GetCell(7)); // H30
            double dHeight = CellToDouble(sheet.GetRow(33).GetCell(7)); // H34
            string[] arrData = sData.Split(';');
            List<CDMPt3D> listPt3d = new List<CDMPt3D>();
            foreach (string sP in arrData)
            {
                if (sP == "")
                {
                    continue;
                }
                string sP1 = sP.Replace("(", "").Replace(")", "");
                string[] arrP = sP1.Split(',');
                if (arrP.Count() == 2)
                {
                    double dX = StrToDouble(arrP[0]);
                    double dY = StrToDouble(arrP[1]);
                    OffsetData(ref dX, ref dY);
                    CDMPt3D pt3d = new CDMPt3D(dX, dY, dSmallZ - dHeight);
                    listPt3d.Add(pt3d);
                }
            }
            cdmCom.m_strNumber = sName;
            cdmCom.m_arrPt3D = listPt3d.ToArray();
            cdmCom.m_dHeight = dHeight;
            MyColor myColor = new MyColor();
            myColor.m_dRed = 248;
            myColor.m_dGreen = 147;
            myColor.m_dBlue = 29;
            cdmCom.m_myColor = myColor;

            AddComponentLocked(ref cdmCom);
            string str = CellToString(sheet.GetRow(129).GetCell(7)); // H130
            cdmCom.m_sTime = GetShowTimeFromStr(str);
            cdmCom.m_iTime = GetTimeFromStr(str);
            return true;

        }

        /// <summary>
        /// Fixed bar-layout parameters used by DrawLiangGJ, in the same units as the beam
        /// coordinates. dTopWidth2, dBotWidth2, dBotWidthMid2 and dSideWidth2 have no initialiser
        /// and stay 0, so the fourth point of each of those bars equals its third.
        /// </summary>
        private class LiangGJPar
        {
            public double dProtectThick = 20;
            public double dTopL1 = 500 + 30 + 45; // H55
            public double dTopL2 = 1080 - 200; // H56
            public double dTopWidth1 = 330; // H58
            public double dTopWidth2;
            public double dTopWidthMid;//预留 H61
            public int iTopNum = 2; // H62

            public double dBotL3 = 500 + 30 + 45; // H66
            public double dBotL4 = 570 + 150; // H67
            public double dBotWidth1 = 270; // H69
            public double dBotMid1 = 500 + 30 + 45; // H71
            public double dBotMid2 = 440 + 200; // H72
            public double dBotWidthMid1 = 240; // H74
            public double dBotWidth2;
            public double dBotWidthMid2;
            public int iBotNum = 3; // H62
            public double dSideL5 = 500 - 20; // H80
            public double dSideL6 = 500 - 20; // H81
            public double dSideWidth1;
            public double dSideWidth2;
            public double dSideWidthMid;

            public int iSideNum = 4; // H83
            public double dHoopingDis = 100; //间距 H90
            public double dHoopingOffset = 30; // H91
            public double dHoopingAdd = 108.56; // H92

        }

        /// <summary>
        /// Builds bar polylines for an X beam from its four base corners: left and right top bars,
        /// left and right bottom bars, a middle bottom bar, a side bar plus iSideNum − 1 copies
        /// across the width, and one stirrup outline repeated along the length every dHoopingDis.
        /// Each polyline becomes one row of arrArrData. Corner counts other than four, or any type
        /// but "X", give no rows and return false, leaving arrArrData unchanged.
        /// </summary>
        private bool DrawLiangGJ(string sLiangType, LiangGJPar liangGJPar, CDMPt3D[] arrCdmPt3d, double dLiangHeight, ref CDMPt3D[][] arrArrData)
        {

            if (arrCdmPt3d.Length != 4)
            {
                return false;
            }
            List<List<CDMPt3D>> arrArrPt3D = new List<List<CDMPt3D>>();
            if (sLiangType == "X")
            {
                List<CDMPt3D> listTopL = new List<CDMPt3D>();
                CDMPt3D pTopPt = new CDMPt3D(arrCdmPt3d[0]);
                // dX is the beam length along X and dY its width along Y, taken from corners 0 to
                // 1 and 0 to 3 of the outline order the Draw methods build.
                double dX = arrCdmPt3d[1].m_dX - arrCdmPt3d[0].m_dX;
                double dY = arrCdmPt3d[3].m_dY - arrCdmPt3d[0].m_dY;
                // A top bar sits dProtectThick inside the side and top faces and starts dTopL1
                // before the start end with a hook down by dTopWidth1. For a 6000 long, 250 wide,
                // 600 high beam at the origin its first points are (−575, 20, 250), (−575, 20,
                // 580) and (6880, 20, 580).
                pTopPt.m_dY += liangGJPar.dProtectThick;
                pTopPt.m_dZ += dLiangHeight - liangGJPar.dProtectThick;
                pTopPt.m_dX -= liangGJPar.dTopL1;
                pTopPt.m_dZ -= liangGJPar.dTopWidth1;
                listTopL.Add(new CDMPt3D(pTopPt));
                pTopPt.m_dZ += liangGJPar.dTopWidth1;
                listTopL.Add(new CDMPt3D(pTopPt));
                pTopPt.m_dX += liangGJPar.dTopL1 + dX + liangGJPar.dTopL2;
                listTopL.Add(new CDMPt3D(pTopPt));
                pTopPt.m_dZ -= liangGJPar.dTopWidth2;
                listTopL.Add(new CDMPt3D(pTopPt));
                arrArrPt3D.Add(listTopL);

                List<CDMPt3D> listTopR = new List<CDMPt3D>();
                foreach (CDMPt3D ptTopLTemp in listTopL)
                {
                    CDMPt3D ptTopRTemp = new CDMPt3D(ptTopLTemp);
                    // The right bar copies the left shifted across the width minus both covers,
                    // e.g. 250 − 40 = 210.
                    ptTopRTemp.m_dY += dY - liangGJPar.dProtectThick * 2;
                    listTopR.Add(new CDMPt3D(ptTopRTemp));
                }
                arrArrPt3D.Add(listTopR);

                List<CDMPt3D> listBotL = new List<CDMPt3D>();
                CDMPt3D pBotPt = new CDMPt3D(arrCdmPt3d[0]);
                pBotPt.m_dY += liangGJPar.dProtectThick;
                pBotPt.m_dZ += liangGJPar.dProtectThick;
                pBotPt.m_dX -= liangGJPar.dBotL3;
                pBotPt.m_dZ += liangGJPar.dBotWidth1;
                listBotL.Add(new CDMPt3D(pBotPt));
                pBotPt.m_dZ -= liangGJPar.dBotWidth1;
                listBotL.Add(new CDMPt3D(pBotPt));
                pBotPt.m_dX += liangGJPar.dBotL3 + dX + liangGJPar.dBotL4;
                listBotL.Add(new CDMPt3D(pBotPt));
                pBotPt.m_dZ += liangGJPar.dBotWidth2;
                listBotL.Add(new CDMPt3D(pBotPt));
                arrArrPt3D.Add(listBotL);

                List<CDMPt3D> listBotR = new List<CDMPt3D>();
                foreach (CDMPt3D ptBotLTemp in listBotL)
                {
                    CDMPt3D ptBotRTemp = new CDMPt3D(ptBotLTemp);
                    ptBotRTemp.m_dY += dY - liangGJPar.dProtectThick * 2;
                    listBotR.Add(new CDMPt3D(ptBotRTemp));
                }
                arrArrPt3D.Add(listBotR);

                List<CDMPt3D> listBotM = new List<CDMPt3D>();
                CDMPt3D pBotMPt = new CDMPt3D(arrCdmPt3d[0]);
                pBotMPt.m_dY += liangGJPar.dProtectThick;
                // The middle bottom bar sits halfway between the left and right bottom bars.
                pBotMPt.m_dY += (dY - liangGJPar.dProtectThick * 2) / 2;
                pBotMPt.m_dZ += liangGJPar.dProtectThick;
                pBotMPt.m_dX -= liangGJPar.dBotMid1;
                pBotMPt.m_dZ += liangGJPar.dBotWidthMid1;
                listBotM.Add(new CDMPt3D(pBotMPt));
                pBotMPt.m_dZ -= liangGJPar.dBotWidthMid1;
                listBotM.Add(new CDMPt3D(pBotMPt));
                pBotMPt.m_dX += liangGJPar.dBotMid1 + dX + liangGJPar.dBotMid2;
                listBotM.Add(new CDMPt3D(pBotMPt));
                pBotMPt.m_dZ += liangGJPar.dBotWidthMid2;
                listBotM.Add(new CDMPt3D(pBotMPt));
                arrArrPt3D.Add(listBotM);

                List<CDMPt3D> listMidL = new List<CDMPt3D>();
                CDMPt3D pMidPt = new CDMPt3D(arrCdmPt3d[0]);
                pMidPt.m_dY += liangGJPar.dProtectThick;
                // Side bars run at half the beam height less the cover.
                pMidPt.m_dZ += dLiangHeight / 2 - liangGJPar.dProtectThick;
                pMidPt.m_dX -= liangGJPar.dSideL5;
                pMidPt.m_dZ -= liangGJPar.dSideWidth1;
                listMidL.Add(new CDMPt3D(pMidPt));
                pMidPt.m_dZ += liangGJPar.dSideWidth1;
                listMidL.Add(new CDMPt3D(pMidPt));
                pMidPt.m_dX += liangGJPar.dSideL5 + dX + liangGJPar.dSideL6;
                listMidL.Add(new CDMPt3D(pMidPt));
                pMidPt.m_dZ -= liangGJPar.dSideWidth2;
                listMidL.Add(new CDMPt3D(pMidPt));
                arrArrPt3D.Add(listMidL);

                int iNum = liangGJPar.iSideNum;
                // With iSideNum 4 and width 250 the copies step by (250 − 40) / 3 = 70, landing
                // 70, 140 and 210 from the first side bar; a value below 2 adds no copies.
                if (iNum >= 2)
                {
                    double dYAdd = (dY - liangGJPar.dProtectThick * 2) / (iNum - 1);
                    for (int i = 1; i < iNum; i++)
                    {
                        List<CDMPt3D> listMidLAdd = new List<CDMPt3D>();
                        foreach (CDMPt3D ptMidLTemp in listMidL)
                        {
                            CDMPt3D ptAdd = new CDMPt3D(ptMidLTemp);
                            ptAdd.m_dY += (i) * dYAdd;
                            listMidLAdd.Add(new CDMPt3D(ptAdd));
                        }
                        arrArrPt3D.Add(listMidLAdd);
                    }
                }
                // One polyline starting at the inner bottom corner: across the bottom, up the far
                // side to dHoopingOffset below the top, out and back along a diagonal hook of
                // dHoopingAdd / 2 in Y and Z, on to the top corner, dHoopingOffset along the top
                // with a second hook, back across the top and down to the start.
                List<CDMPt3D> listHooping = new List<CDMPt3D>();
                CDMPt3D pHoopingPt = new CDMPt3D(arrCdmPt3d[0]);
                pHoopingPt.m_dX += liangGJPar.dProtectThick;
                pHoopingPt.m_dY += liangGJPar.dProtectThick;
                pHoopingPt.m_dZ += liangGJPar.dProtectThick;

                listHooping.Add(new CDMPt3D(pHoopingPt));
                pHoopingPt.m_dY += dY - liangGJPar.dProtectThick * 2;
                listHooping.Add(new CDMPt3D(pHoopingPt));

                CDMPt3D ptHooping1 = new CDMPt3D(pHoopingPt);

                ptHooping1.m_dZ += dLiangHeight - liangGJPar.dProtectThick * 2 - liangGJPar.dHoopingOffset;
                listHooping.Add(new CDMPt3D(ptHooping1));
                ptHooping1.m_dZ -= liangGJPar.dHoopingAdd / 2;
                ptHooping1.m_dY -= liangGJPar.dHoopingAdd / 2;
                listHooping.Add(new CDMPt3D(ptHooping1));


                ptHooping1.m_dZ += liangGJPar.dHoopingAdd / 2;
                ptHooping1.m_dY += liangGJPar.dHoopingAdd / 2;
                listHooping.Add(new CDMPt3D(ptHooping1));


                pHoopingPt.m_dZ += dLiangHeight - liangGJPar.dProtectThick * 2;
                listHooping.Add(new CDMPt3D(pHoopingPt));

                CDMPt3D ptHooping2 = new CDMPt3D(pHoopingPt);

                ptHooping2.m_dY -= liangGJPar.dHoopingOffset;
                listHooping.Add(new CDMPt3D(ptHooping2));

                ptHooping2.m_dZ -= liangGJPar.dHoopingAdd / 2;
                ptHooping2.m_dY -= liangGJPar.dHoopingAdd / 2;
                listHooping.Add(new CDMPt3D(ptHooping2));

                ptHooping2.m_dZ += liangGJPar.dHoopingAdd / 2;
                ptHooping2.m_dY += liangGJPar.dHoopingAdd / 2;
                listHooping.Add(new CDMPt3D(ptHooping2));



                pHoopingPt.m_dY -= dY - liangGJPar.dProtectThick * 2;
                listHooping.Add(new CDMPt3D(pHoopingPt));
                pHoopingPt.m_dZ -= dLiangHeight - liangGJPar.dProtectThick * 2;
                listHooping.Add(new CDMPt3D(pHoopingPt));
                arrArrPt3D.Add(listHooping);



                // Copies fill the length: dX 6000, cover 20 and spacing 100 give (6000 − 40) / 100
                // = 59.6, truncated to 59 copies at 100, 200, …, 5900 past the first.
                int iCountAdd = (int)((dX - (liangGJPar.dProtectThick * 2)) / liangGJPar.dHoopingDis);
                for (int i = 0; i < iCountAdd; i++)
                {
                    List<CDMPt3D> listHooAdd = new List<CDMPt3D>();
                    foreach (CDMPt3D ptHoo in listHooping)
                    {
                        CDMPt3D ptHooAdd = new CDMPt3D(ptHoo);
                        ptHooAdd.m_dX += liangGJPar.dHoopingDis * (i + 1);
                        listHooAdd.Add(new CDMPt3D(ptHooAdd));
                    }
                    arrArrPt3D.Add(listHooAdd);
                }



            }

            // Lists are copied into the jagged array row by row; an empty list leaves its row null
            // instead of shifting later rows.
            int iCount1 = arrArrPt3D.Count;

            if (iCount1 == 0)
            {
                return false;
            }
            arrArrData = new CDMPt3D[iCount1][];
            int jTemp = 0;
            foreach (List<CDMPt3D> listPt3d in arrArrPt3D)
            {
                int iCount2 = listPt3d.Count;
                if (iCount2 == 0)
                {
                    jTemp++;
                    continue;
                }
                arrArrData[jTemp] = new CDMPt3D[iCount2];
                int iTemp = 0;
                foreach (CDMPt3D pt3d in listPt3d)
                {
                    arrArrData[jTemp][iTemp] = pt3d;
                    iTemp++;
                }
                jTemp++;
            }

            return true;
        }

        /// <summary>
        /// Reads the first sheet and builds a four-corner outline (H29, H30), (H33, H30), (H33,
        /// H34), (H29, H34) at H31 − H35, with H35 as the height and the date in H112. No import
        /// offset is applied.
        /// </summary>
        private bool DrawBan(string sName, string sPath, ref CDMCompoment cdmCom)
        {
            bool bHSSF = true;
            if (sPath.Contains(".xlsx"))
            {
                bHSSF = false;
            }
            NPOI.SS.UserModel.ISheet sheet = null;
            using (FileStream fileStream = File.Open(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (bHSSF)
                {
                    NPOI.HSSF.UserModel.HSSFWorkbook hssfworkbook = new NPOI.HSSF.UserModel.HSSFWorkbook(fileStream);

                    // Sheet 0 is read here, while the column, pile, beam, wall and stair readers
                    // use the active sheet.
                    int sheetIndex = 0;
                    sheet = hssfworkbook.GetSheetAt(sheetIndex);
                }
                else
                {
                    NPOI.XSSF.UserModel.XSSFWorkbook xssfworkbook = new NPOI.XSSF.UserModel.XSSFWorkbook(fileStream);

                    int sheetIndex = 0;
                    sheet = xssfworkbook.GetSheetAt(sheetIndex);
                }
                fileStream.Close();
            }

            double dMinX = CellToDouble(sheet.GetRow(28).GetCell(7)); // H29
            double dMinY = CellToDouble(sheet.GetRow(29).GetCell(7)); // H30
            double dHighZ = CellToDouble(sheet.GetRow(30).GetCell(7)); // H31
            double dLenX = CellToDouble(sheet.GetRow(32).GetCell(7)); // H33
            double dLenY = CellToDouble(sheet.GetRow(33).GetCell(7)); // H34
            double dLenZ = CellToDouble(sheet.GetRow(34).GetCell(7)); // H35

            cdmCom.m_strNumber = sName;
            CDMPt3D[] arrCDMPt3d = new CDMPt3D[4];
            arrCDMPt3d[0] = new CDMPt3D(dMinX, dMinY, dHighZ - dLenZ);
            arrCDMPt3d[1] = new CDMPt3D(arrCDMPt3d[0]);
            arrCDMPt3d[1].m_dX = dLenX;
            arrCDMPt3d[2] = new CDMPt3D(arrCDMPt3d[1]);
            arrCDMPt3d[2].m_dY = dLenY;
            arrCDMPt3d[3] = new CDMPt3D(arrCDMPt3d[2]);
            arrCDMPt3d[3].m_dX = dMinX;
            cdmCom.m_arrPt3D = arrCDMPt3d;
            cdmCom.m_dHeight = dLenZ;
            MyColor myColor = new MyColor();
            myColor.m_dRed = 147;
            myColor.m_dGreen = 224;
            myColor.m_dBlue = 255;
            cdmCom.m_myColor = myColor;

            AddComponentLocked(ref cdmCom);

            string str = CellToString(sheet.GetRow(111).GetCell(7)); // H112
            cdmCom.m_sTime = GetShowTimeFromStr(str);
            cdmCom.m_iTime = GetTimeFromStr(str);
            return true;
        }

        /// <summary>
        /// Builds a slab from an outline in H33 written as "(x,y);(x,y);…", skipping empty parts
        /// and parts without exactly one comma. Every point sits at H31 − H35 with H35 as height;
        /// no import offset is added, and the date is in H112.
        /// </summary>
        private bool DrawBanSpecial(string sName, string sPath, ref CDMCompoment cdmCom)
        {
            bool bHSSF = true;
            if (sPath.Contains(".xlsx"))
            {
                bHSSF = false;
            }
            NPOI.SS.UserModel.ISheet sheet = null;
            using (FileStream fileStream = File.Open(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (bHSSF)
                {
                    NPOI.HSSF.UserModel.HSSFWorkbook hssfworkbook = new NPOI.HSSF.UserModel.HSSFWorkbook(fileStream);

                    int sheetIndex = 0;
                    sheet = hssfworkbook.GetSheetAt(sheetIndex);
                }
                else
                {
                    NPOI.XSSF.UserModel.XSSFWorkbook xssfworkbook = new NPOI.XSSF.UserModel.XSSFWorkbook(fileStream);

                    int sheetIndex = 0;
                    sheet = xssfworkbook.GetSheetAt(sheetIndex);
                }
                fileStream.Close();
            }

            double dMinX = CellToDouble(sheet.GetRow(28).GetCell(7)); // H29
            double dMinY = CellToDouble(sheet.GetRow(29).GetCell(7)); // H30
            double dHighZ = CellToDouble(sheet.GetRow(30).GetCell(7)); // H31
            string sData = CellToString(sheet.GetRow(32).GetCell(7)); // H33
            double dLenZ = CellToDouble(sheet.GetRow(34).GetCell(7)); // H35

            string[] arrData = sData.Split(';');
            List<CDMPt3D> listPt3d = new List<CDMPt3D>();
            foreach (string sP in arrData)
            {
                if (sP == "")
                {
                    continue;
                }
                string sP1 = sP.Replace("(", "").Replace(")", "");
                string[] arrP = sP1.Split(',');
                if (arrP.Count() == 2)
                {
                    double dX = StrToDouble(arrP[0]);
                    double dY = StrToDouble(arrP[1]);
                    CDMPt3D pt3d = new CDMPt3D(dX, dY, dHighZ - dLenZ);
                    listPt3d.Add(pt3d);
                }
            }
            cdmCom.m_strNumber = sName;
            cdmCom.m_arrPt3D = listPt3d.ToArray();
            cdmCom.m_dHeight = dLenZ;
            MyColor myColor = new MyColor();
            myColor.m_dRed = 147;
            myColor.m_dGreen = 224;
            myColor.m_dBlue = 255;
            cdmCom.m_myColor = myColor;

            AddComponentLocked(ref cdmCom);

            string str = CellToString(sheet.GetRow(111).GetCell(7)); // H112
            cdmCom.m_sTime = GetShowTimeFromStr(str);
            cdmCom.m_iTime = GetTimeFromStr(str);
            return true;
        }

        /// <summary>
        /// Turns year, month and day text separated by "-" or "/" into the integer key year × 365 +
        /// month × 30 + day, e.g. parts 3, 2, 1 give 1095 + 60 + 1 = 1156. The key orders and
        /// groups components in m_dicTimeToCom and decides SchSim's pauses. Text not splitting into
        /// exactly three parts gives 0, and a part that isn't an integer counts as 0.
        /// </summary>
        private int GetTimeFromStr(string sTime)
        {
            string[] arrString = sTime.Split('-');
            if (arrString.Count() != 3)
            {
                arrString = sTime.Split('/');
                if (arrString.Count() != 3)
                {
                    return 0;
                }
            }


            int iYear = StrToInt(arrString[0]);
            int iMonth = StrToInt(arrString[1]);
            int iDay = StrToInt(arrString[2]);

            return iYear * 365 + iMonth * 30 + iDay;
        }

        /// <summary>
        /// Rewrites the same formats as a zero-padded year-month-day joined by "-", e.g. parts 7,
        /// 3, 9 give "0007-03-09", the form GetDateTimeFromStr parses in SchSim. Text that doesn't
        /// split into three parts, such as a date cell read as a plain number, is returned
        /// unchanged.
        /// </summary>
        private string GetShowTimeFromStr(string sTime)
        {
            string[] arrString = sTime.Split('-');
            if (arrString.Count() != 3)
            {
                arrString = sTime.Split('/');
                if (arrString.Count() != 3)
                {
                    return sTime;
                }
            }


            int iYear = StrToInt(arrString[0]);
            int iMonth = StrToInt(arrString[1]);
            int iDay = StrToInt(arrString[2]);

            return iYear.ToString("d4") + "-" + iMonth.ToString("d2") + "-" + iDay.ToString("d2");
        }

        /// <summary>
        /// One tree entry per component, parsed from its workbook name. CompareTo orders higher
        /// floors first, then type code, number, direction and full name by culture-sensitive
        /// string comparison; when either direction is null the full name decides, e.g. floors 3, 1
        /// and B1 sort 3, 1, B1. UpdateTree relies on this order to find each floor and type as one
        /// consecutive run.
        /// </summary>
        internal class GjType : IComparable<GjType>
        {
            public string Floor { get; set; }
            public int iFloor { get; set; }
            public string TypeCode { get; set; }
            public string TypeName { get; set; }
            public string Number { get; set; }
            public string DirXOrY { get; set; }
            public string Describe { get; set; }
            public int ComID { get; set; }
            public string CompleteName { get; set; }
            public int CompareTo(GjType other)
            {
                if(other==null)
                {
                    return 1;
                }
                int iFloorCompare = this.iFloor.CompareTo(other.iFloor);
                if(iFloorCompare!=0)
                {
                    // Negated so higher floor numbers come first.
                    return -iFloorCompare;
                }
                int iTypeCompare = this.TypeCode.CompareTo(other.TypeCode);
                if (iTypeCompare != 0)
                {
                    return iTypeCompare;
                }
                int iNumberCompare = this.Number.CompareTo(other.Number);
                if (iNumberCompare != 0)
                {
                    return iNumberCompare;
                }
                if (other.DirXOrY == null || this.DirXOrY == null)
                {
                    return this.CompleteName.CompareTo(other.CompleteName);
                }
                int iDirXOrYCompare = this.DirXOrY.CompareTo(other.DirXOrY);
                if (iDirXOrYCompare != 0)
                {
                    return iDirXOrYCompare;
                }
                return this.CompleteName.CompareTo(other.CompleteName);
            }
        }

        /// <summary>
        /// One row of the colour legend grid: a label and the brush shown beside it.
        /// </summary>
        private class CompomentColor
        {
            public CompomentColor(string sCompomentName, SolidColorBrush colorSet)
            {
                compomentName = sCompomentName;
                color = colorSet;
            }
            public string compomentName { get; set; }
            public SolidColorBrush color { get; set; }
        }

        /// <summary>
        /// Splits a name on "-" into type code, floor, number and description, which is always the
        /// last part; the direction is the fourth part only when there are five or more.
        /// "A-3-N1-X-D" gives code A, floor 3, number N1, direction X, description D, while
        /// "A-3-N1-D" leaves the direction null.
        /// </summary>
        private bool GetGjTypeFromName(string sName, ref GjType gjType)
        {
            string[] arrSplit = sName.Split('-');
            if (arrSplit.Count() < 4)
            {
                string sError = "发生错误,文件名称错误，编号格式不正确，不能解析！" + sName;
                lock (m_listStrError) m_listStrError.Add(sError);
                return false;
            }
            gjType.TypeCode = arrSplit[0];
            gjType.Floor = arrSplit[1];
            // GetFloorNum makes basement floors negative, so CompareTo sorts them after the floors
            // above ground.
            gjType.iFloor = GetFloorNum(arrSplit[1]);
            gjType.Number = arrSplit[2];
            if (arrSplit.Count() > 4)
            {
                gjType.DirXOrY = arrSplit[3];
            }
            gjType.Describe = arrSplit[arrSplit.Count() - 1];
            if (m_dicTypeCodeToName.ContainsKey(gjType.TypeCode))
            {
                gjType.TypeName = m_dicTypeCodeToName[gjType.TypeCode];
            }

            gjType.CompleteName = sName;
            return true;
        }

        /// <summary>
        /// Removes every "B" and negates the rest, so "B2" gives −2, while "12" gives 12. Text that
        /// still isn't an integer, like "1F" or "B1F", gives 0.
        /// </summary>
        private int GetFloorNum(string sFloorNum)
        {
            string sFront = sFloorNum;
            if (sFront.Contains("B"))
            {
                sFront = sFront.Replace("B", "");
                return StrToInt(sFront) * -1;
            }
            else
            {
                return StrToInt(sFront);
            }
        }

        /// <summary>
        /// Builds a wall outline from H30 written as two integers "a-b": a picks an outline family
        /// of 4 corners (a = 1), 6 (a = 2) or 8 (a = 3 to 5), and b one of four orientations, any
        /// other b repeating b = 1; a = 1 and a = 5 ignore b. An unknown a or an H30 without
        /// exactly one hyphen rejects the file. Corners are placed around (H26, H27) at H28 − H34
        /// using lengths H31 and H32, thicknesses H35 and H36, and for a = 4 and 5 the offsets H40
        /// and H41.
        /// </summary>
        private bool DrawQiang(string sName, string sPath, ref CDMCompoment cdmCom)
        {
            bool bHSSF = true;
            if (sPath.Contains(".xlsx"))
            {
                bHSSF = false;
            }
            NPOI.SS.UserModel.ISheet sheet = null;
            using (FileStream fileStream = File.Open(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (bHSSF)
                {
                    NPOI.HSSF.UserModel.HSSFWorkbook hssfworkbook = new NPOI.HSSF.UserModel.HSSFWorkbook(fileStream);

                    int sheetIndex = hssfworkbook.ActiveSheetIndex;
                    sheet = hssfworkbook.GetSheetAt(sheetIndex);
                }
                else
                {
                    NPOI.XSSF.UserModel.XSSFWorkbook xssfworkbook = new NPOI.XSSF.UserModel.XSSFWorkbook(fileStream);

                    int sheetIndex = xssfworkbook.ActiveSheetIndex;
                    sheet = xssfworkbook.GetSheetAt(sheetIndex);
                }
                fileStream.Close();
            }
            MyColor myColor = new MyColor();
            myColor.m_dRed = 0;
            myColor.m_dGreen = 255;
            myColor.m_dBlue = 0;
            cdmCom.m_myColor = myColor;

            double dMinX = CellToDouble(sheet.GetRow(25).GetCell(7)); // H26
            double dMinY = CellToDouble(sheet.GetRow(26).GetCell(7)); // H27
            double dBotZ = CellToDouble(sheet.GetRow(27).GetCell(7)); // H28
            double dLenW = CellToDouble(sheet.GetRow(30).GetCell(7)); // H31
            double dLenD = CellToDouble(sheet.GetRow(31).GetCell(7)); // H32
            double dHeight = CellToDouble(sheet.GetRow(33).GetCell(7)); // H34
            double dThickW = CellToDouble(sheet.GetRow(34).GetCell(7)); // H35
            double dThickD = CellToDouble(sheet.GetRow(35).GetCell(7)); // H36
            double iIsDoor = CellToDouble(sheet.GetRow(38).GetCell(7)); // H39               
            double dDoorOffX = CellToDouble(sheet.GetRow(39).GetCell(7)); // H40
            double dDoorOffZ = CellToDouble(sheet.GetRow(40).GetCell(7)); // H41

            cdmCom.m_dHeight = dHeight;

            CDMPt3D ptMin = new CDMPt3D(dMinX, dMinY, dBotZ - dHeight);
            string sType = CellToString(sheet.GetRow(29).GetCell(7)); // H30
            string[] arrSplit = sType.Split('-');
            if (arrSplit.Count() != 2)
            {
                string sError = "墙类型不正确" + sPath;
                lock (m_listStrError) m_listStrError.Add(sError);
                return false;
            }
            int iType1 = StrToInt(arrSplit[0]);
            int iType2 = StrToInt(arrSplit[1]);
            // Family 1 is a straight wall centred on the start point across its thickness: start
            // (0, 0), H31 3000 and H35 200 give (0, −100), (3000, −100), (3000, 100), (0, 100).
            if (iType1 == 1)
            {
                CDMPt3D[] arrCdmPt3d = new CDMPt3D[4];
                arrCdmPt3d[0] = new CDMPt3D(ptMin);
                arrCdmPt3d[0].m_dY -= dThickW * 0.5;
                arrCdmPt3d[1] = new CDMPt3D(arrCdmPt3d[0]);
                arrCdmPt3d[1].m_dX += dLenW;
                arrCdmPt3d[2] = new CDMPt3D(arrCdmPt3d[1]);
                arrCdmPt3d[2].m_dY += dThickW;
                arrCdmPt3d[3] = new CDMPt3D(arrCdmPt3d[2]);
                arrCdmPt3d[3].m_dX -= dLenW;
                cdmCom.m_arrPt3D = arrCdmPt3d;
            }
            else if (iType1 == 2)
            {
                // Six corners: two arms of lengths H31 and H32 meeting at the start point, with b
                // rotating the shape in four orientations.
                CDMPt3D[] arrCdmPt3d = new CDMPt3D[6];
                if (iType2 == 1)
                {
                    arrCdmPt3d[0] = new CDMPt3D(ptMin);
                    arrCdmPt3d[0].m_dX -= dThickD * 0.5;
                    arrCdmPt3d[0].m_dY -= dThickW * 0.5;
                    arrCdmPt3d[1] = new CDMPt3D(arrCdmPt3d[0]);
                    arrCdmPt3d[1].m_dX += dThickD * 0.5 + dLenW;
                    arrCdmPt3d[2] = new CDMPt3D(arrCdmPt3d[1]);
                    arrCdmPt3d[2].m_dY += dThickW;
                    arrCdmPt3d[3] = new CDMPt3D(arrCdmPt3d[2]);
                    arrCdmPt3d[3].m_dX -= dLenW - dThickD * 0.5;
                    arrCdmPt3d[4] = new CDMPt3D(arrCdmPt3d[3]);
                    arrCdmPt3d[4].m_dY += dLenD - dThickW * 0.5;
                    arrCdmPt3d[5] = new CDMPt3D(arrCdmPt3d[4]);
                    arrCdmPt3d[5].m_dX -= dThickD;
                }
                else if (iType2 == 2)
                {
                    arrCdmPt3d[0] = new CDMPt3D(ptMin);
                    arrCdmPt3d[0].m_dX += dThickD * 0.5;
                    arrCdmPt3d[0].m_dY -= dThickW * 0.5;
                    arrCdmPt3d[1] = new CDMPt3D(arrCdmPt3d[0]);
                    arrCdmPt3d[1].m_dY += dThickW * 0.5 + dLenD;
                    arrCdmPt3d[2] = new CDMPt3D(arrCdmPt3d[1]);
                    arrCdmPt3d[2].m_dX -= dThickD;
                    arrCdmPt3d[3] = new CDMPt3D(arrCdmPt3d[2]);
                    arrCdmPt3d[3].m_dY -= dLenD - dThickW * 0.5;
                    arrCdmPt3d[4] = new CDMPt3D(arrCdmPt3d[3]);
                    arrCdmPt3d[4].m_dX -= dLenW - dThickD * 0.5;
                    arrCdmPt3d[5] = new CDMPt3D(arrCdmPt3d[4]);
                    arrCdmPt3d[5].m_dY -= dThickW;
                }
                else if (iType2 == 3)
                {
                    arrCdmPt3d[0] = new CDMPt3D(ptMin);
                    arrCdmPt3d[0].m_dX -= dThickW * 0.5;
                    arrCdmPt3d[0].m_dY += dThickD * 0.5;
                    arrCdmPt3d[1] = new CDMPt3D(arrCdmPt3d[0]);
                    arrCdmPt3d[1].m_dY -= dThickD * 0.5 + dLenW;
                    arrCdmPt3d[2] = new CDMPt3D(arrCdmPt3d[1]);
                    arrCdmPt3d[2].m_dX += dThickW;
                    arrCdmPt3d[3] = new CDMPt3D(arrCdmPt3d[2]);
                    arrCdmPt3d[3].m_dY += dLenW - dThickD * 0.5;
                    arrCdmPt3d[4] = new CDMPt3D(arrCdmPt3d[3]);
                    arrCdmPt3d[4].m_dX += dLenD - dThickW * 0.5;
                    arrCdmPt3d[5] = new CDMPt3D(arrCdmPt3d[4]);
                    arrCdmPt3d[5].m_dY += dThickD;
                }
                else if (iType2 == 4)
                {
                    arrCdmPt3d[0] = new CDMPt3D(ptMin);
                    arrCdmPt3d[0].m_dX += dThickW * 0.5;
                    arrCdmPt3d[0].m_dY += dThickD * 0.5;
                    arrCdmPt3d[1] = new CDMPt3D(arrCdmPt3d[0]);
                    arrCdmPt3d[1].m_dX -= dThickW * 0.5 + dLenD;
                    arrCdmPt3d[2] = new CDMPt3D(arrCdmPt3d[1]);
                    arrCdmPt3d[2].m_dY -= dThickD;
                    arrCdmPt3d[3] = new CDMPt3D(arrCdmPt3d[2]);
                    arrCdmPt3d[3].m_dX += dLenD - dThickW * 0.5;
                    arrCdmPt3d[4] = new CDMPt3D(arrCdmPt3d[3]);
                    arrCdmPt3d[4].m_dY -= dLenW - dThickD * 0.5;
                    arrCdmPt3d[5] = new CDMPt3D(arrCdmPt3d[4]);
                    arrCdmPt3d[5].m_dX += dThickW;
                }
                else
                {
                    arrCdmPt3d[0] = new CDMPt3D(ptMin);
                    arrCdmPt3d[0].m_dX -= dThickD * 0.5;
                    arrCdmPt3d[0].m_dY -= dThickW * 0.5;
                    arrCdmPt3d[1] = new CDMPt3D(arrCdmPt3d[0]);
                    arrCdmPt3d[1].m_dX += dThickD * 0.5 + dLenW;
                    arrCdmPt3d[2] = new CDMPt3D(arrCdmPt3d[1]);
                    arrCdmPt3d[2].m_dY += dThickW;
                    arrCdmPt3d[3] = new CDMPt3D(arrCdmPt3d[2]);
                    arrCdmPt3d[3].m_dX -= dLenW - dThickD * 0.5;
                    arrCdmPt3d[4] = new CDMPt3D(arrCdmPt3d[3]);
                    arrCdmPt3d[4].m_dY += dLenD - dThickW * 0.5;
                    arrCdmPt3d[5] = new CDMPt3D(arrCdmPt3d[4]);
                    arrCdmPt3d[5].m_dX -= dThickD;
                }
                cdmCom.m_arrPt3D = arrCdmPt3d;
            }

            else if (iType1 == 3)
            {
                // Eight corners: a wall of twice H31 through the start point with a branch of
                // length H32, b choosing the orientation.
                CDMPt3D[] arrCdmPt3d = new CDMPt3D[8];
                if (iType2 == 1)
                {
                    arrCdmPt3d[0] = new CDMPt3D(ptMin);
                    arrCdmPt3d[0].m_dX -= dLenW;
                    arrCdmPt3d[0].m_dY -= dThickW * 0.5;
                    arrCdmPt3d[1] = new CDMPt3D(arrCdmPt3d[0]);
                    arrCdmPt3d[1].m_dX += 2 * dLenW;
                    arrCdmPt3d[2] = new CDMPt3D(arrCdmPt3d[1]);
                    arrCdmPt3d[2].m_dY += dThickW;
                    arrCdmPt3d[3] = new CDMPt3D(arrCdmPt3d[2]);
                    arrCdmPt3d[3].m_dX -= dLenW - dThickD * 0.5;
                    arrCdmPt3d[4] = new CDMPt3D(arrCdmPt3d[3]);
                    arrCdmPt3d[4].m_dY += dLenD;
                    arrCdmPt3d[5] = new CDMPt3D(arrCdmPt3d[4]);
                    arrCdmPt3d[5].m_dX -= dThickD;
                    arrCdmPt3d[6] = new CDMPt3D(arrCdmPt3d[5]);
                    arrCdmPt3d[6].m_dY -= dLenD;
                    arrCdmPt3d[7] = new CDMPt3D(arrCdmPt3d[6]);
                    arrCdmPt3d[7].m_dX -= dLenW - dThickD * 0.5;
                }
                else if (iType2 == 2)
                {
                    arrCdmPt3d[0] = new CDMPt3D(ptMin);
                    arrCdmPt3d[0].m_dX -= dLenW;
                    arrCdmPt3d[0].m_dY -= dThickW * 0.5;
                    arrCdmPt3d[1] = new CDMPt3D(arrCdmPt3d[0]);
                    arrCdmPt3d[1].m_dX += dLenW - dThickD * 0.5;
                    arrCdmPt3d[2] = new CDMPt3D(arrCdmPt3d[1]);
                    arrCdmPt3d[2].m_dY -= dLenD - dThickW * 0.5;
                    arrCdmPt3d[3] = new CDMPt3D(arrCdmPt3d[2]);
                    arrCdmPt3d[3].m_dX += dThickD;
                    arrCdmPt3d[4] = new CDMPt3D(arrCdmPt3d[3]);
                    arrCdmPt3d[4].m_dY += dLenD - dThickW * 0.5;
                    arrCdmPt3d[5] = new CDMPt3D(arrCdmPt3d[4]);
                    arrCdmPt3d[5].m_dX += dLenW - dThickD * 0.5;
                    arrCdmPt3d[6] = new CDMPt3D(arrCdmPt3d[5]);
                    arrCdmPt3d[6].m_dY += dThickW;
                    arrCdmPt3d[7] = new CDMPt3D(arrCdmPt3d[6]);
                    arrCdmPt3d[7].m_dX -= dLenW * 2.0;
                }
                else if (iType2 == 3)
                {
                    arrCdmPt3d[0] = new CDMPt3D(ptMin);
                    arrCdmPt3d[0].m_dX -= dThickW * 0.5;
                    arrCdmPt3d[0].m_dY -= dLenW;
                    arrCdmPt3d[1] = new CDMPt3D(arrCdmPt3d[0]);
                    arrCdmPt3d[1].m_dX += dThickW;
                    arrCdmPt3d[2] = new CDMPt3D(arrCdmPt3d[1]);
                    arrCdmPt3d[2].m_dY += dLenW - dThickD * 0.5;
                    arrCdmPt3d[3] = new CDMPt3D(arrCdmPt3d[2]);
                    arrCdmPt3d[3].m_dX += dLenD - dThickW * 0.5;
                    arrCdmPt3d[4] = new CDMPt3D(arrCdmPt3d[3]);
                    arrCdmPt3d[4].m_dY += dThickD;
                    arrCdmPt3d[5] = new CDMPt3D(arrCdmPt3d[4]);
                    arrCdmPt3d[5].m_dX -= dLenD - dThickW * 0.5;
                    arrCdmPt3d[6] = new CDMPt3D(arrCdmPt3d[5]);
                    arrCdmPt3d[6].m_dY += dLenW - dThickD * 0.5;
                    arrCdmPt3d[7] = new CDMPt3D(arrCdmPt3d[6]);
                    arrCdmPt3d[7].m_dX -= dThickW;

                }
                else if (iType2 == 4)
                {
                    arrCdmPt3d[0] = new CDMPt3D(ptMin);
                    arrCdmPt3d[0].m_dX -= dThickW * 0.5;
                    arrCdmPt3d[0].m_dY -= dLenW;
                    arrCdmPt3d[1] = new CDMPt3D(arrCdmPt3d[0]);
                    arrCdmPt3d[1].m_dX += dThickW;
                    arrCdmPt3d[2] = new CDMPt3D(arrCdmPt3d[1]);
                    arrCdmPt3d[2].m_dY += 2.0 * dLenW;
                    arrCdmPt3d[3] = new CDMPt3D(arrCdmPt3d[2]);
                    arrCdmPt3d[3].m_dX -= dThickW;
                    arrCdmPt3d[4] = new CDMPt3D(arrCdmPt3d[3]);
                    arrCdmPt3d[4].m_dY -= dLenW - dThickD * 0.5;
                    arrCdmPt3d[5] = new CDMPt3D(arrCdmPt3d[4]);
                    arrCdmPt3d[5].m_dX -= dLenD - dThickW * 0.5;
                    arrCdmPt3d[6] = new CDMPt3D(arrCdmPt3d[5]);
                    arrCdmPt3d[6].m_dY -= dThickD;
                    arrCdmPt3d[7] = new CDMPt3D(arrCdmPt3d[6]);
                    arrCdmPt3d[7].m_dX += dLenD - dThickW * 0.5;
                }
                else
                {
                    arrCdmPt3d[0] = new CDMPt3D(ptMin);
                    arrCdmPt3d[0].m_dX -= dLenW;
                    arrCdmPt3d[0].m_dY -= dThickW * 0.5;
                    arrCdmPt3d[1] = new CDMPt3D(arrCdmPt3d[0]);
                    arrCdmPt3d[1].m_dX += 2 * dLenW;
                    arrCdmPt3d[2] = new CDMPt3D(arrCdmPt3d[1]);
                    arrCdmPt3d[2].m_dY += dThickW;
                    arrCdmPt3d[3] = new CDMPt3D(arrCdmPt3d[2]);
                    arrCdmPt3d[3].m_dX -= dLenW - dThickD * 0.5;
                    arrCdmPt3d[4] = new CDMPt3D(arrCdmPt3d[3]);
                    arrCdmPt3d[4].m_dY += dLenD;
                    arrCdmPt3d[5] = new CDMPt3D(arrCdmPt3d[4]);
                    arrCdmPt3d[5].m_dX -= dThickD;
                    arrCdmPt3d[6] = new CDMPt3D(arrCdmPt3d[5]);
                    arrCdmPt3d[6].m_dY -= dLenD;
                    arrCdmPt3d[7] = new CDMPt3D(arrCdmPt3d[6]);
                    arrCdmPt3d[7].m_dX -= dLenW - dThickD * 0.5;
                }
                cdmCom.m_arrPt3D = arrCdmPt3d;
            }
            else if (iType1 == 4)
            {
                // Eight corners like family 2 but with the end of the second arm shaped by the
                // offsets H40 and H41.
                CDMPt3D[] arrCdmPt3d = new CDMPt3D[8];
                if (iType2 == 1)
                {
                    arrCdmPt3d[0] = new CDMPt3D(ptMin);
                    arrCdmPt3d[0].m_dX -= 0.5 * dThickD;
                    arrCdmPt3d[0].m_dY -= dThickW * 0.5;
                    arrCdmPt3d[1] = new CDMPt3D(arrCdmPt3d[0]);
                    arrCdmPt3d[1].m_dX += 0.5 * dThickD + dLenW;
                    arrCdmPt3d[2] = new CDMPt3D(arrCdmPt3d[1]);
                    arrCdmPt3d[2].m_dY += dThickW;
                    arrCdmPt3d[3] = new CDMPt3D(arrCdmPt3d[2]);
                    arrCdmPt3d[3].m_dX -= dLenW - dThickD * 0.5;
                    arrCdmPt3d[4] = new CDMPt3D(arrCdmPt3d[3]);
                    arrCdmPt3d[4].m_dY += dLenD - dThickW * 0.5 + dDoorOffZ * 0.5;
                    arrCdmPt3d[5] = new CDMPt3D(arrCdmPt3d[4]);
                    arrCdmPt3d[5].m_dX -= 0.5 * dThickD + dDoorOffX;
                    arrCdmPt3d[6] = new CDMPt3D(arrCdmPt3d[5]);
                    arrCdmPt3d[6].m_dY -= dDoorOffZ;
                    arrCdmPt3d[7] = new CDMPt3D(arrCdmPt3d[6]);
                    arrCdmPt3d[7].m_dX += dDoorOffX - dThickD * 0.5;
                }
                else if (iType2 == 2)
                {
                    arrCdmPt3d[0] = new CDMPt3D(ptMin);
                    arrCdmPt3d[0].m_dX -= 0.5 * dThickW;
                    arrCdmPt3d[0].m_dY -= dLenW;
                    arrCdmPt3d[1] = new CDMPt3D(arrCdmPt3d[0]);
                    arrCdmPt3d[1].m_dX += dThickW;
                    arrCdmPt3d[2] = new CDMPt3D(arrCdmPt3d[1]);
                    arrCdmPt3d[2].m_dY += dLenW - dThickD * 0.5;
                    arrCdmPt3d[3] = new CDMPt3D(arrCdmPt3d[2]);
                    arrCdmPt3d[3].m_dX += dLenD - dThickW * 0.5 + dDoorOffZ * 0.5;
                    arrCdmPt3d[4] = new CDMPt3D(arrCdmPt3d[3]);
                    arrCdmPt3d[4].m_dY += 0.5 * dThickD + dDoorOffX;
                    arrCdmPt3d[5] = new CDMPt3D(arrCdmPt3d[4]);
                    arrCdmPt3d[5].m_dX -= dDoorOffZ;
                    arrCdmPt3d[6] = new CDMPt3D(arrCdmPt3d[5]);
                    arrCdmPt3d[6].m_dY -= dDoorOffX - dThickD * 0.5;
                    arrCdmPt3d[7] = new CDMPt3D(arrCdmPt3d[6]);
                    arrCdmPt3d[7].m_dX -= dLenD - dDoorOffZ * 0.5 + dThickW * 0.5;
                }
                else if (iType2 == 3)
                {
                    arrCdmPt3d[0] = new CDMPt3D(ptMin);
                    arrCdmPt3d[0].m_dX -= dLenW;
                    arrCdmPt3d[0].m_dY -= dThickW * 0.5;
                    arrCdmPt3d[1] = new CDMPt3D(arrCdmPt3d[0]);
                    arrCdmPt3d[1].m_dX += 0.5 * dThickD + dLenW;
                    arrCdmPt3d[2] = new CDMPt3D(arrCdmPt3d[1]);
                    arrCdmPt3d[2].m_dY += dLenD - dDoorOffZ * 0.5 + dThickW * 0.5;
                    arrCdmPt3d[3] = new CDMPt3D(arrCdmPt3d[2]);
                    arrCdmPt3d[3].m_dX += dDoorOffX - dThickD * 0.5;
                    arrCdmPt3d[4] = new CDMPt3D(arrCdmPt3d[3]);
                    arrCdmPt3d[4].m_dY += dDoorOffZ;
                    arrCdmPt3d[5] = new CDMPt3D(arrCdmPt3d[4]);
                    arrCdmPt3d[5].m_dX -= 0.5 * dThickD + dDoorOffX;
                    arrCdmPt3d[6] = new CDMPt3D(arrCdmPt3d[5]);
                    arrCdmPt3d[6].m_dY -= dLenD - dThickW * 0.5 + dDoorOffZ * 0.5;
                    arrCdmPt3d[7] = new CDMPt3D(arrCdmPt3d[6]);
                    arrCdmPt3d[7].m_dX -= dLenW - dThickD * 0.5;

                }
                else if (iType2 == 4)
                {
                    arrCdmPt3d[0] = new CDMPt3D(ptMin);
                    arrCdmPt3d[0].m_dX -= 0.5 * dDoorOffZ;
                    arrCdmPt3d[0].m_dY -= dThickD * 0.5;
                    arrCdmPt3d[1] = new CDMPt3D(arrCdmPt3d[0]);
                    arrCdmPt3d[1].m_dX += dLenD - dThickW * 0.5 + dDoorOffZ * 0.5;
                    arrCdmPt3d[2] = new CDMPt3D(arrCdmPt3d[1]);
                    arrCdmPt3d[2].m_dY -= dLenW - dThickD * 0.5;
                    arrCdmPt3d[3] = new CDMPt3D(arrCdmPt3d[2]);
                    arrCdmPt3d[3].m_dX += dThickW;
                    arrCdmPt3d[4] = new CDMPt3D(arrCdmPt3d[3]);
                    arrCdmPt3d[4].m_dY += dLenW + dThickD * 0.5;
                    arrCdmPt3d[5] = new CDMPt3D(arrCdmPt3d[4]);
                    arrCdmPt3d[5].m_dX -= dLenD - dDoorOffZ * 0.5 + dThickW * 0.5;
                    arrCdmPt3d[6] = new CDMPt3D(arrCdmPt3d[5]);
                    arrCdmPt3d[6].m_dY += dDoorOffX - dThickD * 0.5;
                    arrCdmPt3d[7] = new CDMPt3D(arrCdmPt3d[6]);
                    arrCdmPt3d[7].m_dX -= dDoorOffZ;
                }
                else
                {
                    arrCdmPt3d[0] = new CDMPt3D(ptMin);
                    arrCdmPt3d[0].m_dX -= 0.5 * dThickD;
                    arrCdmPt3d[0].m_dY -= dThickW * 0.5;
                    arrCdmPt3d[1] = new CDMPt3D(arrCdmPt3d[0]);
                    arrCdmPt3d[1].m_dX += 0.5 * dThickD + dLenW;
                    arrCdmPt3d[2] = new CDMPt3D(arrCdmPt3d[1]);
                    arrCdmPt3d[2].m_dY += dThickW;
                    arrCdmPt3d[3] = new CDMPt3D(arrCdmPt3d[2]);
                    arrCdmPt3d[3].m_dX -= dLenW - dThickD * 0.5;
                    arrCdmPt3d[4] = new CDMPt3D(arrCdmPt3d[3]);
                    arrCdmPt3d[4].m_dY += dLenD - dThickW * 0.5 + dDoorOffZ * 0.5;
                    arrCdmPt3d[5] = new CDMPt3D(arrCdmPt3d[4]);
                    arrCdmPt3d[5].m_dX -= 0.5 * dThickD + dDoorOffX;
                    arrCdmPt3d[6] = new CDMPt3D(arrCdmPt3d[5]);
                    arrCdmPt3d[6].m_dY -= dDoorOffZ;
                    arrCdmPt3d[7] = new CDMPt3D(arrCdmPt3d[6]);
                    arrCdmPt3d[7].m_dX += dDoorOffX - dThickD * 0.5;
                }
                cdmCom.m_arrPt3D = arrCdmPt3d;
            }
            else if (iType1 == 5)
            {
                // A single eight-corner layout using H40 and H41; b is not consulted.
                CDMPt3D[] arrCdmPt3d = new CDMPt3D[8];
                arrCdmPt3d[0] = new CDMPt3D(ptMin);
                arrCdmPt3d[0].m_dY -= dThickW * 0.5;
                arrCdmPt3d[0].m_dX -= 0.5 * dThickD;
                arrCdmPt3d[1] = new CDMPt3D(arrCdmPt3d[0]);
                arrCdmPt3d[1].m_dX += 0.5 * dThickD + dLenW;
                arrCdmPt3d[2] = new CDMPt3D(arrCdmPt3d[1]);
                arrCdmPt3d[2].m_dY += dThickW;
                arrCdmPt3d[3] = new CDMPt3D(arrCdmPt3d[2]);
                arrCdmPt3d[3].m_dX -= dLenW - dThickD * 0.5;
                arrCdmPt3d[4] = new CDMPt3D(arrCdmPt3d[3]);
                arrCdmPt3d[4].m_dY += dLenD;
                arrCdmPt3d[5] = new CDMPt3D(arrCdmPt3d[4]);
                arrCdmPt3d[5].m_dX -= 0.5 * dThickD + dDoorOffX;
                arrCdmPt3d[6] = new CDMPt3D(arrCdmPt3d[5]);
                arrCdmPt3d[6].m_dY -= dDoorOffZ;
                arrCdmPt3d[7] = new CDMPt3D(arrCdmPt3d[6]);
                arrCdmPt3d[7].m_dX += dDoorOffX - dThickD * 0.5;
                cdmCom.m_arrPt3D = arrCdmPt3d;

            }
            else
            {
                // Returns before AddComponentLocked, so the component gets no ID and DrawEachGraph
                // skips it.
                return false;
            }

            // The date is set before AddComponentLocked here, so in single-thread or update mode
            // the viewer receives the component with its date already filled.
            string str = CellToString(sheet.GetRow(233).GetCell(7)); // H234
            cdmCom.m_sTime = GetShowTimeFromStr(str);
            cdmCom.m_iTime = GetTimeFromStr(str);
            AddComponentLocked(ref cdmCom);
            return true;

        }

        /// <summary>
        /// Builds a wall from an outline in H31 written as "(x,y);(x,y);…"; coordinates must be
        /// whole numbers, since StrToInt turns anything else into 0. Points sit at H28 − H33 with
        /// H33 as height, get no offset, and the date comes from H234.
        /// </summary>
        private bool DrawQiangSpecial(string sName, string sPath, ref CDMCompoment cdmCom)
        {
            bool bHSSF = true;
            if (sPath.Contains(".xlsx"))
            {
                bHSSF = false;
            }
            NPOI.SS.UserModel.ISheet sheet = null;
            using (FileStream fileStream = File.Open(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (bHSSF)
                {
                    NPOI.HSSF.UserModel.HSSFWorkbook hssfworkbook = new NPOI.HSSF.UserModel.HSSFWorkbook(fileStream);

                    int sheetIndex = hssfworkbook.ActiveSheetIndex;
                    sheet = hssfworkbook.GetSheetAt(sheetIndex);
                }
                else
                {
                    NPOI.XSSF.UserModel.XSSFWorkbook xssfworkbook = new NPOI.XSSF.UserModel.XSSFWorkbook(fileStream);

                    int sheetIndex = xssfworkbook.ActiveSheetIndex;
                    sheet = xssfworkbook.GetSheetAt(sheetIndex);
                }
                fileStream.Close();
            }
            MyColor myColor = new MyColor();
            myColor.m_dRed = 0;
            myColor.m_dGreen = 255;
            myColor.m_dBlue = 0;
            cdmCom.m_myColor = myColor;

            double dMinX = CellToDouble(sheet.GetRow(25).GetCell(7)); // H26
            double dMinY = CellToDouble(sheet.GetRow(26).GetCell(7)); // H27
            double dBotZ = CellToDouble(sheet.GetRow(27).GetCell(7)); // H28
            string sData = CellToString(sheet.GetRow(30).GetCell(7)); // H31
            double dHeight = CellToDouble(sheet.GetRow(32).GetCell(7)); // H33

            string[] arrData = sData.Split(';');
            List<CDMPt3D> listPt3d = new List<CDMPt3D>();
            foreach (string sP in arrData)
            {
                if (sP == "")
                {
                    continue;
                }
                string sP1 = sP.Replace("(", "").Replace(")", "");
                string[] arrP = sP1.Split(',');
                if (arrP.Count() == 2)
                {
                    int iX = StrToInt(arrP[0]);
                    int iY = StrToInt(arrP[1]);
                    CDMPt3D pt3d = new CDMPt3D(iX, iY, dBotZ - dHeight);
                    listPt3d.Add(pt3d);
                }
            }

            cdmCom.m_dHeight = dHeight;

            cdmCom.m_arrPt3D = listPt3d.ToArray();

            string str = CellToString(sheet.GetRow(233).GetCell(7)); // H234
            cdmCom.m_sTime = GetShowTimeFromStr(str);
            cdmCom.m_iTime = GetTimeFromStr(str);
            AddComponentLocked(ref cdmCom);
            return true;

        }




        /// <summary>
        /// Under lockThis assigns the next ID unless update mode keeps the existing one, so lookups
        /// by ID stay valid after an edit; IDs are unique and consecutive within an import. When
        /// imports are single-threaded, or an edit is being redrawn, it also adds the component to
        /// the active viewer on the UI thread.
        /// </summary>
        private void AddComponentLocked(ref CDMCompoment cdmCom)
        {
            // A ref parameter can't be captured by a lambda, so the reference is copied to a local
            // for the Invoke below.
            CDMCompoment cdmComVisit = cdmCom;
            lock (lockThis)
            {
                if (!m_bUpdateMode)
                {
                    m_iComponentID++;
                    cdmCom.m_iComID = m_iComponentID;
                }

                if (!m_bMultiThread || m_bUpdateMode)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        ActiveViewer.AddComponent(cdmComVisit);
                    });
                }
            }

        }

        /// <summary>
        /// Builds a stair component from column-H cells between H26 and H55: a stepped flight
        /// profile, a landing slab, a landing beam and three width vectors. Each of the iStepNum
        /// steps rises H35 / H36 and runs H34 / H36, e.g. 1500, 2700 and 10 give 150 rise and 270
        /// run. The axis and direction of the flight come from comparing the start (H26, H27) with
        /// H54 and H55; the date is in H94.
        /// </summary>
        private bool DrawLouti(string sName, string sPath, ref CDMCompoment cdmCom)
        {
            bool bHSSF = true;
            if (sPath.Contains(".xlsx"))
            {
                bHSSF = false;
            }
            NPOI.SS.UserModel.ISheet sheet = null;
            using (FileStream fileStream = File.Open(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (bHSSF)
                {
                    NPOI.HSSF.UserModel.HSSFWorkbook hssfworkbook = new NPOI.HSSF.UserModel.HSSFWorkbook(fileStream);

                    int sheetIndex = hssfworkbook.ActiveSheetIndex;
                    sheet = hssfworkbook.GetSheetAt(sheetIndex);
                }
                else
                {
                    NPOI.XSSF.UserModel.XSSFWorkbook xssfworkbook = new NPOI.XSSF.UserModel.XSSFWorkbook(fileStream);

                    int sheetIndex = xssfworkbook.ActiveSheetIndex;
                    sheet = xssfworkbook.GetSheetAt(sheetIndex);
                }
                fileStream.Close();
            }

            MyColor myColor = new MyColor();
            myColor.m_dRed = 0;
            myColor.m_dGreen = 128;
            myColor.m_dBlue = 255;
            cdmCom.m_myColor = myColor;

            double dMinX = CellToDouble(sheet.GetRow(25).GetCell(7)); // H26
            double dMinY = CellToDouble(sheet.GetRow(26).GetCell(7)); // H27
            double dBotZ = CellToDouble(sheet.GetRow(27).GetCell(7)); // H28
            double dStartPos = CellToDouble(sheet.GetRow(29).GetCell(7)); // H30
            double dTransY = CellToDouble(sheet.GetRow(30).GetCell(7)); // H31
            double dTurnSide = CellToDouble(sheet.GetRow(31).GetCell(7)); // H32
            double dStairWidth = CellToDouble(sheet.GetRow(32).GetCell(7)); // H33
            double dStairLen = CellToDouble(sheet.GetRow(33).GetCell(7)); // H34
            double dStairHeight = CellToDouble(sheet.GetRow(34).GetCell(7)); // H35
            double dStepNum = CellToDouble(sheet.GetRow(35).GetCell(7)); // H36
            double dBanThick = CellToDouble(sheet.GetRow(36).GetCell(7)); // H37
            double dUpPlatformWidth = CellToDouble(sheet.GetRow(37).GetCell(7)); // H38
            double dUpPlatformTurnLen = CellToDouble(sheet.GetRow(38).GetCell(7)); // H39
            double dLiangWidth = CellToDouble(sheet.GetRow(40).GetCell(7)); // H41
            double dLiangHeight = CellToDouble(sheet.GetRow(41).GetCell(7)); // H42
            double dPlatformLen = CellToDouble(sheet.GetRow(43).GetCell(7)); // H44
            double dPlatformThick = CellToDouble(sheet.GetRow(44).GetCell(7)); // H45
            double dDownPlatformTransZ = CellToDouble(sheet.GetRow(45).GetCell(7)); // H46
            double dDownPlatformLenWidth = CellToDouble(sheet.GetRow(47).GetCell(7)); // H48
            double dDownTransX = CellToDouble(sheet.GetRow(48).GetCell(7)); // H49
            double dDownTransX2 = CellToDouble(sheet.GetRow(50).GetCell(7)); // H51
            double dDownTransY3 = CellToDouble(sheet.GetRow(51).GetCell(7)); // H52
            double dDownUpTransY2 = CellToDouble(sheet.GetRow(53).GetCell(7)); // H54
            double dDownUpTransZ = CellToDouble(sheet.GetRow(54).GetCell(7)); // H55

            // The step count is truncated to an integer before dividing.
            int iStepNum = (int)dStepNum;
            double dVecLen3 = dStairWidth * 2 + 100;
            double dVecLen2 = dStairWidth * 2 + 100;
            double dStepHeight = dStairHeight / iStepNum;
            double dSlopeLen = Math.Sqrt(dStairLen * dStairLen + dStairHeight * dStairHeight);
            double dStepLen = dStairLen / iStepNum;

            //楼梯起始点
            CDMPt3D ptMin = new CDMPt3D(dMinX, dMinY, dBotZ);
            // The flight's underside starts below the start point by H37 × slope length / run, the
            // vertical depth of a slab of thickness H37 on that slope: run 2700, rise 1500 (slope
            // about 3088.7) and thickness 120 give about 137.3.
            double dBanBotZ = dBotZ - dSlopeLen * dBanThick / dStairLen;

            List<CDMPt3D> listStair = new List<CDMPt3D>();
            CDMPt3D ptCur = new CDMPt3D(ptMin);
            ptCur.m_dZ = dBanBotZ;
            listStair.Add(new CDMPt3D(ptCur));
            ptCur = new CDMPt3D(ptMin);
            // A start X beyond H54 reverses the run and the landing; a start Y beyond H55 reverses
            // the width vectors.
            if (dMinX > dDownUpTransY2)
            {
                dStepLen *= -1;
                dPlatformLen *= -1;
            }
            if (dMinY > dDownUpTransZ)
            {
                dStairWidth *= -1;
                dVecLen2 *= -1;
                dVecLen3 *= -1;
            }
            // The flight runs along Y only when the start is strictly beyond H54 and H55 on both
            // axes or strictly before them on both; any other case, including an equal value, runs
            // along X.
            bool bAlongX = true;
            if (dMinX > dDownUpTransY2 && dMinY > dDownUpTransZ)
            {
                bAlongX = false;
            }
            else if (dMinX < dDownUpTransY2 && dMinY < dDownUpTransZ)
            {
                bAlongX = false;
            }

            //踏步
            for (int i = 0; i < iStepNum; i++)
            {
                // Each step adds a rise point then a run point; with 3 steps the list holds the
                // underside start, six step points and the underside end.
                ptCur.m_dZ += dStepHeight;
                listStair.Add(new CDMPt3D(ptCur));
                if (bAlongX)
                {
                    ptCur.m_dX += dStepLen;
                }
                else
                {
                    ptCur.m_dY += dStepLen;
                }
                listStair.Add(new CDMPt3D(ptCur));
            }
            CDMPt3D ptStairTop = new CDMPt3D(ptCur);
            // The last point drops from the flight top by the same depth the underside starts
            // below the first step, closing the profile parallel to the stair.
            ptCur.m_dZ -= ptMin.m_dZ - dBanBotZ;
            listStair.Add(new CDMPt3D(ptCur));
            cdmCom.m_arrPt3DStair = listStair.ToArray();

            //休息平台
            List<CDMPt3D> listPlatform = new List<CDMPt3D>();
            // ptCur now refers to ptStairTop itself, so the moves below change both; only copies
            // are stored in the lists.
            ptCur = ptStairTop;
            listPlatform.Add(new CDMPt3D(ptCur));
            // The landing is a four-point section starting at the flight top, H44 long along the
            // flight and H45 deep.
            if (bAlongX)
            {
                ptCur.m_dX += dPlatformLen;
            }
            else
            {
                ptCur.m_dY += dPlatformLen;
            }
            listPlatform.Add(new CDMPt3D(ptCur));
            ptCur.m_dZ -= dPlatformThick;
            listPlatform.Add(new CDMPt3D(ptCur));
            if (bAlongX)
            {
                ptCur.m_dX -= dPlatformLen;
            }
            else
            {
                ptCur.m_dY -= dPlatformLen;
            }
            listPlatform.Add(new CDMPt3D(ptCur));
            cdmCom.m_arrPt3DStairBan = listPlatform.ToArray();

            //平台梁
            List<CDMPt3D> listLiang = new List<CDMPt3D>();
            // The beam hangs from the landing's last point, H41 wide and H42 deep.
            ptCur = new CDMPt3D(listPlatform[listPlatform.Count - 1]);
            listLiang.Add(new CDMPt3D(ptCur));
            if (bAlongX)
            {
                ptCur.m_dX += dLiangWidth;
            }
            else
            {
                ptCur.m_dY += dLiangWidth;
            }
            listLiang.Add(new CDMPt3D(ptCur));
            ptCur.m_dZ -= dLiangHeight;
            listLiang.Add(new CDMPt3D(ptCur));
            if (bAlongX)
            {
                ptCur.m_dX -= dLiangWidth;
            }
            else
            {
                ptCur.m_dY -= dLiangWidth;
            }
            listLiang.Add(new CDMPt3D(ptCur));
            cdmCom.m_arrPt3DStairLiang = listLiang.ToArray();

            // Three vectors across the flight, one H33 long and two of 2 × H33 + 100, e.g. 1200
            // gives 2500; their sign follows the start-Y comparison.
            List<CDMPt3D> listVec = new List<CDMPt3D>();
            if (bAlongX)
            {
                listVec.Add(new CDMPt3D(0, dStairWidth, 0));
                listVec.Add(new CDMPt3D(0, dVecLen2, 0));
                listVec.Add(new CDMPt3D(0, dVecLen3, 0));
            }
            else
            {
                listVec.Add(new CDMPt3D(dStairWidth, 0, 0));
                listVec.Add(new CDMPt3D(dVecLen2, 0, 0));
                listVec.Add(new CDMPt3D(dVecLen3, 0, 0));
            }
            cdmCom.m_arrVec3D = listVec.ToArray();

            string str = CellToString(sheet.GetRow(93).GetCell(7)); // H94
            cdmCom.m_sTime = GetShowTimeFromStr(str);
            cdmCom.m_iTime = GetTimeFromStr(str);
            AddComponentLocked(ref cdmCom);
            return true;
        }

        /// <summary>
        /// Numeric cells as stored, text through StrToDouble, formulas through their cached result
        /// with a text result parsed and any other result giving 0; blank, boolean and error cells
        /// give 0. A null cell throws NullReferenceException when its CellType is read.
        /// </summary>
        private double CellToDouble(NPOI.SS.UserModel.ICell cell)
        {
            double dTemp = 0.0;
            switch (cell.CellType)
            {
                case NPOI.SS.UserModel.CellType.Numeric:
                    dTemp = cell.NumericCellValue;
                    break;
                case NPOI.SS.UserModel.CellType.String:
                    dTemp = StrToDouble(cell.StringCellValue);
                    break;
                case NPOI.SS.UserModel.CellType.Formula:
                    try
                    {
                        dTemp = cell.NumericCellValue;
                    }
                    catch (Exception)
                    {
                        dTemp = cell.CachedFormulaResultType == NPOI.SS.UserModel.CellType.String ? StrToDouble(cell.StringCellValue) : 0;
                    }
                    break;
                default:
                    break;
            }
            return dTemp;
        }

        /// <summary>
        /// Numbers are formatted with double.ToString in the current culture, so a date-formatted
        /// cell, stored as a number, arrives as its serial number text. Formula results follow
        /// CellToDouble's rules as text, and other cell types give "".
        /// </summary>
        private string CellToString(NPOI.SS.UserModel.ICell cell)
        {
            string sTemp = "";
            switch (cell.CellType)
            {
                case NPOI.SS.UserModel.CellType.Numeric:
                    sTemp = cell.NumericCellValue.ToString();
                    break;
                case NPOI.SS.UserModel.CellType.String:
                    sTemp = cell.StringCellValue;
                    break;
                case NPOI.SS.UserModel.CellType.Formula:
                    try
                    {
                        sTemp = cell.NumericCellValue.ToString();
                    }
                    catch (Exception)
                    {
                        sTemp = cell.CachedFormulaResultType == NPOI.SS.UserModel.CellType.String ? cell.StringCellValue : "";
                    }
                    break;
                default:
                    break;
            }
            return sTemp;
        }

        /// <summary>
        /// Parses with the current culture; failed text, including null or empty, gives 0.
        /// </summary>
        private double StrToDouble(string strData)
        {
            double dTemp = 0.0;
            if (!double.TryParse(strData, out dTemp))
            {
                dTemp = 0.0;
            }
            return dTemp;
        }

        /// <summary>
        /// Accepts only integer text in the current culture; "12.5", "", null or out-of-range
        /// values give 0.
        /// </summary>
        private int StrToInt(string strData)
        {
            int iTemp = 0;
            if (!int.TryParse(strData, out iTemp))
            {
                iTemp = 0;
            }
            return iTemp;
        }
        /// <summary>
        /// Depth-first walk: a folder's files are registered before those of its subfolders, so on
        /// a duplicate name the copy found first is the one kept.
        /// </summary>
        public static void getDirectory(string path, ref List<string> listStrPath, ref Dictionary<string, string> dicNameToPath)
        {
            getFileName(path, ref listStrPath, ref dicNameToPath);

            DirectoryInfo fileD = new DirectoryInfo(path);
            foreach (DirectoryInfo d in fileD.GetDirectories())
            {
                getDirectory(d.FullName, ref listStrPath, ref dicNameToPath);
            }
        }

        /// <summary>
        /// Registers each file under its name without extension. Names containing "~$" are skipped,
        /// and a name already registered is reported in m_listStrError rather than replaced;
        /// listStrPath receives every file before these checks, skipped ones included.
        /// </summary>
        public static void getFileName(string path, ref List<string> listStrPath, ref Dictionary<string, string> dicNameToPath)
        {
            DirectoryInfo fileD = new DirectoryInfo(path);
            foreach (FileInfo fFile in fileD.GetFiles())
            {
                listStrPath.Add(fFile.FullName);
                string sName = fFile.Name;
                if (fFile.Extension != "")
                {
                    // Replace removes every occurrence of the extension text, not only the ending,
                    // so "a.xls.b.xls" becomes "a.b".
                    sName = sName.Replace(fFile.Extension, "");
                }
                if (sName.Contains("~$")) { continue; }
                if (dicNameToPath.ContainsKey(sName))
                {
                    string sError = "发生错误！存在重复excel文件名！" + sName;
                    // Runs on the UI thread before any reader thread starts, so this add doesn't
                    // take the lock.
                    m_listStrError.Add(sError);
                    continue;
                }
                dicNameToPath[sName] = fFile.FullName;
            }
        }

        /// <summary>
        /// Depth-first search under tvi for the node whose ComID is iComID; on a match it selects,
        /// expands and focuses it, returns it through itemPro and treeViewFind, and each ancestor
        /// on the way back is expanded. Items without a generated container are skipped, so only
        /// realised nodes are found. Group nodes keep the default ComID 0 while IDs start at 1, so
        /// a component ID never matches them.
        /// </summary>
        private bool SetSelect(TreeViewItem tvi, int iComID, ref PropertyNodeItem itemPro,ref TreeViewItem treeViewFind)
        {
            if (tvi == null || tvi.Items.Count <= 0)//为空，或者没有成员
            {    return false;  }

            foreach (object i in tvi.Items)
            {
                TreeViewItem tItem = (TreeViewItem)tvi.ItemContainerGenerator.ContainerFromItem(i);
                if (tItem == null)
                {
                    continue;
                }
                // The cast expects PropertyNodeItem items, which UpdateTree supplies.
                PropertyNodeItem pItem = (PropertyNodeItem)i;
                if (pItem == null)
                {
                    continue;
                }
                if (iComID == pItem.ComID)
                {
                    itemPro = pItem;
                    tItem.IsSelected = true;
                    tItem.IsExpanded = true;
                    tItem.Focus();
                    treeViewFind = tItem;
                    return true;
                }
                if (SetSelect(tItem, iComID, ref itemPro, ref treeViewFind))
                {
                    tItem.IsExpanded = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Expands every generated top-level node together with its whole subtree through
        /// ExpandSubtree.
        /// </summary>
        private void ExpandAll()
        {
            foreach (object i in treeViewCDM.Items)
            {
                DependencyObject dObj = treeViewCDM.ItemContainerGenerator.ContainerFromItem(i);
                if (dObj == null || dObj as TreeViewItem == null)
                {
                    continue;
                }
                (dObj as TreeViewItem).IsExpanded = true;
                (dObj as TreeViewItem).ExpandSubtree();
            }
        }

        /// <summary>
        /// Expands only the generated floor nodes, so type nodes become visible but components stay
        /// folded.
        /// </summary>
        private void ExpandToCompoment()
        {
            foreach (object i in treeViewCDM.Items)
            {
                DependencyObject dObj = treeViewCDM.ItemContainerGenerator.ContainerFromItem(i);
                if (dObj == null || dObj as TreeViewItem == null)
                {
                    continue;
                }
                (dObj as TreeViewItem).IsExpanded = true;
            }
        }


        /// <summary>
        /// Collapses every generated node, starting from each top-level container.
        /// </summary>
        private void CollapseAll()
        {

            foreach (object i in treeViewCDM.Items)
            {
                DependencyObject dObj = treeViewCDM.ItemContainerGenerator.ContainerFromItem(i);
                if (dObj == null || dObj as TreeViewItem == null)
                {
                    continue;
                }
                CollapseTreeviewItems(dObj as TreeViewItem);

            }


        }

        /// <summary>
        /// Recursive; the containers a TreeView generates are TreeViewItems, which the casts below
        /// rely on.
        /// </summary>
        private void CollapseTreeviewItems(TreeViewItem itemVisit)
        {
            if (itemVisit == null)
            {
                return;
            }
            itemVisit.IsExpanded = false;
            foreach (object i in itemVisit.Items)
            {
                DependencyObject dObj = itemVisit.ItemContainerGenerator.ContainerFromItem(i);
                if (dObj == null)
                {
                    continue;
                }
                (dObj as TreeViewItem).IsExpanded = false;
                if ((dObj as TreeViewItem).HasItems)
                {
                    CollapseTreeviewItems(dObj as TreeViewItem);
                }
            }
        }

        /// <summary>
        /// Node bound to the tree: level 1 is a floor, 2 a type within that floor, 3 a component.
        /// Only level-3 nodes get ComID, Type and Number; Children starts as an empty list so
        /// UpdateTree can add to it at once.
        /// </summary>
        public class PropertyNodeItem
        {
            public PropertyNodeItem()
            {
                this.Children = new List<PropertyNodeItem>();
            }

            public string Icon { get; set; }
            public string EditIcon { get; set; }

            public string DisplayName { get; set; }

            public string Name { get; set; }

            public int Level { get; set; }
            public string Floor { get; set; }
            public string Type { get; set; }
            public string Number { get; set; }
            public int ComID { get; set; }

            public List<PropertyNodeItem> Children { get; set; }

        }

        /// <summary>
        /// Sorts m_listGjType and walks it once, opening a floor node whenever the floor text
        /// changes and a type node whenever the floor or type code changes; every entry becomes a
        /// component node, since names are unique and the last test always differs. Entries
        /// (3,A,N1), (3,A,N2), (3,B,N1), (1,A,N1) give floor 3 with type A holding two components
        /// and type B, then floor 1 with type A.
        /// </summary>
        private void UpdateTree()
        {
            // With nothing parsed, the previous tree is left as it is.
            if ((m_listGjType.Count() == 0) || (m_listGjType == null))
            {
                return;
            }

            // Both import paths call this after all reading has finished, so no thread adds to the
            // list while it is sorted.
            m_listGjType.Sort();
            string sLastFloor = "";
            string sLastType = "";
            string sLastNumber = "";
            string sLastDirXY = "";
            string sLastName = "";


            List<PropertyNodeItem> listData = new List<PropertyNodeItem>();
            PropertyNodeItem node1 = new PropertyNodeItem();
            PropertyNodeItem node2 = new PropertyNodeItem();
            foreach (GjType gjTemp in m_listGjType)
            {
                bool bAdd1 = false;
                bool bAdd2 = false;
                if (gjTemp.Floor != sLastFloor)
                {
                    bAdd1 = true;
                    node1 = new PropertyNodeItem();
                    node1.Name = gjTemp.Floor;
                    node1.DisplayName = node1.Name;
                    node1.Level = 1;
                    listData.Add(node1);
                    sLastFloor = gjTemp.Floor;
                }
                if ((bAdd1 == true) || (gjTemp.TypeCode != sLastType))
                {
                    bAdd2 = true;
                    node2 = new PropertyNodeItem();
                    node2.Floor = gjTemp.Floor;
                    node2.Name = gjTemp.TypeName + " " + gjTemp.TypeCode;
                    node2.DisplayName = node2.Name;
                    node2.Level = 2;
                    node1.Children.Add(node2);
                    sLastType = gjTemp.TypeCode;
                }

                if ((bAdd1 == true) || (bAdd2 == true) || (gjTemp.Number != sLastNumber)
                    || (gjTemp.DirXOrY != sLastDirXY) ||
                    (gjTemp.CompleteName != sLastName))
                {
                    PropertyNodeItem node3 = new PropertyNodeItem();
                    node3.Floor = gjTemp.Floor;
                    node3.Type = gjTemp.TypeCode;
                    node3.Name = gjTemp.CompleteName;
                    node3.Number = gjTemp.Number;
                    node3.DisplayName = node3.Name;
                    node3.ComID = gjTemp.ComID;
                    node3.Level = 3;
                    node2.Children.Add(node3);
                    sLastNumber = gjTemp.Number;
                    sLastDirXY = gjTemp.DirXOrY;
                    sLastName = gjTemp.CompleteName;
                }
            }

            // Replacing ItemsSource rebuilds the tree; containers for the new items are generated
            // on the next layout pass.
            treeViewCDM.ItemsSource = listData;
        }

        private void CDMSchSim_Click(object sender, RoutedEventArgs e)
        {
            // With every view closed there is nothing to replay the schedule in.
            if (ActiveViewer == null)
            {
                return;
            }
            // Switches to the schedule panel and hides tb and pb, then replays on a new thread so
            // the window stays responsive while SchSim pauses between dates.
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    
                        treeViewCDM.Visibility = System.Windows.Visibility.Collapsed;
                        gridBDMDes.Visibility = System.Windows.Visibility.Collapsed;

                        gridSchSim.Visibility = System.Windows.Visibility.Visible;
                        gridSchSim.Width = 260;
                        buttonSchSimReturn.Visibility = System.Windows.Visibility.Visible;

                    this.tb.Visibility = System.Windows.Visibility.Hidden;
                    this.pb.Visibility = System.Windows.Visibility.Hidden;
                });
                Thread t = new Thread(SchSim);
                t.Start();
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }



        /// <summary>
        /// Hides every component, then walks m_dicTimeToCom from the smallest key, showing each
        /// group's components one Invoke at a time and updating the date and week labels. It reads
        /// ActiveViewer inside each Invoke, so a view tab must stay open for the whole replay, and
        /// the final message box is shown from this worker thread.
        /// </summary>
        private void SchSim()
        {
            foreach (CDMCompoment itemCom in m_listCDMCom)
            {
                this.Dispatcher.Invoke(() =>
                {
                    ActiveViewer.HideComponent(itemCom);
                });
            }



            this.Dispatcher.Invoke(() =>
            {
                ActiveViewer.Update();
            });
            // Taken from the first group that has components, using its m_sTime text rather than
            // its key.
            DateTime dateTimeFirst = new DateTime();
            int iDis = 0;
            foreach (KeyValuePair<int, List<CDMCompoment>> kv in m_dicTimeToCom)
            {   
                if ((iDis == 0) && (kv.Value.Count > 0))
                {
                    string sTime = kv.Value[0].m_sTime;
                    dateTimeFirst = GetDateTimeFromStr(sTime);
                }
                // iDis still holds the previous key, so this is the gap to the last group, or the
                // key itself for the first; any positive gap pauses 10 ms regardless of its size.
                iDis = kv.Key - iDis;
                if (iDis > 0)
                {
                    System.Threading.Thread.Sleep(10);
                }

                iDis = kv.Key;
                this.Dispatcher.Invoke(() =>
                {

                    // Returning here ends only the label update; the group's components are still
                    // shown below.
                    if (kv.Value.Count <= 0)
                    {
                        return;
                    }
                    string sTime = kv.Value[0].m_sTime;
                    if (kv.Value[0].m_sTime == null)
                    {
                        return;
                    }
                    string sTimeNew = GetShowTimeFromStr(sTime);
                    textBlockSchSimTime.Text = sTimeNew;

                    DateTime dateTime = GetDateTimeFromStr(sTime);
                    TimeSpan tSpan = dateTime - dateTimeFirst;
                    // Whole weeks since the first group's date by integer division, e.g. 17 days
                    // gives 2.
                    int iSpan = tSpan.Days;
                    textBlockSchSimTimeWeek.Text = "周" + (iSpan / 7).ToString();
                         
                });

                foreach (CDMCompoment itemCom in kv.Value)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        ActiveViewer.ShowComponent(itemCom);
                    });
                }
            }

            this.Dispatcher.Invoke(() =>
            {
                ActiveViewer.Update();
            });

            MessageBox.Show("施工进度模拟完毕");
            
        }

        /// <summary>
        /// Accepts "-"-separated text with at least three parts, the form GetShowTimeFromStr
        /// produces; null or other text gives DateTime's default value. The parts must form a valid
        /// date, since the DateTime constructor throws otherwise, for example when StrToInt has
        /// turned a part into 0.
        /// </summary>
        private DateTime GetDateTimeFromStr(string sTime)
        {
            if (sTime == null)
            {
                return new DateTime();
            }
            string[] arrStr = sTime.Split('-');
            if (arrStr.Count() >= 3)
            {

                int iYear = StrToInt(arrStr[0]);
                int iMon = StrToInt(arrStr[1]);
                int iDay = StrToInt(arrStr[2]);
                DateTime dateTime = new DateTime(iYear, iMon, iDay);
                return dateTime;
            }
            return new DateTime();
        }

        /// <summary>
        /// Writes the edited grid rows to the highlighted component's workbook, rereads it with the
        /// Draw method for its type in update mode so the component keeps its ID, and asks the
        /// viewer to show it in change mode. On the first edit after an import the whole folder is
        /// first copied to a sibling backup, replacing any earlier one; if that copy fails, nothing
        /// is written.
        /// </summary>
        private void ButtonRefreshExcel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_bImportCDMOrign)
                {
                    // The backup path is the import folder's path plus a fixed suffix, so the
                    // backup sits beside the folder.
                    m_sFoldPathOrign = m_sFoldPath + "_原始文件";
                    if (Directory.Exists(m_sFoldPathOrign))
                    {
                        Directory.Delete(m_sFoldPathOrign, true);
                    }
                    // Without a complete backup the edit is not written.
                    if (CopyFolder(m_sFoldPath, m_sFoldPathOrign) == 0)
                    {
                        return;
                    }
                    // Cleared only after a successful copy, so a failed backup is tried again on
                    // the next edit.
                    m_bImportCDMOrign = false;
                }

                //先更新excel，再重绘模型
                int iComID = m_cdmComHighLight.m_iComID;
                if (!m_dicIDToTypeAndPath.ContainsKey(iComID))
                {                    
                    return;
                }
                string sPath= m_dicIDToTypeAndPath[iComID].Path;
                // The highlighted object itself is redrawn, so the Draw method overwrites its
                // outline, colour and date in place, and every collection holding it sees the new
                // values.
                CDMCompoment cdmCom= m_cdmComHighLight;

                // The grid must still hold the List<CDMData> set when the component was selected;
                // a false result from UpdateExcelByData stops before any redraw.
                List<CDMData> listData = (dataGridCDM.ItemsSource as List<CDMData>);
                if (!CDMDataShowAndEdit.UpdateExcelByData(sPath, listData))
                {
                    return;
                }
                //重新读取excel写入模型
                m_bUpdateMode = true;
                string sName = m_cdmComHighLight.m_strNumber;
                {
                    string sFirstType = m_dicIDToTypeAndPath[iComID].TypeName;

                    if (sFirstType == GlobalTools.m_strTypeCodeZhu)
                    {
                        DrawZhu(sName, sPath, ref cdmCom);
                    }
                    else if (sFirstType == GlobalTools.m_strTypeCodeZhuang)
                    {
                        DrawZhuang(sName, sPath, ref cdmCom);
                    }
                    else if (sFirstType == GlobalTools.m_strTypeCodeLiang)
                    {
                        DrawLiang(sName, sPath, ref cdmCom);
                    }
                    else if (sFirstType == GlobalTools.m_strTypeCodeBan)
                    {
                        DrawBan(sName, sPath, ref cdmCom);
                    }
                    else if (sFirstType == GlobalTools.m_strTypeCodeBanSpecial)
                    {
                        DrawBanSpecial(sName, sPath, ref cdmCom);
                    }
                    else if (sFirstType == GlobalTools.m_strTypeCodeQiang)
                    {
                        DrawQiang(sName, sPath, ref cdmCom);
                    }
                    else if (sFirstType == GlobalTools.m_strTypeCodeQiangSpecial)
                    {
                        DrawQiangSpecial(sName, sPath, ref cdmCom);
                    }
                    else if (sFirstType == GlobalTools.m_strTypeCodeLouti)
                    {
                        DrawLouti(sName, sPath, ref cdmCom);
                    }
                    else if (sFirstType == GlobalTools.m_strTypeCodeLiangSpecial)
                    {
                        DrawLiangSpecial(sName, sPath, ref cdmCom);
                    }


                }

                // Only components the viewer accepted into change mode are kept for
                // ButtonSubmit_Click to restore.
                if (ActiveViewer.ChangeModeComponent(cdmCom))
                {
                    m_listCDMComChangeMode.Add(cdmCom);
                }
                m_bUpdateMode = false;

            }
            catch (Exception exc)
            {
                m_bUpdateMode = false;
                MessageBox.Show(exc.Message);
            }
        }

        /// <summary>
        /// Recursively copies files and subfolders into destFolder, creating it if needed, and
        /// returns 1. The first failure, such as a file already present at the destination, since
        /// File.Copy doesn't overwrite, shows a message and returns 0, leaving the files copied so
        /// far.
        /// </summary>
        public int CopyFolder(string sourceFolder, string destFolder)//files to file
        {
            try
            {
                if (!Directory.Exists(destFolder))
                    Directory.CreateDirectory(destFolder);
                string[] files = Directory.GetFiles(sourceFolder);
                foreach (string file in files)
                {
                    string name = Path.GetFileName(file);
                    string dest = Path.Combine(destFolder, name);
                    File.Copy(file, dest);
                }
                string[] folders = Directory.GetDirectories(sourceFolder);
                foreach (string folder in folders)
                {
                    string name = Path.GetFileName(folder);
                    string dest = Path.Combine(destFolder, name);
                    if (CopyFolder(folder, dest) == 0)
                    {
                        return 0;
                    }
                }
                return 1;
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
                return 0;
            }
        }

        /// <summary>
        /// Copies sourceFolder into destFolder under its own name, so the files land in
        /// destFolder/name; subfolders recurse with that new folder as their target. It returns 1,
        /// or 0 after showing the message of the first exception.
        /// </summary>
        public int CopyFolder2(string sourceFolder, string destFolder)
        {
            try
            {
                string folderName = Path.GetFileName(sourceFolder);
                // 构建目标路径  
                string destfolderdir = Path.Combine(destFolder, folderName);
                string[] filenames = Directory.GetFileSystemEntries(sourceFolder);
                foreach (string file in filenames)// 遍历所有的文件和目录  
                {
                    if (Directory.Exists(file))
                    {
                        string currentdir = Path.Combine(destfolderdir, Path.GetFileName(file));
                        if (!Directory.Exists(currentdir))
                        {
                            Directory.CreateDirectory(currentdir);
                        }

                        CopyFolder2(file, destfolderdir);
                    }

                    else
                    {
                        string destFileName = Path.Combine(destfolderdir, Path.GetFileName(file));
                        if (!Directory.Exists(destfolderdir))
                        {
                            Directory.CreateDirectory(destfolderdir);
                        }
                        File.Copy(file, destFileName);
                    }
                }

                return 1;
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
                return 0;
            }
        }

        /// <summary>
        /// Takes every edited component out of change mode in the active viewer and empties the
        /// list; with no tab open the first call throws, the catch shows the message, and the list
        /// is kept.
        /// </summary>
        private void ButtonSubmit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (CDMCompoment itemCom in m_listCDMComChangeMode)
                {
                    ActiveViewer.UnChangeModeComponent(itemCom);
                }
                m_listCDMComChangeMode.Clear();
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }
        /// <summary>
        /// The slider's double value is truncated to an int before it reaches the viewers.
        /// </summary>
        private void ModelOpacity_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SetAllDataTransparency((int)e.NewValue);
        }
        /// <summary>
        /// Slider value applied to both viewers; 0 until the slider first changes.
        /// </summary>
        int m_iTransparency;
        /// <summary>
        /// The value is stored so the single-component view can reuse it each time it is refilled.
        /// The slider gives 0–100. With every view closed only the value is kept.
        /// </summary>
        public void SetAllDataTransparency(int iValue)
        {
            m_iTransparency = iValue;
            if (ActiveViewer != null)
            {
                ActiveViewer.SetAllDataTransparency(m_iTransparency);
            }
            SetComTransparency(m_iTransparency);
        }

        /// <summary>
        /// Applies m_iTransparency, which every caller passes, to the side viewer when it exists.
        /// </summary>
        public void SetComTransparency(int iValue)
        {
            if (this.ComponentViewer != null)
            {
                this.ComponentViewer.SetAllDataTransparency(m_iTransparency);
            }
        }

        /// <summary>
        /// These report handlers each open a new non-modal window per click.
        /// </summary>
        private void CDMCountADMGCL_Click(object sender, RoutedEventArgs e)
        {
            UserControlADM uc = new UserControlADM();
            uc.Show();
        }

        private void CDMCountADMGCLChange_Click(object sender, RoutedEventArgs e)
        {
            UserControlADMChange uc = new UserControlADMChange();
            uc.Show();
        }

        private void CDMCountADMGJL_Click(object sender, RoutedEventArgs e)
        {
            UserControlADMGJL uc = new UserControlADMGJL();
            uc.Show();
        }


        /// <summary>
        /// Shows the clicked image's source in a modal window; senders that aren't an Image are
        /// ignored.
        /// </summary>
        private void Img_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Image img = sender as Image;
            if (img != null)
            {
                WindowImage windowImage = new WindowImage(img.Source);
                windowImage.ShowDialog();
            }

        }

        /// <summary>
        /// Restores the layout ImportCDM_Click sets: tree and description visible, schedule panel
        /// collapsed, return button hidden.
        /// </summary>
        private void ButtonSchSimReturn_Click(object sender, RoutedEventArgs e)
        {
            treeViewCDM.Visibility = System.Windows.Visibility.Visible;
            treeViewCDM.Width = 300;
            gridBDMDes.Visibility = System.Windows.Visibility.Visible;
            gridSchSim.Visibility = System.Windows.Visibility.Collapsed;
            buttonSchSimReturn.Visibility = System.Windows.Visibility.Hidden;
        }
        #endregion

        /// <summary>
        /// Type codes currently shown. A HashSet, so adding or removing a code twice has no effect;
        /// the beam, slab and wall boxes each cover both their plain and Special codes.
        /// </summary>
        private HashSet<string> m_hashSetShowGJType = new HashSet<string>();

        /// <summary>
        /// Each type check box handler adds or removes its codes and then reapplies the filter
        /// through ShowGJTypeData.
        /// </summary>
        private void CheckBoxShowZhu_Checked(object sender, RoutedEventArgs e)
        {
            if (!m_bInit)
                return;
            if (!m_hashSetShowGJType.Contains(GlobalTools.m_strTypeCodeZhu))
            {
                m_hashSetShowGJType.Add(GlobalTools.m_strTypeCodeZhu);
            }
            ShowGJTypeData();

        }

        private void CheckBoxShowZhu_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!m_bInit)
                return;
            if (m_hashSetShowGJType.Contains(GlobalTools.m_strTypeCodeZhu))
            {
                m_hashSetShowGJType.Remove(GlobalTools.m_strTypeCodeZhu);
            }
            ShowGJTypeData();
        }

        private void CheckBoxShowLiang_Checked(object sender, RoutedEventArgs e)
        {
            if (!m_bInit)
                return;
            if (!m_hashSetShowGJType.Contains(GlobalTools.m_strTypeCodeLiang))
            {
                m_hashSetShowGJType.Add(GlobalTools.m_strTypeCodeLiang);
            }
            if (!m_hashSetShowGJType.Contains(GlobalTools.m_strTypeCodeLiangSpecial))
            {
                m_hashSetShowGJType.Add(GlobalTools.m_strTypeCodeLiangSpecial);
            }
            ShowGJTypeData();
        }

        private void CheckBoxShowLiang_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!m_bInit)
                return;
            if (m_hashSetShowGJType.Contains(GlobalTools.m_strTypeCodeLiang))
            {
                m_hashSetShowGJType.Remove(GlobalTools.m_strTypeCodeLiang);
            }
            if (m_hashSetShowGJType.Contains(GlobalTools.m_strTypeCodeLiangSpecial))
            {
                m_hashSetShowGJType.Remove(GlobalTools.m_strTypeCodeLiangSpecial);
            }
            ShowGJTypeData();
        }

        private void CheckBoxShowBan_Checked(object sender, RoutedEventArgs e)
        {
            if (!m_bInit)
                return;
            if (!m_hashSetShowGJType.Contains(GlobalTools.m_strTypeCodeBan))
            {
                m_hashSetShowGJType.Add(GlobalTools.m_strTypeCodeBan);
            }
            if (!m_hashSetShowGJType.Contains(GlobalTools.m_strTypeCodeBanSpecial))
            {
                m_hashSetShowGJType.Add(GlobalTools.m_strTypeCodeBanSpecial);
            }
            ShowGJTypeData();
        }

        private void CheckBoxShowBan_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!m_bInit)
                return;
            if (m_hashSetShowGJType.Contains(GlobalTools.m_strTypeCodeBan))
            {
                m_hashSetShowGJType.Remove(GlobalTools.m_strTypeCodeBan);
            }
            if (m_hashSetShowGJType.Contains(GlobalTools.m_strTypeCodeBanSpecial))
            {
                m_hashSetShowGJType.Remove(GlobalTools.m_strTypeCodeBanSpecial);
            }
            ShowGJTypeData();
        }

        private void CheckBoxShowQiang_Checked(object sender, RoutedEventArgs e)
        {
            if (!m_bInit)
                return;
            if (!m_hashSetShowGJType.Contains(GlobalTools.m_strTypeCodeQiang))
            {
                m_hashSetShowGJType.Add(GlobalTools.m_strTypeCodeQiang);
            }
            if (!m_hashSetShowGJType.Contains(GlobalTools.m_strTypeCodeQiangSpecial))
            {
                m_hashSetShowGJType.Add(GlobalTools.m_strTypeCodeQiangSpecial);
            }
            ShowGJTypeData();
        }

        private void CheckBoxShowQiang_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!m_bInit)
                return;
            if (m_hashSetShowGJType.Contains(GlobalTools.m_strTypeCodeQiang))
            {
                m_hashSetShowGJType.Remove(GlobalTools.m_strTypeCodeQiang);
            }
            if (m_hashSetShowGJType.Contains(GlobalTools.m_strTypeCodeQiangSpecial))
            {
                m_hashSetShowGJType.Remove(GlobalTools.m_strTypeCodeQiangSpecial);
            }
            ShowGJTypeData();
        }

        private void CheckBoxShowLouti_Checked(object sender, RoutedEventArgs e)
        {
            if (!m_bInit)
                return;
            if (!m_hashSetShowGJType.Contains(GlobalTools.m_strTypeCodeLouti))
            {
                m_hashSetShowGJType.Add(GlobalTools.m_strTypeCodeLouti);
            }
            ShowGJTypeData();
        }

        private void CheckBoxShowLouti_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!m_bInit)
                return;
            if (m_hashSetShowGJType.Contains(GlobalTools.m_strTypeCodeLouti))
            {
                m_hashSetShowGJType.Remove(GlobalTools.m_strTypeCodeLouti);
            }
            ShowGJTypeData();
        }

        private void CheckBoxShowZhuang_Checked(object sender, RoutedEventArgs e)
        {
            if (!m_bInit)
                return;
            if (!m_hashSetShowGJType.Contains(GlobalTools.m_strTypeCodeZhuang))
            {
                m_hashSetShowGJType.Add(GlobalTools.m_strTypeCodeZhuang);
            }
            ShowGJTypeData();
        }

        private void CheckBoxShowZhuang_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!m_bInit)
                return;
            if (m_hashSetShowGJType.Contains(GlobalTools.m_strTypeCodeZhuang))
            {
                m_hashSetShowGJType.Remove(GlobalTools.m_strTypeCodeZhuang);
            }
            ShowGJTypeData();
        }

        /// <summary>
        /// Refills the set with every code and ticks each type box; a box that changes raises its
        /// Checked handler, which re-adds its codes and reapplies the filter, while boxes already
        /// ticked raise nothing.
        /// </summary>
        private void CheckBoxShowAll_Checked(object sender, RoutedEventArgs e)
        {
            if (!m_bInit)
                return;
            m_hashSetShowGJType.Clear();

            m_hashSetShowGJType.Add(GlobalTools.m_strTypeCodeZhu);
            m_hashSetShowGJType.Add(GlobalTools.m_strTypeCodeLiang);
            m_hashSetShowGJType.Add(GlobalTools.m_strTypeCodeLiangSpecial);
            m_hashSetShowGJType.Add(GlobalTools.m_strTypeCodeBan);
            m_hashSetShowGJType.Add(GlobalTools.m_strTypeCodeBanSpecial);
            m_hashSetShowGJType.Add(GlobalTools.m_strTypeCodeQiang);
            m_hashSetShowGJType.Add(GlobalTools.m_strTypeCodeQiangSpecial);
            m_hashSetShowGJType.Add(GlobalTools.m_strTypeCodeLouti);
            m_hashSetShowGJType.Add(GlobalTools.m_strTypeCodeZhuang);

            checkBoxShowZhu.IsChecked = true;
            checkBoxShowLiang.IsChecked = true;
            checkBoxShowBan.IsChecked = true;
            checkBoxShowQiang.IsChecked = true;
            checkBoxShowLouti.IsChecked = true;
            checkBoxShowZhuang.IsChecked = true;
        }


        /// <summary>
        /// Empties the set before unticking, so each box's Unchecked handler finds its codes
        /// already gone but still reapplies the filter.
        /// </summary>
        private void CheckBoxShowAll_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!m_bInit)
                return;
            m_hashSetShowGJType.Clear();
            checkBoxShowZhu.IsChecked = false;
            checkBoxShowLiang.IsChecked = false;
            checkBoxShowBan.IsChecked = false;
            checkBoxShowQiang.IsChecked = false;
            checkBoxShowLouti.IsChecked = false;
            checkBoxShowZhuang.IsChecked = false;
        }

        /// <summary>
        /// A component is visible only when its type code is in m_hashSetShowGJType and its floor
        /// box is ticked. Floors outside B3–25 have no box, so their components are hidden by any
        /// filter change. The method is called on the UI thread, so each Invoke runs directly, and
        /// the viewer is redrawn once at the end. It walks a copy of m_listGjType, which an import
        /// may be filling meanwhile.
        /// </summary>
        private void ShowGJTypeData()
        {
            if (ActiveViewer == null)
            {
                return;
            }
            // Floor numbers come from the floor boxes and are matched against GjType.iFloor; a
            // floor text that didn't parse has iFloor 0 and so follows box 0.
            HashSet<int> setFloor = new HashSet<int>();
            GetFloorAndType(ref setFloor);
            List<GjType> listGjType;
            lock (m_listGjType) listGjType = new List<GjType>(m_listGjType);
            foreach (GjType itemGj in listGjType)
            {
                if (m_hashSetShowGJType.Contains(itemGj.TypeCode) && ((setFloor.Contains(itemGj.iFloor))))
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        ActiveViewer.ShowComponent(itemGj.ComID);
                    });

                }
                else
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        ActiveViewer.HideComponent(itemGj.ComID);
                    });
                }
            }
            this.Dispatcher.Invoke(() =>
            {
                ActiveViewer.Update();
            });
        }

        private void CDMCheck_Click(object sender, RoutedEventArgs e)
        {
            UserControlCDMCheck uc = new UserControlCDMCheck();
            uc.ShowDialog();
        }

        /// <summary>
        /// Reapplies the type and floor filter once MainWindow_Loaded has finished.
        /// </summary>
        public void CheckChange(object sender, RoutedEventArgs e)
        {
            if (!m_bInit)
            {
                return;
            }
            ShowGJTypeData();
        }

        /// <summary>
        /// Copies checkAllFloor's state to all 29 floor boxes, B3 to 25, and reapplies the filter.
        /// An indeterminate checkAllFloor makes the (bool) cast throw InvalidOperationException.
        /// </summary>
        public void BtClickAllFloor(object sender, RoutedEventArgs e)
        {
            bool bAllPush = true;
            if ((bool)checkAllFloor.IsChecked)
            {
                bAllPush = true;
            }
            else
            {
                bAllPush = false;
            }
            checkB3.IsChecked = bAllPush;
            checkB2.IsChecked = bAllPush;
            checkB1.IsChecked = bAllPush;
            check0.IsChecked = bAllPush;
            check1.IsChecked = bAllPush;
            check2.IsChecked = bAllPush;
            check3.IsChecked = bAllPush;
            check4.IsChecked = bAllPush;
            check5.IsChecked = bAllPush;
            check6.IsChecked = bAllPush;
            check7.IsChecked = bAllPush;
            check8.IsChecked = bAllPush;
            check9.IsChecked = bAllPush;
            check10.IsChecked = bAllPush;
            check11.IsChecked = bAllPush;
            check12.IsChecked = bAllPush;
            check13.IsChecked = bAllPush;
            check14.IsChecked = bAllPush;
            check15.IsChecked = bAllPush;
            check16.IsChecked = bAllPush;
            check17.IsChecked = bAllPush;
            check18.IsChecked = bAllPush;
            check19.IsChecked = bAllPush;
            check20.IsChecked = bAllPush;
            check21.IsChecked = bAllPush;
            check22.IsChecked = bAllPush;
            check23.IsChecked = bAllPush;
            check24.IsChecked = bAllPush;
            check25.IsChecked = bAllPush;

            ShowGJTypeData();
        }
        /// <summary>
        /// Adds the floor number of every ticked box to setFloor, B3 to B1 as −3 to −1 and 0 to 25
        /// as themselves. Each box must be checked or unchecked, since the (bool) cast throws on an
        /// indeterminate one.
        /// </summary>
        private void GetFloorAndType(ref HashSet<int> setFloor)
        {
            if ((bool)checkB3.IsChecked)
            {
                setFloor.Add(-3);
            }
            if ((bool)checkB2.IsChecked)
            {
                setFloor.Add(-2);
            }
            if ((bool)checkB1.IsChecked)
            {
                setFloor.Add(-1);
            }
            if ((bool)check0.IsChecked)
            {
                setFloor.Add(0);
            }
            if ((bool)check1.IsChecked)
            {
                setFloor.Add(1);
            }
            if ((bool)check2.IsChecked)
            {
                setFloor.Add(2);
            }
            if ((bool)check3.IsChecked)
            {
                setFloor.Add(3);
            }
            if ((bool)check4.IsChecked)
            {
                setFloor.Add(4);
            }
            if ((bool)check5.IsChecked)
            {
                setFloor.Add(5);
            }
            if ((bool)check6.IsChecked)
            {
                setFloor.Add(6);
            }
            if ((bool)check7.IsChecked)
            {
                setFloor.Add(7);
            }
            if ((bool)check8.IsChecked)
            {
                setFloor.Add(8);
            }
            if ((bool)check9.IsChecked)
            {
                setFloor.Add(9);
            }
            if ((bool)check10.IsChecked)
            {
                setFloor.Add(10);
            }
            if ((bool)check11.IsChecked)
            {
                setFloor.Add(11);
            }
            if ((bool)check12.IsChecked)
            {
                setFloor.Add(12);
            }
            if ((bool)check13.IsChecked)
            {
                setFloor.Add(13);
            }
            if ((bool)check14.IsChecked)
            {
                setFloor.Add(14);
            }
            if ((bool)check15.IsChecked)
            {
                setFloor.Add(15);
            }
            if ((bool)check16.IsChecked)
            {
                setFloor.Add(16);
            }
            if ((bool)check17.IsChecked)
            {
                setFloor.Add(17);
            }
            if ((bool)check18.IsChecked)
            {
                setFloor.Add(18);
            }
            if ((bool)check19.IsChecked)
            {
                setFloor.Add(19);
            }
            if ((bool)check20.IsChecked)
            {
                setFloor.Add(20);
            }
            if ((bool)check21.IsChecked)
            {
                setFloor.Add(21);
            }
            if ((bool)check22.IsChecked)
            {
                setFloor.Add(22);
            }
            if ((bool)check23.IsChecked)
            {
                setFloor.Add(23);
            }
            if ((bool)check24.IsChecked)
            {
                setFloor.Add(24);
            }
            if ((bool)check25.IsChecked)
            {
                setFloor.Add(25);
            }
        }
    }
}
