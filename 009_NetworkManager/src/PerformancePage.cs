/*
 * Shows a performance window that switches one visible chart among four: a pie of the top five
 * applications by traffic, upload bandwidth, download bandwidth and wireless signal strength.
 * OnLoad fills three DataTables with 120 zero rows and starts a one-second timer. Each tick,
 * OnTimer reads figures from QUARALORInterface.Instance, rolls every table forward by one row and
 * rewrites the pie from AppContainer.Instance. The button handlers all go through OnSetGraph,
 * which hides the other charts and binds the chosen chart's first series to its table.
 * OnBwcChanged turns the global limits into Megabit axis maxima, and those maxima also cap the
 * plotted values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraCharts;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using NetworkManager;
using NetworkManager.ServerAPI;
using NetworkManager.ServerAPI.BWC;
using NetworkManager.Utilities;
namespace NetworkManager
{
    public class PerformancePage : XtraForm
    {
        /// <summary>
        /// Invalid is the starting value, so the first OnSetGraph call always differs from it and
        /// really switches the view.
        /// </summary>
        internal enum GraphType
        {
            Invalid, Top5Apps, NetworkBandwithUpload, NetworkBandwithDownload, SignalStrength
        }
        /// <summary>
        /// Pairs a graph type with display text; ToString returns the text, which list controls
        /// such as a combo box show for an item.
        /// </summary>
        internal class GraphComboItem
        {
            public string m_sDescription;
            public GraphType m_eType;
            public GraphComboItem(GraphType _eType, string _sDesc)
            {
                m_sDescription = _sDesc;
                m_eType = _eType;
            }
            public override string ToString()
            {
                return m_sDescription;
            }
        }
        /// <summary>
        /// Time and integer strength rows shown by m_kChart3, kept at 120 rows.
        /// </summary>
        private DataTable m_kSignalSource;
        /// <summary>
        /// Time and upload Megabit rows shown by m_kChart1, kept at 120 rows.
        /// </summary>
        private DataTable m_kBWTx;
        /// <summary>
        /// Time and download Megabit rows shown by m_kChart2, kept at 120 rows.
        /// </summary>
        private DataTable m_kBWRx;
        private DataTable m_kTop5;
        /// <summary>
        /// Graph currently shown; OnSetGraph compares against it to skip repeated requests.
        /// </summary>
        private GraphType m_eGraphType = GraphType.Invalid;
        /// <summary>
        /// Set only at the end of OnLoad, once the tables exist.
        /// </summary>
        private bool m_bReady = false;
        /// <summary>
        /// Next Time value for each table; they are only ever incremented, so the numeric argument
        /// keeps growing and old rows drop off the left.
        /// </summary>
        private int m_iTxCount = 0;
        private int m_iRxCount = 0;
        private int m_iSigCount = 0;
        /// <summary>
        /// Point last under the mouse on the pie, so OnHotTrackItem acts only when that point
        /// changes.
        /// </summary>
        private SeriesPoint m_kLastPoint = null;
        private bool m_bShowingTip = false;
        /// <summary>
        /// Ceilings in Megabits for plotted download and upload values; they start at 10 and are
        /// replaced by OnBwcChanged when a limit converts to at least 1.
        /// </summary>
        private float m_iDownMax = 10.0f;
        private float m_iUpMax = 10.0f;
        private AppContainer.Top5Application[] m_Top5Apps = new AppContainer.Top5Application[5];
        private IContainer components = null;
        private ComboBoxEdit m_kComboBox;
        private PanelControl m_kPanel;
        private ChartControl m_kTop5AppsChart;
        private ChartControl m_kChart2;
        private Timer m_kUpdateTimer;
        private ChartControl m_kChart3;
        private ChartControl m_kChart1;
        private SimpleButton simpleButton3;
        private SimpleButton simpleButton4;
        private SimpleButton simpleButton2;
        private LayoutControl layoutControl1;
        private SimpleButton m_kTop5Button;
        private LayoutControlGroup layoutControlGroup1;
        private LayoutControlItem layoutControlItem1;
        private LayoutControlItem layoutControlItem3;
        private LayoutControlItem layoutControlItem4;
        private LayoutControlItem layoutControlItem2;
        private EmptySpaceItem emptySpaceItem2;
        private ToolTipController m_kToolTipController;
        public PerformancePage()
        {
            InitializeComponent();
            m_kComboBox.Visible = false;
            m_eGraphType = GraphType.Invalid;
            m_kToolTipController.ToolTipType = DevExpress.Utils.ToolTipType.SuperTip;
            Text = Translator.TR("System Performance");
            m_kTop5AppsChart.Titles[0].Text = Translator.TR("Top 5 Applications by Total Traffic");
            m_kTop5Button.Text = Translator.TR("Top 5 Applications");
            simpleButton4.Text = Translator.TR("Wireless Signal Strength");
            simpleButton3.Text = Translator.TR("Usage - Upload");
            simpleButton2.Text = Translator.TR("Usage - Download");
            m_kChart1.Titles[0].Text = Translator.TR("Bandwidth Usage - Upload");
            m_kChart2.Titles[0].Text = Translator.TR("Bandwidth Usage - Download");
            m_kChart3.Titles[0].Text = Translator.TR("Wireless Signal Strength");
            XYDiagram _kDiag = (XYDiagram)m_kChart1.Diagram;
            _kDiag.AxisY.Title.Text = Translator.TR("Outgoing Traffic in Megabits");
            _kDiag.AxisX.Title.Text = Translator.TR("Time (2 Minutes of Data)");
            _kDiag = (XYDiagram)m_kChart2.Diagram;
            _kDiag.AxisY.Title.Text = Translator.TR("Incoming Traffic in Megabits");
            _kDiag.AxisX.Title.Text = Translator.TR("Time (2 Minutes of Data)");
            _kDiag = (XYDiagram)m_kChart3.Diagram;
            _kDiag.AxisY.Title.Text = Translator.TR("Strength %");
            _kDiag.AxisX.Title.Text = Translator.TR("Time (2 Minutes of Data)");
            // Subscribing first means later limit changes rescale the axes; the direct call
            // applies the current limits now, and null arguments do no harm because the handler
            // never reads them.
            QUARALORInterface.Instance.BwcGlobalStatsChanged += OnBwcChanged;
            OnBwcChanged(null, null);
        }
        private void OnBwcChanged(object sender, BWCGlobalStatsEventArgs e)
        {
            // Limits are converted with integer math, multiply by 8 and then divide by 1,000,000:
            // UpLimit 1,250,000 gives 10,000,000 and then 10. Truncation makes 1,300,000 also give
            // 10, and anything under 125,000 gives 0.
            int _scaleUp = QUARALORInterface.Instance.GlobalStats.UpLimit;
            int _scaleDown = QUARALORInterface.Instance.GlobalStats.DownLimit;
            _scaleUp = _scaleUp * 8;
            _scaleDown = _scaleDown * 8;
            _scaleUp = _scaleUp / 1000000;
            _scaleDown = _scaleDown / 1000000;
            XYDiagram _kDiag = (XYDiagram)m_kChart1.Diagram;
            // A zero result leaves both the axis and the clamp value as they were.
            if (_scaleUp > 0)
            {
                m_kChart1.SuspendLayout();
                // The axis maximum and m_iUpMax are set together, so a clamped value reaches
                // exactly the top of the chart.
                _kDiag.AxisY.Range.MaxValueSerializable = _scaleUp.ToString();
                m_kChart1.ResumeLayout(false);
                m_iUpMax = _scaleUp;
            }
            if (_scaleDown > 0)
            {
                _kDiag = (XYDiagram)m_kChart2.Diagram;
                m_kChart2.SuspendLayout();
                _kDiag.AxisY.Range.MaxValueSerializable = _scaleDown.ToString();
                m_kChart2.ResumeLayout(false);
                m_iDownMax = _scaleDown;
            }
        }

        private void OnLoad(object sender, EventArgs e)
        {
            m_kSignalSource = new DataTable("Signal Strength");
            m_kSignalSource.Columns.Add("Time", typeof(int));
            m_kSignalSource.Columns.Add("Data", typeof(int));
            // 120 rows at one per tick match the two minutes named on the axis; prefilling means
            // OnTimer's RemoveAt(0) always has a row to drop and the window never changes width.
            for (int t = 0; t < 120; t++)
            {
                DataRow _kRow = m_kSignalSource.NewRow();
                _kRow["Time"] = m_iSigCount++;
                _kRow["Data"] = 0;
                m_kSignalSource.Rows.Add(_kRow);
            }
            m_kBWTx = new DataTable("Incoming");
            m_kBWTx.Columns.Add("Time", typeof(int));
            m_kBWTx.Columns.Add("Data", typeof(float));
            m_kBWRx = new DataTable("Outgoing");
            m_kBWRx.Columns.Add("Time", typeof(int));
            m_kBWRx.Columns.Add("Data", typeof(float));
            // Five points are needed because UpdateTop5 writes Points[0] to Points[4] by index;
            // these names and values show until it overwrites them.
            Series _kSeries = new Series("Top 5 Apps", ViewType.Pie);
            _kSeries.Points.Add(new SeriesPoint("Chrome", new double[] { 1000 }));
            _kSeries.Points.Add(new SeriesPoint("Explorer", new double[] { 768 }));
            _kSeries.Points.Add(new SeriesPoint("Torrrent", new double[] { 431 }));
            _kSeries.Points.Add(new SeriesPoint("Cute FTP", new double[] { 221 }));
            _kSeries.Points.Add(new SeriesPoint("World of Warcraft", new double[] { 150 }));
            // Clearing first removes the designer's series, so Series[0] is this one.
            m_kTop5AppsChart.Series.Clear();
            m_kTop5AppsChart.Series.Add(_kSeries);
            m_kTop5AppsChart.Legend.Visible = true;
            _kSeries.Label.PointOptions.PointView = PointView.ArgumentAndValues;
            _kSeries.Label.PointOptions.ValueNumericOptions.Format = NumericFormat.Percent;
            _kSeries.Label.PointOptions.ValueNumericOptions.Precision = 0;
            PieSeriesView _kView = _kSeries.View as PieSeriesView;
            _kView.Border.Visible = false;
            for (int t = 0; t < 120; t++)
            {
                DataRow _kRow = m_kBWTx.NewRow();
                _kRow["Time"] = m_iTxCount++;
                _kRow["Data"] = 0.0f;
                m_kBWTx.Rows.Add(_kRow);
                _kRow = m_kBWRx.NewRow();
                _kRow["Time"] = m_iRxCount++;
                _kRow["Data"] = 0.0f;
                m_kBWRx.Rows.Add(_kRow);
            }
            // The timer starts and m_bReady is set before the first view is chosen; OnSetGraph
            // then switches from Invalid to Top5Apps.
            m_kUpdateTimer.Start();
            m_bReady = true;
            OnSetGraph(GraphType.Top5Apps);
        }

        /// <summary>
        /// Returns early when the requested type is already shown, so repeated clicks do no
        /// rebinding. Select moves focus to the matching button, and Invalid matches no case, so it
        /// only records the type.
        /// </summary>
        private void OnSetGraph(GraphType _eType)
        {
            if (m_eGraphType == _eType)
            {
                return;
            }
            m_eGraphType = _eType;
            switch (m_eGraphType)
            {
                case GraphType.Top5Apps:
                    m_kTop5Button.Select();
                    OnShowTop5Apps();
                    break;
                case GraphType.NetworkBandwithUpload:
                    simpleButton3.Select();
                    OnShowNetworkBandwidthIn();
                    break;
                case GraphType.NetworkBandwithDownload:
                    simpleButton2.Select();
                    OnShowNetworkBandwidthOut();
                    break;
                case GraphType.SignalStrength:
                    simpleButton4.Select();
                    OnShowSignalStrength();
                    break;
            }
        }

        private void OnShowTop5Apps()
        {
            m_kChart3.Visible = false;
            m_kChart2.Visible = false;
            m_kChart1.Visible = false;
            m_kTop5AppsChart.Visible = true;
            m_kTop5AppsChart.SuspendLayout();
            m_kTop5AppsChart.Dock = DockStyle.Fill;
            m_kTop5AppsChart.ResumeLayout(false);
        }
        /// <summary>
        /// Shows m_kChart1 filling the panel and binds its first series to m_kBWTx, with Time as
        /// the argument and Data as the one value column; OnTimer changes the table later and
        /// refreshes the visible chart.
        /// </summary>
        private void OnShowNetworkBandwidthIn()
        {
            m_kChart3.Visible = false;
            m_kChart2.Visible = false;
            m_kChart1.Visible = true;
            m_kTop5AppsChart.Visible = false;
            m_kChart1.SuspendLayout();
            m_kChart1.Dock = DockStyle.Fill;
            Series _kSeries = m_kChart1.Series[0];
            _kSeries.ValueScaleType = ScaleType.Numerical;
            _kSeries.LegendText = "Incoming";
            _kSeries.Visible = true;
            _kSeries.DataSource = m_kBWTx;
            _kSeries.ArgumentScaleType = ScaleType.Numerical;
            _kSeries.ArgumentDataMember = "Time";
            _kSeries.ValueScaleType = ScaleType.Numerical;
            _kSeries.ValueDataMembers.Clear();
            _kSeries.ValueDataMembers.AddRange(new string[] { "Data" });
            m_kChart1.ResumeLayout(false);
        }
        /// <summary>
        /// Same binding as the upload view, for m_kChart2 and m_kBWRx.
        /// </summary>
        private void OnShowNetworkBandwidthOut()
        {
            m_kChart3.Visible = false;
            m_kChart2.Visible = true;
            m_kChart1.Visible = false;
            m_kTop5AppsChart.Visible = false;
            m_kChart2.SuspendLayout();
            m_kChart2.Dock = DockStyle.Fill;
            Series _kSeries = m_kChart2.Series[0];
            _kSeries.LegendText = "Outgoing";
            _kSeries.Visible = true;
            _kSeries.DataSource = m_kBWRx;
            _kSeries.ArgumentScaleType = ScaleType.Numerical;
            _kSeries.ArgumentDataMember = "Time";
            _kSeries.ValueScaleType = ScaleType.Numerical;
            _kSeries.ValueDataMembers.Clear();
            _kSeries.ValueDataMembers.AddRange(new string[] { "Data" });
            m_kChart2.ResumeLayout(false);
        }
        /// <summary>
        /// Same binding for m_kChart3 and m_kSignalSource, without suspending layout around it.
        /// </summary>
        private void OnShowSignalStrength()
        {
            m_kChart3.Visible = true;
            m_kChart2.Visible = false;
            m_kChart1.Visible = false;
            m_kTop5AppsChart.Visible = false;
            m_kChart3.Dock = DockStyle.Fill;
            Series _kSeries = m_kChart3.Series[0];
            _kSeries.LegendText = "Signal Strength";
            _kSeries.Visible = true;
            _kSeries.DataSource = m_kSignalSource;
            _kSeries.ArgumentScaleType = ScaleType.Numerical;
            _kSeries.ArgumentDataMember = "Time";
            _kSeries.ValueScaleType = ScaleType.Numerical;
            _kSeries.ValueDataMembers.Clear();
            _kSeries.ValueDataMembers.AddRange(new string[] { "Data" });
        }
        private void OnPanelResize(object sender, EventArgs e)
        {
            // Does nothing before OnLoad sets m_bReady; afterwards it suspends and resumes the
            // panel layout without forcing an immediate layout pass.
            if (m_bReady)
            {
                m_kPanel.SuspendLayout();
                m_kPanel.ResumeLayout(false);
            }
        }
        /// <summary>
        /// Runs once a second. Each series is a rolling window: the oldest row is removed and a new one is
        /// appended with the next Time value, so every table keeps exactly the 120 rows OnLoad created.
        /// Bytes per second are divided by 1,000,000 and then multiplied by 8, so 250,000 becomes 0.25 and then 2 Megabits.
        /// The result is clamped to the current axis maximum. If Wi-Fi disappears while the signal chart is
        /// shown, the view falls back to Top 5.
        /// </summary>
        private void OnTimer(object sender, EventArgs e)
        {
            simpleButton4.Visible = QUARALORInterface.Instance.IsThereWiFi;
            if (!simpleButton4.Visible)
            {
                if (m_eGraphType == GraphType.SignalStrength)
                {
                    OnSetGraph(GraphType.Top5Apps);
                }
            }
            // Signal strength goes in unclamped; the designer sets its axis to 0 through 102.
            int _iSigStrength = QUARALORInterface.Instance.SignalStrength;
            m_kSignalSource.Rows.RemoveAt(0);
            DataRow _kRow = m_kSignalSource.NewRow();
            _kRow["Time"] = m_iSigCount++;
            _kRow["Data"] = _iSigStrength;
            m_kSignalSource.Rows.Add(_kRow);
            float _fUp = QUARALORInterface.Instance.GlobalStats.CurrentUpload;
            float _fDown = QUARALORInterface.Instance.GlobalStats.CurrentDownload;
            _fUp = _fUp / 1000000;
            _fDown = _fDown / 1000000;
            _fUp *= 8;
            _fDown *= 8;
            if (_fUp > m_iUpMax)
            {
                _fUp = m_iUpMax;
            }
            if (_fDown > m_iDownMax)
            {
                _fDown = m_iDownMax;
            }
            m_kBWTx.Rows.RemoveAt(0);
            _kRow = m_kBWTx.NewRow();
            _kRow["Time"] = m_iTxCount++;
            _kRow["Data"] = _fUp;
            m_kBWTx.Rows.Add(_kRow);
            m_kBWRx.Rows.RemoveAt(0);
            _kRow = m_kBWRx.NewRow();
            _kRow["Time"] = m_iRxCount++;
            _kRow["Data"] = _fDown;
            m_kBWRx.Rows.Add(_kRow);
            // The pie is updated every tick even while hidden, whereas the three line charts are
            // redrawn only when visible.
            UpdateTop5();
            if (m_kChart1.Visible)
            {
                m_kChart1.Refresh();
            }
            if (m_kChart2.Visible)
            {
                m_kChart2.Refresh();
            }
            if (m_kChart3.Visible)
            {
                m_kChart3.Refresh();
            }
        }
        private void UpdateTop5()
        {
            // Returns when no list exists. In the first pass, slot 0 keeps the first application's
            // raw TotalData and each later slot becomes its TotalData as a whole percentage of
            // slot 0, truncated through ulong. For example, totals 400, 300 and 50 end up as 100,
            // 75 and 12.
            if (AppContainer.Instance.m_kTop5Apps == null)
            {
                return;
            }
            double[] _d = new double[5];
            for (int t = 0; t < 5; t++)
            {
                AppContainer.Top5Application _kData = AppContainer.Instance.m_kTop5Apps[t];
                // A null entry leaves its slot at 0, and the second loop also skips it, so that
                // pie point keeps its previous argument and value.
                if (_kData == null)
                {
                    continue;
                }
                if (t > 0)
                {
                    // If slot 0 was null or had a total of 0, _d[0] is still 0 and every later
                    // slot gets 0.
                    _d[t] = _d[0] > 0 ? (ulong)(_kData.TotalData / _d[0] * 100) : 0;
                }
                else
                {
                    _d[t] = _kData.TotalData;
                }
            }
            // Slot 0 is reset to 100 only after the loop, because the other slots were computed
            // from its raw total.
            _d[0] = 100;
            for (int t = 0; t < 5; t++)
            {
                AppContainer.Top5Application _kData = AppContainer.Instance.m_kTop5Apps[t];
                if (_kData != null)
                {
                    Series _kSeries = m_kTop5AppsChart.Series[0];
                    string _sDesc = _kData.Application.m_sDesc;
                    // Empty descriptions become "Unknown". Descriptions longer than 16 characters
                    // keep their first 15 plus "...", so 17 characters become 18, while exactly 16
                    // stay unchanged.
                    if (_sDesc.Length == 0)
                    {
                        _sDesc = "Unknown";
                    }
                    if (_sDesc.Length > 16)
                    {
                        _sDesc = _sDesc.Remove(15);
                        _sDesc += "...";
                    }
                    _kSeries.Points[t].Argument = _sDesc;
                    _kSeries.Points[t].Values[0] = _d[t];
                    // The Tag keeps the application entry, so OnHotTrackItem can read its
                    // description.
                    _kSeries.Points[t].Tag = _kData;
                }
            }
            m_kTop5AppsChart.RefreshData();
            m_kTop5AppsChart.Refresh();
        }
        private void OnClickTop5(object sender, EventArgs e)
        {
            OnSetGraph(GraphType.Top5Apps);
        }
        private void OnClickDownload(object sender, EventArgs e)
        {
            OnSetGraph(GraphType.NetworkBandwithDownload);
        }
        private void OnClickUpload(object sender, EventArgs e)
        {
            OnSetGraph(GraphType.NetworkBandwithUpload);
        }
        private void OnClickSignal(object sender, EventArgs e)
        {
            OnSetGraph(GraphType.SignalStrength);
        }
        /// <summary>
        /// A point whose Tag is an application shows a hint with its description, hiding any hint
        /// already shown first. Leaving all points (null) hides the hint and clears m_bShowingTip,
        /// while a point without such a Tag only updates m_kLastPoint.
        /// </summary>
        private void OnHotTrackItem(object sender, HotTrackEventArgs e)
        {
            SeriesPoint _kPoint = e.AdditionalObject as SeriesPoint;
            if (m_kLastPoint != _kPoint)
            {
                m_kLastPoint = _kPoint;
                if (_kPoint != null)
                {
                    AppContainer.Top5Application _kData = _kPoint.Tag as AppContainer.Top5Application;
                    if (_kData != null)
                    {
                        Console.WriteLine(_kData.Application.m_sDesc);
                        SuperToolTip _kTip = new SuperToolTip();
                        SuperToolTipSetupArgs _kArgs = new SuperToolTipSetupArgs();
                        _kArgs.Title.Text = "Edit Popup Menu";
                        _kArgs.Contents.Text = "Show the Edit popup menu";
                        _kTip.Setup(_kArgs);
                        if (m_bShowingTip)
                        {
                            m_kToolTipController.HideHint();
                        }
                        m_kToolTipController.ShowHint(_kData.Application.m_sDesc);
                        m_bShowingTip = true;
                    }
                }
                else
                {
                    Console.WriteLine("---");
                    m_bShowingTip = false;
                    m_kToolTipController.HideHint();
                }
            }
        }
        /// <summary>
        /// Stops following the limits, and disposes the timer and tooltip controller owned by components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                QUARALORInterface.Instance.BwcGlobalStatsChanged -= OnBwcChanged;
            }
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Builds the four charts stacked in m_kPanel, the four buttons in layoutControl1 wired to
        /// the OnClick handlers, the one-second timer wired to OnTimer and Load wired to OnLoad.
        /// The constructor replaces chart texts with translated ones, and OnLoad's series and table
        /// bindings replace the design-time points. The initial Y maxima are 10 for upload, 100 for
        /// download and 102 for signal.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            Series _kAppsSeries = new Series();
            PieSeriesLabel _kAppsLabel = new PieSeriesLabel();
            SeriesPoint _kExplorerPoint = new SeriesPoint("Explorer", new object[] { 100D }, 0);
            SeriesPoint _kChromePoint = new SeriesPoint("Chrome", new object[] { 25D }, 1);
            SeriesPoint _kTorrentPoint = new SeriesPoint("Torrent", new object[] { 15D }, 2);
            PieSeriesView _kAppsView = new PieSeriesView();
            PieSeriesLabel _kAppsTemplateLabel = new PieSeriesLabel();
            PieSeriesView _kAppsTemplateView = new PieSeriesView();
            ChartTitle _kAppsTitle = new ChartTitle();
            XYDiagram _kUpDiagram = new XYDiagram();
            Series _kUpSeries = new Series();
            PointSeriesLabel _kUpLabel = new PointSeriesLabel();
            SeriesPoint _kUpPoint0 = new SeriesPoint(0D, new object[] { 1.3D });
            SeriesPoint _kUpPoint1 = new SeriesPoint(1D, new object[] { 1.1D });
            SeriesPoint _kUpPoint2 = new SeriesPoint(2D, new object[] { 0.9D });
            SeriesPoint _kUpPoint3 = new SeriesPoint(3D, new object[] { 0.7D });
            SeriesPoint _kUpPoint4 = new SeriesPoint(4D, new object[] { 0.9D });
            SeriesPoint _kUpPoint5 = new SeriesPoint(5D, new object[] { 0.3D });
            SeriesPoint _kUpPoint6 = new SeriesPoint(6D, new object[] { 0.5D });
            AreaSeriesView _kUpView = new AreaSeriesView();
            PolygonGradientFillOptions _kUpFill = new PolygonGradientFillOptions();
            PointSeriesLabel _kUpTemplateLabel = new PointSeriesLabel();
            AreaSeriesView _kUpTemplateView = new AreaSeriesView();
            ChartTitle _kUpTitle = new ChartTitle();
            XYDiagram _kSigDiagram = new XYDiagram();
            Series _kSigSeries = new Series();
            PointSeriesLabel _kSigLabel = new PointSeriesLabel();
            AreaSeriesView _kSigView = new AreaSeriesView();
            PointSeriesLabel _kSigTemplateLabel = new PointSeriesLabel();
            AreaSeriesView _kSigTemplateView = new AreaSeriesView();
            ChartTitle _kSigTitle = new ChartTitle();
            XYDiagram _kDownDiagram = new XYDiagram();
            Series _kDownSeries = new Series();
            PointSeriesLabel _kDownLabel = new PointSeriesLabel();
            SeriesPoint _kDownPoint0 = new SeriesPoint(0D, new object[] { 1.3D });
            SeriesPoint _kDownPoint1 = new SeriesPoint(1D, new object[] { 1.1D });
            SeriesPoint _kDownPoint2 = new SeriesPoint(2D, new object[] { 0.9D });
            SeriesPoint _kDownPoint3 = new SeriesPoint(3D, new object[] { 0.7D });
            SeriesPoint _kDownPoint4 = new SeriesPoint(4D, new object[] { 0.9D });
            SeriesPoint _kDownPoint5 = new SeriesPoint(5D, new object[] { 0.3D });
            SeriesPoint _kDownPoint6 = new SeriesPoint(6D, new object[] { 0.5D });
            AreaSeriesView _kDownView = new AreaSeriesView();
            PolygonGradientFillOptions _kDownFill = new PolygonGradientFillOptions();
            PointSeriesLabel _kDownTemplateLabel = new PointSeriesLabel();
            AreaSeriesView _kDownTemplateView = new AreaSeriesView();
            ChartTitle _kDownTitle = new ChartTitle();
            m_kComboBox = new ComboBoxEdit();
            m_kPanel = new PanelControl();
            m_kTop5AppsChart = new ChartControl();
            m_kChart1 = new ChartControl();
            m_kChart3 = new ChartControl();
            m_kChart2 = new ChartControl();
            m_kUpdateTimer = new Timer(components);
            simpleButton3 = new SimpleButton();
            layoutControl1 = new LayoutControl();
            simpleButton4 = new SimpleButton();
            m_kTop5Button = new SimpleButton();
            simpleButton2 = new SimpleButton();
            layoutControlGroup1 = new LayoutControlGroup();
            layoutControlItem1 = new LayoutControlItem();
            layoutControlItem3 = new LayoutControlItem();
            layoutControlItem4 = new LayoutControlItem();
            layoutControlItem2 = new LayoutControlItem();
            emptySpaceItem2 = new EmptySpaceItem();
            m_kToolTipController = new ToolTipController(components);
            ((ISupportInitialize)(m_kComboBox.Properties)).BeginInit();
            ((ISupportInitialize)(m_kPanel)).BeginInit();
            m_kPanel.SuspendLayout();
            ((ISupportInitialize)(m_kTop5AppsChart)).BeginInit();
            ((ISupportInitialize)(_kAppsSeries)).BeginInit();
            ((ISupportInitialize)(_kAppsLabel)).BeginInit();
            ((ISupportInitialize)(_kAppsView)).BeginInit();
            ((ISupportInitialize)(_kAppsTemplateLabel)).BeginInit();
            ((ISupportInitialize)(_kAppsTemplateView)).BeginInit();
            ((ISupportInitialize)(m_kChart1)).BeginInit();
            ((ISupportInitialize)(_kUpDiagram)).BeginInit();
            ((ISupportInitialize)(_kUpSeries)).BeginInit();
            ((ISupportInitialize)(_kUpLabel)).BeginInit();
            ((ISupportInitialize)(_kUpView)).BeginInit();
            ((ISupportInitialize)(_kUpTemplateLabel)).BeginInit();
            ((ISupportInitialize)(_kUpTemplateView)).BeginInit();
            ((ISupportInitialize)(m_kChart3)).BeginInit();
            ((ISupportInitialize)(_kSigDiagram)).BeginInit();
            ((ISupportInitialize)(_kSigSeries)).BeginInit();
            ((ISupportInitialize)(_kSigLabel)).BeginInit();
            ((ISupportInitialize)(_kSigView)).BeginInit();
            ((ISupportInitialize)(_kSigTemplateLabel)).BeginInit();
            ((ISupportInitialize)(_kSigTemplateView)).BeginInit();
            ((ISupportInitialize)(m_kChart2)).BeginInit();
            ((ISupportInitialize)(_kDownDiagram)).BeginInit();
            ((ISupportInitialize)(_kDownSeries)).BeginInit();
            ((ISupportInitialize)(_kDownLabel)).BeginInit();
            ((ISupportInitialize)(_kDownView)).BeginInit();
            ((ISupportInitialize)(_kDownTemplateLabel)).BeginInit();
            ((ISupportInitialize)(_kDownTemplateView)).BeginInit();
            ((ISupportInitialize)(layoutControl1)).BeginInit();
            layoutControl1.SuspendLayout();
            ((ISupportInitialize)(layoutControlGroup1)).BeginInit();
            ((ISupportInitialize)(layoutControlItem1)).BeginInit();
            ((ISupportInitialize)(layoutControlItem3)).BeginInit();
            ((ISupportInitialize)(layoutControlItem4)).BeginInit();
            ((ISupportInitialize)(layoutControlItem2)).BeginInit();
            ((ISupportInitialize)(emptySpaceItem2)).BeginInit();
            SuspendLayout();
            m_kComboBox.Location = new Point(3, 601);
            m_kComboBox.Name = "m_kComboBox";
            m_kComboBox.Properties.Appearance.Font = new Font("Century Gothic", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            m_kComboBox.Properties.Appearance.Options.UseFont = true;
            m_kComboBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] { new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo) });
            m_kComboBox.Size = new Size(13, 28);
            m_kComboBox.TabIndex = 8;
            m_kPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_kPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            m_kPanel.Controls.Add(m_kTop5AppsChart);
            m_kPanel.Controls.Add(m_kChart1);
            m_kPanel.Controls.Add(m_kChart3);
            m_kPanel.Controls.Add(m_kComboBox);
            m_kPanel.Controls.Add(m_kChart2);
            m_kPanel.Location = new Point(12, 77);
            m_kPanel.Name = "m_kPanel";
            m_kPanel.Size = new Size(960, 632);
            m_kPanel.TabIndex = 9;
            m_kPanel.Resize += new EventHandler(OnPanelResize);
            m_kTop5AppsChart.AppearanceNameSerializable = "Dark";
            m_kTop5AppsChart.BorderOptions.Visible = false;
            m_kTop5AppsChart.Dock = DockStyle.Fill;
            m_kTop5AppsChart.FillStyle.FillMode = FillMode.Empty;
            m_kTop5AppsChart.Legend.Antialiasing = true;
            m_kTop5AppsChart.Legend.BackColor = Color.Transparent;
            m_kTop5AppsChart.Legend.Border.Visible = false;
            m_kTop5AppsChart.Legend.MaxHorizontalPercentage = 20D;
            m_kTop5AppsChart.Location = new Point(0, 0);
            m_kTop5AppsChart.Name = "m_kTop5AppsChart";
            m_kTop5AppsChart.PaletteName = "Office";
            _kAppsSeries.ArgumentScaleType = ScaleType.Qualitative;
            _kAppsSeries.CrosshairEnabled = DefaultBoolean.False;
            _kAppsSeries.CrosshairLabelVisibility = DefaultBoolean.False;
            _kAppsLabel.Antialiasing = true;
            _kAppsLabel.Font = new Font("Century Gothic", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            _kAppsLabel.LineVisible = true;
            _kAppsSeries.Label = _kAppsLabel;
            _kAppsSeries.LabelsVisibility = DefaultBoolean.True;
            _kAppsSeries.Name = "Applications";
            _kAppsSeries.Points.AddRange(new SeriesPoint[] { _kExplorerPoint, _kChromePoint, _kTorrentPoint });
            _kAppsView.Border.Visible = false;
            _kAppsView.FillStyle.FillMode = FillMode.Gradient;
            _kAppsView.RuntimeExploding = false;
            _kAppsSeries.View = _kAppsView;
            m_kTop5AppsChart.SeriesSerializable = new Series[] { _kAppsSeries };
            _kAppsTemplateLabel.LineVisible = true;
            m_kTop5AppsChart.SeriesTemplate.Label = _kAppsTemplateLabel;
            _kAppsTemplateView.RuntimeExploding = false;
            m_kTop5AppsChart.SeriesTemplate.View = _kAppsTemplateView;
            m_kTop5AppsChart.Size = new Size(960, 632);
            m_kTop5AppsChart.TabIndex = 8;
            _kAppsTitle.Font = new Font("Century Gothic", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            _kAppsTitle.Text = "Top 5 Applications by Total Traffic";
            m_kTop5AppsChart.Titles.AddRange(new ChartTitle[] { _kAppsTitle });
            m_kTop5AppsChart.ObjectHotTracked += new HotTrackEventHandler(OnHotTrackItem);
            m_kChart1.AppearanceNameSerializable = "Dark";
            _kUpDiagram.AxisX.GridLines.Visible = true;
            _kUpDiagram.AxisX.Label.Visible = false;
            _kUpDiagram.AxisX.Range.ScrollingRange.SideMarginsEnabled = false;
            _kUpDiagram.AxisX.Range.SideMarginsEnabled = false;
            _kUpDiagram.AxisX.Tickmarks.CrossAxis = true;
            _kUpDiagram.AxisX.Title.Text = "Time (2 Minutes of Data)";
            _kUpDiagram.AxisX.Title.Visible = true;
            _kUpDiagram.AxisX.VisibleInPanesSerializable = "-1";
            _kUpDiagram.AxisY.AutoScaleBreaks.MaxCount = 4;
            _kUpDiagram.AxisY.Label.EnableAntialiasing = DefaultBoolean.True;
            _kUpDiagram.AxisY.Label.Font = new Font("Century Gothic", 12F, FontStyle.Bold);
            _kUpDiagram.AxisY.NumericOptions.Format = NumericFormat.Number;
            _kUpDiagram.AxisY.Range.Auto = false;
            _kUpDiagram.AxisY.Range.MaxValueSerializable = "10";
            _kUpDiagram.AxisY.Range.MinValueSerializable = "0";
            _kUpDiagram.AxisY.Range.ScrollingRange.SideMarginsEnabled = true;
            _kUpDiagram.AxisY.Range.SideMarginsEnabled = true;
            _kUpDiagram.AxisY.Title.Text = "Outgoing Traffic in Megabits";
            _kUpDiagram.AxisY.Title.Visible = true;
            _kUpDiagram.AxisY.VisibleInPanesSerializable = "-1";
            m_kChart1.Diagram = _kUpDiagram;
            m_kChart1.FillStyle.FillMode = FillMode.Empty;
            m_kChart1.Legend.AlignmentHorizontal = LegendAlignmentHorizontal.Center;
            m_kChart1.Legend.Antialiasing = true;
            m_kChart1.Legend.BackColor = Color.Transparent;
            m_kChart1.Legend.Border.Visible = false;
            m_kChart1.Legend.Font = new Font("Century Gothic", 11F, FontStyle.Bold);
            m_kChart1.Legend.MarkerVisible = false;
            m_kChart1.Legend.Visible = false;
            m_kChart1.Location = new Point(429, 28);
            m_kChart1.Name = "m_kChart1";
            m_kChart1.PaletteBaseColorNumber = 4;
            m_kChart1.PaletteName = "Metro";
            _kUpLabel.LineVisible = true;
            _kUpSeries.Label = _kUpLabel;
            _kUpSeries.Name = "Outgoing";
            _kUpSeries.Points.AddRange(new SeriesPoint[] { _kUpPoint0, _kUpPoint1, _kUpPoint2, _kUpPoint3, _kUpPoint4, _kUpPoint5, _kUpPoint6 });
            _kUpView.Border.Thickness = 2;
            _kUpView.Color = Color.FromArgb(120, 0, 192, 0);
            _kUpView.FillStyle.FillMode = FillMode.Gradient;
            _kUpFill.Color2 = Color.FromArgb(120, 0, 64, 64);
            _kUpView.FillStyle.Options = _kUpFill;
            _kUpView.MarkerOptions.Visible = false;
            _kUpView.Shadow.Size = 8;
            _kUpView.Shadow.Visible = true;
            _kUpSeries.View = _kUpView;
            m_kChart1.SeriesSerializable = new Series[] { _kUpSeries };
            _kUpTemplateLabel.LineVisible = true;
            m_kChart1.SeriesTemplate.Label = _kUpTemplateLabel;
            _kUpTemplateView.Transparency = ((byte)(0));
            m_kChart1.SeriesTemplate.View = _kUpTemplateView;
            m_kChart1.Size = new Size(483, 296);
            m_kChart1.TabIndex = 12;
            _kUpTitle.Font = new Font("Century Gothic", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            _kUpTitle.Text = "Bandwidth Usage - Upload";
            m_kChart1.Titles.AddRange(new ChartTitle[] { _kUpTitle });
            m_kChart3.AppearanceNameSerializable = "Dark";
            _kSigDiagram.AxisX.GridLines.Visible = true;
            _kSigDiagram.AxisX.Label.Visible = false;
            _kSigDiagram.AxisX.Range.ScrollingRange.SideMarginsEnabled = false;
            _kSigDiagram.AxisX.Range.SideMarginsEnabled = false;
            _kSigDiagram.AxisX.Tickmarks.CrossAxis = true;
            _kSigDiagram.AxisX.Title.Text = "Time (2 Minutes of Data)";
            _kSigDiagram.AxisX.Title.Visible = true;
            _kSigDiagram.AxisX.VisibleInPanesSerializable = "-1";
            _kSigDiagram.AxisY.Label.EnableAntialiasing = DefaultBoolean.True;
            _kSigDiagram.AxisY.Label.Font = new Font("Century Gothic", 12F, FontStyle.Bold);
            _kSigDiagram.AxisY.NumericOptions.Format = NumericFormat.Number;
            _kSigDiagram.AxisY.NumericOptions.Precision = 0;
            _kSigDiagram.AxisY.Range.Auto = false;
            _kSigDiagram.AxisY.Range.MaxValueSerializable = "102";
            _kSigDiagram.AxisY.Range.MinValueSerializable = "0";
            _kSigDiagram.AxisY.Range.ScrollingRange.SideMarginsEnabled = true;
            _kSigDiagram.AxisY.Range.SideMarginsEnabled = true;
            _kSigDiagram.AxisY.Title.Text = "Strength %";
            _kSigDiagram.AxisY.Title.Visible = true;
            _kSigDiagram.AxisY.VisibleInPanesSerializable = "-1";
            m_kChart3.Diagram = _kSigDiagram;
            m_kChart3.FillStyle.FillMode = FillMode.Empty;
            m_kChart3.Legend.Visible = false;
            m_kChart3.Location = new Point(429, 291);
            m_kChart3.Name = "m_kChart3";
            m_kChart3.PaletteBaseColorNumber = 6;
            m_kChart3.PaletteName = "Metro";
            _kSigLabel.LineVisible = true;
            _kSigSeries.Label = _kSigLabel;
            _kSigSeries.Name = "Series 1";
            _kSigView.Border.Color = Color.FromArgb(0, 128, 128);
            _kSigView.Border.Thickness = 4;
            _kSigView.FillStyle.FillMode = FillMode.Solid;
            _kSigView.MarkerOptions.Visible = false;
            _kSigView.Transparency = ((byte)(255));
            _kSigSeries.View = _kSigView;
            m_kChart3.SeriesSerializable = new Series[] { _kSigSeries };
            _kSigTemplateLabel.LineVisible = true;
            m_kChart3.SeriesTemplate.Label = _kSigTemplateLabel;
            m_kChart3.SeriesTemplate.View = _kSigTemplateView;
            m_kChart3.Size = new Size(477, 314);
            m_kChart3.TabIndex = 11;
            _kSigTitle.Font = new Font("Century Gothic", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            _kSigTitle.Text = "Wireless Signal Strength";
            m_kChart3.Titles.AddRange(new ChartTitle[] { _kSigTitle });
            m_kChart2.AppearanceNameSerializable = "Dark";
            _kDownDiagram.AxisX.GridLines.Visible = true;
            _kDownDiagram.AxisX.Label.Visible = false;
            _kDownDiagram.AxisX.Range.ScrollingRange.SideMarginsEnabled = false;
            _kDownDiagram.AxisX.Range.SideMarginsEnabled = false;
            _kDownDiagram.AxisX.Tickmarks.CrossAxis = true;
            _kDownDiagram.AxisX.Title.Text = "Time (2 Minutes of Data)";
            _kDownDiagram.AxisX.Title.Visible = true;
            _kDownDiagram.AxisX.VisibleInPanesSerializable = "-1";
            _kDownDiagram.AxisY.AutoScaleBreaks.MaxCount = 4;
            _kDownDiagram.AxisY.Label.EnableAntialiasing = DefaultBoolean.True;
            _kDownDiagram.AxisY.Label.EndText = " ";
            _kDownDiagram.AxisY.Label.Font = new Font("Century Gothic", 12F, FontStyle.Bold);
            _kDownDiagram.AxisY.NumericOptions.Format = NumericFormat.Number;
            _kDownDiagram.AxisY.Range.Auto = false;
            _kDownDiagram.AxisY.Range.MaxValueSerializable = "100";
            _kDownDiagram.AxisY.Range.MinValueSerializable = "0";
            _kDownDiagram.AxisY.Range.ScrollingRange.SideMarginsEnabled = true;
            _kDownDiagram.AxisY.Range.SideMarginsEnabled = true;
            _kDownDiagram.AxisY.Title.Text = "Incoming traffic in Megabits";
            _kDownDiagram.AxisY.Title.Visible = true;
            _kDownDiagram.AxisY.VisibleInPanesSerializable = "-1";
            m_kChart2.Diagram = _kDownDiagram;
            m_kChart2.FillStyle.FillMode = FillMode.Empty;
            m_kChart2.Legend.AlignmentHorizontal = LegendAlignmentHorizontal.Center;
            m_kChart2.Legend.Antialiasing = true;
            m_kChart2.Legend.BackColor = Color.Transparent;
            m_kChart2.Legend.Border.Visible = false;
            m_kChart2.Legend.Font = new Font("Century Gothic", 11F, FontStyle.Bold);
            m_kChart2.Legend.MarkerVisible = false;
            m_kChart2.Legend.Visible = false;
            m_kChart2.Location = new Point(11, 28);
            m_kChart2.Name = "m_kChart2";
            m_kChart2.PaletteBaseColorNumber = 4;
            m_kChart2.PaletteName = "Metro";
            _kDownLabel.LineVisible = true;
            _kDownSeries.Label = _kDownLabel;
            _kDownSeries.Name = "Outgoing";
            _kDownSeries.Points.AddRange(new SeriesPoint[] { _kDownPoint0, _kDownPoint1, _kDownPoint2, _kDownPoint3, _kDownPoint4, _kDownPoint5, _kDownPoint6 });
            _kDownView.Border.Thickness = 2;
            _kDownView.Color = Color.FromArgb(120, 0, 192, 0);
            _kDownView.FillStyle.FillMode = FillMode.Gradient;
            _kDownFill.Color2 = Color.FromArgb(120, 0, 64, 64);
            _kDownView.FillStyle.Options = _kDownFill;
            _kDownView.MarkerOptions.Visible = false;
            _kDownView.Shadow.Size = 8;
            _kDownView.Shadow.Visible = true;
            _kDownSeries.View = _kDownView;
            m_kChart2.SeriesSerializable = new Series[] { _kDownSeries };
            _kDownTemplateLabel.LineVisible = true;
            m_kChart2.SeriesTemplate.Label = _kDownTemplateLabel;
            _kDownTemplateView.Transparency = ((byte)(0));
            m_kChart2.SeriesTemplate.View = _kDownTemplateView;
            m_kChart2.Size = new Size(471, 296);
            m_kChart2.TabIndex = 10;
            _kDownTitle.Font = new Font("Century Gothic", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            _kDownTitle.Text = "Bandwidth Usage - Download";
            m_kChart2.Titles.AddRange(new ChartTitle[] { _kDownTitle });
            m_kUpdateTimer.Interval = 1000;
            m_kUpdateTimer.Tick += new EventHandler(OnTimer);
            simpleButton3.Appearance.Font = new Font("Century Gothic", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            simpleButton3.Appearance.Options.UseFont = true;
            simpleButton3.Location = new Point(482, 12);
            simpleButton3.Name = "simpleButton3";
            simpleButton3.Size = new Size(246, 24);
            simpleButton3.StyleController = layoutControl1;
            simpleButton3.TabIndex = 12;
            simpleButton3.Text = "Usage - Upload";
            simpleButton3.Click += new EventHandler(OnClickUpload);
            layoutControl1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            layoutControl1.Controls.Add(simpleButton4);
            layoutControl1.Controls.Add(simpleButton3);
            layoutControl1.Controls.Add(m_kTop5Button);
            layoutControl1.Controls.Add(simpleButton2);
            layoutControl1.Location = new Point(11, -5);
            layoutControl1.Name = "layoutControl1";
            layoutControl1.OptionsCustomizationForm.DesignTimeCustomizationFormPositionAndSize = new System.Drawing.Rectangle(72, 159, 438, 699);
            layoutControl1.Root = layoutControlGroup1;
            layoutControl1.Size = new Size(962, 52);
            layoutControl1.TabIndex = 15;
            layoutControl1.Text = "layoutControl1";
            simpleButton4.Appearance.Font = new Font("Century Gothic", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            simpleButton4.Appearance.Options.UseFont = true;
            simpleButton4.Location = new Point(732, 12);
            simpleButton4.Name = "simpleButton4";
            simpleButton4.Size = new Size(218, 24);
            simpleButton4.StyleController = layoutControl1;
            simpleButton4.TabIndex = 13;
            simpleButton4.Text = "Wireless Signal Strength";
            simpleButton4.Click += new EventHandler(OnClickSignal);
            m_kTop5Button.Appearance.Font = new Font("Century Gothic", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            m_kTop5Button.Appearance.Options.UseFont = true;
            m_kTop5Button.Location = new Point(12, 12);
            m_kTop5Button.Name = "m_kTop5Button";
            m_kTop5Button.Size = new Size(227, 24);
            m_kTop5Button.StyleController = layoutControl1;
            m_kTop5Button.TabIndex = 14;
            m_kTop5Button.Text = "Top 5 Applications";
            m_kTop5Button.Click += new EventHandler(OnClickTop5);
            simpleButton2.Appearance.Font = new Font("Century Gothic", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            simpleButton2.Appearance.Options.UseFont = true;
            simpleButton2.Location = new Point(243, 12);
            simpleButton2.Name = "simpleButton2";
            simpleButton2.Size = new Size(235, 24);
            simpleButton2.StyleController = layoutControl1;
            simpleButton2.TabIndex = 11;
            simpleButton2.Text = "Usage - Download";
            simpleButton2.Click += new EventHandler(OnClickDownload);
            layoutControlGroup1.CustomizationFormText = "layoutControlGroup1";
            layoutControlGroup1.EnableIndentsWithoutBorders = DefaultBoolean.True;
            layoutControlGroup1.GroupBordersVisible = false;
            layoutControlGroup1.Items.AddRange(new BaseLayoutItem[] { layoutControlItem1, layoutControlItem3, layoutControlItem4, layoutControlItem2 });
            layoutControlGroup1.Location = new Point(0, 0);
            layoutControlGroup1.Name = "layoutControlGroup1";
            layoutControlGroup1.Size = new Size(962, 52);
            layoutControlGroup1.Text = "layoutControlGroup1";
            layoutControlGroup1.TextVisible = false;
            layoutControlItem1.Control = simpleButton4;
            layoutControlItem1.CustomizationFormText = "layoutControlItem1";
            layoutControlItem1.Location = new Point(720, 0);
            layoutControlItem1.Name = "layoutControlItem1";
            layoutControlItem1.Size = new Size(222, 32);
            layoutControlItem1.Text = "layoutControlItem1";
            layoutControlItem1.TextSize = new Size(0, 0);
            layoutControlItem1.TextToControlDistance = 0;
            layoutControlItem1.TextVisible = false;
            layoutControlItem3.Control = simpleButton2;
            layoutControlItem3.CustomizationFormText = "layoutControlItem3";
            layoutControlItem3.Location = new Point(231, 0);
            layoutControlItem3.Name = "layoutControlItem3";
            layoutControlItem3.Size = new Size(239, 32);
            layoutControlItem3.Text = "layoutControlItem3";
            layoutControlItem3.TextSize = new Size(0, 0);
            layoutControlItem3.TextToControlDistance = 0;
            layoutControlItem3.TextVisible = false;
            layoutControlItem4.Control = simpleButton3;
            layoutControlItem4.CustomizationFormText = "layoutControlItem4";
            layoutControlItem4.Location = new Point(470, 0);
            layoutControlItem4.Name = "layoutControlItem4";
            layoutControlItem4.Size = new Size(250, 32);
            layoutControlItem4.Text = "layoutControlItem4";
            layoutControlItem4.TextSize = new Size(0, 0);
            layoutControlItem4.TextToControlDistance = 0;
            layoutControlItem4.TextVisible = false;
            layoutControlItem2.Control = m_kTop5Button;
            layoutControlItem2.CustomizationFormText = "layoutControlItem2";
            layoutControlItem2.Location = new Point(0, 0);
            layoutControlItem2.Name = "layoutControlItem2";
            layoutControlItem2.Size = new Size(231, 32);
            layoutControlItem2.Text = "layoutControlItem2";
            layoutControlItem2.TextSize = new Size(0, 0);
            layoutControlItem2.TextToControlDistance = 0;
            layoutControlItem2.TextVisible = false;
            emptySpaceItem2.AllowHotTrack = false;
            emptySpaceItem2.CustomizationFormText = "emptySpaceItem1";
            emptySpaceItem2.Location = new Point(231, 0);
            emptySpaceItem2.Name = "emptySpaceItem1";
            emptySpaceItem2.Size = new Size(10, 42);
            emptySpaceItem2.Text = "emptySpaceItem1";
            emptySpaceItem2.TextSize = new Size(0, 0);
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(984, 721);
            Controls.Add(layoutControl1);
            Controls.Add(m_kPanel);
            LookAndFeel.SkinName = "Metropolis Dark";
            LookAndFeel.UseDefaultLookAndFeel = false;
            Name = "PerformancePage";
            Text = "System Performance";
            Load += new EventHandler(OnLoad);
            ((ISupportInitialize)(m_kComboBox.Properties)).EndInit();
            ((ISupportInitialize)(m_kPanel)).EndInit();
            m_kPanel.ResumeLayout(false);
            ((ISupportInitialize)(_kAppsLabel)).EndInit();
            ((ISupportInitialize)(_kAppsView)).EndInit();
            ((ISupportInitialize)(_kAppsSeries)).EndInit();
            ((ISupportInitialize)(_kAppsTemplateLabel)).EndInit();
            ((ISupportInitialize)(_kAppsTemplateView)).EndInit();
            ((ISupportInitialize)(m_kTop5AppsChart)).EndInit();
            ((ISupportInitialize)(_kUpDiagram)).EndInit();
            ((ISupportInitialize)(_kUpLabel)).EndInit();
            ((ISupportInitialize)(_kUpView)).EndInit();
            ((ISupportInitialize)(_kUpSeries)).EndInit();
            ((ISupportInitialize)(_kUpTemplateLabel)).EndInit();
            ((ISupportInitialize)(_kUpTemplateView)).EndInit();
            ((ISupportInitialize)(m_kChart1)).EndInit();
            ((ISupportInitialize)(_kSigDiagram)).EndInit();
            ((ISupportInitialize)(_kSigLabel)).EndInit();
            ((ISupportInitialize)(_kSigView)).EndInit();
            ((ISupportInitialize)(_kSigSeries)).EndInit();
            ((ISupportInitialize)(_kSigTemplateLabel)).EndInit();
            ((ISupportInitialize)(_kSigTemplateView)).EndInit();
            ((ISupportInitialize)(m_kChart3)).EndInit();
            ((ISupportInitialize)(_kDownDiagram)).EndInit();
            ((ISupportInitialize)(_kDownLabel)).EndInit();
            ((ISupportInitialize)(_kDownView)).EndInit();
            ((ISupportInitialize)(_kDownSeries)).EndInit();
            ((ISupportInitialize)(_kDownTemplateLabel)).EndInit();
            ((ISupportInitialize)(_kDownTemplateView)).EndInit();
            ((ISupportInitialize)(m_kChart2)).EndInit();
            ((ISupportInitialize)(layoutControl1)).EndInit();
            layoutControl1.ResumeLayout(false);
            ((ISupportInitialize)(layoutControlGroup1)).EndInit();
            ((ISupportInitialize)(layoutControlItem1)).EndInit();
            ((ISupportInitialize)(layoutControlItem3)).EndInit();
            ((ISupportInitialize)(layoutControlItem4)).EndInit();
            ((ISupportInitialize)(layoutControlItem2)).EndInit();
            ((ISupportInitialize)(emptySpaceItem2)).EndInit();
            ResumeLayout(false);
        }
    }
}
