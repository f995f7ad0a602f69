using System;

namespace Telmero.UI.Utilities
{
    /// <summary>
    /// Marks a member that is reached only from outside the code (bindings, reflection), so it is
    /// not taken for unused.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class UsedImplicitlyAttribute : Attribute
    {
    }
}
