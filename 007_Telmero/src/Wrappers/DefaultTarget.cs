using ContentModel;

namespace Telmero.Wrappers
{
    /// <summary>
    /// The target of default values.
    /// </summary>
    public class DefaultTarget
    {
        /// <summary>
        /// Локальный класс, описывающий тип цели.
        /// </summary>
        public enum DefaultTargetType : byte
        {
            /// <summary>
            /// No Target.
            /// </summary>
            None,
            /// <summary>
            /// Single target.
            /// </summary>
            Single,
            /// <summary>
            /// Dual target.
            /// </summary>
            Dual,
            /// <summary>
            /// Presence target.
            /// </summary>
            Presence,
            /// <summary>
            /// The player picks the target.
            /// </summary>
            Picker
        }

        /// <summary>
        /// Default construcotr.
        /// </summary>
        public DefaultTarget()
        {
            // A new target starts as None and has no resolve info until SetResolvingInfo succeeds.
            TargetType = DefaultTargetType.None;
        }

        /// <summary>
        /// Type of the target.
        /// </summary>
        public DefaultTargetType TargetType { get; set; }

        /// <summary>
        /// Resolving information about the target.
        /// </summary>
        public Resolving.SelectionItemResolveInfo ResolveInfo { get; set; }

        /// <summary>
        /// The effect.
        /// </summary>
        public EffectEx EffectEx { get; set; }

        /// <summary>
        /// Gets the resolve status.
        /// </summary>
        public Resolving.ResolveStatus ResolveStatus
        {
            get
            {
                // The status depends only on whether resolve info was set, not on the effect's own
                // status.
                if (ResolveInfo == null)
                {
                    return Resolving.ResolveStatus.Failure;
                }
                return Resolving.ResolveStatus.Success;
            }
        }

        /// <summary>
        /// Sets the resolving info.
        /// </summary>
        public void SetResolvingInfo(EffectEx effectEx)
        {
            // The effect is kept even when resolving failed; in that case the target type and info
            // stay as they were.
            this.EffectEx = effectEx;
            Resolving.EffectResolvingInfo effectResolvingInfo = effectEx.ResolvingInfo;

            if (effectEx.ResolveStatus != Resolving.ResolveStatus.Success || effectResolvingInfo.Target == null)
            {
                return;
            }

            Resolving.SelectionItemResolveInfo targetInfo = effectResolvingInfo.Target;
            // A relation selection counts as Dual and a presence selection as Presence; any other
            // selection is taken as Single.
            if (targetInfo is Resolving.SelectionRelationItemResolveInfo)
            {
                TargetType = DefaultTargetType.Dual;
            }
            else if (targetInfo is Resolving.SelectionPresenceItemResolveInfo)
            {
                TargetType = DefaultTargetType.Presence;
            }
            else
            {
                TargetType = DefaultTargetType.Single;
            }
            ResolveInfo = targetInfo;
        }
    }
}
