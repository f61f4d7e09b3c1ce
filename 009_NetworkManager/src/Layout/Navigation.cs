/*
 * _Layout wraps a page form as a child control under a bar with a Back button. Transition moves a
 * control's Left from its parent's width to 0 over ten timer ticks. Navigation.GoTo creates the
 * page and wraps it, places it just off the owner's right edge, shows it, calls Initialize, then
 * starts the slide. When the slide completes, it notifies the main frame and then the page. Back
 * calls Close, which raises InActivate (DevicePage unregisters its handlers there), then removes
 * and disposes the layout and its page.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NetworkManager.Layout
{
    //------------------------------------------------
    /// <summary>
    /// Hosts one page over the main window, under a bar with a Back button. Closing it raises
    /// InActivate, then closes the page.
    /// </summary>
    public class _Layout : Control
    {
        /// <summary>
        /// Owned by the layout: Close closes and disposes it.
        /// </summary>
        private readonly Form m_kPage;

        public event EventHandler InActivate;

        public Form Page
        {
            get { return m_kPage; }
        }

        //-------------------------------------------------------
        public _Layout(Form _kPage)
        {
            m_kPage = _kPage;
            BackColor = Color.FromArgb(37, 37, 37);
            ForeColor = Color.White;

            Panel kBar = new Panel();
            kBar.Dock = DockStyle.Top;
            kBar.Height = 40;
            Button kBack = new Button();
            kBack.Text = "< " + Utilities.Translator.TR("Back");
            kBack.FlatStyle = FlatStyle.Flat;
            kBack.Bounds = new Rectangle(8, 6, 90, 28);
            kBack.Click += (s, e) => Close();
            Label kTitle = new Label();
            kTitle.Text = _kPage.Text;
            kTitle.Font = new Font("Century Gothic", 14f);
            kTitle.AutoSize = true;
            kTitle.Location = new Point(110, 8);
            kBar.Controls.Add(kBack);
            kBar.Controls.Add(kTitle);

            // A form must stop being top-level before it can be added as a child control; it also
            // loses its border and fills the space below the bar.
            _kPage.TopLevel = false;
            _kPage.FormBorderStyle = FormBorderStyle.None;
            _kPage.Dock = DockStyle.Fill;
            // The page is added before the bar, so WinForms docks the bar first along the top 40
            // pixels and the page fills the rest.
            Controls.Add(_kPage);
            Controls.Add(kBar);
        }

        //-------------------------------------------------------
        public void Close()
        {
            if (InActivate != null)
            {
                // Raised before anything is disposed, so handlers can still use the page and its
                // state.
                InActivate(this, EventArgs.Empty);
            }
            if (Parent != null)
            {
                Parent.Controls.Remove(this);
            }
            // The page is closed before it is disposed, so its closing events run.
            m_kPage.Close();
            m_kPage.Dispose();
            Dispose();
        }
    }

    //------------------------------------------------
    /// <summary>
    /// Slides a control in from the right edge of its parent over a short time, telling the
    /// target when it starts, moves and ends.
    /// </summary>
    public class Transition
    {
        /// <summary>
        /// Ten steps at a 15 ms interval take at least about 150 ms.
        /// </summary>
        private const int Steps = 10;

        private readonly Control m_kControl;
        private readonly ITransitionTarget m_kTarget;
        private readonly Timer m_kTimer = new Timer();
        /// <summary>
        /// Runs from 0 to Steps.
        /// </summary>
        private int m_iStep;

        public event EventHandler Completed;

        public Transition(Control _kControl, ITransitionTarget _kTarget)
        {
            m_kControl = _kControl;
            m_kTarget = _kTarget;
            m_kTimer.Interval = 15;
            m_kTimer.Tick += OnStep;
        }

        /// <summary>0 when the transition starts, 1 when it has ended.</summary>
        public float Progress
        {
            // Step 3 of 10 gives 0.3.
            get { return (float)m_iStep / Steps; }
        }

        public void Start()
        {
            // At step 0, Place puts the control at its parent's right edge.
            m_iStep = 0;
            Place();
            if (m_kTarget != null)
            {
                m_kTarget.OnStart(this);
            }
            m_kTimer.Start();
        }

        private void OnStep(object _kSender, EventArgs _e)
        {
            // The target gets OnChanged on ticks 1 to 9; on tick 10 the control reaches Left 0 and
            // the target gets OnCompleted instead.
            m_iStep++;
            Place();
            if (m_iStep < Steps)
            {
                if (m_kTarget != null)
                {
                    m_kTarget.OnChanged(this);
                }
                return;
            }
            m_kTimer.Stop();
            m_kTimer.Dispose();
            // OnCompleted on the target runs before the Completed event.
            if (m_kTarget != null)
            {
                m_kTarget.OnCompleted(this);
            }
            if (Completed != null)
            {
                Completed(this, EventArgs.Empty);
            }
        }

        private void Place()
        {
            // If the control was closed or removed during the slide, nothing is moved, but the
            // ticks go on until step 10.
            if (m_kControl.IsDisposed || m_kControl.Parent == null)
            {
                return;
            }
            int iWidth = m_kControl.Parent.ClientSize.Width;
            // With a parent 984 pixels wide at step 3, Left is 984 × 0.7, which is 688.8,
            // truncated to 688.
            m_kControl.Left = (int)(iWidth * (1f - Progress));
        }
    }

    //------------------------------------------------
    /// <summary>
    /// Opens a page over the main window: the page gets its arguments through
    /// IInitialize.Initialize, slides in, and is told through IInitialize.OnTransitioned when it
    /// is in place. The main window then takes tile clicks again.
    /// </summary>
    public static class Navigation
    {
        public static T GoTo<T>(Form _kOwner) where T : Form, new()
        {
            return GoTo<T>(_kOwner, null);
        }

        public static T GoTo<T>(Form _kOwner, object _kArgs) where T : Form, new()
        {
            T kPage = new T();
            _Layout kLayout = new _Layout(kPage);
            // The layout has the owner's client size and starts just beyond its right edge; the
            // anchors make it resize with the owner.
            kLayout.Bounds = new Rectangle(_kOwner.ClientSize.Width, 0, _kOwner.ClientSize.Width, _kOwner.ClientSize.Height);
            kLayout.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _kOwner.Controls.Add(kLayout);
            kLayout.BringToFront();
            // A page that is not top-level stays hidden until Show is called.
            kPage.Show();

            IInitialize kInitialize = kPage as IInitialize;
            if (kInitialize != null)
            {
                // Initialize runs before the slide starts, so the page is filled while it slides
                // in, and its Parent is already the layout.
                kInitialize.Initialize(_kArgs);
            }

            // The page need not implement ITransitionTarget; Transition checks for null before
            // each call.
            Transition kTransition = new Transition(kLayout, kPage as ITransitionTarget);
            kTransition.Completed += (s, e) =>
            {
                if (CNetworkManagerFrame.Instance != null)
                {
                    CNetworkManagerFrame.Instance.OnTransitionComplete();
                }
                // The page may have been closed with Back during the slide, and IsDisposed skips
                // OnTransitioned then.
                if (kInitialize != null && !kPage.IsDisposed)
                {
                    kInitialize.OnTransitioned();
                }
            };
            kTransition.Start();
            // Returns at once, while the slide continues on timer ticks.
            return kPage;
        }
    }
}
