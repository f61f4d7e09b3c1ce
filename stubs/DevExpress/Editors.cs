// Stand-in for the DevExpress WinForms editors (DevExpress.XtraEditors and its Controls, Mask and
// Repository namespaces): only the members NetworkManager uses, built on plain System.Windows.Forms.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors.Controls
{
    public enum StringId
    {
        XtraMessageBoxOkButtonText,
        XtraMessageBoxCancelButtonText,
        XtraMessageBoxYesButtonText,
        XtraMessageBoxNoButtonText,
    }

    /// <summary>Gives the library's captions; the program replaces Active with its own translator.</summary>
    public class Localizer
    {
        private static Localizer m_kActive = new Localizer();

        public static Localizer Active
        {
            get { return m_kActive; }
            set { m_kActive = value ?? new Localizer(); }
        }

        public virtual string GetLocalizedString(StringId _eId)
        {
            switch (_eId)
            {
                case StringId.XtraMessageBoxOkButtonText: return "OK";
                case StringId.XtraMessageBoxCancelButtonText: return "Cancel";
                case StringId.XtraMessageBoxYesButtonText: return "Yes";
                case StringId.XtraMessageBoxNoButtonText: return "No";
            }
            return _eId.ToString();
        }
    }

    public enum BorderStyles { Default, NoBorder }

    public enum ButtonPredefines { Combo }

    public class EditorButton
    {
        public EditorButton(ButtonPredefines _eKind) { Kind = _eKind; }
        public ButtonPredefines Kind { get; }
    }
}

namespace DevExpress.XtraEditors.Mask
{
    public enum MaskType { None, Numeric }

    public class MaskProperties
    {
        public bool BeepOnError { get; set; }
        public string EditMask { get; set; }
        public MaskType MaskType { get; set; }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>The editor settings an editor exposes as Properties.</summary>
    public class RepositoryItem : ISupportInitialize
    {
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class RepositoryItemCheckEdit : RepositoryItem
    {
        internal event EventHandler CaptionChanged;
        private string m_sCaption;

        public string Caption { get { return m_sCaption; } set { m_sCaption = value; CaptionChanged?.Invoke(this, EventArgs.Empty); } }
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        internal event EventHandler MaxLengthChanged;
        private int m_iMaxLength;

        public Mask.MaskProperties Mask { get; } = new Mask.MaskProperties();
        public int MaxLength { get { return m_iMaxLength; } set { m_iMaxLength = value; MaxLengthChanged?.Invoke(this, EventArgs.Empty); } }
    }

    public class RepositoryItemComboBox : RepositoryItem
    {
        /// <summary>
        /// Nothing reads this list: the drop-down arrow shown is the ComboBox's own, whereas
        /// DevExpress draws the buttons listed here.
        /// </summary>
        public System.Collections.Generic.List<EditorButton> Buttons { get; } = new System.Collections.Generic.List<EditorButton>();
    }
}

namespace DevExpress.XtraEditors
{
    /// <summary>A form with a skin: a dark skin gives a dark background and light text.</summary>
    public class XtraForm : Form
    {
        public XtraForm()
        {
            LookAndFeel.Changed += (s, e) => ApplySkin();
            Appearance.Changed += (s, e) => Appearance.ApplyTo(this);
        }

        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel();
        public AppearanceObject Appearance { get; } = new AppearanceObject();

        private void ApplySkin()
        {
            // Only a dark skin changes anything, by setting fixed dark colours; a light skin
            // leaves BackColor and ForeColor as they were, and nothing is skin-painted, unlike
            // DevExpress, which draws the form with whichever skin is chosen.
            if (!LookAndFeel.IsDark) return;
            BackColor = Color.FromArgb(37, 37, 37);
            ForeColor = Color.White;
            Appearance.ApplyTo(this);
        }
    }

