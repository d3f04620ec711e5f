/*
 * Tracks one session as a circle on a drawing surface. AddData keeps a rolling window of the three
 * newest CPU, physical IO, wait, blocked and open-transaction samples, and the total properties
 * report the change across that window. A run of consecutive samples with open transactions widens
 * the circle's bounds by up to 30 units. Draw then paints the blocked bitmap as an outer ring
 * around a shrunken normal bitmap and labels it with Spid. SetHintData builds hint text from a
 * data row, GetHintText can append one extra column to it, and SetBounds positions the circle
 * before drawing.
 */
using System;
using System.Text;
using System.Drawing;
using System.Collections.Generic;
using Bitmap = System.Drawing.Bitmap;

namespace Zalbemex.DbTools.Plugins.OLAPHeartBeat.Controls.OnlineStat
{
    public class Circle3D
    {
        #region Variables
        private float _speedX;
        private float _speedY;
        private float _centerX, _centerY;
        private float _radius;

        private Bitmap _bmpNormal, _bmpBlocked;

        private int _spid = 0;
        /// <summary>
        /// Length of each history window: AddData trims every list to the three newest samples,
        /// dropping from the front.
        /// </summary>
        private const int MAX_COUNT = 3;
        /// <summary>
        /// Width the column names are padded to in the hint; with the ': ' separator the value
        /// column starts at character 17.
        /// </summary>
        private const int PAD_HINT = 15;
        /// <summary>
        /// Most characters of a value per hint line; longer values wrap onto further lines.
        /// </summary>
        private const int HINT_ADD_MAXLENGTH = 60;
        /// <summary>
        /// Number of consecutive AddData calls with open_tran above 0; the first call without one
        /// resets it to 0.
        /// </summary>
        private int _openTranCounter = 0;

        #endregion

        #region Properties

        public string Hint
        {
            get { return _hint; }
        }
        /// <summary>
        /// Built by SetHintData; empty until then, or after a null row.
        /// </summary>
        private string _hint = string.Empty;
        public float SpeedX
        {
            get { return _speedX; }
            set { _speedX = value; }
        }
        public float SpeedY
        {
            get { return _speedY; }
            set { _speedY = value; }
        }
        public float CenterX
        {
            get { return _centerX; }
            set { _centerX = value; }
        }
        public float CenterY
        {
            get { return _centerY; }
            set { _centerY = value; }
        }
        public float Radius
        {
            get { return _radius; }
            set { _radius = value; }
        }
        public Bitmap GetBitmap()
        {
            // Only a positive newest blocked value selects the blocked image; 0, a negative value
            // or no samples give the normal one.
            if (LastBlocked > 0) return _bmpBlocked;
            else return _bmpNormal;
        }
        public float EllipseValue
        {
            get
            {
                // Grows by one per consecutive open-transaction sample and stops at 30, so the
                // ring around the circle is at most 30 units wide.
                return Math.Min(30f, OpenTranCounter);
            }
        }
        /// <summary>
        /// The bounds include the ring: with Radius 20 and OpenTranCounter 5, Left is CenterX - 25
        /// and Width is 50.
        /// </summary>
        public float Left { get { return _centerX - Radius - EllipseValue; } }
        public float Right { get { return _centerX + Radius + EllipseValue; } }
        public float Top { get { return _centerY - Radius - EllipseValue; } }
        public float Bottom { get { return _centerY + Radius + EllipseValue; } }

        public float Width { get { return (Radius + EllipseValue) * 2f; } }
        public float Height { get { return (Radius + EllipseValue) * 2f; } }

        public int Spid
        {
            get { return _spid; }
            set { _spid = value; }
        }

        private List<int> _blocked = new List<int>();
        private List<long> _phIO = new List<long>();
        private List<long> _openTran = new List<long>(); 
        private List<long> _wait = new List<long>();
        private List<long> _cpu  =  new List<long>();

        private string _blockedObjectId = string.Empty;

        public List<int> Blocked
        {
            get { return _blocked; }
            set { _blocked = value; }
        }

        public string BlockedObjectId
        {
            get { return _blockedObjectId; }
            set { _blockedObjectId = value; }
        }

        public int LastBlocked
        {
            get 
            {
                // Newest blocked value, or 0 when no sample has been added yet.
                if (Blocked.Count > 0)
                    return Blocked[Blocked.Count - 1];
                else
                    return 0;
            }
        }

        public List<long> CPU
        {
            get { return _cpu; }
            set { _cpu = value; }
        }

        public List<long> PhIO
        {
            get { return _phIO; }
            set { _phIO = value; }
        }

        public List<long> Wait
        {
            get { return _wait; }
            set { _wait = value; }
        }

        public List<long> OpenTran
        {
            get { return _openTran; }
            set { _openTran = value; }
        }

        public int OpenTranCounter
        {
            get { return _openTranCounter; }
            set { _openTranCounter = value; }
        }

        #endregion

        public Circle3D()
        {
            // Both images are loaded here, and the spid constructor chains to this one, so
            // GetBitmap and Draw have them on every instance.
            _bmpNormal = Properties.ResourcesHeartBeat.Circle4;
            _bmpBlocked = Properties.ResourcesHeartBeat.Circle5;
        }

        public Circle3D(int spid):this()
        {
            _spid = spid;
        }

