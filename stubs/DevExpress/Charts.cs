// Stand-in for the DevExpress WinForms charts (DevExpress.XtraCharts): only the members
// NetworkManager uses, drawn with System.Drawing: pie series with hot tracking of their slices,
// and area series over their points or a bound DataTable on an XY diagram.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;

namespace DevExpress.XtraCharts
{
    public enum ViewType { Area, Pie }
    public enum PointView { Values, ArgumentAndValues }
    public enum NumericFormat { General, Number, Percent }
    public enum ScaleType { Auto, Numerical, Qualitative }
    public enum FillMode { Empty, Solid, Gradient }
    public enum LegendAlignmentHorizontal { Left, Center, Right }

    public class Visibility { public bool Visible { get; set; } = true; }
    public class BorderOptions : Visibility { public int Thickness { get; set; } = 1; public Color Color { get; set; } = Color.Empty; }
    public class FillOptionsBase { }
    public class PolygonGradientFillOptions : FillOptionsBase { public Color Color2 { get; set; } }
    public class FillStyle { public FillMode FillMode { get; set; } = FillMode.Solid; public FillOptionsBase Options { get; set; } }
    public class ShadowOptions : Visibility { public int Size { get; set; } }
    public class NumericOptions { public NumericFormat Format { get; set; } public int Precision { get; set; } = 2; }
    public class PointOptions { public PointView PointView { get; set; } public NumericOptions ValueNumericOptions { get; } = new NumericOptions(); }

    public class Legend
    {
        public bool Visible { get; set; } = true;
        public bool Antialiasing { get; set; }
        public bool MarkerVisible { get; set; } = true;
        public Color BackColor { get; set; }
        public BorderOptions Border { get; } = new BorderOptions();
        public double MaxHorizontalPercentage { get; set; } = 100;
        public LegendAlignmentHorizontal AlignmentHorizontal { get; set; } = LegendAlignmentHorizontal.Right;
        public Font Font { get; set; }
    }

    public class ChartTitle
    {
        public Font Font { get; set; }
        public string Text { get; set; }
    }

    public class SeriesLabelBase : ISupportInitialize
    {
        public bool LineVisible { get; set; }
        public PointOptions PointOptions { get; } = new PointOptions();
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class PieSeriesLabel : SeriesLabelBase
    {
        public bool Antialiasing { get; set; }
        public Font Font { get; set; }
    }

    public class PointSeriesLabel : SeriesLabelBase { }

    public class SeriesViewBase : ISupportInitialize
    {
        public BorderOptions Border { get; } = new BorderOptions();
        public FillStyle FillStyle { get; } = new FillStyle();
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class PieSeriesView : SeriesViewBase
    {
        public bool RuntimeExploding { get; set; }
    }

    public class AreaSeriesView : SeriesViewBase
    {
        public Color Color { get; set; } = Color.Empty;
        public Visibility MarkerOptions { get; } = new Visibility();
        public ShadowOptions Shadow { get; } = new ShadowOptions();
        public byte Transparency { get; set; } = 135;
    }

    public class SeriesPoint
    {
        public SeriesPoint(object _kArgument, double[] _dValues) { Argument = Convert.ToString(_kArgument, CultureInfo.InvariantCulture); Values = _dValues; }
        public SeriesPoint(object _kArgument, object[] _kValues) : this(_kArgument, Array.ConvertAll(_kValues, v => Convert.ToDouble(v, CultureInfo.InvariantCulture))) { }
        public SeriesPoint(object _kArgument, object[] _kValues, int _iId) : this(_kArgument, _kValues) { }

        public string Argument { get; set; }
        public double[] Values { get; set; }
        public object Tag { get; set; }
    }

    public class SeriesTemplate
    {
        public SeriesLabelBase Label { get; set; }
        public SeriesViewBase View { get; set; }
    }

    public class Series : ISupportInitialize
    {
        public Series() : this(null, ViewType.Area) { }

        public Series(string _sName, ViewType _eView)
        {
            Name = _sName;
            View = _eView == ViewType.Pie ? (SeriesViewBase)new PieSeriesView() : new AreaSeriesView();
            Label = _eView == ViewType.Pie ? (SeriesLabelBase)new PieSeriesLabel() : new PointSeriesLabel();
        }

