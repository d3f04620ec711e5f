/*
 * Base panel for showing plugin information: it keeps the plugin given to its constructor, exposes
 * it read-only through Plugin, and offers RefreshData as an empty virtual hook that derived panels
 * override to reload what they show.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using EvvaVo.DbTools.Plugin.Framework ;

namespace EvvaVo.DbTools.Controls 
{
  /// <summary>	Control informational panel. </summary>
  public class PluginInformationalPanelBaseCtrl : UserControl 
  {
    private IPlugin _plugin = null ;
    private IContainer components = null ;

    public PluginInformationalPanelBaseCtrl()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Chains to the parameterless constructor so the layout is built before the plugin is stored;
    /// a panel made with the parameterless constructor alone has a null Plugin.
    /// </summary>
    public PluginInformationalPanelBaseCtrl( IPlugin plugin ) : this()
    {
      _plugin = plugin ;
    }

		/// <summary>	Refresh data. </summary>
    public virtual void RefreshData()
    {
    }

		/// <summary>	Gets the plugin. </summary>
		/// <value>	The plugin. </value>
    public IPlugin Plugin
    {
      get
      {
        return _plugin ;
      }
    }

    protected override void Dispose( bool disposing )
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.SuspendLayout();
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Name = "PluginInformationalPanelBaseCtrl";
      this.Size = new Size(515, 150);
      this.ResumeLayout(false);
    }
  }
}
