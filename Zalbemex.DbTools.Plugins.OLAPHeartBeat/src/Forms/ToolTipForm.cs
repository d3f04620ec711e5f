using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Zalbemex.DbTools.Plugins.OLAPHeartBeat.Forms
{
    /// <summary>
    /// A session's details near the mouse: its Session., Connection. and Locks. items, each
    /// group a branch of the tree.
    /// </summary>
    public class ToolTipForm : Form
    {
        private TreeView _tree = new TreeView();
        private int _spid;
        private DateTime _shownAt = DateTime.Now;

        public ToolTipForm(EvvaVo.DbTools.Plugin.Framework.PluginBase plugin)
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            TopMost = true;
            Size = new Size(360, 300);
            _tree.Dock = DockStyle.Fill;
            _tree.BackColor = SystemColors.Info;
            Controls.Add(_tree);
        }

        public int Spid
        {
            get { return _spid; }
        }

        /// <summary>
        /// Seconds since the form was shown.
        /// </summary>
        public double VisibleTotalSeconds
        {
            get { return DateTime.Now.Subtract(_shownAt).TotalSeconds; }
        }

        public TreeView Tree
        {
            get { return _tree; }
        }

        protected override void OnShown(EventArgs e)
        {
            _shownAt = DateTime.Now;
            base.OnShown(e);
        }

        /// <summary>
        /// Lists the items ("Group.Name", value) under their group, such as Session or Locks.
        /// </summary>
        public void UpdateInformationTree(int spid, List<KeyValuePair<string, string>> items)
        {
            _spid = spid;
            _tree.BeginUpdate();
            _tree.Nodes.Clear();
            foreach (KeyValuePair<string, string> item in items)
            {
                int dot = item.Key.IndexOf('.');
                string group = dot < 0 ? string.Empty : item.Key.Substring(0, dot);
                TreeNode branch = _tree.Nodes[group] ?? _tree.Nodes.Add(group, group);
                branch.Nodes.Add(item.Key.Substring(dot + 1) + ": " + item.Value);
            }
            _tree.ExpandAll();
            _tree.EndUpdate();
        }

        /// <summary>
        /// Places the form beside the screen point, inside the screen.
        /// </summary>
        public void PlaceNearScreenPoint(Point point)
        {
            Rectangle screen = Screen.FromPoint(point).WorkingArea;
            Location = new Point(Math.Max(screen.Left, Math.Min(point.X + 16, screen.Right - Width)),
                Math.Max(screen.Top, Math.Min(point.Y + 16, screen.Bottom - Height)));
        }
    }
}
