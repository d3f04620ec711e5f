/*
 * Builds a settings dialog by reflection over the settings class's own public instance properties,
 * giving each property with a published name one editor: a check box for a bool, otherwise a
 * number box beside a label. Each editor is recorded against its property, so Save, run when OK is
 * clicked, writes the values back to the shared default settings instance and persists them. Rows
 * stack 28 pixels apart and the dialog's height follows the row count.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Zalbemex.DbTools.Common;
using Zalbemex.DbTools.Plugins.OLAPHeartBeat.AppSettings;

namespace Zalbemex.DbTools.Plugins.OLAPHeartBeat.Forms
{
    /// <summary>
    /// Edits the HeartBeat settings, each under its published name; OK saves them.
    /// </summary>
    public class OptionsForm : Form
    {
        /// <summary>
        /// Property to editor; Save walks this map to read the values back.
        /// </summary>
        private Dictionary<PropertyInfo, Control> _editors = new Dictionary<PropertyInfo, Control>();

        public OptionsForm()
        {
            Text = "Options";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            int top = 10;
            // DeclaredOnly leaves out the public properties inherited from the settings base
            // class.
            foreach (PropertyInfo property in typeof(HeartBeatSettings).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                PublishedNameAttribute[] names = (PublishedNameAttribute[])property.GetCustomAttributes(typeof(PublishedNameAttribute), false);
                // A property without a published name gets no editor and is never written by this
                // form.
                if (names.Length == 0)
                    continue;
                // Each editor starts from the current value of the shared settings instance.
                object value = property.GetValue(HeartBeatSettings.Default, null);
                Control editor;
                if (property.PropertyType == typeof(bool))
                    editor = new CheckBox { Checked = (bool)value, Text = names[0].Name, Width = 250 };
                else
                {
                    // The 3-pixel offset lines the label text up with the number box on the same
                    // row.
                    Controls.Add(new Label { Text = names[0].Name, Left = 10, Top = top + 3, Width = 160 });
                    // the refresh interval is in seconds; below 1 the timer throws
                    editor = new NumericUpDown { Minimum = property.Name == "RefreshOnlineGraphics" ? 1 : 0, Maximum = 100000, Value = (int)value, Left = 170, Width = 90 };
                }
                // A check box carries its own caption, so it starts at the left margin instead of
                // beside a label.
                if (editor is CheckBox)
                    editor.Left = 10;
                editor.Top = top;
                editor.Name = property.Name;
                Controls.Add(editor);
                _editors.Add(property, editor);
                // Example: three shown settings sit at 10, 38 and 66, leaving top at 94; the
                // buttons go at 104 and the client height is 144.
                top += 28;
            }
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 100, Top = top + 10 };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 185, Top = top + 10 };
            // The handler runs before the DialogResult closes the form, so values are saved by the
            // time ShowDialog returns OK; Cancel saves nothing.
            ok.Click += delegate { Save(); };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(280, top + 50);
        }

        private void Save()
        {
            foreach (KeyValuePair<PropertyInfo, Control> editor in _editors)
            {
                // NumericUpDown.Value is decimal, so it is cast back to the int the editor was
                // filled from.
                object value = editor.Value is CheckBox ? (object)((CheckBox)editor.Value).Checked : (int)((NumericUpDown)editor.Value).Value;
                editor.Key.SetValue(HeartBeatSettings.Default, value, null);
            }
            HeartBeatSettings.Default.Save();
        }
    }
}