        public string Name { get; set; }
        public bool Visible { get; set; } = true;
        public string LegendText { get; set; }
        public ScaleType ArgumentScaleType { get; set; }
        public ScaleType ValueScaleType { get; set; }
        public DefaultBoolean CrosshairEnabled { get; set; }
        public DefaultBoolean CrosshairLabelVisibility { get; set; }
        public DefaultBoolean LabelsVisibility { get; set; }
        public SeriesLabelBase Label { get; set; }
        public SeriesViewBase View { get; set; }
        public OwnedCollection<SeriesPoint> Points { get; } = new OwnedCollection<SeriesPoint>();
        public object DataSource { get; set; }
        public string ArgumentDataMember { get; set; }
        public OwnedCollection<string> ValueDataMembers { get; } = new OwnedCollection<string>();
        public void BeginInit() { }
        public void EndInit() { }

        /// <summary>The (argument, value) pairs to draw: from the bound table when there is one.</summary>
        internal List<PointF> Values()
        {
            var kResult = new List<PointF>();
            // Only a DataTable is read as a data source, and only the first entry of
            // ValueDataMembers; DevExpress also binds other list sources such as DataView or IList
            // collections.
            DataTable kTable = DataSource as DataTable;
            if (kTable != null && ArgumentDataMember != null && ValueDataMembers.Count > 0)
            {
                foreach (DataRow kRow in kTable.Rows)
                {
                    kResult.Add(new PointF(Convert.ToSingle(kRow[ArgumentDataMember]), Convert.ToSingle(kRow[ValueDataMembers[0]])));
                }
                return kResult;
            }
            for (int i = 0; i < Points.Count; i++)
            {
                float fArgument;
                if (!float.TryParse(Points[i].Argument, NumberStyles.Float, CultureInfo.InvariantCulture, out fArgument)) fArgument = i;
                kResult.Add(new PointF(fArgument, (float)Points[i].Values[0]));
            }
            return kResult;
        }
    }

    public class AxisRange
    {
        public bool Auto { get; set; } = true;
        public string MinValueSerializable { get; set; }
        public string MaxValueSerializable { get; set; }
        public bool SideMarginsEnabled { get; set; }
        public AxisRange ScrollingRange { get { return m_kScrolling ?? (m_kScrolling = new AxisRange()); } }
        private AxisRange m_kScrolling;
    }

    public class AxisLabel
    {
        public bool Visible { get; set; } = true;
        public DefaultBoolean EnableAntialiasing { get; set; }
        public Font Font { get; set; }
        public string EndText { get; set; }
    }

    public class AxisTitle { public string Text { get; set; } public bool Visible { get; set; } }
    public class Tickmarks { public bool CrossAxis { get; set; } }
    public class AutoScaleBreaks { public int MaxCount { get; set; } }

    public class Axis
    {
        public Visibility GridLines { get; } = new Visibility();
        public AxisLabel Label { get; } = new AxisLabel();
        public AxisRange Range { get; } = new AxisRange();
        public Tickmarks Tickmarks { get; } = new Tickmarks();
        public AxisTitle Title { get; } = new AxisTitle();
        public string VisibleInPanesSerializable { get; set; }
        public AutoScaleBreaks AutoScaleBreaks { get; } = new AutoScaleBreaks();
        public NumericOptions NumericOptions { get; } = new NumericOptions();
    }

    public class Diagram : ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class XYDiagram : Diagram
    {
        public Axis AxisX { get; } = new Axis();
        public Axis AxisY { get; } = new Axis();
    }

    public class HotTrackEventArgs : EventArgs
    {
        public HotTrackEventArgs(object _kObject, object _kAdditional) { Object = _kObject; AdditionalObject = _kAdditional; }
        public object Object { get; }
        public object AdditionalObject { get; }
    }

    public delegate void HotTrackEventHandler(object sender, HotTrackEventArgs e);

    public class ChartControl : Control, ISupportInitialize
    {
        /// <summary>
        /// Six fixed colours are used whatever PaletteName or the appearance holds; in DevExpress,
        /// PaletteName selects the palette that series and pie slices are coloured from.
        /// </summary>
        private static readonly Color[] Palette =
        {
            Color.FromArgb(0, 171, 169), Color.FromArgb(27, 161, 226), Color.FromArgb(162, 0, 255),
            Color.FromArgb(240, 150, 9), Color.FromArgb(229, 20, 0), Color.FromArgb(51, 153, 51),
        };

