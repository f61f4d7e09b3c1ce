/*
 * Shows a modal question about whether a device may use a service, naming it in the question text
 * and keeping the caller's uuid in Uuid. An optional timer closes the window when time runs out.
 * Only OK fills Permission; a window closed any other way leaves it at its default, whose Choice
 * is PERMISSION_NULL.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace ValteNor.NotifyIcons
{
    /// <summary>
    /// Asks whether a device may use a service. It closes unanswered after the timeout; OK gives
    /// the choice in Permission.
    /// </summary>
    public partial class PermissionView : Window
    {
        /// <summary>
        /// Runs only when a positive timeout was given; closing the window by its tick counts as no
        /// answer.
        /// </summary>
        private readonly DispatcherTimer _timeout = new DispatcherTimer();

        public PermissionView(int uuid, string name, int timeoutSec)
        {
            InitializeComponent();
            question.Text = name;
            Uuid = uuid;
            if (timeoutSec > 0)
            {
                _timeout.Interval = TimeSpan.FromSeconds(timeoutSec);
                _timeout.Tick += (s, e) => Close();
                _timeout.Start();
            }
            // Stops the timer however the window closes, so it cannot tick against a closed
            // window.
            Closed += (s, e) => _timeout.Stop();
        }

        public int Uuid { get; private set; }

        public UserPermission Permission { get; private set; }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            // Deny is the starting choice, so OK with no option checked denies.
            UserPermission permission = new UserPermission { Choice = PermissionChoice.PERMISSION_DENY };
            if (always.IsChecked == true)
                permission.Choice = PermissionChoice.PERMISSION_ALWAYS;
            else if (onlyCurrent.IsChecked == true)
                permission.Choice = PermissionChoice.PERMISSION_ONLY_CURRENT;
            else if (forAWhile.IsChecked == true)
            {
                ulong value;
                permission.Choice = PermissionChoice.PERMISSION_FOR_AWHILE;
                // The minutes box is read as whole minutes; text that does not parse falls back to
                // 10 minutes, so "5" gives 300 seconds and "abc" gives 600.
                permission.TimeChoiceInSecond = (ulong.TryParse(minutes.Text, out value) ? value : 10) * 60;
            }
            Permission = permission;
            DialogResult = true;
        }
    }
}
