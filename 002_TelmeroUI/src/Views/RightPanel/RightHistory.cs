/*
 * Records right-panel navigation as a doubly linked chain of RightHistoryItem nodes. CurrentItem
 * marks the position, Next and Previous move along the chain, and every move raises change
 * notifications for the two Has flags. Adding an item while partway back in the chain disposes the
 * forward branch and replaces it. Views identified as Convocations are never recorded.
 */
using System.ComponentModel;
using Telmero.Common.View;
using Telmero.Common.Commands;

namespace Telmero.UI.Views.RightPanel
{
    public class RightHistory : INotifyPropertyChanged
    {
        public bool HasPreviousHistory
        {
            get { return CurrentItem != null && CurrentItem.Previous != null; }
        }

        public bool HasNextHistory
        {
            get { return CurrentItem != null && CurrentItem.Next != null; }
        }

        /// <summary>
        /// The public setter raises no notifications; only ChangeCurrentItem keeps the Has flags in
        /// sync.
        /// </summary>
        public RightHistoryItem CurrentItem { get; set; }
        
        public void AddToHistory(ViewIdentity identity, ICommand command, IView view)
        {
            if(CanAddToHistory(identity) && view != null)
            {
                RightHistoryItem item = new RightHistoryItem();
                item.ViewIdentity = identity;
                item.View = view;
                item.Command = command;
                if(CurrentItem != null)
                {
                    // Adding after going back disposes the old forward node before linking the new
                    // one.
                    if(CurrentItem.Next != null)
                        CurrentItem.Next.Dispose();
                    CurrentItem.Next = item;
                    item.Previous = CurrentItem;
                    // Saves the scroll position of the view being left, so it is kept on that
                    // node.
                    CurrentItem.VerticalOffset = CurrentItem.View.VerticalOffset;
                }
                ChangeCurrentItem(item);
            }
        }

        private void ChangeCurrentItem(RightHistoryItem item)
        {
            CurrentItem = item;
            NotifyPropertyChanged("HasPreviousHistory");
            NotifyPropertyChanged("HasNextHistory");
        }

        public RightHistoryItem Next()
        {
            // Returns null at the end of the chain and leaves CurrentItem unchanged; Previous
            // behaves the same at the start.
            if (!HasNextHistory)
                return null;
            ChangeCurrentItem(CurrentItem.Next);
            return CurrentItem;
        }

        public RightHistoryItem Previous()
        {
            if (!HasPreviousHistory)
                return null;
            ChangeCurrentItem(CurrentItem.Previous);
            return CurrentItem;
        }

        private bool CanAddToHistory(ViewIdentity identity)
        {
            return identity != ViewIdentity.Convocations;
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        public void Reset()
        {
            RightHistoryItem item = CurrentItem;
            // Walks back to the first node, disposes it and then clears the position with
            // notifications.
            while (item != null && item.Previous != null)
            {
                item = item.Previous;
            }
            if (item != null)
                item.Dispose();
            ChangeCurrentItem(null);
        }
    }
}