        private SeriesPoint m_kHotPoint;
        private readonly List<Tuple<SeriesPoint, GraphicsPath>> m_kSlices = new List<Tuple<SeriesPoint, GraphicsPath>>();

        public event HotTrackEventHandler ObjectHotTracked;

        public ChartControl()
        {
            DoubleBuffered = true;
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
            BackColor = Color.FromArgb(37, 37, 37);
            ForeColor = Color.White;
        }

        public string AppearanceNameSerializable { get; set; }
        public Visibility BorderOptions { get; } = new Visibility();
        public FillStyle FillStyle { get; } = new FillStyle();
        public string PaletteName { get; set; }
        public int PaletteBaseColorNumber { get; set; }
        public Legend Legend { get; } = new Legend();
        public OwnedCollection<Series> Series { get; } = new OwnedCollection<Series>();
        public SeriesTemplate SeriesTemplate { get; } = new SeriesTemplate();
        public OwnedCollection<ChartTitle> Titles { get; } = new OwnedCollection<ChartTitle>();
        public Diagram Diagram { get; set; } = new XYDiagram();

        public Series[] SeriesSerializable
        {
            get { Series[] kAll = new Series[Series.Count]; Series.CopyTo(kAll, 0); return kAll; }
            set { Series.Clear(); Series.AddRange(value); }
        }

        public void BeginInit() { }
        public void EndInit() { }
        /// <summary>
        /// This only repaints, and Series.Values re-reads the bound table on each paint anyway; in
        /// DevExpress, RefreshData reloads the series points from their data sources.
        /// </summary>
        public void RefreshData() { Invalidate(); }

        protected override void OnPaint(PaintEventArgs _e)
        {
            base.OnPaint(_e);
            Graphics g = _e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            Rectangle kArea = Rectangle.Inflate(ClientRectangle, -10, -10);
            foreach (ChartTitle kTitle in Titles)
            {
                Font kFont = kTitle.Font ?? Font;
                int iHeight = TextRenderer.MeasureText(kTitle.Text ?? "", kFont).Height;
                TextRenderer.DrawText(g, kTitle.Text, kFont, new Rectangle(kArea.X, kArea.Y, kArea.Width, iHeight), ForeColor, TextFormatFlags.HorizontalCenter);
                kArea.Y += iHeight + 6;
                kArea.Height -= iHeight + 6;
            }
            m_kSlices.Clear();
            if (Series.Count == 0 || kArea.Width < 20 || kArea.Height < 20) return;
            // Only Series[0] is drawn and hot-tracked, whether or not it is Visible, and any
            // further series are ignored; DevExpress draws every visible series in the collection.
            Series kSeries = Series[0];
            if (kSeries.View is PieSeriesView) DrawPie(g, kSeries, kArea);
            else DrawArea(g, kSeries, kArea, Diagram as XYDiagram);
        }

