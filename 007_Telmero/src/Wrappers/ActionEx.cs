/*
 * Exposes the wrapped Entity as a ContentModel.Action, or null when it is another type.
 */
using System;
using ContentModel;

namespace Telmero.Wrappers
{
    [Serializable]
    public class ActionEx : PrerequisiteWrapperBase
    {
        public ContentModel.Action Action
        {
            get { return Entity as ContentModel.Action; }
        }
    }
}
