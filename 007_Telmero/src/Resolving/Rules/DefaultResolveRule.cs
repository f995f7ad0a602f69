/*
 * A serializable resolve rule that adds no members of its own to ResolveRule.
 */
using System;

using Common.Logger;

using ContentModel;

using Telmero.Storage;
using Telmero.Wrappers;

namespace Telmero.Resolving.Rules
{
    [Serializable]
    public class DefaultResolveRule : ResolveRule
    {
        public DefaultResolveRule()
        {
        }
    }
}
