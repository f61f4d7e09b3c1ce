using System;
using System.ComponentModel;
using System.Windows;

namespace ValteNor.Infrastructure
{
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(params string[] propertyNames)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler == null)
                return;
            foreach (string name in propertyNames)
                handler(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// A view model with its own window: ShowView creates the window named after the view model
    /// (FileTaskManagerViewModel shows FileTaskManagerView), with the view model as its data, or
    /// brings it to the front. "View" is raised when the window comes and goes.
    /// </summary>
    public abstract class WindowViewModel : ObservableObject
    {
        private Window _view;

        public Window View
        {
            get { return _view; }
            private set
            {
                if (_view == value)
                    return;
                _view = value;
                RaisePropertyChanged("View");
            }
        }

        public IntPtr ViewHandle
        {
            get { return _view == null ? IntPtr.Zero : new System.Windows.Interop.WindowInteropHelper(_view).Handle; }
        }

        public void ShowView()
        {
            if (View == null)
            {
                Window view = CreateView();
                view.DataContext = this;
                view.Closing += (s, e) => e.Cancel = !OnViewClosing();
                view.Closed += (s, e) =>
                {
                    View = null;
                    OnViewClosed();
                };
                View = view;
                OnViewCreated();
                view.Show();
            }
            if (View.WindowState == WindowState.Minimized)
                View.WindowState = WindowState.Normal;
            View.Activate();
        }

        public void CloseView()
        {
            if (View != null)
                View.Close();
        }

        /// <summary>The window type: this view model's type name without "Model", in its namespace.</summary>
        protected virtual Window CreateView()
        {
            Type type = GetType();
            string name = type.FullName.EndsWith("ViewModel") ? type.FullName.Substring(0, type.FullName.Length - "Model".Length) : type.FullName + "View";
            Type viewType = type.Assembly.GetType(name, true);
            return (Window)Activator.CreateInstance(viewType);
        }

        protected virtual void OnViewCreated()
        {
        }

        /// <summary>False keeps the window open.</summary>
        protected virtual bool OnViewClosing()
        {
            return true;
        }

        protected virtual void OnViewClosed()
        {
        }
    }
}
