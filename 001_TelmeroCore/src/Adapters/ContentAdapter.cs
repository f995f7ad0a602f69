/*
 * Abstract base with a protected, empty constructor; it carries no state or behavior.
 */
using Telmero.Core.Data;

namespace Telmero.Core.Adapters
{
    public abstract class ContentAdapter
    {
        protected ContentAdapter()
        {
            
        }
    }
}
