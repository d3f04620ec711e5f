/*
 * Pairs a drop-down list of objects with a property grid that edits whichever one is chosen.
 * Objects enter the list through AddObject, AddObjectToComboBox or the SelectedObject setter.
 * Picking an entry in the list pushes it into the grid, and each change of the grid's selection is
 * raised again as SelectedObjectChanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.ComponentModel.Design;
using System.Windows.Forms;

using EvvaVo.DbTools.Plugin.Framework ;

using PropertyGridClass = System.Windows.Forms.PropertyGrid;

namespace EvvaVo.DbTools.Controls.PropertyGrid {
  public class PropertyGridCtrl : UserControl {
    private IContainer components = null;
    private ComboBox comboBox1;
    public PropertyGridClass propertyGrid1;

    public PropertyGridCtrl()
    {
     InitializeComponent();
    }

    #region Event Handler
    public event EventHandler SelectedObjectChanged;

    #endregion

    /// <summary>
    /// Shows the object in the grid but leaves the list's selected index as it was, so the list may
    /// still display the previous entry.
    /// </summary>
    public void AddObject(object obj)
    {
      comboBox1.Items.Add(obj);
      propertyGrid1.SelectedObject = obj;
    }

    public void AddObjectToComboBox(object obj)
    {
      comboBox1.Items.Add(obj);
    }

    public void Clear()
    {
      comboBox1.Items.Clear();
      propertyGrid1.SelectedObject = null;
    }

    private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
    {
      propertyGrid1.SelectedObject = comboBox1.SelectedItem;
    }

    #region Public Properties
    /// <summary>
    /// Hidden keeps the designer from writing this value into generated layout code.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public object SelectedObject
    {
      set
      {
        if (value == null)
        {
          propertyGrid1.SelectedObject = null ;
          comboBox1.SelectedIndex = -1 ;
        }
        else
        {
          bool found = false ;

          for (int i = 0 ; i < comboBox1.Items.Count ; i++)
          {
            // Matches by reference, so an equal but distinct object is added as a new entry rather
            // than selected.
            if (comboBox1.Items[i] == value)
            {
              // When the index changes this raises SelectedIndexChanged, which sets the grid from
              // the selected item before the next line sets it again.
              comboBox1.SelectedIndex = i;
              propertyGrid1.SelectedObject = value;
              found = true;
              break;
            }
          }
        
          if (!found)
          {
            AddObject(value);
          }
        }
      }

      get
      {
        return propertyGrid1.SelectedObject;
      }
    }
    #endregion

    /// <summary>
    /// Fires for every grid selection change, including those made through the list, Clear or the
    /// SelectedObject setter.
    /// </summary>
    private void propertyGrid1_SelectedObjectsChanged(object sender, EventArgs e)
    {
      if (SelectedObjectChanged != null)
      {
          SelectedObjectChanged(this, EventArgs.Empty);
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.comboBox1 = new ComboBox();
      this.propertyGrid1 = new PropertyGridClass();
      this.SuspendLayout();
      // 
      // comboBox1
      // 
      this.comboBox1.Dock = DockStyle.Top;
      this.comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
      this.comboBox1.FormattingEnabled = true;
      this.comboBox1.Location = new Point(0, 0);
      this.comboBox1.Name = "comboBox1";
      this.comboBox1.Size = new Size(289, 21);
      this.comboBox1.TabIndex = 0;
      this.comboBox1.SelectedIndexChanged += new EventHandler(this.comboBox1_SelectedIndexChanged);
      // 
      // propertyGrid1
      // 
      this.propertyGrid1.Dock = DockStyle.Fill;
      this.propertyGrid1.Location = new Point(0, 21);
      this.propertyGrid1.Name = "propertyGrid1";
      this.propertyGrid1.PropertySort = PropertySort.Alphabetical;
      this.propertyGrid1.Size = new Size(289, 504);
      this.propertyGrid1.TabIndex = 1;
      this.propertyGrid1.ToolbarVisible = false;
      this.propertyGrid1.ViewForeColor = Color.FromArgb(1, 1, 1);
      this.propertyGrid1.SelectedObjectsChanged += new EventHandler(this.propertyGrid1_SelectedObjectsChanged);
      // 
      // PropertyGridCtrl
      // 
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add(this.propertyGrid1);
      this.Controls.Add(this.comboBox1);
      this.Name = "PropertyGridCtrl";
      this.Size = new Size(289, 525);
      this.ResumeLayout(false);
    }
  }
}
