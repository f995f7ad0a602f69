/*
 * Resolves special prerequisite paths. It rewrites a known path prefix, resolves the rewritten
 * path with whichever strategy the provider picks for it, and then puts the original path's
 * terminal node on the result. Paths not flagged as special prerequisites go through the default
 * strategy.
 */
using System;
using Telmero.Wrappers;

namespace Telmero.Resolving.Strategy
{
    [Serializable]
    public class PrerequisiteResolveStrategyEx : DefaultResolveStrategyEx
    {
        private const string c_OriginalString1 = "450001/450002/450022";
        private const string c_OriginalString2 = "450001/450002/450023";
        private const string c_OriginalString3 = "460001/460002/460900";
        private const string c_ReplaceString = "240001/240004";
        private readonly int[] i_OriginalString1 = new int[3] { 450001, 450002, 450022 };
        private readonly int[] i_OriginalString2 = new int[3] { 450001, 450002, 450023 };
        private readonly int[] i_OriginalString3 = new int[3] { 460001, 460002, 460900 };
        private readonly int[] i_ReplaceString = new int[2] { 240001, 240004 };

        public PrerequisiteResolveStrategyEx(
            ContentModel.PersonalizedActor initiator
            , global::Telmero.Resolving.Rules.ResolveRule resolveRule
            , global::Telmero.Resolving.SelectionInfo selectionInfo
            , global::Telmero.Resolving.IResolverChoiceSelector choiceSelector
            , global::Telmero.Wrappers.PrerequisiteWrapperBase action
            , global::Telmero.Wrappers.EffectEx effectEx
            , ResolveSection resolveSection)
            : base(initiator, resolveRule, selectionInfo, choiceSelector, action, effectEx, resolveSection)
        { }

        public override SelectionItemResolveInfo ProcessNodes()
        {
            if (!_info.IsSpecialPrerequisites)
            {
                return base.ProcessNodes();
            }

            // A null parse result ends resolution with null. Otherwise the delegated strategy
            // receives the same initiator, rule, selector, action, effect and section as this one.
            SelectionInfo selectionInfo = PrepareSelectionInfo(_info.Path);

            if (selectionInfo == null)
            {
                return null;
            }

            IResolveStrategy strategy = ResolveStrategyProvider.GetResolveStrategy(
                selectionInfo
                , _initiator
                , _securityLevelRule
                , _choiceSelector
                , _action
                , _effectEx
                , _resolveSection);
            SelectionItemResolveInfo result = strategy.ProcessNodes();
            
            if (result != null)
            {
                // The terminal node comes from the original selection info, not the rewritten one,
                // so the result still reports the node the prerequisite was written with.
                result.TerminalNode = GetTerminalNode(_info);
            }

            return result;
        }

        private SelectionInfo PrepareSelectionInfo(SelectionPath path)
        {
            SelectionPath intPath = path;
            
            // Each of the three known three-number prefixes is swapped for the same two-number
            // prefix. At most one branch runs because the checks are exclusive, and paths matching
            // none are parsed as given.
            if (intPath.StartsWith(i_OriginalString1))
            {
                intPath.Replace(i_OriginalString1, i_ReplaceString);
            }
            else if (intPath.StartsWith(i_OriginalString2))
            {
                intPath.Replace(i_OriginalString2, i_ReplaceString);
            }
            else if (intPath.StartsWith(i_OriginalString3))
            {
                intPath.Replace(i_OriginalString3, i_ReplaceString);
            }

            return SelectionItemHelper.ParsePath(intPath, true);
        }

        private global::Storage.ISelectionTerminalNode GetTerminalNode(SelectionInfo selectionInfo)
        {
            // Walks the node chain from the root and returns the first terminal node found, or
            // null when the chain has none.
            for (NodeItem ni = selectionInfo.RootNodeItem; ni != null; ni = ni.NextNodeItem)
            {
                if (ni.Node is global::Storage.ISelectionTerminalNode)
                    return (global::Storage.ISelectionTerminalNode)ni.Node;
            }
            return null;
        }
    }
}
