/*
 * Extends an AI table with persistence and disposal, adding a magnitude, a settable base table and
 * a list of AI effects.
 */
using System;
using System.Collections.Generic;
using ContentModel;

namespace Telmero.AI
{
    /// <summary>
    /// Represents an extended AI table.
    /// </summary>
    public interface IAITableEx : IAITable, global::Common.IPersistEntity, IDisposable
    {
        int Magnitude { get; set; }

        IAITable BaseTable { get; set; }

        /// <summary>
        /// Getter only, so callers change the list's contents but cannot replace the list.
        /// </summary>
        List<AIEffect> Effects { get; }
    }
}
