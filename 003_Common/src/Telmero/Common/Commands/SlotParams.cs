/*
 * Keyboard parameters for slot commands: GetSlotIndex maps the inherited Key F1 to F5 onto slots 0
 * to 4, and SlotAction says whether a slot is stored or restored.
 */
using System.Windows.Input;

namespace Telmero.Common.Commands
{
    public class SlotParams : KeyboardParams
    {
        public SlotActionEnum SlotAction { get; set; }

        public int GetSlotIndex()
        {
            switch (this.Key)
            {
                case Key.F1:
                    return 0;

                case Key.F2:
                    return 1;

                case Key.F3:
                    return 2;

                case Key.F4:
                    return 3;

                case Key.F5:
                    return 4;

                // Any other key gives -1, meaning no slot.
                default:
                    return - 1;
            }
        }

        public enum SlotActionEnum
        {
            Store, Restore
        }
    }
}