        private void DrawPie(Graphics g, Series _kSeries, Rectangle _kArea)
        {
            double dTotal = 0;
            foreach (SeriesPoint kPoint in _kSeries.Points) dTotal += Math.Max(0, kPoint.Values[0]);
            if (dTotal <= 0) return;
            int iLegendWidth = Legend.Visible ? (int)(_kArea.Width * Math.Min(Legend.MaxHorizontalPercentage, 40) / 100) : 0;
            int iSize = Math.Min(_kArea.Width - iLegendWidth, _kArea.Height) - 20;
            if (iSize < 10) return;
            Rectangle kPie = new Rectangle(_kArea.X + (_kArea.Width - iLegendWidth - iSize) / 2, _kArea.Y + (_kArea.Height - iSize) / 2, iSize, iSize);
            Font kLabelFont = (_kSeries.Label as PieSeriesLabel)?.Font ?? Font;
            float fStart = -90;
            for (int i = 0; i < _kSeries.Points.Count; i++)
            {
                SeriesPoint kPoint = _kSeries.Points[i];
                float fSweep = (float)(360 * Math.Max(0, kPoint.Values[0]) / dTotal);
                Color kColor = Palette[i % Palette.Length];
                GraphicsPath kPath = new GraphicsPath();
                kPath.AddPie(kPie, fStart, Math.Max(fSweep, 0.01f));
                using (Brush kBrush = new SolidBrush(kPoint == m_kHotPoint ? ControlPaint.Light(kColor) : kColor)) g.FillPath(kBrush, kPath);
                m_kSlices.Add(Tuple.Create(kPoint, kPath));

                double dMid = (fStart + fSweep / 2) * Math.PI / 180;
                string sLabel = LabelOf(_kSeries, kPoint, kPoint.Values[0] / dTotal);
                Size kText = TextRenderer.MeasureText(sLabel, kLabelFont);
                Point kAt = new Point((int)(kPie.X + kPie.Width / 2 + Math.Cos(dMid) * iSize * 0.32) - kText.Width / 2, (int)(kPie.Y + kPie.Height / 2 + Math.Sin(dMid) * iSize * 0.32) - kText.Height / 2);
                if (fSweep > 12) TextRenderer.DrawText(g, sLabel, kLabelFont, kAt, Color.White);

                if (iLegendWidth > 0)
                {
                    Rectangle kMark = new Rectangle(_kArea.Right - iLegendWidth + 4, _kArea.Y + 20 + i * 24, 14, 14);
                    using (Brush kBrush = new SolidBrush(kColor)) g.FillRectangle(kBrush, kMark);
                    TextRenderer.DrawText(g, kPoint.Argument, Legend.Font ?? Font, new Point(kMark.Right + 6, kMark.Y - 1), ForeColor);
                }
                fStart += fSweep;
            }
        }

        private static string LabelOf(Series _kSeries, SeriesPoint _kPoint, double _dShare)
        {
            NumericOptions kOptions = _kSeries.Label.PointOptions.ValueNumericOptions;
            string sValue = kOptions.Format == NumericFormat.Percent
                ? (_dShare * 100).ToString("F" + kOptions.Precision, CultureInfo.CurrentCulture) + "%"
                : _kPoint.Values[0].ToString("F" + kOptions.Precision, CultureInfo.CurrentCulture);
            return _kSeries.Label.PointOptions.PointView == PointView.ArgumentAndValues ? _kPoint.Argument + ": " + sValue : sValue;
        }

