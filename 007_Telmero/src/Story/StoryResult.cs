/*
 * Serializable byte story outcome. Default is zero, so an unassigned result reads as Default.
 */
using System;

namespace Telmero.Story
{
    /// <summary>
    /// Итог истории.
    /// </summary>
    [Serializable]
    public enum StoryResult : byte
    {
        Default = 0,
        Success,
        Sacrifice,
        Failure
    }
}
