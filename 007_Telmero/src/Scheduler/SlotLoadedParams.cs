/*
 * Command parameter that carries a single slot index.
 */
using Telmero.Common.Commands;

namespace Telmero.Scheduler
{
    public class SlotLoadedParams : ICommandParam
    {
        public int SlotIndex { get; set; }
    }
}
