// Stand-in for the Dundas WinForms chart control, which no registry serves (and Mono's own
// chart control throws NotImplementedException). Only the members the HeartBeat plugin calls:
// it binds its series to a data source or a cross-tab reader and draws them itself with GDI+.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace Dundas.Charting.WinControl
{
    public enum SeriesChartType
    {
        Line,
    }

    public enum MarkerStyle
    {
        None,
        Circle,
        Triangle,
    }

    public enum Docking
    {
        Top,
        Bottom,
    }

    public class Title
    {
        public Title(string text, Docking docking, Font font, Color color)
        {
            Text = text;
            Docking = docking;
            Font = font;
            Color = color;
        }

        public string Text { get; set; }
        public Docking Docking { get; set; }
        public Font Font { get; set; }
        public Color Color { get; set; }
    }

    public class Series
    {
        internal List<double> XValues = new List<double>();
        internal List<double> YValues = new List<double>();
        internal bool XIsTime;

        public Series(string name)
        {
            Name = name;
            BorderWidth = 1;
        }

        public string Name { get; set; }
        public SeriesChartType Type { get; set; }
        public int BorderWidth { get; set; }
        public MarkerStyle MarkerStyle { get; set; }
        public int ShadowOffset { get; set; }
        public string ValueMemberX { get; set; }
        public string ValueMembersY { get; set; }

        internal void AddPoint(object x, object y)
        {
            XIsTime = x is DateTime;
            XValues.Add(XIsTime ? ((DateTime)x).ToOADate() : Convert.ToDouble(x));
            YValues.Add(y == null || y == DBNull.Value ? 0 : Convert.ToDouble(y));
        }
    }

    /// <summary>
    /// The plot area; ReCalc rescales it to the current points.
    /// </summary>
    public class ChartArea
    {
        private Chart _chart;

        internal ChartArea(Chart chart, string name)
        {
            _chart = chart;
            Name = name;
        }

        public string Name { get; private set; }

        public void ReCalc()
        {
            _chart.Rescale();
        }
    }

    public class ChartAreaCollection : List<ChartArea>
    {
        public ChartArea this[string name]
        {
            get { return Find(a => a.Name == name); }
        }
    }

    public class Chart : Control
    {
        private static readonly Color[] Palette = { Color.RoyalBlue, Color.OrangeRed, Color.SeaGreen, Color.DarkViolet, Color.Goldenrod, Color.Teal };
        private double _minX, _maxX, _minY, _maxY;
        private bool _xIsTime;

        public Chart()
        {
            Series = new List<Series>();
            Titles = new List<Title>();
            ChartAreas = new ChartAreaCollection();
            ChartAreas.Add(new ChartArea(this, "Default"));
            BackColor = Color.White;
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<Series> Series { get; private set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ChartAreaCollection ChartAreas { get; private set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<Title> Titles { get; private set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object DataSource { get; set; }

        /// <summary>
        /// One series per distinct value of the group field, named after it, with X and Y from the
        /// reader's columns.
        /// </summary>
        public void DataBindCrossTab(IDataReader reader, string seriesGroupByField, string xField, string yFields, string otherFields)
        {
            Series.Clear();
            // Only the first of the comma-separated Y fields is read and otherFields is ignored,
            // unlike the real control, which binds every listed Y value and the point properties
            // named in otherFields.
            string yField = yFields.Split(',')[0].Trim();
            using (reader)
            {
                while (reader.Read())
                {
                    string name = Convert.ToString(reader[seriesGroupByField]);
                    Series series = Series.Find(s => s.Name == name);
                    if (series == null)
                    {
                        series = new Series(name);
                        Series.Add(series);
                    }
                    series.AddPoint(reader[xField], reader[yField]);
                }
            }
            Rescale();
        }

        /// <summary>
        /// Takes each bound series' points from the data source and fits the axes to all points.
        /// </summary>
        internal void Rescale()
        {
            IEnumerable items = DataSource as IEnumerable;
            _xIsTime = false;
            foreach (Series series in Series)
            {
                if (items == null || string.IsNullOrEmpty(series.ValueMemberX) || string.IsNullOrEmpty(series.ValueMembersY))
                    continue;
                series.XValues.Clear();
                series.YValues.Clear();
                foreach (object item in items)
                {
                    PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(item);
                    series.AddPoint(properties[series.ValueMemberX].GetValue(item), properties[series.ValueMembersY].GetValue(item));
                }
            }
            _minX = _minY = double.MaxValue;
            _maxX = _maxY = double.MinValue;
            foreach (Series series in Series)
            {
                _xIsTime |= series.XIsTime;
                for (int i = 0; i < series.XValues.Count; i++)
                {
                    _minX = Math.Min(_minX, series.XValues[i]);
                    _maxX = Math.Max(_maxX, series.XValues[i]);
                    _minY = Math.Min(_minY, series.YValues[i]);
                    _maxY = Math.Max(_maxY, series.YValues[i]);
                }
            }
            if (_minX > _maxX)
            {
                _minX = _minY = 0;
                _maxX = _maxY = 1;
            }
            _minY = Math.Min(_minY, 0);
            if (_maxY <= _minY)
                _maxY = _minY + 1;
            if (_maxX <= _minX)
                _maxX = _minX + (_xIsTime ? 1.0 / 86400 : 1);
            Invalidate();
        }

        /// <summary>
        /// Every series is drawn as a line with optional markers and a legend box; Type and
        /// ShadowOffset are never read, unlike the real control, which draws each chart type and
        /// its shadow.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            float top = 5;
            // Every title is stacked at the top whatever its Docking, unlike the real control,
            // which puts a Bottom-docked title below the plot.
            foreach (Title title in Titles)
            {
                SizeF size = g.MeasureString(title.Text, title.Font, Width);
                g.DrawString(title.Text, title.Font, new SolidBrush(title.Color), new RectangleF((Width - size.Width) / 2, top, size.Width, size.Height));
                top += size.Height;
            }
            Rectangle plot = new Rectangle(60, (int)top + 10, Math.Max(10, Width - 200), Math.Max(10, Height - (int)top - 45));
            using (Pen axis = new Pen(Color.Black))
            {
                g.DrawLine(axis, plot.Left, plot.Top, plot.Left, plot.Bottom);
                g.DrawLine(axis, plot.Left, plot.Bottom, plot.Right, plot.Bottom);
            }
            for (int i = 0; i <= 4; i++)
            {
                double y = _minY + (_maxY - _minY) * i / 4;
                float py = plot.Bottom - plot.Height * i / 4f;
                g.DrawString(y.ToString("0.##"), Font, Brushes.Black, 2, py - 7);
                double x = _minX + (_maxX - _minX) * i / 4;
                float px = plot.Left + plot.Width * i / 4f;
                g.DrawString(_xIsTime ? DateTime.FromOADate(x).ToString("HH:mm:ss") : x.ToString("0.##"), Font, Brushes.Black, px - 25, plot.Bottom + 4);
            }
            for (int s = 0; s < Series.Count; s++)
            {
                Series series = Series[s];
                Color color = Palette[s % Palette.Length];
                PointF[] points = new PointF[series.XValues.Count];
                for (int i = 0; i < points.Length; i++)
                    points[i] = new PointF(
                        (float)(plot.Left + (series.XValues[i] - _minX) / (_maxX - _minX) * plot.Width),
                        (float)(plot.Bottom - (series.YValues[i] - _minY) / (_maxY - _minY) * plot.Height));
                if (points.Length > 1)
                    using (Pen pen = new Pen(color, series.BorderWidth))
                        g.DrawLines(pen, points);
                using (Brush brush = new SolidBrush(color))
                {
                    foreach (PointF p in points)
                    {
                        if (series.MarkerStyle == MarkerStyle.Circle)
                            g.FillEllipse(brush, p.X - 3, p.Y - 3, 6, 6);
                        else if (series.MarkerStyle == MarkerStyle.Triangle)
                            g.FillPolygon(brush, new[] { new PointF(p.X, p.Y - 4), new PointF(p.X - 4, p.Y + 3), new PointF(p.X + 4, p.Y + 3) });
                    }
                    // the legend
                    g.FillRectangle(brush, plot.Right + 10, plot.Top + 18 * s + 4, 10, 10);
                }
                g.DrawString(series.Name, Font, Brushes.Black, plot.Right + 24, plot.Top + 18 * s + 2);
            }
        }
    }
}
