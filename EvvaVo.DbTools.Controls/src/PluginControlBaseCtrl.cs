/*
 * A DevExpress form that hosts one plugin's user interface and keeps its title in step with the
 * plugin's connection. The plugin constructor stores the plugin, subscribes to its Connected event
 * and sets Text from Caption. Each Connected raise notifies CaptionUpdateRequired listeners and
 * then rebuilds Text. Ribbon, RefreshData, RefreshSmiles, Close and Connection's setter do nothing
 * here, leaving subclasses to give them behaviour.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using EvvaVo.DbTools.Plugin.Framework;
using Zalbemex.DbTools.Common;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraEditors;

namespace EvvaVo.DbTools.Controls
{
    public partial class PluginControlBaseCtrl : XtraForm
    {
        #region Member Variables

        private IPlugin _plugin;

        #endregion

        #region Events

        public event EventHandler CaptionUpdateRequired;
        public event EventHandler PluginStateChanged;

        #endregion

        #region Constructors

        public PluginControlBaseCtrl()
        {
            InitializeComponent();
        }

        public PluginControlBaseCtrl(IPlugin plugin)
        {
            InitializeComponent();

            // The plugin must be stored before subscribing and before Caption is read, because
            // both dereference _plugin.
            _plugin = plugin;
            InitializePlugin();
            Text = Caption;
        }

        #endregion

        #region Public Methods

        public virtual RibbonControl Ribbon
        {
            get { return null; }
        }

        #region RefreshData

        public virtual void RefreshData()
        {
        }

        #endregion

        #region RefreshSmiles

        public virtual void RefreshSmiles()
        {
        }

        #endregion

        #endregion
        #region On event

        public void OnPluginStateChanged()
        {
            if (PluginStateChanged != null)
                PluginStateChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Listeners are told first and Text is rebuilt after, so a handler that reads Text still
        /// sees the previous caption.
        /// </summary>
        private void OnConnected(object sender, EventArgs e)
        {
            //	notify owner about caption change
            if (CaptionUpdateRequired != null)
                CaptionUpdateRequired(this, EventArgs.Empty);

            Text = Caption;
        }

        #endregion

        #region Properties

        [Browsable(false)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public virtual RecentConnection Connection
        {
            // Returns null without a plugin; the setter discards its value, so the connection only
            // ever comes from the plugin.
            get
            {
                if (_plugin != null)
                    return _plugin.Connection;
                return null;
            }
            set
            {
            }
        }

        public virtual String Caption
        {
            get
            {
                // Reads the plugin without a null check, so Caption needs the plugin constructor.
                // A plugin named Query with no connection gives "Query - (Not connected)".
                string s = _plugin.DisplayName;

                if (Connection != null)
                    s = s + " - " + Connection.ToString();
                else
                    s = s + " - (Not connected)";

                return s;
            }
        }

        public IPlugin Plugin
        {
            get
            {
                return _plugin;
            }
        }

        #endregion
        #region Private Methods

        private void InitializePlugin()
        {
            _plugin.Connected += new EventHandler(OnConnected);
        }

        #endregion
        #region Internal

        public virtual void Close()
        {
        }

        #endregion
        #region Dispose

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                if (components != null)
                    components.Dispose();
            // A new delegate for the same method and instance compares equal to the one added, so
            // this removes the subscription and the plugin no longer refers to the disposed form.
            if (disposing && _plugin != null)
                _plugin.Connected -= new EventHandler(OnConnected);
            base.Dispose(disposing);
        }

        #endregion
    }
}
