/*
 * Draws the server sessions as moving circles, sizes each by activity and joins with red lines
 * those that share a lock object, skipping sessions whose connection's host application is
 * "OLAPHeartBeat". RefreshData rebuilds the spid-to-circle map from the plugin's Connections,
 * Sessions and Locks tables and reuses existing circles, so positions and history carry over.
 * timerRefresh_Tick then resizes the circles, applies repulsion through CalculateIntersection,
 * damps and clamps motion, and repaints. Mouse handlers let the user drag a circle, and a 400 ms
 * tooltip timer shows spid details from Plugin.GetSpidInfo, reloading them only when OnDataUpdate
 * has stamped a newer update time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using Zalbemex.DbTools.Plugins.OLAPHeartBeat.Forms;

namespace Zalbemex.DbTools.Plugins.OLAPHeartBeat.Controls.OnlineStat
{
    /// <summary>
    /// a user control to show the online processes and their status (HOLD, etc.)
    /// </summary>
	public class OnlineStatControl : UserControl
	{
        #region PRIVATE MEMBERS

        /// <summary>
        /// Data source for RefreshData and the tooltip; it is read through the Plugin property,
        /// which casts it with "as".
        /// </summary>
        private EvvaVo.DbTools.Plugin.Framework.PluginBase _plugin;

        /// <summary>
        /// Set by Close and read in the tick's finally block, so the refresh timer stays off once
        /// the control is closed.
        /// </summary>
        private bool _isClosed;
		/// <summary>
		/// Keyed by spid and replaced as a whole by RefreshData, so the tick, paint and mouse code
		/// iterate either the old map or the new one.
		/// </summary>
		private Dictionary<int, Circle3D> _spidToProcesses = new Dictionary<int, Circle3D>();
		private Color _gradientBackColor = SystemColors.Control;

		/// <summary>
		/// Spid being dragged, or 0 when no drag is in progress; GetSpidByPoint also uses 0 for "no
		/// hit".
		/// </summary>
		private int _movingSpid;
		/// <summary>
		/// Circle centre and mouse point at drag start; MouseMove shifts the centre by the mouse
		/// delta.
		/// </summary>
		private Point _movingSpidPoint;
		private Point _mouseDragPoint;

		/// <summary>
		/// When false, ticks still move the circles but do not repaint.
		/// </summary>
		private bool _enableRefreshAnimation = true;

        private ToolTipForm _toolTipForm = null;
        /// <summary>
        /// RefreshData stamps this through OnDataUpdate, and the tooltip reloads only when it is
        /// later than _lastCheckedUpdateTime. It is set before _lastCheckedUpdateTime, so no
        /// tooltip shows before the first data update.
        /// </summary>
        private DateTime _lastUpdateTime = DateTime.Now;
        private DateTime _lastCheckedUpdateTime = DateTime.Now;

        /// <summary>
        /// Spid under the mouse on the previous tooltip tick; the tooltip opens only when two ticks
        /// in a row find the same spid.
        /// </summary>
        private int _lastHintedSpid  = 0;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer timerRefresh;
        private EvvaVo.DbTools.Controls.CustomTooltip.BalloonToolTip balloonToolTip1;
        private System.Windows.Forms.Timer timerForTooltip;

        #endregion

		public OnlineStatControl(EvvaVo.DbTools.Plugin.Framework.PluginBase plugin)
		{
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            _plugin = plugin;

			// reduce flickring
			this.DoubleBuffered = true;
			// Together with DoubleBuffered, these styles paint everything off-screen in WM_PAINT,
			// and ResizeRedraw repaints on every resize.
			this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			this.SetStyle(ControlStyles.UserPaint, true);
			this.SetStyle(ControlStyles.ResizeRedraw, true);
			this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			this.UpdateStyles();

			// No Interval is set, so the Windows Forms timer default of 100 ms drives the
			// animation.
			timerRefresh.Enabled = true;
        }

        internal void RefreshData()
        {
            // In XML mode the map is left exactly as it was.
            if (_plugin.IsDataXML)
            {
                // not support this command in XML mode, do nothing
                return;
            }

            // A fresh map is built so that sessions that disappeared drop out, while circles found
            // in the old map are carried across.
            Dictionary<int, Circle3D> spidToProcesses = new Dictionary<int,Circle3D>();

            // build the sessions data table, using data now available...
            DataTable connectionsTable = Plugin.Connections;
            DataTable sessionsTable = Plugin.Sessions;
            DataTable locksTable = Plugin.Locks;
            // Placement example: Width 758 gives rand.Next(658)+50, an x in 50..707; a Width under
            // 110 falls back to Next(10), an x in 50..59.
            Random rand = new Random();

            // With no sessions table, neither the map nor the update time changes.
            if (sessionsTable != null)
            {
                // Find all processes which are not our own process
                foreach (DataRow row in sessionsTable.Rows)
                {
                    int spid = Convert.ToInt32(row["SESSION_SPID"]);
                    int connectionId = Convert.ToInt32(row["SESSION_CONNECTION_ID"]);

                    bool bProcess = true;
                    // Linear scan of the connections table for each session.
                    for (int subloop = 0; subloop < connectionsTable.Rows.Count; subloop++)
                    {
                        int nConnectionId = (int)connectionsTable.Rows[subloop]["CONNECTION_ID"];
                        if (nConnectionId == connectionId)
                        {
                            string strHost = (string)connectionsTable.Rows[subloop]["CONNECTION_HOST_APPLICATION"];
                            if (strHost.Trim() == "OLAPHeartBeat")
                            {
                                bProcess = false;
                                break;
                            }
                        }
                    }

                    if (bProcess)
                    {
                        string blockingObject = string.Empty;

                        object elapsedTime = row["SESSION_LAST_COMMAND_ELAPSED_TIME_MS"];
                        int isBlocked = 0;
                        // Only the first lock row with this SPID counts: it marks the session as
                        // blocked and supplies the object id.
                        for (int subloop = 0; subloop < locksTable.Rows.Count; subloop++)
                        {
                            if (Convert.ToInt32(locksTable.Rows[subloop]["SPID"]) == spid)
                            {
                                isBlocked = 1;
                                blockingObject = Convert.ToString(locksTable.Rows[subloop]["LOCK_OBJECT_ID"]);
                                break;
                            }
                        }
                        // The last command's elapsed time is passed in the cpu slot; the other
                        // three counters are passed as 0.
                        long cpu = Convert.ToInt64(elapsedTime);
                        long phIo = 0;
                        long waits = 0;
                        long openTran = 0;

                        Circle3D process;
                        // A new spid gets radius 15 at a random point, while a known spid keeps
                        // its position, speed and radius.
                        if (!_spidToProcesses.ContainsKey(spid))
                        {
                            // a new spid - create a new circle and set it in a random place
                            process = new Circle3D(spid);
                            process.SetBounds(rand.Next(Math.Max(10, Width - 100)) + 50,
                                rand.Next(Math.Max(10, Height - 100)) + 50, 15);
                        }
                        else
                        {
                            process = _spidToProcesses[spid];
                        }
                        // Paint draws a red line between any two circles that share a non-empty
                        // object id.
                        process.BlockedObjectId = blockingObject;
                        spidToProcesses[spid] = process;
                        process.AddData(cpu, phIo, waits, isBlocked, openTran);
                        process.SetHintData(row);
                    }
                }

                // Swapped in only after the loop, so other handlers never see a half-built map.
                _spidToProcesses = spidToProcesses;
                
                //Now everything is updated, it is really good time to raise the event
                OnDataUpdate();
            }
        }

        internal void Close()
        {
            _isClosed = true;
            timerRefresh.Enabled = false;
        }

		private void timerRefresh_Tick(object sender, EventArgs e)
		{
			// Disabled while the tick runs, so DoRefresh or Refresh cannot re-enter it. The
			// finally block turns it back on unless Close ran.
			timerRefresh.Enabled = false;
			try
			{
				// calculate sizes
				if (_spidToProcesses.Count > 0)
				{
					// The maxima start at 0, so a metric that is 0 in every circle adds nothing to
					// the size.
					long maxCpu = 0;
					long maxPhIO = 0;
					long maxWait = 0;
					foreach (Circle3D process in _spidToProcesses.Values)
					{
						maxCpu = Math.Max(maxCpu, process.CPUtotal);
						maxPhIO = Math.Max(maxPhIO, process.PhIOtotal);
						maxWait = Math.Max(maxWait, process.Waittotal);
					}

					// for each process, calculate the size
					foreach (Circle3D process in _spidToProcesses.Values)
					{
						// Sum of three ratios against the maxima. Example: CPUtotal at half of
						// maxCpu with the other metrics zero gives 0.5, so the target is 15 +
						// 0.5*30 = 30.
						double processValue = 0;
						if (maxCpu > 0)
						{
							processValue += (double)process.CPUtotal / maxCpu;
						}
                        if (maxPhIO > 0)
                        {
                            processValue += (double)process.PhIOtotal / maxPhIO;
                        }
                        if (maxWait > 0)
                        {
                            processValue += (double)process.Waittotal / maxWait;
                        }

						// set the size (at least 15)
						float newprocessSize = (int)(15 + processValue * 30);
						// the size can grow only 1 point per step
						float processSize = process.Radius;
						// The radius moves toward the target by at most 1 per tick: from 20 toward
						// 30 it becomes 21.
						if (newprocessSize > processSize)
						{
							newprocessSize = Math.Min(newprocessSize, processSize + 1);
						}
						else
						{
							newprocessSize = Math.Max(newprocessSize, processSize - 1);
						}

						process.Radius = newprocessSize;
					}
				}

				// Forces are applied after resizing, so pushes use the new radii.
				CalculateIntersection();

				foreach (Circle3D process in _spidToProcesses.Values)
				{
					// calculate the speed (make it slower)
					process.SpeedX = process.SpeedX * .95f;
					process.SpeedY = process.SpeedY * .95f;

					float x = process.CenterX + process.SpeedX;
					float y = process.CenterY + process.SpeedY;
					// don't let circles to get outside the bounds, 
					// and force bouncing off the walls
					if ((x - process.Width / 2) < 1) { x = 1 + process.Width / 2; }
					if ((x + process.Width / 2) >= Width) { x = Width - process.Width / 2 - 1; }
					if (y < 1 + process.Height / 2) { y = 1 + process.Height / 2; }
					if ((y + process.Height / 2) >= Height) { y = Height - process.Height / 2 - 1; }
					process.SetBounds(x, y, process.Radius);
				}

				// refresh
				if (_enableRefreshAnimation)
				{
					// Refresh paints at once instead of queuing an invalidation.
					Refresh();
				}
			}
			finally
			{
				// Runs even if the tick throws, so the animation keeps going.
				timerRefresh.Enabled = !_isClosed;
			}
		}

		/// <remarks>
		/// The calculation is: for each process, calculate its distance from every other process,
		/// and push it a bit in the oposite direction - using Newton attraction calculations.
		/// </remarks>
		private void CalculateIntersection()
		{
			// Visits every ordered pair, so each tick costs O(n²), and each circle is pushed by
			// all the others.
			foreach (Circle3D process1 in _spidToProcesses.Values)
			{
				foreach (Circle3D process2 in _spidToProcesses.Values)
				{
					if (process1 != process2)
					{
						int mass = 50;
						// The attraction force formula is: Mass/(Distance^2)
						// Actually, we calculate the distance only from the center
						// of the other process - and not from the intersection (that
						// is to say not from the perimeter of the circle)
						float distanceSquare = (process1.CenterX - process2.CenterX) * (process1.CenterX - process2.CenterX) +
							(process1.CenterY - process2.CenterY) * (process1.CenterY - process2.CenterY);
						// Distance squared is floored at 1 to avoid dividing by zero. Example:
						// centres 10 apart give 50/100 = 0.5, and a radius-30 neighbour doubles
						// this to 1.0.
						float intersection = mass / Math.Max(1, distanceSquare);

						// The sign points away from the other circle. If the centres coincide, the
						// larger spid goes positive and the smaller goes negative, so the two
						// separate.
						float horizontalAttraction = process1.CenterX > process2.CenterX ? 1 : 
							(process1.CenterX < process2.CenterX ? -1 : (process1.Spid > process2.Spid ? 1 : -1));
						float verticalAttraction = process1.CenterY > process2.CenterY ? 1 : 
							(process1.CenterY < process2.CenterY ? -1 : (process1.Spid > process2.Spid ? 1 : -1));

						process1.SpeedX += horizontalAttraction * intersection * process2.Radius / 15;
						process1.SpeedY += verticalAttraction * intersection * process2.Radius / 15;

						// push it off from the walls
						mass = 1;
						float to = Math.Max(1, process1.Left);
						process1.SpeedX += mass / (to*to);
						to = Math.Max(1, this.Width - process1.Right);
						process1.SpeedX -= mass / (to*to);
						to = Math.Max(1, process1.Top);
						process1.SpeedY += mass / (to*to);
						to = Math.Max(1, this.Height - process1.Bottom);
						process1.SpeedY -= mass / (to*to);

						// limit the speed
						process1.SpeedX = Math.Min(5, Math.Max(-5, process1.SpeedX));
						process1.SpeedY = Math.Min(5, Math.Max(-5, process1.SpeedY));
					}
				}
			}
		}

		private void OnlineStatControl_Paint(object sender, PaintEventArgs e)
		{
			// draw the gradient background (but only if the gradient color is different from the background color)
			if (GradientBackColor != BackColor)
			{
				// Two vertical gradients meet at the middle. Each brush rectangle extends 3 px
				// past the midline, so the fills join without a seam.
				int height = ClientRectangle.Height;
				LinearGradientBrush brush1 = new LinearGradientBrush(
					new Rectangle(0, 0, ClientRectangle.Width, ClientRectangle.Height / 2 + 3),
					BackColor, GradientBackColor, LinearGradientMode.Vertical);
				LinearGradientBrush brush2 = new LinearGradientBrush(
					new Rectangle(0, height / 2 - 3, ClientRectangle.Width, ClientRectangle.Height / 2 + 3),
					GradientBackColor, BackColor, LinearGradientMode.Vertical);
				e.Graphics.FillRectangle(brush1, new Rectangle(0, 0, ClientRectangle.Width, height / 2));
				e.Graphics.FillRectangle(brush2, new Rectangle(0, height / 2, ClientRectangle.Width, height / 2));
				brush1.Dispose();
				brush2.Dispose();
			}

			// enclose with Try..Catch because sometimes Paint is fired when some of the processes was already deleted
			try
			{
				Brush foreBrush = new SolidBrush(ForeColor);
				Pen borderPen = new Pen(Color.Red, 2f);

                // first, paint the lines
                foreach (Circle3D process1 in _spidToProcesses.Values)
                {
                    // Both orders of each pair are visited, so each shared-lock line is drawn
                    // twice along the same path.
                    foreach (Circle3D process2 in _spidToProcesses.Values)
                    {
                        if (process1.Spid != process2.Spid &&
                            !string.IsNullOrEmpty(process1.BlockedObjectId) && 
                            process1.BlockedObjectId == process2.BlockedObjectId)
                        {
                            e.Graphics.DrawLine(borderPen, process1.CenterX, process1.CenterY, process2.CenterX, process2.CenterY);
                        }
                    }
                }

                // draw them all
				foreach (Circle3D process in _spidToProcesses.Values)
				{
					// Circles are drawn after the lines so they sit on top of them.
					process.Draw(e.Graphics, Font, foreBrush);
				}
				foreBrush.Dispose();
				borderPen.Dispose();
			}
			catch
			{
			}
		}

		private void OnlineStatControl_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
                // Only a hit on a circle starts a drag.
                int spid = GetSpidByPoint(e.Location);
				if (spid > 0)
				{
					_movingSpid = spid;
					Circle3D process = _spidToProcesses[_movingSpid];
					// Speed is zeroed so the forces start from rest at the dropped position.
					process.SpeedX = 0;
					process.SpeedY = 0;
					_movingSpidPoint = new Point((int)process.CenterX, (int)process.CenterY);
					_mouseDragPoint = e.Location;
				}
			}
		}

		private void OnlineStatControl_MouseMove(object sender, MouseEventArgs e)
		{
			// Outside a drag _movingSpid is 0; it is also reset here when the dragged spid left
			// the map after a refresh.
			if (!_spidToProcesses.ContainsKey(_movingSpid))
			{
				_movingSpid = 0;
				return;
			}

			// move the ball
			Circle3D process = _spidToProcesses[_movingSpid];
			// Example: centre at (100,80), mouse down at (110,90), mouse now at (130,95) puts the
			// centre at (120,85).
			process.SetBounds(e.Location.X - _mouseDragPoint.X + _movingSpidPoint.X,
				e.Location.Y - _mouseDragPoint.Y + _movingSpidPoint.Y, process.Radius);

            Invalidate();
		}

		private void OnlineStatControl_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				if (_movingSpid > 0)
				{
					// The circle stays where it was dropped, and the next ticks move it by the
					// forces again.
					_movingSpid = 0;
				}
			}
		}

        private int GetSpidByPoint(Point p)
        {
            foreach (Circle3D process in _spidToProcesses.Values)
            {
                // The first circle, in dictionary order, whose centre is within Radius plus
                // EllipseValue wins, so overlapping circles resolve by enumeration order.
                double distance = Math.Sqrt((process.CenterX - p.X) * (process.CenterX - p.X) +
                    (process.CenterY - p.Y) * (process.CenterY - p.Y));
                if (distance <= process.Radius + process.EllipseValue)
                {
                    return process.Spid;
                }
            }
            // 0 means no circle is under the point.
            return 0;
        }

		internal Color GradientBackColor
		{
			set { _gradientBackColor = value; }
			get { return _gradientBackColor; }
		}

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		internal bool EnableRefreshAnimation
		{
			set { _enableRefreshAnimation = value; }
			get { return _enableRefreshAnimation; }
		}

        public void RefreshProcesses()
        {
            // The tick's finally block sets the timer from _isClosed, so the state saved here is
            // restored afterwards.
            bool wasEnabled = timerRefresh.Enabled;
            try
            {
                timerRefresh.Enabled = false;
                DoRefresh();
            }
            finally
            {
                timerRefresh.Enabled = wasEnabled;
            }
        }

        internal void DoRefresh()
        {
            // New data first, then one tick to resize and move the circles, then a synchronous
            // repaint.
            RefreshData();
            timerRefresh_Tick(null, null);
            this.Refresh();
        }

        private Plugin Plugin
        {
            // Yields null when _plugin is not a Plugin.
            get { return _plugin as Plugin; }
        }

        internal void OnDataUpdate()
        {
            _lastUpdateTime = DateTime.Now;
        }

        private void timerForTooltip_Tick(object sender, EventArgs e)
        {
            //Get the spid under the mouse
            Point p = Control.MousePosition;
            // Hit testing uses client coordinates, while p stays in screen coordinates to place
            // the form and test its bounds.
            Point point = PointToClient(p);
            int iSpid = GetSpidByPoint(point);

            //If this is a spid and it has been beyond the delay time, show the tool tip
            if (_lastHintedSpid == iSpid && iSpid > 0)
            {
                // Once shown for the current data, later ticks over the same spid do nothing until
                // a newer update arrives.
                if (_lastUpdateTime <= _lastCheckedUpdateTime)
                {
                    return;
                }
               
               // The form is recreated after it has been closed or disposed.
               if (_toolTipForm == null  || _toolTipForm.IsDisposed)
               {
                   _toolTipForm = new ToolTipForm(Plugin);
               }
               List<KeyValuePair<string, string>> spidInfoItem = Plugin.GetSpidInfo(iSpid);
               _toolTipForm.UpdateInformationTree(iSpid, spidInfoItem);
                _toolTipForm.PlaceNearScreenPoint(p);
                _toolTipForm.Show();
               _toolTipForm.BringToFront();
               // Marks the current data as shown.
               _lastCheckedUpdateTime = _lastUpdateTime;
            }
            else
            {
                //Close the tool tip once the mouse has left it, or refresh its data
                if (iSpid == 0 &&  _toolTipForm != null && _toolTipForm.Visible)
                {
                    // The form's client area in screen coordinates, widened by 20 px on each side,
                    // counts as still hovering.
                    System.Drawing.Rectangle rect = new Rectangle(0,0,_toolTipForm.Width, _toolTipForm.Height);
                    rect = _toolTipForm.RectangleToScreen(rect);
                    rect.Inflate(20,20);
                    if(!rect.Contains(p))
                    {
                        // The tooltip closes only after it has been visible for more than 3
                        // seconds.
                        if (_toolTipForm.VisibleTotalSeconds > 3)
                        {
                            _toolTipForm.Close();
                            _toolTipForm = null;
                        }
                    }
                    else
                    {
                        // While the mouse is on or near the form, new data reloads the details for
                        // the form's own spid.
                        if (_lastUpdateTime > _lastCheckedUpdateTime)
                        {
                            List<KeyValuePair<string, string>> spidInfoItem = Plugin.GetSpidInfo(_toolTipForm.Spid);
                            _toolTipForm.UpdateInformationTree(_toolTipForm.Spid, spidInfoItem);
                            _lastCheckedUpdateTime = _lastUpdateTime;
                        }
                    }
                }
            }
            // Stored on every tick, so a hover must last two consecutive ticks.
            _lastHintedSpid = iSpid;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The tooltip form is not in components, so it is disposed separately.
            if (disposing && _toolTipForm != null)
                _toolTipForm.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer code that wires the handlers. The tooltip timer is enabled here at 400 ms,
        /// while the refresh timer is started in the constructor after _plugin is set.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timerRefresh = new System.Windows.Forms.Timer(this.components);
            this.balloonToolTip1 = new EvvaVo.DbTools.Controls.CustomTooltip.BalloonToolTip();
            this.timerForTooltip = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // timerRefresh
            // 
            this.timerRefresh.Tick += new System.EventHandler(this.timerRefresh_Tick);
            // 
            // balloonToolTip1
            // 
            this.balloonToolTip1.BackColor = System.Drawing.SystemColors.Info;
            this.balloonToolTip1.ForeColor = System.Drawing.SystemColors.InfoText;
            this.balloonToolTip1.Title = "";
            // 
            // timerForTooltip
            // 
            this.timerForTooltip.Enabled = true;
            this.timerForTooltip.Interval = 400;
            this.timerForTooltip.Tick += new System.EventHandler(this.timerForTooltip_Tick);
            // 
            // OnlineStatControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.balloonToolTip1.SetBalloonText(this, null);
            this.Name = "OnlineStatControl";
            this.Size = new System.Drawing.Size(758, 274);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.OnlineStatControl_Paint);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnlineStatControl_MouseMove);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnlineStatControl_MouseDown);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnlineStatControl_MouseUp);
            this.ResumeLayout(false);

        }
	}
}