        /// <summary>
        /// Appends one sample to each history list and trims it to MAX_COUNT, so after four calls
        /// each list holds samples two to four.
        /// </summary>
        public void AddData(long cpu, long phIO, long wait, int blocked, long open_tran)
        {
            CPU.Add(cpu);
            while (CPU.Count > MAX_COUNT)
                CPU.RemoveAt(0);

            PhIO.Add(phIO);
            while (PhIO.Count > MAX_COUNT)
                PhIO.RemoveAt(0);

            // Wait time counts only while the session is blocked; unblocked samples store 0.
            if (blocked > 0)
                Wait.Add(wait);
            else
                Wait.Add(0);
            while (Wait.Count > MAX_COUNT) 
            {
                Wait.RemoveAt(0);
            }

            Blocked.Add(blocked);
            while (Blocked.Count > MAX_COUNT)
                Blocked.RemoveAt(0);

            OpenTran.Add(open_tran);
            while (OpenTran.Count > MAX_COUNT)
                OpenTran.RemoveAt(0);

            // Counts a run of samples with open transactions, e.g. values 3, 1, 0, 2 leave the
            // counter at 1, 2, 0, 1.
            if (open_tran > 0)
                _openTranCounter++;
            else
                _openTranCounter = 0;                    
        }

        public long CPUtotal
        {
            get
            {
                long total = 0;
                // Difference between the newest and oldest sample in the window, e.g. [100, 140,
                // 190] gives 90; with fewer than two samples the result is 0.
                if (CPU.Count >= 2)
                    total = CPU[CPU.Count - 1] - CPU[0];
                return total;
            }
        }

        public long PhIOtotal
        {
            get
            {
                long total = 0;
                if (PhIO.Count >= 2)
                    total = PhIO[PhIO.Count - 1] - PhIO[0];

                return total;
            }
        }

        public long Waittotal
        {
            get
            {
                long total = 0;
                // Same window difference as CPUtotal, taken over the wait values that AddData
                // zeroed for unblocked samples.
                if (Wait.Count >= 2)
                    total = Wait[Wait.Count - 1] - Wait[0];
                return total;
            }
        }

        internal void SetBounds(float centerX, float centerY, float radius)
        {
            // Writes the same fields as the CenterX, CenterY and Radius setters; the ring width is
            // added on top in the bounds properties.
            this._centerX = centerX;
            this._centerY = centerY;
            this._radius = radius;
        }

        internal string GetHintText(string addColumn, string addText)
        {
            return GetHintText(addColumn, addText, true);
        }
        internal string GetHintText(string addColumn, string addText,bool fixWidth)
        {
            // Starts from the current hint so the extra column appears after the row columns.
            StringBuilder sb = new StringBuilder(_hint);
            sb.Append(addColumn.PadRight(PAD_HINT) + ": ");
            sb.AppendLine(GetFormattedSecondColumn(addText));
            // A final line of 60 'W' characters after a space makes the text at least as wide as a
            // full wrapped value line.
            if (fixWidth)
            {
                sb.AppendLine();
                sb.Append(" " + new string('W', HINT_ADD_MAXLENGTH));
            }
            return sb.ToString();
        }

        private string GetFormattedSecondColumn(string text)
        {
            StringBuilder sb = new StringBuilder();
            // NUL characters become spaces before wrapping.
            text = text.Replace('\0', ' ');
            // Cuts the text into 60-character lines; each line after the first is indented 17
            // spaces, PAD_HINT plus ': ', to sit under the value column. A 130-character value
            // gives lines of 60, 60 and 10, and an empty value gives an empty string.
            while (text.Length > 0)
            {
                if (text.Length > HINT_ADD_MAXLENGTH)
                {
                    sb.AppendLine(text.Substring(0, HINT_ADD_MAXLENGTH));
                    text = text.Substring(HINT_ADD_MAXLENGTH);
                }
                else
                {
                    sb.Append(text);
                    text = string.Empty;
                }
                if (text.Length > 0)
                    sb.Append(new string(' ', 17));
            }
            return sb.ToString();
        }

        internal void SetHintData(System.Data.DataRow row)
        {
            if (row == null)
            {
                _hint = string.Empty;
                return;
            }
            StringBuilder sb = new StringBuilder();
            foreach (System.Data.DataColumn column in row.Table.Columns)
            {
                // One line per column. Column names longer than 15 characters are not cut by
                // PadRight and push their value right. Trailing blanks are trimmed from the value
                // before wrapping, and 50 spaces follow it.
                sb.AppendLine(column.ColumnName.PadRight(PAD_HINT) + ": " + this.GetFormattedSecondColumn(row[column].ToString().TrimEnd()) + new string(' ', 50));
            }
            _hint = sb.ToString();
        }
        internal void Draw(Graphics graphics, Font font, Brush brush)
        {
            // Drawing errors are swallowed so the Spid label below is still drawn.
            try
            {
                // Without open transactions the circle is one image chosen by GetBitmap. Otherwise
                // the blocked image fills the full bounds and the normal image is drawn inset by
                // EllipseValue on each side and shifted left by Width/30, leaving a ring of the
                // blocked image.
                if (EllipseValue == 0f)
                {
                    graphics.DrawImage(GetBitmap(), this.Left, this.Top, this.Width, this.Height);
                }
                else
                {
                    // draw blocked bitmap
                    graphics.DrawImage(_bmpBlocked, this.Left, this.Top, this.Width, this.Height);
                    // draw normal bitmap reduced size
                    graphics.DrawImage(_bmpNormal, this.Left + EllipseValue - this.Width/30f, this.Top + EllipseValue, this.Width - EllipseValue*2f, this.Height - EllipseValue*2f);
                }
            }
            catch
            {
            }
            string strNumber = Spid.ToString();
            SizeF strNumberSize = graphics.MeasureString(strNumber, font);
            // Centres the label on the circle centre, then shifts it left by a tenth of the
            // circle's width.
            graphics.DrawString(strNumber, font, brush, this.CenterX - strNumberSize.Width / 2f - this.Width / 10, this.CenterY - strNumberSize.Height / 2);
        }
    }
}