        /// <summary>
        /// No legend is drawn for an area series here, although Legend.Visible may be true; the
        /// DevExpress legend lists area series as well as pie points.
        /// </summary>
        private void DrawArea(Graphics g, Series _kSeries, Rectangle _kArea, XYDiagram _kDiagram)
        {
            List<PointF> kValues = _kSeries.Values();
            if (kValues.Count < 2) return;
            float fMinX = kValues[0].X, fMaxX = kValues[kValues.Count - 1].X;
            float fMinY = 0, fMaxY = 0;
            foreach (PointF kValue in kValues) fMaxY = Math.Max(fMaxY, kValue.Y);
            AxisRange kRange = _kDiagram?.AxisY.Range;
            float fSet;
            if (kRange != null && !kRange.Auto)
            {
                if (float.TryParse(kRange.MinValueSerializable, NumberStyles.Float, CultureInfo.InvariantCulture, out fSet)) fMinY = fSet;
                if (float.TryParse(kRange.MaxValueSerializable, NumberStyles.Float, CultureInfo.InvariantCulture, out fSet)) fMaxY = fSet;
            }
            if (fMaxY <= fMinY) fMaxY = fMinY + 1;
            if (fMaxX <= fMinX) fMaxX = fMinX + 1;

            Font kAxisFont = _kDiagram?.AxisY.Label.Font ?? Font;
            int iAxisWidth = TextRenderer.MeasureText(fMaxY.ToString("F0", CultureInfo.CurrentCulture), kAxisFont).Width + 6;
            string sYTitle = _kDiagram != null && _kDiagram.AxisY.Title.Visible ? _kDiagram.AxisY.Title.Text : null;
            string sXTitle = _kDiagram != null && _kDiagram.AxisX.Title.Visible ? _kDiagram.AxisX.Title.Text : null;
            int iTitleHeight = TextRenderer.MeasureText("X", Font).Height + 4;
            Rectangle kPlot = new Rectangle(_kArea.X + iAxisWidth + (sYTitle != null ? iTitleHeight : 0), _kArea.Y + 4, 0, 0);
            kPlot.Width = _kArea.Right - kPlot.X - 4;
            kPlot.Height = _kArea.Bottom - kPlot.Y - (sXTitle != null ? iTitleHeight : 0) - 4;
            if (kPlot.Width < 10 || kPlot.Height < 10) return;

            using (Pen kGrid = new Pen(Color.FromArgb(70, 70, 70)))
            {
                for (int i = 0; i <= 4; i++)
                {
                    float fY = kPlot.Bottom - kPlot.Height * i / 4f;
                    g.DrawLine(kGrid, kPlot.Left, fY, kPlot.Right, fY);
                    string sTick = (fMinY + (fMaxY - fMinY) * i / 4).ToString("0.#", CultureInfo.CurrentCulture) + (_kDiagram?.AxisY.Label.EndText ?? "");
                    TextRenderer.DrawText(g, sTick, kAxisFont, new Rectangle(kPlot.Left - iAxisWidth, (int)fY - 10, iAxisWidth - 4, 20), ForeColor, TextFormatFlags.Right | TextFormatFlags.VerticalCenter);
                }
            }
            if (sXTitle != null) TextRenderer.DrawText(g, sXTitle, Font, new Rectangle(kPlot.Left, kPlot.Bottom + 2, kPlot.Width, iTitleHeight), ForeColor, TextFormatFlags.HorizontalCenter);
            if (sYTitle != null)
            {
                GraphicsState kState = g.Save();
                g.TranslateTransform(_kArea.X, kPlot.Top + kPlot.Height / 2f);
                g.RotateTransform(-90);
                TextRenderer.DrawText(g, sYTitle, Font, new Rectangle(-kPlot.Height / 2, 0, kPlot.Height, iTitleHeight), ForeColor, TextFormatFlags.HorizontalCenter);
                g.Restore(kState);
            }

            var kPoints = new List<PointF> { new PointF(kPlot.Left, kPlot.Bottom) };
            foreach (PointF kValue in kValues)
            {
                float fY = Math.Min(Math.Max(kValue.Y, fMinY), fMaxY);
                kPoints.Add(new PointF(kPlot.Left + (kValue.X - fMinX) / (fMaxX - fMinX) * kPlot.Width, kPlot.Bottom - (fY - fMinY) / (fMaxY - fMinY) * kPlot.Height));
            }
            kPoints.Add(new PointF(kPlot.Right, kPlot.Bottom));

            AreaSeriesView kView = _kSeries.View as AreaSeriesView;
            // AreaSeriesView.Transparency is never read: a colour set on the view is drawn as
            // given, and the palette colour gets a fixed alpha of 160, whereas DevExpress applies
            // Transparency to the area fill.
            Color kColor = kView != null && !kView.Color.IsEmpty ? kView.Color : Color.FromArgb(160, Palette[PaletteBaseColorNumber % Palette.Length]);
            using (Brush kBrush = new SolidBrush(kColor)) g.FillPolygon(kBrush, kPoints.ToArray());
            Color kLine = kView != null && !kView.Border.Color.IsEmpty ? kView.Border.Color : Color.FromArgb(255, kColor);
            using (Pen kPen = new Pen(kLine, kView?.Border.Thickness ?? 1)) g.DrawLines(kPen, kPoints.GetRange(1, kPoints.Count - 2).ToArray());
        }

        /// <summary>
        /// Only pie slices are hit-tested, so ObjectHotTracked reports nothing over an area series;
        /// DevExpress also reports series, legend items and other chart elements under the cursor.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs _e)
        {
            base.OnMouseMove(_e);
            SeriesPoint kHot = null;
            foreach (var kSlice in m_kSlices)
            {
                if (kSlice.Item2.IsVisible(_e.Location)) { kHot = kSlice.Item1; break; }
            }
            SetHotPoint(kHot);
        }

        protected override void OnMouseLeave(EventArgs _e)
        {
            base.OnMouseLeave(_e);
            SetHotPoint(null);
        }

        private void SetHotPoint(SeriesPoint _kPoint)
        {
            if (_kPoint == m_kHotPoint) return;
            m_kHotPoint = _kPoint;
            Invalidate();
            ObjectHotTracked?.Invoke(this, new HotTrackEventArgs(_kPoint != null && Series.Count > 0 ? Series[0] : null, _kPoint));
        }
    }
}
