namespace EvvaVo.DbTools.Controls
{
    partial class PluginControlBaseCtrl
    {
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // PluginControlBaseCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "PluginControlBaseCtrl";
            this.Size = new System.Drawing.Size(576, 527);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
