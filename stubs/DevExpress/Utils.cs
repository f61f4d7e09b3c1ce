// Stand-in for the DevExpress WinForms library (DevExpress.Utils and DevExpress.LookAndFeel):
// only the members NetworkManager uses, built on plain System.Windows.Forms.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum DefaultBoolean { Default, True, False }

    public enum HorzAlignment { Default, Near, Center, Far }

    public enum ToolTipIconType { None, Hand }

    public enum ToolTipType { Default, Standard, SuperTip }

    public class AppearanceOptions
    {
        public bool UseBackColor { get; set; }
        public bool UseBorderColor { get; set; }
        public bool UseFont { get; set; }
        public bool UseForeColor { get; set; }
    }

    public class TextOptions
    {
        private HorzAlignment m_eHAlignment;
        internal event EventHandler Changed;

        public HorzAlignment HAlignment
        {
            get { return m_eHAlignment; }
            set { m_eHAlignment = value; Changed?.Invoke(this, EventArgs.Empty); }
        }
    }

    /// <summary>Colours and font of a control or a tile state; Changed tells the owner to redraw.</summary>
    public class AppearanceObject
    {
        private Color m_kBackColor = Color.Empty, m_kBackColor2 = Color.Empty, m_kBorderColor = Color.Empty, m_kForeColor = Color.Empty;
        private Font m_kFont;

        public event EventHandler Changed;

        public AppearanceObject()
        {
            TextOptions.Changed += (s, e) => OnChanged();
        }

        public AppearanceOptions Options { get; } = new AppearanceOptions();
        public TextOptions TextOptions { get; } = new TextOptions();
        /// <summary>
        /// Setting a colour or the font leaves the matching Options.Use flag false in this stub,
        /// and ApplyTo never reads those flags; in DevExpress, setting the property turns its Use
        /// flag on.
        /// </summary>
        public Color BackColor { get { return m_kBackColor; } set { m_kBackColor = value; OnChanged(); } }
        public Color BackColor2 { get { return m_kBackColor2; } set { m_kBackColor2 = value; OnChanged(); } }
        public Color BorderColor { get { return m_kBorderColor; } set { m_kBorderColor = value; OnChanged(); } }
        public Color ForeColor { get { return m_kForeColor; } set { m_kForeColor = value; OnChanged(); } }
        public Font Font { get { return m_kFont; } set { m_kFont = value; OnChanged(); } }

        private void OnChanged() { Changed?.Invoke(this, EventArgs.Empty); }

        /// <summary>Copies the colours and font that are set onto a plain control.</summary>
        internal void ApplyTo(Control _kControl)
        {
            if (m_kBackColor != Color.Empty) _kControl.BackColor = m_kBackColor;
            if (m_kForeColor != Color.Empty) _kControl.ForeColor = m_kForeColor;
            if (m_kFont != null) _kControl.Font = m_kFont;
        }
    }

    /// <summary>Shows a hint next to the mouse pointer.</summary>
    public class ToolTipController : Component
    {
        private readonly ToolTip m_kTip = new ToolTip();
        private Control m_kShownOn;

        public ToolTipController(IContainer _kContainer) { _kContainer?.Add(this); }

        /// <summary>
        /// ToolTipType is stored but never read in this stub; DevExpress uses it to choose between
        /// a standard hint and a super tip.
        /// </summary>
        public ToolTipType ToolTipType { get; set; }

        public void ShowHint(string _sText)
        {
            m_kShownOn = Form.ActiveForm;
            if (m_kShownOn == null) return;
            Point kAt = m_kShownOn.PointToClient(Cursor.Position);
            m_kTip.Show(_sText, m_kShownOn, kAt.X + 16, kAt.Y + 16);
        }

        public void HideHint()
        {
            if (m_kShownOn != null) m_kTip.Hide(m_kShownOn);
            m_kShownOn = null;
        }

        protected override void Dispose(bool _bDisposing)
        {
            if (_bDisposing) m_kTip.Dispose();
            base.Dispose(_bDisposing);
        }
    }

    public class ToolTipItem
    {
        public string Text { get; set; }
    }

    public class SuperToolTipSetupArgs
    {
        public ToolTipItem Title { get; } = new ToolTipItem();
        public ToolTipItem Contents { get; } = new ToolTipItem();
    }

    public class SuperToolTip
    {
        public string Title { get; private set; }
        public string Contents { get; private set; }

        public void Setup(SuperToolTipSetupArgs _kArgs)
        {
            Title = _kArgs.Title.Text;
            Contents = _kArgs.Contents.Text;
        }
    }
}

namespace DevExpress.LookAndFeel
{
    public class UserLookAndFeel
    {
        internal event EventHandler Changed;
        private string m_sSkinName = "";
        private bool m_bUseDefault = true;

        public string SkinName { get { return m_sSkinName; } set { m_sSkinName = value ?? ""; Changed?.Invoke(this, EventArgs.Empty); } }
        public bool UseDefaultLookAndFeel { get { return m_bUseDefault; } set { m_bUseDefault = value; Changed?.Invoke(this, EventArgs.Empty); } }

        internal bool IsDark { get { return !UseDefaultLookAndFeel && m_sSkinName.IndexOf("Dark", StringComparison.OrdinalIgnoreCase) >= 0; } }
    }
}
