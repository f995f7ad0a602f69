/*
 * Empty base that makes two-object keys persistable entities.
 */
using ContentModel;

namespace Telmero.Storage
{
    public class BaseTwoObjectKey : PersistEntity
    {
        
    }
}
