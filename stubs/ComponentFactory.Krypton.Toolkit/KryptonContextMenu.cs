// Stand-in for the Krypton Toolkit's context menu (ComponentFactory.Krypton.Toolkit), which is not served.
// The menu's items are shown through a Windows Forms ContextMenuStrip.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    public enum KryptonContextMenuPositionH { Before, After }

    public enum KryptonContextMenuPositionV { Above, Below }

    public abstract class KryptonContextMenuItemBase : Component
    {
        internal abstract void AddTo(ToolStripItemCollection target);
    }

    public class KryptonContextMenuCollection : List<KryptonContextMenuItemBase>
    {
    }

    /// <summary>A group of menu items.</summary>
    public class KryptonContextMenuItems : KryptonContextMenuItemBase
    {
        public KryptonContextMenuCollection Items { get; } = new KryptonContextMenuCollection();

        internal override void AddTo(ToolStripItemCollection target)
        {
            foreach (var item in Items)
                item.AddTo(target);
        }
    }

    public class KryptonContextMenuItem : KryptonContextMenuItemBase
    {
        public string Text { get; set; }
        public bool Enabled { get; set; } = true;
        public string ShortcutKeyDisplayString { get; set; }
        public event EventHandler Click;

        internal override void AddTo(ToolStripItemCollection target)
        {
            var menuItem = new ToolStripMenuItem(Text) { Enabled = Enabled, ShortcutKeyDisplayString = ShortcutKeyDisplayString };
            menuItem.Click += (sender, e) => Click?.Invoke(this, e);
            target.Add(menuItem);
        }
    }

    public class KryptonContextMenuSeparator : KryptonContextMenuItemBase
    {
        internal override void AddTo(ToolStripItemCollection target)
        {
            target.Add(new ToolStripSeparator());
        }
    }

    public class KryptonContextMenu : Component
    {
        ContextMenuStrip strip;

        public KryptonContextMenuCollection Items { get; } = new KryptonContextMenuCollection();

        public object Tag { get; set; }

        public event EventHandler Opened;

        /// <summary>Shows the menu at a screen point, before or after it and above or below it.</summary>
        public bool Show(Point screenPt, KryptonContextMenuPositionH horizontal, KryptonContextMenuPositionV vertical)
        {
            strip?.Dispose();
            strip = new ContextMenuStrip();
            foreach (var item in Items)
                item.AddTo(strip.Items);
            strip.Opened += (sender, e) => Opened?.Invoke(this, e);
            ToolStripDropDownDirection direction;
            if (vertical == KryptonContextMenuPositionV.Above)
                direction = horizontal == KryptonContextMenuPositionH.Before ? ToolStripDropDownDirection.AboveLeft : ToolStripDropDownDirection.AboveRight;
            else
                direction = horizontal == KryptonContextMenuPositionH.Before ? ToolStripDropDownDirection.BelowLeft : ToolStripDropDownDirection.BelowRight;
            strip.Show(screenPt, direction);
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                strip?.Dispose();
            base.Dispose(disposing);
        }
    }
}