    /// <summary>A message box whose button captions come from Localizer.Active.</summary>
    public static class XtraMessageBox
    {
        public static DialogResult Show(string _sText, string _sCaption, MessageBoxButtons _eButtons, MessageBoxIcon _eIcon)
        {
            using (Form kBox = new Form())
            {
                kBox.Text = _sCaption;
                kBox.FormBorderStyle = FormBorderStyle.FixedDialog;
                kBox.StartPosition = FormStartPosition.CenterScreen;
                kBox.MinimizeBox = kBox.MaximizeBox = false;
                kBox.AutoSize = true;
                kBox.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                kBox.Padding = new Padding(12);

                FlowLayoutPanel kButtons = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft };
                Label kText = new Label { Text = _sText, AutoSize = true, MaximumSize = new Size(520, 0), Dock = DockStyle.Fill, Padding = new Padding(0, 0, 0, 12) };

                foreach (DialogResult eResult in ResultsOf(_eButtons))
                {
                    Button kButton = new Button { Text = CaptionOf(eResult), DialogResult = eResult, AutoSize = true };
                    kButtons.Controls.Add(kButton);
                    if (eResult == DialogResult.Cancel || eResult == DialogResult.No) kBox.CancelButton = kButton;
                }
                kBox.Controls.Add(kText);
                kBox.Controls.Add(kButtons);
                kBox.AcceptButton = (IButtonControl)kButtons.Controls[kButtons.Controls.Count - 1];
                return kBox.ShowDialog();
            }
        }

        private static DialogResult[] ResultsOf(MessageBoxButtons _eButtons)
        {
            // Listed right to left, as the panel lays them out.
            switch (_eButtons)
            {
                case MessageBoxButtons.OKCancel: return new[] { DialogResult.Cancel, DialogResult.OK };
                case MessageBoxButtons.YesNo: return new[] { DialogResult.No, DialogResult.Yes };
                case MessageBoxButtons.YesNoCancel: return new[] { DialogResult.Cancel, DialogResult.No, DialogResult.Yes };
                default: return new[] { DialogResult.OK };
            }
        }

        internal static string CaptionOf(DialogResult _eResult)
        {
            switch (_eResult)
            {
                case DialogResult.Yes: return Localizer.Active.GetLocalizedString(StringId.XtraMessageBoxYesButtonText);
                case DialogResult.No: return Localizer.Active.GetLocalizedString(StringId.XtraMessageBoxNoButtonText);
                case DialogResult.Cancel: return Localizer.Active.GetLocalizedString(StringId.XtraMessageBoxCancelButtonText);
                default: return Localizer.Active.GetLocalizedString(StringId.XtraMessageBoxOkButtonText);
            }
        }
    }

    public class PanelControl : Panel, ISupportInitialize
    {
        public new BorderStyles BorderStyle
        {
            get { return base.BorderStyle == System.Windows.Forms.BorderStyle.None ? BorderStyles.NoBorder : BorderStyles.Default; }
            set { base.BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle; }
        }

        public void BeginInit() { }
        public void EndInit() { }
    }

    public enum LabelAutoSizeMode { Default, None }

    public class LabelControl : Label
    {
        public LabelControl()
        {
            AutoSize = true;
            Appearance.Changed += (s, e) => ApplyAppearance();
        }

        public AppearanceObject Appearance { get; } = new AppearanceObject();

        public LabelAutoSizeMode AutoSizeMode
        {
            get { return AutoSize ? LabelAutoSizeMode.Default : LabelAutoSizeMode.None; }
            set { AutoSize = value != LabelAutoSizeMode.None; }
        }

        private void ApplyAppearance()
        {
            Appearance.ApplyTo(this);
            switch (Appearance.TextOptions.HAlignment)
            {
                case HorzAlignment.Center: TextAlign = ContentAlignment.MiddleCenter; break;
                case HorzAlignment.Far: TextAlign = ContentAlignment.MiddleRight; break;
                default: TextAlign = ContentAlignment.MiddleLeft; break;
            }
        }
    }

    public class SimpleButton : Button
    {
        public SimpleButton()
        {
            FlatStyle = FlatStyle.Flat;
            Appearance.Changed += (s, e) => Appearance.ApplyTo(this);
        }

