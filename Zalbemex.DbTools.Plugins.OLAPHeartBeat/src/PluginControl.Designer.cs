namespace Zalbemex.DbTools.Plugins.OLAPHeartBeat
{
	partial class PluginControl
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PluginControl));
			this.timerGetOnlineStatistics = new System.Windows.Forms.Timer(this.components);
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.btnHeartBeat = new System.Windows.Forms.ToolStripButton();
			this.btnStop = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.btnAll = new System.Windows.Forms.ToolStripButton();
			this.btnProcesses = new System.Windows.Forms.ToolStripButton();
			this.btnCPU = new System.Windows.Forms.ToolStripButton();
			this.btnPhysicalRW = new System.Windows.Forms.ToolStripButton();
			this.btnMemoryUsage = new System.Windows.Forms.ToolStripButton();
			this.btnCacheHits = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
			this.btnGroupByDropDown = new System.Windows.Forms.ToolStripDropDownButton();
			this.btnGroupByNone = new System.Windows.Forms.ToolStripMenuItem();
			this.btnGroupBySPID = new System.Windows.Forms.ToolStripMenuItem();
			this.btnGroupByAppName = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.menuItems = new System.Windows.Forms.ToolStripDropDownButton();
			this.secToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.secToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.secToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
			this.minToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.menuIntervals = new System.Windows.Forms.ToolStripMenuItem();
			this.btnOptions = new System.Windows.Forms.ToolStripButton();
			this.btnRefreshNow = new System.Windows.Forms.ToolStripButton();
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.roundedContainerCtrl1 = new EvvaVo.DbTools.Controls.RoundedContainerCtrl();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.toolStrip1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.SuspendLayout();
			// 
			// timerGetOnlineStatistics
			// 
			this.timerGetOnlineStatistics.Enabled = true;
			this.timerGetOnlineStatistics.Interval = 2000;
			this.timerGetOnlineStatistics.Tick += new System.EventHandler(this.timerGetOnlineStatistics_Tick);
			// 
			// toolStrip1
			// 
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.btnHeartBeat,
			this.btnStop,
			this.toolStripSeparator1,
			this.btnAll,
			this.btnProcesses,
			this.btnCPU,
			this.btnPhysicalRW,
			this.btnMemoryUsage,
			this.btnCacheHits,
			this.toolStripSeparator2,
			this.toolStripLabel1,
			this.btnGroupByDropDown,
			this.toolStripSeparator3,
			this.menuItems,
			this.btnOptions,
			this.btnRefreshNow});
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.toolStrip1.Size = new System.Drawing.Size(1187, 25);
			this.toolStrip1.TabIndex = 2;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// btnHeartBeat
			// 
			this.btnHeartBeat.Image = global::Zalbemex.DbTools.Plugins.OLAPHeartBeat.Properties.ResourcesHeartBeat.Run;
			this.btnHeartBeat.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnHeartBeat.Name = "btnHeartBeat";
			this.btnHeartBeat.Size = new System.Drawing.Size(63, 22);
			this.btnHeartBeat.Text = "Restart";
			this.btnHeartBeat.Click += new System.EventHandler(this.btnHeartBeat_Click);
			// 
			// btnStop
			// 
			this.btnStop.Image = global::Zalbemex.DbTools.Plugins.OLAPHeartBeat.Properties.ResourcesHeartBeat.Stop;
			this.btnStop.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnStop.Name = "btnStop";
			this.btnStop.Size = new System.Drawing.Size(51, 22);
			this.btnStop.Text = "Stop";
			this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
			// 
			// btnAll
			// 
			this.btnAll.Checked = true;
			this.btnAll.CheckState = System.Windows.Forms.CheckState.Checked;
			this.btnAll.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.btnAll.Image = ((System.Drawing.Image)(resources.GetObject("btnAll.Image")));
			this.btnAll.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnAll.Name = "btnAll";
			this.btnAll.Size = new System.Drawing.Size(25, 22);
			this.btnAll.Text = "All";
			this.btnAll.CheckedChanged += new System.EventHandler(this.btnAll_CheckedChanged);
			this.btnAll.Click += new System.EventHandler(this.btnAll_Click);
			// 
			// btnProcesses
			// 
			this.btnProcesses.Checked = true;
			this.btnProcesses.CheckOnClick = true;
			this.btnProcesses.CheckState = System.Windows.Forms.CheckState.Checked;
			this.btnProcesses.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.btnProcesses.Image = ((System.Drawing.Image)(resources.GetObject("btnProcesses.Image")));
			this.btnProcesses.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnProcesses.Name = "btnProcesses";
			this.btnProcesses.Size = new System.Drawing.Size(55, 22);
			this.btnProcesses.Text = "Sessions";
			this.btnProcesses.CheckedChanged += new System.EventHandler(this.btnProcesses_CheckedChanged);
			this.btnProcesses.Click += new System.EventHandler(this.btnProcesses_Click);
			// 
			// btnCPU
			// 
			this.btnCPU.Checked = true;
			this.btnCPU.CheckOnClick = true;
			this.btnCPU.CheckState = System.Windows.Forms.CheckState.Checked;
			this.btnCPU.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.btnCPU.Image = ((System.Drawing.Image)(resources.GetObject("btnCPU.Image")));
			this.btnCPU.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnCPU.Name = "btnCPU";
			this.btnCPU.Size = new System.Drawing.Size(77, 22);
			this.btnCPU.Text = "CPU Activity";
			this.btnCPU.CheckedChanged += new System.EventHandler(this.chartButton_CheckedChanged);
			// 
			// btnPhysicalRW
			// 
			this.btnPhysicalRW.Checked = true;
			this.btnPhysicalRW.CheckOnClick = true;
			this.btnPhysicalRW.CheckState = System.Windows.Forms.CheckState.Checked;
			this.btnPhysicalRW.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.btnPhysicalRW.Image = ((System.Drawing.Image)(resources.GetObject("btnPhysicalRW.Image")));
			this.btnPhysicalRW.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnPhysicalRW.Name = "btnPhysicalRW";
			this.btnPhysicalRW.Size = new System.Drawing.Size(80, 22);
			this.btnPhysicalRW.Text = "Physical R/W";
			this.btnPhysicalRW.Click += new System.EventHandler(this.chartButton_CheckedChanged);
			// 
			// btnMemoryUsage
			// 
			this.btnMemoryUsage.Checked = true;
			this.btnMemoryUsage.CheckOnClick = true;
			this.btnMemoryUsage.CheckState = System.Windows.Forms.CheckState.Checked;
			this.btnMemoryUsage.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.btnMemoryUsage.Image = ((System.Drawing.Image)(resources.GetObject("btnMemoryUsage.Image")));
			this.btnMemoryUsage.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnMemoryUsage.Name = "btnMemoryUsage";
			this.btnMemoryUsage.Size = new System.Drawing.Size(91, 22);
			this.btnMemoryUsage.Text = "Memory Usage";
			this.btnMemoryUsage.Click += new System.EventHandler(this.chartButton_CheckedChanged);
			// 
			// btnCacheHits
			// 
			this.btnCacheHits.Checked = true;
			this.btnCacheHits.CheckOnClick = true;
			this.btnCacheHits.CheckState = System.Windows.Forms.CheckState.Checked;
			this.btnCacheHits.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.btnCacheHits.Image = ((System.Drawing.Image)(resources.GetObject("btnCacheHits.Image")));
			this.btnCacheHits.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnCacheHits.Name = "btnCacheHits";
			this.btnCacheHits.Size = new System.Drawing.Size(108, 22);
			this.btnCacheHits.Text = "Cache Hits/Misses";
			this.btnCacheHits.Click += new System.EventHandler(this.chartButton_CheckedChanged);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
			// 
			// toolStripLabel1
			// 
			this.toolStripLabel1.Name = "toolStripLabel1";
			this.toolStripLabel1.Size = new System.Drawing.Size(59, 22);
			this.toolStripLabel1.Text = "Group By:";
			// 
			// btnGroupByDropDown
			// 
			this.btnGroupByDropDown.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.btnGroupByDropDown.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.btnGroupByNone,
			this.btnGroupBySPID,
			this.btnGroupByAppName});
			this.btnGroupByDropDown.Image = ((System.Drawing.Image)(resources.GetObject("btnGroupByDropDown.Image")));
			this.btnGroupByDropDown.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnGroupByDropDown.Name = "btnGroupByDropDown";
			this.btnGroupByDropDown.Size = new System.Drawing.Size(49, 22);
			this.btnGroupByDropDown.Text = "None";
			// 
			// btnGroupByNone
			// 
			this.btnGroupByNone.Checked = true;
			this.btnGroupByNone.CheckState = System.Windows.Forms.CheckState.Checked;
			this.btnGroupByNone.Name = "btnGroupByNone";
			this.btnGroupByNone.Size = new System.Drawing.Size(170, 22);
			this.btnGroupByNone.Text = "None";
			this.btnGroupByNone.Click += new System.EventHandler(this.btnGroupByNone_Click);
			// 
			// btnGroupBySPID
			// 
			this.btnGroupBySPID.Name = "btnGroupBySPID";
			this.btnGroupBySPID.Size = new System.Drawing.Size(170, 22);
			this.btnGroupBySPID.Text = "Session SPID";
			this.btnGroupBySPID.Click += new System.EventHandler(this.btnGroupBySPID_Click);
			// 
			// btnGroupByAppName
			// 
			this.btnGroupByAppName.Name = "btnGroupByAppName";
			this.btnGroupByAppName.Size = new System.Drawing.Size(170, 22);
			this.btnGroupByAppName.Text = "Application Name";
			this.btnGroupByAppName.Click += new System.EventHandler(this.btnGroupByAppName_Click);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
			// 
			// menuItems
			// 
			this.menuItems.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.menuItems.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.secToolStripMenuItem,
			this.secToolStripMenuItem1,
			this.secToolStripMenuItem2,
			this.minToolStripMenuItem,
			this.menuIntervals});
			this.menuItems.Image = ((System.Drawing.Image)(resources.GetObject("menuItems.Image")));
			this.menuItems.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.menuItems.Name = "menuItems";
			this.menuItems.Size = new System.Drawing.Size(46, 22);
			this.menuItems.Text = "2 sec";
			this.menuItems.Visible = false;
			// 
			// secToolStripMenuItem
			// 
			this.secToolStripMenuItem.Checked = true;
			this.secToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
			this.secToolStripMenuItem.Name = "secToolStripMenuItem";
			this.secToolStripMenuItem.Size = new System.Drawing.Size(106, 22);
			this.secToolStripMenuItem.Tag = "2";
			this.secToolStripMenuItem.Text = "2 sec";
			this.secToolStripMenuItem.Click += new System.EventHandler(this.intervalMenuItem_Click);
			// 
			// secToolStripMenuItem1
			// 
			this.secToolStripMenuItem1.Name = "secToolStripMenuItem1";
			this.secToolStripMenuItem1.Size = new System.Drawing.Size(106, 22);
			this.secToolStripMenuItem1.Tag = "5";
			this.secToolStripMenuItem1.Text = "5 sec";
			this.secToolStripMenuItem1.Click += new System.EventHandler(this.intervalMenuItem_Click);
			// 
			// secToolStripMenuItem2
			// 
			this.secToolStripMenuItem2.Name = "secToolStripMenuItem2";
			this.secToolStripMenuItem2.Size = new System.Drawing.Size(106, 22);
			this.secToolStripMenuItem2.Tag = "10";
			this.secToolStripMenuItem2.Text = "10 sec";
			this.secToolStripMenuItem2.Click += new System.EventHandler(this.intervalMenuItem_Click);
			// 
			// minToolStripMenuItem
			// 
			this.minToolStripMenuItem.Name = "minToolStripMenuItem";
			this.minToolStripMenuItem.Size = new System.Drawing.Size(106, 22);
			this.minToolStripMenuItem.Tag = "20";
			this.minToolStripMenuItem.Text = "20 sec";
			this.minToolStripMenuItem.Click += new System.EventHandler(this.intervalMenuItem_Click);
			// 
			// menuIntervals
			// 
			this.menuIntervals.Name = "menuIntervals";
			this.menuIntervals.Size = new System.Drawing.Size(106, 22);
			this.menuIntervals.Tag = "30";
			this.menuIntervals.Text = "30 sec";
			this.menuIntervals.Click += new System.EventHandler(this.intervalMenuItem_Click);
			// 
			// btnOptions
			// 
			this.btnOptions.Image = global::Zalbemex.DbTools.Plugins.OLAPHeartBeat.Properties.ResourcesHeartBeat.hammer2;
			this.btnOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnOptions.Name = "btnOptions";
			this.btnOptions.Size = new System.Drawing.Size(69, 22);
			this.btnOptions.Text = "Options";
			this.btnOptions.Click += new System.EventHandler(this.btnOptions_Click);
			// 
			// btnRefreshNow
			// 
			this.btnRefreshNow.Image = global::Zalbemex.DbTools.Plugins.OLAPHeartBeat.Properties.ResourcesHeartBeat.Refresh;
			this.btnRefreshNow.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnRefreshNow.Name = "btnRefreshNow";
			this.btnRefreshNow.Size = new System.Drawing.Size(66, 22);
			this.btnRefreshNow.Text = "Refresh";
			this.btnRefreshNow.Visible = false;
			this.btnRefreshNow.Click += new System.EventHandler(this.btnRefreshNow_Click);
			// 
			// splitContainer1
			// 
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.Location = new System.Drawing.Point(0, 25);
			this.splitContainer1.Name = "splitContainer1";
			this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(this.roundedContainerCtrl1);
			this.splitContainer1.Size = new System.Drawing.Size(1187, 440);
			this.splitContainer1.SplitterDistance = 284;
			this.splitContainer1.TabIndex = 3;
			// 
			// roundedContainerCtrl1
			// 
			this.roundedContainerCtrl1.BackColor = System.Drawing.Color.Azure;
			this.roundedContainerCtrl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.roundedContainerCtrl1.Location = new System.Drawing.Point(0, 0);
			this.roundedContainerCtrl1.Name = "roundedContainerCtrl1";
			this.roundedContainerCtrl1.Padding = new System.Windows.Forms.Padding(10, 20, 14, 14);
			this.roundedContainerCtrl1.RoundedRegionBackColor = System.Drawing.Color.Gainsboro;
			this.roundedContainerCtrl1.RoundedRegionBackColorGradientEnd = System.Drawing.Color.White;
			this.roundedContainerCtrl1.RoundedRegionBorderColor = System.Drawing.Color.DarkSlateGray;
			this.roundedContainerCtrl1.Size = new System.Drawing.Size(1187, 152);
			this.roundedContainerCtrl1.TabIndex = 0;
			this.roundedContainerCtrl1.Resize += new System.EventHandler(this.roundedContainerCtrl1_Resize);
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Magenta;
			this.imageList1.Images.SetKeyName(0, "Collapse_small.bmp");
			this.imageList1.Images.SetKeyName(1, "Expand_small.bmp");
			this.imageList1.Images.SetKeyName(2, "CloseMark.bmp");
			// 
			// PluginControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.splitContainer1);
			this.Controls.Add(this.toolStrip1);
			this.Name = "PluginControl";
			this.Size = new System.Drawing.Size(1187, 465);
			this.Load += new System.EventHandler(this.PluginControl_Load);
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.Timer timerGetOnlineStatistics;
		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripButton btnHeartBeat;
		private System.Windows.Forms.ToolStripButton btnStop;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripButton btnProcesses;
		private System.Windows.Forms.ToolStripButton btnCPU;
		private System.Windows.Forms.ToolStripButton btnMemoryUsage;
		private System.Windows.Forms.ToolStripButton btnPhysicalRW;
		private System.Windows.Forms.ToolStripButton btnCacheHits;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripDropDownButton menuItems;
		private System.Windows.Forms.ToolStripMenuItem secToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem secToolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem secToolStripMenuItem2;
		private System.Windows.Forms.ToolStripMenuItem minToolStripMenuItem;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.ToolStripMenuItem menuIntervals;
		private System.Windows.Forms.ToolStripButton btnAll;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.ImageList imageList1;
		private EvvaVo.DbTools.Controls.RoundedContainerCtrl roundedContainerCtrl1;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		private System.Windows.Forms.ToolStripButton btnRefreshNow;
		private System.Windows.Forms.ToolStripButton btnOptions;
		private System.Windows.Forms.ToolStripLabel toolStripLabel1;
		private System.Windows.Forms.ToolStripDropDownButton btnGroupByDropDown;
		private System.Windows.Forms.ToolStripMenuItem btnGroupByNone;
		private System.Windows.Forms.ToolStripMenuItem btnGroupBySPID;
		private System.Windows.Forms.ToolStripMenuItem btnGroupByAppName;
	}
}
