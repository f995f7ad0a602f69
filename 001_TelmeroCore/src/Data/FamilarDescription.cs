/*
 * Data class with no members.
 */
namespace Telmero.Core.Data
{
    public class FamilarDescription
    {
        
    }
}
