/*
 * Unit tests for UICommand. One checks that setting Enabled and Visible on a command passes to
 * every linked menu item and toolbar button. Another checks that Execute hands subscribers the
 * caller's own sender and arguments. A third checks that each new command gets an ID made of "CMD"
 * followed by digits.
 */
using System;
using System.Windows.Forms;
using EvvaVo.DbTools.Plugin.Framework;
using Xunit;

namespace Tests
{
    public class UICommandTests
    {
        [Fact]
        public void VisibleAndEnabledReachTheLinkedItems()
        {
            UICommand command = new UICommand("Tools\\Refresh", "Refresh", null);
            ToolStripMenuItem menuItem = new ToolStripMenuItem();
            ToolStripButton button = new ToolStripButton();
            command.CommandActivators.Add(menuItem);
            command.CommandActivators.Add(button);

            command.Enabled = false;
            // Available, not Visible, is asserted below because an item's Visible also depends on
            // its parent being shown, and these items have none.
            command.Visible = false;

            Assert.False(menuItem.Enabled);
            Assert.False(button.Enabled);
            Assert.False(menuItem.Available);
            Assert.False(button.Available);
        }

        [Fact]
        public void ExecuteReachesSubscribersWithTheCallersArguments()
        {
            UICommand command = new UICommand("Tools\\Refresh", "Refresh", null);
            // Invoking with no subscriber attached must not throw.
            command.InvokeExecute(this, EventArgs.Empty);

            object seenSender = null;
            EventArgs seenArgs = null;
            command.Execute += delegate(object sender, EventArgs e) { seenSender = sender; seenArgs = e; };
            EventArgs args = new EventArgs();
            // The args object is a fresh instance, so Assert.Same can tell it apart from
            // EventArgs.Empty.
            command.InvokeExecute(this, args);

            Assert.Same(this, seenSender);
            Assert.Same(args, seenArgs);
        }

        [Fact]
        public void EachCommandGetsAnId()
        {
            Assert.Matches("^CMD[0-9]+$", new UICommand("A", "A", null).CommandID);
        }
    }
}