        public AppearanceObject Appearance { get; } = new AppearanceObject();
        /// <summary>
        /// Stored only; in DevExpress, a style controller supplies its appearance and look-and-feel
        /// to the editors attached to it.
        /// </summary>
        public object StyleController { get; set; }
    }

    public class CheckEdit : CheckBox
    {
        public CheckEdit()
        {
            Properties.CaptionChanged += (s, e) => Text = Properties.Caption;
            Properties.Appearance.Changed += (s, e) => Properties.Appearance.ApplyTo(this);
        }

        public RepositoryItemCheckEdit Properties { get; } = new RepositoryItemCheckEdit();
    }

    /// <summary>
    /// A one-line editor. Modified is raised for the user's edits only, not when the program sets
    /// Text or EditValue. A numeric mask lets only numbers be typed.
    /// </summary>
    public class TextEdit : Control
    {
        private readonly TextBox m_kBox = new TextBox { BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle, Dock = DockStyle.Fill };
        private readonly ToolTip m_kToolTip = new ToolTip();
        private bool m_bSetting;
        private string m_sToolTip;

        public event EventHandler Modified;

        public TextEdit()
        {
            Controls.Add(m_kBox);
            m_kBox.TextChanged += (s, e) => { if (!m_bSetting) Modified?.Invoke(this, EventArgs.Empty); };
            m_kBox.KeyPress += OnKeyPress;
            Properties.Appearance.Changed += (s, e) => Properties.Appearance.ApplyTo(m_kBox);
            // A MaxLength of 0 becomes 32767, the TextBox default, whereas DevExpress treats 0 as
            // no length limit.
            Properties.MaxLengthChanged += (s, e) => m_kBox.MaxLength = Properties.MaxLength > 0 ? Properties.MaxLength : 32767;
        }

        public RepositoryItemTextEdit Properties { get; } = new RepositoryItemTextEdit();

        public override string Text
        {
            get { return m_kBox.Text; }
            set
            {
                m_bSetting = true;
                try { m_kBox.Text = value; }
                finally { m_bSetting = false; }
            }
        }

        public object EditValue
        {
            get { return Text; }
            set { Text = Convert.ToString(value, System.Globalization.CultureInfo.CurrentCulture); }
        }

        public string ToolTip
        {
            get { return m_sToolTip; }
            set { m_sToolTip = value; m_kToolTip.SetToolTip(m_kBox, value); }
        }

        /// <summary>
        /// Stored only: the tooltip shows no icon, whereas DevExpress draws the chosen icon beside
        /// the tooltip text.
        /// </summary>
        public ToolTipIconType ToolTipIconType { get; set; }

        private void OnKeyPress(object _kSender, KeyPressEventArgs _e)
        {
            // EditMask is never read: a numeric mask lets through only digits, control keys and
            // one decimal separator, so a minus sign is refused; DevExpress follows the format
            // given in EditMask.
            if (Properties.Mask.MaskType != Mask.MaskType.Numeric || char.IsControl(_e.KeyChar) || char.IsDigit(_e.KeyChar)) return;
            string sDecimal = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            if (sDecimal.IndexOf(_e.KeyChar) >= 0 && m_kBox.Text.IndexOf(sDecimal, StringComparison.Ordinal) < 0) return;
            _e.Handled = true;
            if (Properties.Mask.BeepOnError) System.Media.SystemSounds.Beep.Play();
        }

        protected override void Dispose(bool _bDisposing)
        {
            if (_bDisposing) m_kToolTip.Dispose();
            base.Dispose(_bDisposing);
        }
    }

    public class ComboBoxEdit : ComboBox
    {
        public ComboBoxEdit()
        {
            Properties.Appearance.Changed += (s, e) => Properties.Appearance.ApplyTo(this);
        }

        public RepositoryItemComboBox Properties { get; } = new RepositoryItemComboBox();
    }
}
