/*
 * Exposes a PhonebookProxy's call history to a WPF view, sorted newest first and grouped by
 * category, together with busy and empty flags. Each ContentChanged reads the proxy's current
 * collection, sets up its default collection view once, and swaps it into CallHistory. The
 * CallHistory setter moves the CollectionChanged subscription to the new collection, which keeps
 * IsEmpty current. IsBusy reads through to the proxy, and it is re-announced whenever the proxy
 * raises IsBusyChanged.
 */
using System;
using System.Windows;

using CommApiInterop;

using Microsoft.Win32.SafeHandles;

using ValteNor.Infrastructure;
using System.Collections.Specialized;
using System.Windows.Data;
using System.ComponentModel;

namespace ValteNor
{
    public class PhoneCallHistoryViewModel : ObservableObject, IContentable
    {
        private readonly PhonebookProxy _phonebookProxy;
        private PhoneCallRecordCollection _callHistory;

        /// <summary>
        /// CallHistory stays null, and IsEmpty true, until the proxy first raises ContentChanged.
        /// </summary>
        public PhoneCallHistoryViewModel(PhonebookProxy phonebookProxy)
        {
            if (phonebookProxy == null)
            {
                throw new ArgumentNullException("phonebookProxy");
            }

            this._phonebookProxy = phonebookProxy;
            this._phonebookProxy.ContentChanged += this.PhonebookProxy_ContentChanged;
            this._phonebookProxy.IsBusyChanged += this.PhonebookProxy_IsBusyChanged;
        }

        public PhoneCallRecordCollection CallHistory
        {
            get
            {
                return this._callHistory;
            }

            // Detaches from the old collection before attaching to the new one, so edits to a
            // replaced collection no longer raise IsEmpty. Assigning the same instance does
            // nothing.
            private set
            {
                if (this._callHistory != value)
                {
                    if (this._callHistory != null)
                    {
                        this._callHistory.CollectionChanged -= CallHistory_CollectionChanged;
                    }

                    this._callHistory = value;
                    if (this._callHistory != null)
                    {
                        this._callHistory.CollectionChanged += CallHistory_CollectionChanged;
                    }

                    this.RaisePropertyChanged("CallHistory", "IsEmpty");
                }
            }
        }

        public bool IsEmpty
        {
            get
            {
                return CallHistory == null || CallHistory.Count == 0;
            }
        }

        public bool IsBusy
        {
            get
            {
                return this._phonebookProxy.IsBusy;
            }
        }

        private void PhonebookProxy_ContentChanged(object sender, EventArgs e)
        {
            var callHistory = this._phonebookProxy.CallHistory;
            if (callHistory != null)
            {
                // The default view is shared per collection, so a ContentChanged raised again for
                // the same collection finds its sort and grouping already there.
                var dv = (CollectionView)CollectionViewSource.GetDefaultView(callHistory);
                // An empty GroupDescriptions marks a view not yet set up; without this check, each
                // event would add another sort and another grouping.
                if (dv.GroupDescriptions.Count == 0)
                {
                    var groupDescription = new PropertyGroupDescription("Category");

                    dv.SortDescriptions.Add(new SortDescription("Time", ListSortDirection.Descending));
                    dv.GroupDescriptions.Add(groupDescription);
                }
            }

            // A null collection passes through and clears CallHistory, which makes IsEmpty true.
            this.CallHistory = callHistory;
        }

        private void PhonebookProxy_IsBusyChanged(object sender, EventArgs e)
        {
            this.RaisePropertyChanged("IsBusy");
        }

        /// <summary>
        /// The count can change without the collection being replaced, so IsEmpty is re-announced
        /// on every change.
        /// </summary>
        private void CallHistory_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged("IsEmpty");
        }
    }
}
