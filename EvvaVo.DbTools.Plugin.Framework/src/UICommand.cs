using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace EvvaVo.DbTools.Plugin.Framework
{
    /// <summary>
    /// A UI command consists of the name it appears under in the IDEs menu, the name it appears under on the toolbar, the image
    /// that should appear on the toolbar, and a tooltip text that should appear for the toolbar as well.
    /// </summary>
    public class UICommand
    {
        #region Declarations
        /// <summary>
        /// One instance shared by all commands, because separate Random objects created in quick
        /// succession can share a time-based seed and give the same IDs.
        /// </summary>
        private static readonly Random _random = new Random();
        private Image _image;
        private IPlugin _plugin;
        #endregion

        ///<summary>Fires after an IDE command has been executed.</summary>
        public event EventHandler Execute;
        

        #region Initialization Code

        /// <summary>
        /// Constructs the UICommand object.
        /// </summary>
        /// <param name="menuPath">The menu path.</param>
        /// <param name="toolbarText">The toolbar text.</param>
        /// <param name="image">The image.</param>
        public UICommand(string menuPath, string toolbarText, Image image)
        {
            _menuPath = menuPath;
            _toolbarText = toolbarText;
            _image = image;
            // Random is not thread-safe, so commands built on different threads take turns drawing
            // from the shared instance.
            lock (_random)
            {
                // Next(16384) returns 0 to 16383, so IDs run from "CMD0" to "CMD16383".
                _id = "CMD" + _random.Next(16384).ToString();
            }
        }
        #endregion
        #region Routines

        /// <summary>
        /// Gets/Sets the menu path.
        /// </summary>
        /// <value>The menu path.</value>
        public string MenuPath
        {
            get { return _menuPath; }
            set { _menuPath = value; }
        }

        /// <summary>
        /// Gets/Sets the toolbar text.
        /// </summary>
        /// <value>The toolbar text.</value>
        public string ToolbarText
        {
            get { return _toolbarText; }
            set { _toolbarText = value; }
        }

        /// <summary>
        /// Replaced in the constructor; the setter lets a caller choose its own ID instead.
        /// </summary>
        private string _id = "";
        /// <summary>
        /// Gets/Sets the unique command id.
        /// </summary>
        /// <value>The command ID.</value>
        public string CommandID
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Gets/Sets the image.
        /// </summary>
        /// <value>The image.</value>
        public Image Image
        {
            get { return _image; }
            set { _image = value; }
        }

        string _menuPath = "";
        string _toolbarText = "";
        /// <summary>
        /// Callers add and remove the linked menu and toolbar items through the returned list
        /// directly.
        /// </summary>
        List<ToolStripItem> _commandActivators = new List<ToolStripItem>();

        /// <summary>
        /// The controller of visibility and enabled state of this UI Command
        /// </summary>
        public List<ToolStripItem> CommandActivators
        {
            get
            {
                return _commandActivators;
            }
        }
        bool _visible = true;

        /// <summary>
        /// Visibility
        /// </summary>
        public bool Visible
        {
            get
            {
                return _visible;
            }
            set
            {
                // The value is stored first so the getter matches what the items receive. Items
                // added to CommandActivators later do not pick up this value on their own. With an
                // empty list only the stored flag changes.
                _visible = value;
                for (int cnt = 0; cnt < CommandActivators.Count; cnt++)
                {
                    CommandActivators[cnt].Visible = _visible;
                }
            }
        }
        bool _enabled = true;

        /// <summary>
        /// Enabled/Disabled state
        /// </summary>
        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                // Same rule as Visible: stored first, then pushed only to items already in the
                // list.
                _enabled = value;
                for (int cnt = 0; cnt < CommandActivators.Count; cnt++)
                {
                    CommandActivators[cnt].Enabled = _enabled;
                }
            }
        }

        string _tooltip = "";

        /// <summary>
        /// Tooltip Text
        /// </summary>
        public string TooltipText
        {
            get
            {
                return _tooltip;
            }
            set
            {
                _tooltip = value;
            }
        }


        /// <summary>
        /// Invoke execute event
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">the arguements</param>
        public void InvokeExecute(object sender, EventArgs e)
        {
            // Execute is null when nothing has subscribed, and calling it then would throw. The
            // sender and arguments are passed on unchanged.
            if (Execute != null)
                Execute(sender, e);
        }

        bool _inheritToolStripStyles = true;

        /// <summary>
        /// Get/Sets if the tooolstrip item should inherit styles like foregrond color, font, etc from the Toolbar
        /// </summary>
        public bool InheritToolStripStyles
        {
            get
            {
                return _inheritToolStripStyles;
            }
            set
            {
                _inheritToolStripStyles = value;
            }
        }

        UICommandType _commandType = UICommandType.Dynamic;

        /// <summary>
        /// Gets/Sets the type of ui command this is
        /// </summary>
        public UICommandType CommandType
        {
            get
            {
                return _commandType;
            }
            set
            {
                _commandType = value;
            }
        }

        #endregion

        /// <summary>
        /// Gets/Sets the plugin that this UICommand is associated with.
        /// </summary>
        public IPlugin Plugin
        {
            get
            {
                return _plugin; 
            }
            set
            {
                _plugin = value;
            }
        }
    }
}
