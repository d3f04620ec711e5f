/*
 * Hosts a live monitoring view for an Analysis Services server: a toolbar, an upper panel of up to
 * four line charts (CPU, physical reads and writes, memory, cache hits and misses) and a lower
 * sessions panel. A Windows Forms timer drives polling: each tick turns the timer off and starts a
 * worker thread that reads statistics through the plugin, then marshals RefreshGraphs onto the UI
 * thread. RefreshGraphs rebinds every chart and re-arms the timer, so ticks never start
 * overlapping loads and the interval counts from the end of one refresh. Over a remote desktop
 * session the timer is not re-armed and refresh becomes manual. Toolbar check buttons, caption
 * buttons on each chart and panel, and the _updating flag work together to keep panel collapse
 * states and check states in step.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using Dundas.Charting.WinControl;
using System.Drawing;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using System.ComponentModel;
using Zalbemex.DbTools.Common;
using EvvaVo.DbTools.Controls;
using EvvaVo.DbTools.Plugin.Framework;
using Zalbemex.DbTools.Plugins.OLAPHeartBeat.AppSettings;
using Zalbemex.DbTools.Plugins.OLAPHeartBeat.Controls.Charts;
using Zalbemex.DbTools.Plugins.OLAPHeartBeat.Controls.OnlineStat;
using Zalbemex.DbTools.Plugins.OLAPHeartBeat.Forms;
using Zalbemex.DbTools.Plugins.OLAPHeartBeat.Properties;
using EvvaVo.DbTools.Controls.SplashControls;

namespace Zalbemex.DbTools.Plugins.OLAPHeartBeat
{
	public partial class PluginControl : PluginControlBaseCtrl
	{
		#region Data

		public enum GraphType
		{
			gtHours, gtDay
		}

		/// <summary>
		/// Sub-control placed by SwitchToControl; it is the one removed on the next switch and
		/// closed by Close.
		/// </summary>
		private PluginControlBaseCtrl _currentControl;
		private Label _sessionsLabel = new Label();
		private PluginPage _selectedPage;
		private Plugin _plugin;
		/// <summary>
		/// While true, chartButton_CheckedChanged returns at once, so a method can change several
		/// check states in a batch without ShowCharts running for each one; every setter resets it
		/// in a finally.
		/// </summary>
		private bool _updating;
		/// <summary>
		/// Set by Stop and cleared by Restart. The worker's failure path and RefreshGraphs both
		/// read it before re-enabling the timer, so a load already in flight when Stop is pressed
		/// does not restart polling.
		/// </summary>
		private bool _stopped;
        /// <summary>
        /// Static, so the remote-desktop message box is shown at most once per process, across
        /// every instance of this control.
        /// </summary>
        private static bool _isRemoteDesktopWarningShowed = false;
        /// <summary>
        /// Read once in the constructor; it decides toolbar visibility, the refresh animation and
        /// whether the timer is re-armed after a load.
        /// </summary>
        private bool _remoteDesktop = false;

        private LinkLabel _legendLink = new LinkLabel();
		private OnlineStatControl _onlineStatControl;
        /// <summary>
        /// Chart controls created with this control; each exposes a chart field that RefreshGraphs
        /// binds. The three besides CPU are handed to the container only when the plugin reports
        /// version 10 or later.
        /// </summary>
        CPUActivityControl _cpuActivityChart = new CPUActivityControl();
        MemoryUsageControl _memoryUsageChart = new MemoryUsageControl();
        GraphPhysicalRW _readsWritesChart = new GraphPhysicalRW();
        CacheHitsControl _cacheHitsChart = new CacheHitsControl();

		/// <summary>
		/// Upper-panel host for the charts; ShowCharts sets which of them are shown and
		/// MaximizeChart shows one alone.
		/// </summary>
		GraphOnline _chartsContainer;

		/// <summary>
		/// Worker for the most recent load; each tick replaces it with a new thread.
		/// </summary>
		private Thread _thread;

        #endregion Data

        #region Constructor

        internal PluginControl(Plugin plugin)
            : base(plugin)
        {
            // InitializeComponent must run first, because everything below uses the designer-made
            // toolbar, split container, image list and timer.
            InitializeComponent();
            EnableDoubleBuffering();

            _plugin = plugin;
            _remoteDesktop = SplashScreen.IsRemoteDesktop();

            // Over remote desktop, Stop and Restart are hidden and the manual Refresh button is
            // shown instead, since the timer is not re-armed there.
            btnStop.Visible = !_remoteDesktop;
            btnHeartBeat.Visible = !_remoteDesktop;
            btnRefreshNow.Visible = _remoteDesktop;

            _currentControl = null;

            // Below version 10 only the CPU chart is given to the container; the other three slots
            // are null, which the caption-button loop below relies on to stop.
            if (_plugin._ssasVersion >= 10)
                _chartsContainer = new GraphOnline(_cpuActivityChart, _readsWritesChart, _memoryUsageChart, _cacheHitsChart);
            else
                _chartsContainer = new GraphOnline(_cpuActivityChart, null, null, null);

            splitContainer1.Panel1.Controls.Add(_chartsContainer);
            _chartsContainer.Dock = DockStyle.Fill;

            _onlineStatControl = new OnlineStatControl(base.Plugin as PluginBase);
            _onlineStatControl.EnableRefreshAnimation = !_remoteDesktop;
            _onlineStatControl.Dock = DockStyle.Fill;
            _onlineStatControl.BackColor = Color.LightSteelBlue;
            _onlineStatControl.GradientBackColor = Color.White;
            roundedContainerCtrl1.Controls.Add(_onlineStatControl);
            _onlineStatControl.BorderStyle = BorderStyle.FixedSingle;
            _onlineStatControl.BringToFront();

            _sessionsLabel.BackColor = Color.Transparent;
            _sessionsLabel.Text = "Sessions";
            roundedContainerCtrl1.Controls.Add(_sessionsLabel);
            // Top 5 places the label in the caption strip; its Left is set in
            // roundedContainerCtrl1_Resize so it stays near the center.
            _sessionsLabel.Top = 5;

            _legendLink.BackColor = Color.Transparent;
            _legendLink.Text = "Show Legend";
            roundedContainerCtrl1.Controls.Add(_legendLink);
            _legendLink.Top = 5;
            // Offsets from the current width plus Top|Right anchoring keep the link and the two
            // caption buttons pinned to the right edge as the container resizes.
            _legendLink.Left = roundedContainerCtrl1.Width - 200;
            _legendLink.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _legendLink.Click += legendLink_Click;

            // Image index 0 is the maximize image and 2 the close image in imageList1; index 1
            // marks the restored-layout state in the maximize handlers.
            Button maximizeProcesses = CreateCaptionButton(0);
            roundedContainerCtrl1.Controls.Add(maximizeProcesses);
            maximizeProcesses.Left = roundedContainerCtrl1.Width - 50;
            maximizeProcesses.Top = 5;
            maximizeProcesses.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            toolTip1.SetToolTip(maximizeProcesses, "Maximize sessions view");
            maximizeProcesses.Click += MaximizeProcesses_Click;

            Button closeProcesses = CreateCaptionButton(2);
            roundedContainerCtrl1.Controls.Add(closeProcesses);
            closeProcesses.Left = roundedContainerCtrl1.Width - 35;
            closeProcesses.Top = 5;
            closeProcesses.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            toolTip1.SetToolTip(closeProcesses, "Close Processes view");
            closeProcesses.Click += CloseProcesses_Click;

            // Gives each chart its own maximize and close caption buttons. The loop stops at the
            // first null entry, so charts left out for older versions get none.
            Dundas.Charting.WinControl.Chart[] charts = _chartsContainer.GetCharts();
            for (int i = 0; i < charts.Length; i++)
            {
                Dundas.Charting.WinControl.Chart chart = charts[i];
                if (chart == null)
                    break;

                Button maximizeDiagram = CreateCaptionButton(0);
                chart.Controls.Add(maximizeDiagram);
                maximizeDiagram.Left = chart.Width - 50;
                maximizeDiagram.Top = 10;
                maximizeDiagram.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                // The maximize button's Tag is the chart, which MaximizeDiagram_Click passes to
                // MaximizeChart and compares with the toolbar buttons' Tags.
                maximizeDiagram.Tag = chart;
                toolTip1.SetToolTip(maximizeDiagram, "Maximize diagram");
                maximizeDiagram.Click += MaximizeDiagram_Click;

                Button closeDiagram = CreateCaptionButton(2);
                chart.Controls.Add(closeDiagram);
                closeDiagram.Left = chart.Width - 35;
                closeDiagram.Top = 10;
                closeDiagram.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                closeDiagram.Tag = chart;
                toolTip1.SetToolTip(closeDiagram, "Close diagram");
                closeDiagram.Click += CloseDiagram_Click;

                // Links each chart with its toolbar button both ways: the toolbar button's Tag
                // becomes the chart, for MaximizeDiagram_Click, and the close button's Tag is
                // replaced by the toolbar button, which CloseDiagram_Click unchecks. The match is
                // made on the chart's parent control.
                if (chart.Parent == _cpuActivityChart)
                {
                    btnCPU.Tag = chart;
                    closeDiagram.Tag = btnCPU;
                }
                if (chart.Parent == _readsWritesChart)
                {
                    btnPhysicalRW.Tag = chart;
                    closeDiagram.Tag = btnPhysicalRW;
                }
                if (chart.Parent == _memoryUsageChart)
                {
                    btnMemoryUsage.Tag = chart;
                    closeDiagram.Tag = btnMemoryUsage;
                }
                if (chart.Parent == _cacheHitsChart)
                {
                    btnCacheHits.Tag = chart;
                    closeDiagram.Tag = btnCacheHits;
                }
            }

            btnRefreshNow.Visible = _remoteDesktop;
            btnOptions.Visible = !_remoteDesktop;
            // The setting is in seconds; a value of 5 gives an interval of 5000 ms, replacing the
            // designer's 2000.
            timerGetOnlineStatistics.Interval = HeartBeatSettings.Default.RefreshOnlineGraphics * 1000;
        }

        /// <summary>
        /// Builds a 15 by 13 flat, borderless caption button that shows one image from imageList1
        /// and highlights on hover.
        /// </summary>
        private Button CreateCaptionButton(int imageIndex)
        {
            Button button = new Button();
            button.Width = 15;
            button.Height = 13;
            button.BackColor = Color.Transparent;
            button.FlatStyle = FlatStyle.Flat;
            button.FlatAppearance.BorderSize = 0;
            button.FlatAppearance.MouseOverBackColor = SystemColors.Highlight;
            button.ImageList = imageList1;
            button.ImageIndex = imageIndex;
            button.ImageAlign = ContentAlignment.MiddleCenter;
            return button;
        }

        #endregion Constructor

        #region Properties
        /// <summary>
        /// Walks up the parent chain starting at c's parent and returns the SplitContainer that
        /// owns the first SplitterPanel found, or null when c is not inside any split container.
        /// </summary>
        SplitContainer GetParentSplitContainer(Control c)
        {
            Control current = c.Parent;

            while (current != null)
            {
                if (current is SplitterPanel)
                    return current.Parent as SplitContainer;

                current = current.Parent;
            }

            return null;
        }

        /// <summary>
        /// Toggles between the sessions view alone and the full layout, using the button's image
        /// index as its state: 0 means not maximized, 1 means maximized.
        /// </summary>
        void MaximizeProcesses_Click(object sender, EventArgs e)
        {
            var button = sender as Button;
            if (button.ImageIndex == 0)
            {
                // Keeps chartButton_CheckedChanged from reacting while the chart buttons are
                // unchecked. Otherwise it would run ShowCharts for each button.
                _updating = true;
                try
                {
                    // Unchecking All does nothing in btnAll_CheckedChanged, which acts only when
                    // All becomes checked.
                    btnAll.Checked = false;
                    splitContainer1.Panel1Collapsed = true;
                    // Checking Sessions is not gated by _updating, so btnProcesses_CheckedChanged
                    // still runs and keeps the lower panel expanded.
                    btnProcesses.Checked = true;

                    btnCPU.Checked = false;
                    btnCacheHits.Checked = false;
                    btnMemoryUsage.Checked = false;
                    btnPhysicalRW.Checked = false;

                    button.ImageIndex = 1;
                    toolTip1.SetToolTip(button, "Restore layout");
                }
                finally
                {
                    _updating = false;
                }
            }
            else
            {
                button.ImageIndex = 0;
                toolTip1.SetToolTip(button, "Maximize Sessions view");
                // Restoring goes through btnAll_Click, which expands both panels and re-checks and
                // shows every visible chart.
                btnAll_Click(null, null);
            }
        }

        /// <summary>
        /// Unchecks Sessions and runs its handler, which collapses the lower panel unless no chart
        /// is checked; in that case Sessions is checked again and the panel stays open.
        /// </summary>
        void CloseProcesses_Click(object sender, EventArgs e)
        {
            btnProcesses.Checked = false;
            btnProcesses_CheckedChanged(btnProcesses, EventArgs.Empty);
            RefreshAllButtonState();
        }

        private void EnableDoubleBuffering()
        {
            // Standard Windows Forms double-buffering styles; UpdateStyles applies them to the
            // existing window.
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint |
                ControlStyles.UserPaint, true);

            UpdateStyles();
        }

        /// <summary>
        /// Replaces the hosted sub-control with control, docked to fill. Application.DoEvents then
        /// handles queued window messages, such as layout and paint for the new control, before the
        /// call returns.
        /// </summary>
        internal void SwitchToControl(PluginControlBaseCtrl control)
        {
            if (_currentControl != null)
                Controls.Remove(_currentControl);

            _currentControl = control;
            Controls.Add(_currentControl);
            control.Dock = DockStyle.Fill;

            Application.DoEvents();
        }

        internal PluginPage SelectedPage
        {
            get { return _selectedPage; }
            set { _selectedPage = value; }
        }

        internal PluginControlBaseCtrl CurrentControl
        {
            get { return _currentControl; }
        }

        public override string Caption
        {
            get
            {
                // Builds DisplayName plus a suffix: the file name without its folder when FileName
                // is non-empty, else the connection text, else (Not connected). For example, a
                // FileName of reports\cube.xmla adds " - cube.xmla".
                string result = Plugin.DisplayName;

                if (Plugin.FileName != String.Empty)
                    result += " - " + System.IO.Path.GetFileName(_plugin.FileName);
                else
                    if (Connection != null)
                        result += " - " + Connection.ToString();
                    else
                        result += " - (Not connected)";

                return result;
            }
        }

        public override void Close()
        {
            // The hosted sub-control is closed before the base control closes.
            if (CurrentControl != null)
                CurrentControl.Close();
            base.Close();
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Runs on the worker thread started by timerGetOnlineStatistics_Tick. Invoke blocks until
        /// RefreshGraphs has finished on the UI thread, so an exception thrown there also reaches
        /// the catch below.
        /// </summary>
        void LoadData()
        {
            try
            {
                _plugin.ReadOnlineStatistics();
                Invoke(new MethodInvoker(RefreshGraphs));
            }
            catch
            {
                // A failed read restarts polling, on the UI thread where the timer ticks, so one
                // error does not stop the charts, unless Stop was pressed meanwhile. Over remote
                // desktop the timer stays off and the next load comes only from the Refresh button.
                if (!_remoteDesktop && IsHandleCreated)
                    BeginInvoke(new MethodInvoker(delegate { timerGetOnlineStatistics.Enabled = !_stopped; }));
            }
        }

        /// <summary>
        /// Picks the grouping column from the Group By menu. SPID wins over ApplicationName, and
        /// the empty string means no grouping, which is also the result when nothing is checked.
        /// </summary>
        private string GroupByField
        {
            get
            {
                if (btnGroupBySPID.Checked)
                {
                    return "SPID";
                }
                else if (btnGroupByAppName.Checked)
                {
                    return "ApplicationName";
                }
                else if (btnGroupByNone.Checked)
                {
                    return "";
                }
                else return "";
            }
        }

        /// <summary>
        /// Rebinds every chart from the plugin's latest statistics, then refreshes the sessions
        /// list. Ungrouped, the CPU and memory charts each show one series bound to SeriesData;
        /// grouped, they are cross-tabbed from the plugin's Data table, one series per distinct
        /// group value. The reads/writes and cache charts are rebuilt only for version 10 or later
        /// and are never grouped.
        /// </summary>
        private void RefreshGraphs()
        {
            // The X column is Time when UseUniversalTime is set and LocalTime otherwise.
            string timeField = "Time";
            if (!HeartBeatSettings.Default.UseUniversalTime)
            {
                timeField = "LocalTime";
            }


            try
            {

                // Series are cleared and rebuilt on every refresh, so a change of Group By shows
                // on the next load.
                _cpuActivityChart.chart.Series.Clear();
                if (GroupByField == "")
                {
                    Series Series1 = new Series("Overall SSAS CPU Activity, %");
                    Series1.Type = SeriesChartType.Line;
                    Series1.BorderWidth = 3;
                    Series1.MarkerStyle = MarkerStyle.Circle;
                    _cpuActivityChart.chart.Series.Add(Series1);
                    _cpuActivityChart.chart.DataSource = _plugin.SeriesData;
                    Series1.ValueMemberX = timeField;
                    Series1.ValueMembersY = "CPU";
                    _cpuActivityChart.chart.ChartAreas["Default"].ReCalc();
                }
                else
                {
                    // With fewer than 2 rows a red warning title is added; once there are 2 or
                    // more, every title after the first is removed, keeping only the one at index
                    // 0.
                    if (_plugin.SeriesData.Count < 2)
                    {
                        _cpuActivityChart.chart.Titles.Add(new Title(Environment.NewLine + "No data yet. At least 2 data points are required (a point is recorded every " + HeartBeatSettings.Default.RefreshOnlineGraphics.ToString() + " second(s))", Docking.Top, new Font("Arial", 10), Color.Red));
                    }
                    else
                    {
                        while (_cpuActivityChart.chart.Titles.Count > 1)
                        {
                            _cpuActivityChart.chart.Titles.RemoveAt(1);
                        }
                    }
                    // The cross-tab builds its series from the reader, so they can be styled only
                    // after binding.
                    _cpuActivityChart.chart.DataBindCrossTab(_plugin.Data.CreateDataReader(), GroupByField, timeField, "CPU", String.Empty);
                    // The number of series here depends on how many distinct group values the data
                    // holds.
                    for (int i = 0; i < _cpuActivityChart.chart.Series.Count; i++)
                    {
                        _cpuActivityChart.chart.Series[i].Type = SeriesChartType.Line;
                        _cpuActivityChart.chart.Series[i].BorderWidth = 3;
                        _cpuActivityChart.chart.Series[i].MarkerStyle = MarkerStyle.Circle;
                        _cpuActivityChart.chart.Series[i].ShadowOffset = 1;
                    }
                    _cpuActivityChart.chart.ChartAreas[0].ReCalc();
                }


                // Same steps as the CPU chart, with the Memory column as Y.
                _memoryUsageChart.chart.Series.Clear();
                if (GroupByField == "")
                {
                    Series Series1 = new Series("Used Memory in all sessions, KB");
                    Series1.Type = SeriesChartType.Line;
                    Series1.BorderWidth = 3;
                    Series1.MarkerStyle = MarkerStyle.Circle;
                    _memoryUsageChart.chart.Series.Add(Series1);
                    _memoryUsageChart.chart.DataSource = _plugin.SeriesData;
                    Series1.ValueMemberX = timeField;
                    Series1.ValueMembersY = "Memory";
                    _memoryUsageChart.chart.ChartAreas["Default"].ReCalc();
                }
                else
                {
                    if (_plugin.SeriesData.Count < 2)
                    {
                        _memoryUsageChart.chart.Titles.Add(new Title(Environment.NewLine + "No data yet. At least 2 data points are required (a point is recorded every " + HeartBeatSettings.Default.RefreshOnlineGraphics.ToString() + " second(s))", Docking.Top, new Font("Arial", 10), Color.Red));
                    }
                    else
                    {
                        while (_memoryUsageChart.chart.Titles.Count > 1)
                        {
                            _memoryUsageChart.chart.Titles.RemoveAt(1);
                        }
                    }
                    _memoryUsageChart.chart.DataBindCrossTab(_plugin.Data.CreateDataReader(), GroupByField, timeField, "Memory", String.Empty);
                    for (int i = 0; i < _memoryUsageChart.chart.Series.Count; i++)
                    {
                        _memoryUsageChart.chart.Series[i].Type = SeriesChartType.Line;
                        _memoryUsageChart.chart.Series[i].BorderWidth = 3;
                        _memoryUsageChart.chart.Series[i].MarkerStyle = MarkerStyle.Circle;
                        _memoryUsageChart.chart.Series[i].ShadowOffset = 1;
                    }
                    _memoryUsageChart.chart.ChartAreas[0].ReCalc();
                }


                // Two series share the X column: reads with circle markers and writes with
                // triangles.
                if (_plugin._ssasVersion >= 10)
                {
                    _readsWritesChart.chart.Series.Clear();
                    Series Series1 = new Series("Reads, KB/sec");
                    Series1.Type = SeriesChartType.Line;
                    Series1.BorderWidth = 3;
                    Series1.MarkerStyle = MarkerStyle.Circle;
                    _readsWritesChart.chart.Series.Add(Series1);
                    Series Series2 = new Series("Writes, KB/sec");
                    Series2.Type = SeriesChartType.Line;
                    Series2.BorderWidth = 3;
                    Series2.MarkerStyle = MarkerStyle.Triangle;
                    _readsWritesChart.chart.Series.Add(Series2);
                    _readsWritesChart.chart.DataSource = _plugin.SeriesData;
                    Series1.ValueMemberX = timeField;
                    Series1.ValueMembersY = "Reads";
                    Series2.ValueMemberX = timeField;
                    Series2.ValueMembersY = "Writes";
                    _readsWritesChart.chart.ChartAreas["Default"].ReCalc();
                }



                if (_plugin._ssasVersion >= 10)
                {
                    _cacheHitsChart.chart.Series.Clear();
                    Series Series1 = new Series("Cache hits");
                    Series1.Type = SeriesChartType.Line;
                    Series1.BorderWidth = 3;
                    Series1.MarkerStyle = MarkerStyle.Circle;
                    _cacheHitsChart.chart.Series.Add(Series1);
                    Series Series2 = new Series("Cache misses");
                    Series2.Type = SeriesChartType.Line;
                    Series2.BorderWidth = 3;
                    Series2.MarkerStyle = MarkerStyle.Triangle;
                    _cacheHitsChart.chart.Series.Add(Series2);
                    _cacheHitsChart.chart.DataSource = _plugin.SeriesData;
                    Series1.ValueMemberX = timeField;
                    Series1.ValueMembersY = "Hits";
                    Series2.ValueMemberX = timeField;
                    Series2.ValueMembersY = "Misses";
                    _cacheHitsChart.chart.ChartAreas["Default"].ReCalc();
                }


                // The sessions list is refreshed last, after all charts are bound.
                _onlineStatControl.RefreshData();
                _onlineStatControl.Refresh();

            }
            finally
            {
                // Re-enabled in finally so polling resumes even if binding a chart throws, unless
                // Stop was pressed during the load. On remote desktop it is never re-enabled,
                // which is what makes refresh manual there.
                if (!_remoteDesktop && !_stopped) timerGetOnlineStatistics.Enabled = true;
            }
        }

        /// <summary>
        /// Turns the timer off before starting the worker, so no second tick fires while a load
        /// runs; RefreshGraphs or the failure path in LoadData turns it back on.
        /// btnRefreshNow_Click also calls this directly.
        /// </summary>
        void timerGetOnlineStatistics_Tick(object sender, EventArgs e)
        {

            timerGetOnlineStatistics.Enabled = false;
            try
            {
                // A new thread per tick; LoadData marshals back with Invoke, so the UI thread must
                // keep pumping messages for the load to finish.
                _thread = new Thread(LoadData);
                _thread.Start();
            }
            catch
            {
            }
        }

        void CheckForRemoteDesktop()
        {
            // Shows the manual-refresh notice the first time any instance loads over remote
            // desktop.
            if (_remoteDesktop && !_isRemoteDesktopWarningShowed)
            {
                _isRemoteDesktopWarningShowed = true;
                MessageBox.Show("In a Terminal Server connection charts are not refreshed automatically to save the traffic. Press the 'Refresh' button to refresh charts manually.", "SQL HeartBeat");
            }
        }

        private int CompareWith
        {
            get { return 0; }
        }


        /// <summary>
        /// Turns polling off and sets _stopped, so a load still in flight does not turn the timer
        /// back on when it completes.
        /// </summary>
        private void btnStop_Click(object sender, EventArgs e)
        {
            timerGetOnlineStatistics.Enabled = false;
            btnHeartBeat.Enabled = true;
            btnStop.Enabled = false;
            _stopped = true;
        }

        /// <summary>
        /// Clears the collected statistics through the plugin, then restarts polling; the first new
        /// point arrives one interval later.
        /// </summary>
        private void btnHeartBeat_Click(object sender, EventArgs e)
        {
            _plugin.ResetOnlineStatistics();
            timerGetOnlineStatistics.Enabled = true;
            btnStop.Enabled = true;
            _stopped = false;
        }

        private void toolStripLabel2_Click(object sender, EventArgs e)
        {
            try { System.Diagnostics.Process.Start("http://www.vendor.example?OLAPHeartBeat"); } catch { }
        }

        /// <summary>
        /// Setting Checked raises btnAll_CheckedChanged only if All was unchecked.
        /// RefreshAllButtonState then unchecks All again if any of the five buttons is still
        /// unchecked, such as one whose Visible is false.
        /// </summary>
        private void btnAll_Click(object sender, EventArgs e)
        {
            btnAll.Checked = true;
            RefreshAllButtonState();
        }

        /// <summary>
        /// Refuses to leave the window empty: if Sessions is unchecked while no chart is checked,
        /// it is checked again, which raises this handler once more with Sessions checked.
        /// Otherwise the lower panel is collapsed exactly when Sessions is unchecked.
        /// </summary>
        private void btnProcesses_CheckedChanged(object sender, EventArgs e)
        {
            if (!btnProcesses.Checked && !btnCPU.Checked &&
                !btnMemoryUsage.Checked && !btnPhysicalRW.Checked && !btnCacheHits.Checked)
            {
                btnProcesses.Checked = true;
                return;
            }

            splitContainer1.Panel2Collapsed = !btnProcesses.Checked;
            RefreshAllButtonState();
        }

        private void btnProcesses_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// All is checked only when Sessions and all four chart buttons are checked.
        /// </summary>
        private void RefreshAllButtonState()
        {
            btnAll.Checked = btnProcesses.Checked && btnCPU.Checked &&
                 btnMemoryUsage.Checked && btnPhysicalRW.Checked && btnCacheHits.Checked;
        }

        /// <summary>
        /// Acts only when All becomes checked: it expands both panels, checks each visible button,
        /// and the final ShowCharts call sets the upper panel from the resulting check states.
        /// </summary>
        private void btnAll_CheckedChanged(object sender, EventArgs e)
        {
            if (btnAll.Checked)
            {
                splitContainer1.Panel1Collapsed = false;
                splitContainer1.Panel2Collapsed = false;

                if (btnCacheHits.Visible) btnCacheHits.Checked = true;
                if (btnProcesses.Visible) btnProcesses.Checked = true;
                if (btnMemoryUsage.Visible) btnMemoryUsage.Checked = true;
                if (btnPhysicalRW.Visible) btnPhysicalRW.Checked = true;
                if (btnCPU.Visible) btnCPU.Checked = true;
                _chartsContainer.ShowCharts(btnCPU.Checked, btnPhysicalRW.Checked, btnMemoryUsage.Checked, btnCacheHits.Checked);
            }
        }

        /// <summary>
        /// Handles btnCPU's CheckedChanged and the Click of the other three chart buttons, whose
        /// CheckOnClick has already toggled Checked by the time Click runs. Programmatic changes to
        /// those three reach this handler only when a caller invokes it directly, as
        /// CloseDiagram_Click does.
        /// </summary>
        private void chartButton_CheckedChanged(object sender, EventArgs e)
        {
            if (_updating)
                return;

            _chartsContainer.ShowCharts(
                btnCPU.Checked,
                btnPhysicalRW.Checked,
                btnMemoryUsage.Checked,
                btnCacheHits.Checked);

            // With no chart checked, the upper panel collapses and Sessions is forced on, so the
            // window is never left empty.
            if (!btnCPU.Checked && !btnPhysicalRW.Checked &&
                !btnMemoryUsage.Checked && !btnCacheHits.Checked)
            {
                splitContainer1.Panel1Collapsed = true;
                btnProcesses.Checked = true;
                return;
            }

            var button = sender as ToolStripButton;

            // Checking a chart while the upper panel is collapsed, as after maximizing sessions,
            // expands the panel again.
            if (splitContainer1.Panel1Collapsed && button.Checked)
                splitContainer1.Panel1Collapsed = false;

            RefreshAllButtonState();
        }

        private void roundedContainerCtrl1_Resize(object sender, EventArgs e)
        {
            // Keeps the Sessions caption near the center: a width of 1187 puts its left edge at
            // 593 - 30 = 563.
            _sessionsLabel.Left = (roundedContainerCtrl1.Width / 2) - (30);
        }

		#endregion Methods

		/// <summary>
		/// Makes the interval items behave as radio buttons. A click on the already checked item
		/// does nothing; otherwise every other item in the same menu is unchecked. The Tag holds
		/// seconds, so "10" gives an interval of 10000 ms and the dropdown text becomes "10 sec".
		/// </summary>
		private void intervalMenuItem_Click(object sender, EventArgs e)
		{
			ToolStripMenuItem checkedItem = sender as ToolStripMenuItem;
			if (checkedItem.Checked)
				return;

			for (int i = 0; i < checkedItem.Owner.Items.Count; ++i)
			{
				ToolStripMenuItem item = checkedItem.Owner.Items[i] as ToolStripMenuItem;

				if (item != checkedItem)
					item.Checked = false;
			}
			checkedItem.Checked = true;
			int intervalInSec = int.Parse(checkedItem.Tag.ToString());
			timerGetOnlineStatistics.Interval = intervalInSec * 1000;
			this.menuItems.Text = String.Format("{0} sec", intervalInSec);
		}

        /// <summary>
        /// Runs one load on demand through the tick handler; on remote desktop the timer stays off
        /// afterwards.
        /// </summary>
        private void btnRefreshNow_Click(object sender, EventArgs e)
        {
            timerGetOnlineStatistics_Tick(null, null);
        }

		/// <summary>
		/// On remote desktop, the one-time notice is shown and an initial load is started, since
		/// the timer will not keep polling. The server version is then queried through the plugin's
		/// connection to show either all four charts and their buttons (10 or later) or CPU alone.
		/// </summary>
		private void PluginControl_Load(object sender, EventArgs e)
		{
            CheckForRemoteDesktop();
            if (_remoteDesktop)
            {
                btnRefreshNow_Click(null, null);
            }

            if (_plugin.OLAPServices.GetVersion(_plugin.Connection) >= 10)
            {
                _chartsContainer.ShowCharts(true, true, true, true);
                btnCPU.Visible = true;
                btnPhysicalRW.Visible = true;
                btnCacheHits.Visible = true;
                btnMemoryUsage.Visible = true;
            }
            else
            {
                _chartsContainer.ShowCharts(true, false, false, false);
                btnCPU.Visible = true;
                btnPhysicalRW.Visible = false;
                btnCacheHits.Visible = false;
                btnMemoryUsage.Visible = false;
            }
		}

		private void btnOptions_Click(object sender, EventArgs e)
		{
			// Modal options dialog; on OK the interval is reloaded from the settings in seconds,
			// as in the constructor.
			OptionsForm frm = new OptionsForm();
			if (frm.ShowDialog() == DialogResult.OK)
			{
				// update the timer interval
				timerGetOnlineStatistics.Interval = HeartBeatSettings.Default.RefreshOnlineGraphics * 1000;
			}
			frm.Dispose();
		}

        /// <summary>
        /// Toggles one chart between maximized and the full layout, using the image index as state
        /// in the same way as MaximizeProcesses_Click. Maximizing hides the sessions panel and
        /// shows only this chart.
        /// </summary>
        private void MaximizeDiagram_Click(object sender, EventArgs e)
        {
            Button btn = sender as Button;
            Dundas.Charting.WinControl.Chart chart = btn.Tag as Dundas.Charting.WinControl.Chart;

            if (btn.ImageIndex == 0)
            {
                splitContainer1.Panel2Collapsed = true;
                btn.ImageIndex = 1;
                toolTip1.SetToolTip(btn, "Restore layout");
                _chartsContainer.MaximizeChart(chart);
                // Without _updating, each change of a check state below would reach
                // chartButton_CheckedChanged, which calls ShowCharts and would undo MaximizeChart.
                _updating = true;
                try
                {
                    // Only the toolbar button whose Tag is this chart stays checked; every other
                    // ToolStripButton on the strip, Sessions and All included, is unchecked. The
                    // Sessions change still runs btnProcesses_CheckedChanged, which is not gated
                    // by _updating.
                    for (int i = 0; i < toolStrip1.Items.Count; ++i)
                    {
                        ToolStripButton item = toolStrip1.Items[i] as ToolStripButton;
                        if (item != null && item.Tag == chart)
                            item.Checked = true;
                        else if (item != null)
                            item.Checked = false;
                    }
                }
                finally
                {
                    _updating = false;
                }

            }
            else
            {
                toolTip1.SetToolTip(btn, "Maximize diagram");
                btn.ImageIndex = 0;
                btnAll_Click(null, null);
            }

            // Brings All in line with the new check states in both branches.
            RefreshAllButtonState();
        }

        /// <summary>
        /// Tag holds the toolbar button set in the constructor. The handler is invoked directly
        /// after unchecking, because three of the chart buttons react only to Click and not to
        /// CheckedChanged.
        /// </summary>
        private void CloseDiagram_Click(object sender, EventArgs e)
        {
            Button btn = sender as Button;
            var button = btn.Tag as ToolStripButton;
            button.Checked = false;
            chartButton_CheckedChanged(button, EventArgs.Empty);
        }

        /// <summary>
        /// Group By items act as radio buttons and relabel the dropdown. GroupByField reads the new
        /// grouping on the next RefreshGraphs, so nothing changes at once.
        /// </summary>
        private void btnGroupByNone_Click(object sender, EventArgs e)
        {
            btnGroupByNone.Checked = true;
            btnGroupByAppName.Checked = false;
            btnGroupBySPID.Checked = false;
            btnGroupByDropDown.Text = "None";
        }

        /// <summary>
        /// Same pattern as btnGroupByNone_Click, selecting SPID.
        /// </summary>
        private void btnGroupBySPID_Click(object sender, EventArgs e)
        {
            btnGroupByNone.Checked = false;
            btnGroupByAppName.Checked = false;
            btnGroupBySPID.Checked = true;
            btnGroupByDropDown.Text = "Session SPID";
        }

        /// <summary>
        /// Same pattern as btnGroupByNone_Click, selecting application name.
        /// </summary>
        private void btnGroupByAppName_Click(object sender, EventArgs e)
        {
            btnGroupByNone.Checked = false;
            btnGroupByAppName.Checked = true;
            btnGroupBySPID.Checked = false;
            btnGroupByDropDown.Text = "Application Name";
        }

        /// <summary>
        /// Shows the legend dialog modally and disposes it once it closes.
        /// </summary>
        private void legendLink_Click(object sender, EventArgs e)
        {
            LegendForm2 form = new LegendForm2();
            form.ShowDialog();
            form.Dispose();
        }

        private void toolStripButton3_Click(object sender, EventArgs e)
        {
            TAPromotionForm form = new TAPromotionForm();
            form.ShowDialog();
        }
	}
}
