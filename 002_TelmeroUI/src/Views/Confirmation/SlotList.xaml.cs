/*
 * Binds the slot items in a panel to numbered save slots and hands store and restore requests for
 * a key to the assigned confirmation window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telmero.Common.Commands;

namespace Telmero.UI.Views.Confirmation
{
    /// <summary>
    /// Interaction logic for SlotControl.xaml
    /// </summary>
    public partial class SlotList : UserControl
    {
        private ConfirmationWindow _confirmation;
        public SlotList()
        {
            this.InitializeComponent();
        }

        public ConfirmationWindow Confirmation
        {
            get { return _confirmation; }
            set
            {
                _confirmation = value;
                // Assigning the window re-runs UpdateState, so the items are linked and filled at
                // that moment.
                UpdateState();
            }
        }

        public void UpdateState()
        {
            int i = 0;
            foreach (var child in _slotPanel.Children)
            {
                // Only SlotItem children take an index, so other children don't shift the
                // numbering: items read 0, 1, 2 in panel order.
                if (child is SlotItem)
                {
                    var slotItem = (SlotItem)child;
                    slotItem.SlotControl = this;
                    slotItem.SlotIndex = i;
                    // When the scheduler has no entry for an index, the item's Slot keeps whatever
                    // it held before.
                    if (Telmero.Storage.Repository.Game.ActionScheduler.Slots.ContainsKey(i))
                    {
                        slotItem.Slot = Telmero.Storage.Repository.Game.ActionScheduler.Slots[i];
                    }
                    i++;
                }
            }
        }

        public void DoSaveSlot(Key key)
        {
            this.Confirmation.DoSlotAction(SlotParams.SlotActionEnum.Store, key);
        }

        public void DoLoadSlot(Key key)
        {
            this.Confirmation.DoSlotAction(SlotParams.SlotActionEnum.Restore, key);
        }
    }
}
