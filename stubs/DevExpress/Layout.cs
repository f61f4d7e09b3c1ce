// Stand-in for the DevExpress WinForms layout control (DevExpress.XtraLayout): only the members
// NetworkManager uses. The items place their controls at the items' locations inside the control.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;

namespace DevExpress.XtraLayout
{
    public class BaseLayoutItem : Component, ISupportInitialize
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public string CustomizationFormText { get; set; }
        public Point Location { get; set; }
        public Size Size { get; set; }
        public Size TextSize { get; set; }
        public bool TextVisible { get; set; } = true;
        public bool AllowHotTrack { get; set; }
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class LayoutControlItem : BaseLayoutItem
    {
        public Control Control { get; set; }
        public int TextToControlDistance { get; set; }
    }

    public class EmptySpaceItem : BaseLayoutItem
    {
    }

    public class LayoutControlGroup : BaseLayoutItem
    {
        public OwnedCollection<BaseLayoutItem> Items { get; } = new OwnedCollection<BaseLayoutItem>();
        public DefaultBoolean EnableIndentsWithoutBorders { get; set; }
        public bool GroupBordersVisible { get; set; } = true;
    }

    public class CustomizationFormOptions
    {
        public Rectangle DesignTimeCustomizationFormPositionAndSize { get; set; }
    }

    public class LayoutControl : Panel, ISupportInitialize
    {
        private const int Padding = 12;

        public LayoutControlGroup Root { get; set; }
        public CustomizationFormOptions OptionsCustomizationForm { get; } = new CustomizationFormOptions();

        public void BeginInit() { }

        public void EndInit() { PerformLayout(); }

        protected override void OnLayout(LayoutEventArgs _e)
        {
            base.OnLayout(_e);
            if (Root == null) return;
            // Only the direct items of Root get their controls placed here, with a fixed 12-pixel
            // inset and no caption drawn; DevExpress also lays out nested groups and draws each
            // item's Text beside its control.
            foreach (BaseLayoutItem kItem in Root.Items)
            {
                LayoutControlItem kControlItem = kItem as LayoutControlItem;
                if (kControlItem?.Control == null) continue;
                kControlItem.Control.Bounds = new Rectangle(Root.Location.X + kItem.Location.X + Padding, Root.Location.Y + kItem.Location.Y + Padding, kItem.Size.Width - 4, kItem.Size.Height - 2);
            }
        }
    }
}
