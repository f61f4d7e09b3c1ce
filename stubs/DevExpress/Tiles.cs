// Stand-in for the DevExpress WinForms tile control (DevExpress.XtraEditors.TileControl and its
// items): only the members NetworkManager uses, drawn on a plain System.Windows.Forms control.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraEditors
{
    public enum TileItemContentAlignment { Default, TopLeft, TopRight, MiddleLeft, MiddleCenter, BottomLeft, BottomRight }

    public enum TileItemImageScaleMode { Default, NoScale, ZoomInside, StretchVertical }

    public enum TileItemContentShowMode { Default, Always }

    public enum TileItemContentAnimationType { Default, Fade }

    public enum TileControlScrollMode { Default, ScrollButtons }

    public class TileItemEventArgs : EventArgs
    {
        public TileItemEventArgs(TileItem _kItem) { Item = _kItem; }
        public TileItem Item { get; }
    }

    public delegate void TileItemClickEventHandler(object sender, TileItemEventArgs e);

    /// <summary>A collection that tells its owner when it changes.</summary>
    public class OwnedCollection<T> : Collection<T>
    {
        internal event EventHandler Changed;

        public void AddRange(T[] _kItems) { foreach (T kItem in _kItems) Add(kItem); }

        protected override void InsertItem(int _iIndex, T _kItem) { base.InsertItem(_iIndex, _kItem); OnChanged(_kItem, true); }
        protected override void RemoveItem(int _iIndex) { T kItem = this[_iIndex]; base.RemoveItem(_iIndex); OnChanged(kItem, false); }
        protected override void SetItem(int _iIndex, T _kItem) { OnChanged(this[_iIndex], false); base.SetItem(_iIndex, _kItem); OnChanged(_kItem, true); }
        protected override void ClearItems() { T[] kOld = new T[Count]; CopyTo(kOld, 0); base.ClearItems(); foreach (T kItem in kOld) OnChanged(kItem, false); }

        internal Action<T, bool> Attach;

        private void OnChanged(T _kItem, bool _bAdded)
        {
            Attach?.Invoke(_kItem, _bAdded);
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class TileItemElement
    {
        internal event EventHandler Changed;
        private Image m_kImage;
        private string m_sText;
        private TileItemContentAlignment m_eImageAlignment, m_eTextAlignment;
        private TileItemImageScaleMode m_eImageScaleMode;

        public Image Image { get { return m_kImage; } set { m_kImage = value; OnChanged(); } }
        public string Text { get { return m_sText; } set { m_sText = value; OnChanged(); } }
        public TileItemContentAlignment ImageAlignment { get { return m_eImageAlignment; } set { m_eImageAlignment = value; OnChanged(); } }
        public TileItemContentAlignment TextAlignment { get { return m_eTextAlignment; } set { m_eTextAlignment = value; OnChanged(); } }
        public TileItemImageScaleMode ImageScaleMode { get { return m_eImageScaleMode; } set { m_eImageScaleMode = value; OnChanged(); } }
        public DefaultBoolean AnimateTransition { get; set; }

        private void OnChanged() { Changed?.Invoke(this, EventArgs.Empty); }
    }

    public class TileItemFrame
    {
        public bool AnimateBackgroundImage { get; set; }
        public bool AnimateImage { get; set; }
        public Image Image { get; set; }
        public OwnedCollection<TileItemElement> Elements { get; } = new OwnedCollection<TileItemElement>();
    }

    public class TileItemAppearances
    {
        public AppearanceObject Normal { get; } = new AppearanceObject();
        public AppearanceObject Hovered { get; } = new AppearanceObject();
        public AppearanceObject Selected { get; } = new AppearanceObject();
    }

    public class TileItem : Component
    {
        private Image m_kBackgroundImage;

        public event TileItemClickEventHandler ItemClick;
        internal event EventHandler Changed;

        public TileItem()
        {
            Elements.Attach = (kElement, bAdded) => { if (bAdded) kElement.Changed += OnChanged; else kElement.Changed -= OnChanged; };
            Elements.Changed += OnChanged;
            AppearanceItem.Normal.Changed += OnChanged;
            AppearanceItem.Hovered.Changed += OnChanged;
            AppearanceItem.Selected.Changed += OnChanged;
        }

        public TileItemAppearances AppearanceItem { get; } = new TileItemAppearances();
        public OwnedCollection<TileItemElement> Elements { get; } = new OwnedCollection<TileItemElement>();
        /// <summary>
        /// Frames are kept but never drawn or cycled in this stub, while DevExpress animates a tile
        /// through its frames.
        /// </summary>
        public OwnedCollection<TileItemFrame> Frames { get; } = new OwnedCollection<TileItemFrame>();
        public int Id { get; set; }
        public bool IsLarge { get; set; }
        public string Name { get; set; }
        public object Tag { get; set; }
        /// <summary>
        /// TextShowMode and ContentAnimation are stored but never read in this stub; DevExpress
        /// uses them to decide when the text shows and how content changes are animated.
        /// </summary>
        public TileItemContentShowMode TextShowMode { get; set; }
        public TileItemContentAnimationType ContentAnimation { get; set; }
        public TileItemContentAlignment BackgroundImageAlignment { get; set; }
        public Image BackgroundImage { get { return m_kBackgroundImage; } set { m_kBackgroundImage = value; OnChanged(this, EventArgs.Empty); } }

        internal void PerformClick() { ItemClick?.Invoke(this, new TileItemEventArgs(this)); }

        private void OnChanged(object _kSender, EventArgs _e) { Changed?.Invoke(this, EventArgs.Empty); }
    }

    public class TileGroup : Component
    {
        internal event EventHandler Changed;

        public TileGroup()
        {
            Items.Attach = (kItem, bAdded) => { if (bAdded) kItem.Changed += OnChanged; else kItem.Changed -= OnChanged; };
            Items.Changed += OnChanged;
        }

        public OwnedCollection<TileItem> Items { get; } = new OwnedCollection<TileItem>();
        public string Name { get; set; }
        public string Text { get; set; }

        /// <summary>The tile control the group was added to.</summary>
        public TileControl Control { get; internal set; }

        private void OnChanged(object _kSender, EventArgs _e) { Changed?.Invoke(this, EventArgs.Empty); }
    }

    /// <summary>
    /// Lays its groups out left to right; a group fills columns top to bottom. A large item is two
    /// cells wide. Items take their hovered look under the mouse, and a click raises the item's
    /// ItemClick.
    /// </summary>
    public class TileControl : Control
    {
        private const int Indent = 8;
        private const int GroupIndent = 40;
        private int m_iUpdates;
        private TileItem m_kHovered;

        public TileControl()
        {
            DoubleBuffered = true;
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
            Groups.Attach = (kGroup, bAdded) =>
            {
                if (bAdded) { kGroup.Control = this; kGroup.Changed += OnContentChanged; }
                else { kGroup.Control = null; kGroup.Changed -= OnContentChanged; }
            };
            Groups.Changed += OnContentChanged;
            AppearanceText.Changed += OnContentChanged;
        }

        public OwnedCollection<TileGroup> Groups { get; } = new OwnedCollection<TileGroup>();
        public AppearanceObject AppearanceText { get; } = new AppearanceObject();
        public int ItemSize { get; set; } = 120;
        /// <summary>
        /// AllowDrag and ScrollMode are only stored: this stub neither lets tiles be dragged nor
        /// scrolls, so tiles past the control's edge are cut off, while DevExpress supports
        /// dragging and scrolling.
        /// </summary>
        public bool AllowDrag { get; set; }
        public bool AllowItemHover { get; set; } = true;
        public TileItem SelectedItem { get; set; }
        public int MaxId { get; set; }
        public TileControlScrollMode ScrollMode { get; set; }

        public void BeginUpdate() { m_iUpdates++; }

        public void EndUpdate()
        {
            if (m_iUpdates > 0) m_iUpdates--;
            if (m_iUpdates == 0) Invalidate();
        }

        private void OnContentChanged(object _kSender, EventArgs _e)
        {
            if (m_iUpdates > 0) return;
            if (InvokeRequired) { if (IsHandleCreated) BeginInvoke(new Action(Invalidate)); }
            else Invalidate();
        }

        /// <summary>The place of every item, in drawing order.</summary>
        public System.Collections.Generic.List<Tuple<TileItem, Rectangle>> LayoutItems()
        {
            var kResult = new System.Collections.Generic.List<Tuple<TileItem, Rectangle>>();
            int iX = Indent;
            int iRows = Math.Max(1, (Height - Indent) / (ItemSize + Indent));
            foreach (TileGroup kGroup in Groups)
            {
                int iRow = 0, iColumnWidth = 0;
                foreach (TileItem kItem in kGroup.Items)
                {
                    int iWidth = kItem.IsLarge ? ItemSize * 2 + Indent : ItemSize;
                    if (iRow == iRows) { iX += iColumnWidth + Indent; iRow = 0; iColumnWidth = 0; }
                    kResult.Add(Tuple.Create(kItem, new Rectangle(iX, Indent + iRow * (ItemSize + Indent), iWidth, ItemSize)));
                    iColumnWidth = Math.Max(iColumnWidth, iWidth);
                    iRow++;
                }
                if (kGroup.Items.Count > 0) iX += iColumnWidth + GroupIndent;
            }
            return kResult;
        }

        public TileItem ItemAt(Point _kPoint)
        {
            foreach (var kEntry in LayoutItems())
            {
                if (kEntry.Item2.Contains(_kPoint)) return kEntry.Item1;
            }
            return null;
        }

        protected override void OnMouseMove(MouseEventArgs _e)
        {
            base.OnMouseMove(_e);
            TileItem kItem = AllowItemHover ? ItemAt(_e.Location) : null;
            if (kItem != m_kHovered) { m_kHovered = kItem; Invalidate(); }
        }

        protected override void OnMouseLeave(EventArgs _e)
        {
            base.OnMouseLeave(_e);
            if (m_kHovered != null) { m_kHovered = null; Invalidate(); }
        }

        protected override void OnMouseClick(MouseEventArgs _e)
        {
            base.OnMouseClick(_e);
            if (_e.Button != MouseButtons.Left) return;
            TileItem kItem = ItemAt(_e.Location);
            if (kItem == null) return;
            SelectedItem = kItem;
            kItem.PerformClick();
        }

        protected override void OnPaint(PaintEventArgs _e)
        {
            base.OnPaint(_e);
            Graphics g = _e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            foreach (var kEntry in LayoutItems())
            {
                DrawItem(g, kEntry.Item1, kEntry.Item2);
            }
        }

        private void DrawItem(Graphics g, TileItem _kItem, Rectangle _kRect)
        {
            AppearanceObject kLook = _kItem == m_kHovered ? _kItem.AppearanceItem.Hovered : _kItem == SelectedItem ? _kItem.AppearanceItem.Selected : _kItem.AppearanceItem.Normal;
            Color kBack = kLook.BackColor.IsEmpty ? Color.FromArgb(0, 114, 198) : kLook.BackColor;
            Color kBack2 = kLook.BackColor2.IsEmpty ? kBack : kLook.BackColor2;
            using (Brush kBrush = new LinearGradientBrush(_kRect, kBack, kBack2, LinearGradientMode.Vertical))
            {
                g.FillRectangle(kBrush, _kRect);
            }
            if (_kItem.BackgroundImage != null)
            {
                DrawImage(g, _kItem.BackgroundImage, _kRect, _kItem.BackgroundImageAlignment, TileItemImageScaleMode.NoScale);
            }
            Font kFont = kLook.Font ?? AppearanceText.Font ?? Font;
            Rectangle kInner = Rectangle.Inflate(_kRect, -8, -6);
            foreach (TileItemElement kElement in _kItem.Elements)
            {
                if (kElement.Image != null)
                {
                    DrawImage(g, kElement.Image, kInner, kElement.ImageAlignment, kElement.ImageScaleMode);
                }
                if (!string.IsNullOrEmpty(kElement.Text))
                {
                    // Element text is always drawn white here, whatever ForeColor the item's
                    // appearance sets; DevExpress takes the text colour from that appearance.
                    TextRenderer.DrawText(g, kElement.Text, kFont, kInner, Color.White, TextFlags(kElement.TextAlignment));
                }
            }
            Color kBorder = kLook.BorderColor.IsEmpty ? kBack2 : kLook.BorderColor;
            using (Pen kPen = new Pen(_kItem == m_kHovered ? Color.White : kBorder, 2))
            {
                g.DrawRectangle(kPen, _kRect);
            }
        }

        private static void DrawImage(Graphics g, Image _kImage, Rectangle _kArea, TileItemContentAlignment _eAlign, TileItemImageScaleMode _eScale)
        {
            Size kSize = _kImage.Size;
            if (_eScale == TileItemImageScaleMode.StretchVertical)
            {
                kSize = new Size(Math.Max(1, _kImage.Width * _kArea.Height / Math.Max(1, _kImage.Height)), _kArea.Height);
            }
            else if (_eScale == TileItemImageScaleMode.ZoomInside && (kSize.Width > _kArea.Width || kSize.Height > _kArea.Height))
            {
                float fScale = Math.Min((float)_kArea.Width / kSize.Width, (float)_kArea.Height / kSize.Height);
                kSize = new Size((int)(kSize.Width * fScale), (int)(kSize.Height * fScale));
            }
            g.DrawImage(_kImage, new Rectangle(Place(_kArea, kSize, _eAlign), kSize));
        }

        private static Point Place(Rectangle _kArea, Size _kSize, TileItemContentAlignment _eAlign)
        {
            int iLeft = _kArea.Left, iCenter = _kArea.Left + (_kArea.Width - _kSize.Width) / 2, iRight = _kArea.Right - _kSize.Width;
            int iTop = _kArea.Top, iMiddle = _kArea.Top + (_kArea.Height - _kSize.Height) / 2, iBottom = _kArea.Bottom - _kSize.Height;
            switch (_eAlign)
            {
                case TileItemContentAlignment.TopLeft: return new Point(iLeft, iTop);
                case TileItemContentAlignment.TopRight: return new Point(iRight, iTop);
                case TileItemContentAlignment.MiddleLeft: return new Point(iLeft, iMiddle);
                case TileItemContentAlignment.BottomLeft: return new Point(iLeft, iBottom);
                case TileItemContentAlignment.BottomRight: return new Point(iRight, iBottom);
                default: return new Point(iCenter, iMiddle);
            }
        }

        private static TextFormatFlags TextFlags(TileItemContentAlignment _eAlign)
        {
            TextFormatFlags eFlags = TextFormatFlags.WordBreak;
            switch (_eAlign)
            {
                case TileItemContentAlignment.TopRight: return eFlags | TextFormatFlags.Top | TextFormatFlags.Right;
                case TileItemContentAlignment.MiddleLeft: return eFlags | TextFormatFlags.VerticalCenter | TextFormatFlags.Left;
                case TileItemContentAlignment.MiddleCenter: return eFlags | TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter;
                case TileItemContentAlignment.BottomRight: return eFlags | TextFormatFlags.Bottom | TextFormatFlags.Right;
                case TileItemContentAlignment.TopLeft: return eFlags | TextFormatFlags.Top | TextFormatFlags.Left;
                default: return eFlags | TextFormatFlags.Bottom | TextFormatFlags.Left;
            }
        }
    }
}
