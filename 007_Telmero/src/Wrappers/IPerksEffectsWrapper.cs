using System.Collections.Generic;

namespace Telmero.Wrappers
{
    /// <summary>
    /// Представляет интерфейс враппера, позволяющий управлять эффектами перков.
    /// </summary>
    public interface IPerksEffectsWrapper
    {
        /// <summary>
        /// The list can be replaced through the setter, so holders of the old list stop seeing
        /// changes.
        /// </summary>
        List<EffectEx> PerkEffects { get; set; }
    }
}
