/*
 * GetFamilarDescription returns null, and the class holds no state.
 */
using Telmero.Core.Data;

namespace Telmero.Core.Adapters
{
    public class FamilarAdapter
    {
        public FamilarDescription GetFamilarDescription()
        {
            return null;

        }
    }
}
