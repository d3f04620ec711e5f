using System.Drawing;
using System.Windows.Forms;
using Dundas.Charting.WinControl;

namespace Zalbemex.DbTools.Plugins.OLAPHeartBeat.Controls.Charts
{
    /// <summary>
    /// A control holding one chart, titled; the chart fills it.
    /// </summary>
    public class ChartControl : UserControl
    {
        public Chart chart = new Chart();

        public ChartControl(string title)
        {
            chart.Dock = DockStyle.Fill;
            chart.Titles.Add(new Title(title, Docking.Top, new Font("Arial", 10, FontStyle.Bold), Color.Black));
            Controls.Add(chart);
        }
    }

    public class CPUActivityControl : ChartControl
    {
        public CPUActivityControl() : base("CPU activity") { }
    }

    public class MemoryUsageControl : ChartControl
    {
        public MemoryUsageControl() : base("Memory usage") { }
    }

    public class GraphPhysicalRW : ChartControl
    {
        public GraphPhysicalRW() : base("Reads and writes") { }
    }

    public class CacheHitsControl : ChartControl
    {
        public CacheHitsControl() : base("Cache hits and misses") { }
    }

    /// <summary>
    /// Lays out the chart controls it is given (cpu, reads/writes, memory, cache hits; null for
    /// one not shown) in a grid of those visible.
    /// </summary>
    public class GraphOnline : UserControl
    {
        private ChartControl[] _charts;
        private bool[] _shown = { true, true, true, true };

        public GraphOnline(ChartControl cpu, ChartControl readsWrites, ChartControl memory, ChartControl cacheHits)
        {
            _charts = new[] { cpu, readsWrites, memory, cacheHits };
            foreach (ChartControl c in _charts)
                if (c != null)
                    Controls.Add(c);
        }

        /// <summary>
        /// The four charts in that order; null where no control was given.
        /// </summary>
        public Chart[] GetCharts()
        {
            Chart[] charts = new Chart[_charts.Length];
            for (int i = 0; i < _charts.Length; i++)
                charts[i] = _charts[i] != null ? _charts[i].chart : null;
            return charts;
        }

        public void ShowCharts(bool cpu, bool readsWrites, bool memory, bool cacheHits)
        {
            _shown = new[] { cpu, readsWrites, memory, cacheHits };
            PerformLayout();
        }

        /// <summary>
        /// Shows the given chart alone.
        /// </summary>
        public void MaximizeChart(Chart chart)
        {
            for (int i = 0; i < _charts.Length; i++)
                _shown[i] = _charts[i] != null && _charts[i].chart == chart;
            PerformLayout();
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            int count = 0;
            for (int i = 0; i < _charts.Length; i++)
                if (_charts[i] != null)
                {
                    _charts[i].Visible = _shown[i];
                    if (_shown[i])
                        count++;
                }
            int columns = count > 1 ? 2 : 1, rows = (count + 1) / 2, n = 0;
            foreach (ChartControl c in _charts)
            {
                if (c == null || !c.Visible)
                    continue;
                int width = ClientSize.Width / columns, height = ClientSize.Height / System.Math.Max(rows, 1);
                // a last chart alone in its row takes the row's whole width
                bool alone = n == count - 1 && count % 2 == 1;
                c.SetBounds((n % columns) * width, (n / columns) * height, alone ? ClientSize.Width : width, height);
                n++;
            }
        }
    }
}
