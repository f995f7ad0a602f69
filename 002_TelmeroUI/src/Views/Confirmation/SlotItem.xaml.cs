/*
 * One slot button in a save/load list. Assigning a Slot switches the button to the saved-action
 * image. The load and save clicks turn SlotIndex into a function key and pass it to SlotControl,
 * which must be set before either button is clicked.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Telmero.Scheduler;
using Telmero.Common;
using Telmero.UI.Controls;
using Telmero.UI.Utilities;

namespace Telmero.UI.Views.Confirmation
{
    public partial class SlotItem : UserControl
    {
        private Slot _slot;

        public SlotItem()
        {
            InitializeComponent();
        }

        public Slot Slot
        {
            get { return _slot; }
            set
            {
                _slot = value;
                Update();
            }
        }

        public int SlotIndex { get; set; }

        private void Update()
        {
            // A null slot leaves the images as they are; they are not reset.
            if (_slot != null)
            {
                BitmapImage image = new BitmapImage(new Uri("/Telmero.UI;component/Images/Slots/Saved_Action.png", UriKind.Relative));
                _slotLoad_1.DefaultImageSource = image;
                _slotLoad_1.HoverImageSource = image;
                _slotLoad_1.PressedImageSource = image;
            }
        }

        public SlotList SlotControl { get; set; }

        private void loadCLick(object sender, RoutedEventArgs e)
        {
            SlotControl.DoLoadSlot(GetKey());
        }

        /// <summary>
        /// Indexes 0 to 3 map to F1 to F4, and any other index falls to F5; for example, SlotIndex
        /// 2 gives F3 and SlotIndex 7 gives F5.
        /// </summary>
        private Key GetKey()
        {
            if (SlotIndex == 0)
                return Key.F1;
            if (SlotIndex == 1)
                return Key.F2;
            if (SlotIndex == 2)
                return Key.F3;
            if (SlotIndex == 3)
                return Key.F4;
            return Key.F5;
        }

        private void saveClick(object sender, RoutedEventArgs e)
        {
            SlotControl.DoSaveSlot(GetKey());
        }

        private void UserControl_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // An empty slot marks the event handled, yet the document is still built from the null
            // slot.
            if (_slot == null)
                e.Handled = true;
            _tooltipScrollViewer.Document = new TooltipManager().GetSlotInfo(_slot);
        }

        private void UserControl_ToolTipClosing(object sender, ToolTipEventArgs e)
        {
        }
    }
}
