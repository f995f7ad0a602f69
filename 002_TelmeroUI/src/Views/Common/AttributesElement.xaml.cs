/*
 * Shows one actor statistic as an uppercase label and its value. It redraws whenever Initialize or
 * a ProcessActorChange command supplies an AttributesCommandParam. The last actor received is kept
 * in a field, so later updates with other param types redraw for that same actor. Optional
 * delegates set by the host choose the value's colour and tooltip text; without a tooltip
 * delegate, the tooltip is built from the statistic key when it opens. A click without the right
 * button held sends a link command for the attribute or lore entry tied to the key.
 */
using System.Windows;

using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Documents;
using Telmero.Common.View;
using Telmero.Common.Commands;
using Telmero.Statistic;
using Telmero.Storage;
using Telmero.UI.Utilities;
using ContentModel;
using System.Windows.Media;

namespace Telmero.UI.Views.Common
{
    public partial class AttributesElement : UserControl, IView
    {
        public AttributesElement()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Actor whose statistic is shown. It persists between updates and stays null until the
        /// first AttributesCommandParam arrives.
        /// </summary>
        PersonalizedActor _actor;
        public delegate string TooltipDelegate(PersonalizedActor actor);
        public delegate Brush ColoredDelegate(PersonalizedActor actor);
        /// <summary>
        /// Optional. When set, its text becomes the tooltip of both the name and the value, and
        /// UserControl_ToolTipOpening skips building its own document.
        /// </summary>
        public TooltipDelegate TooltipValue { get; set; }

        /// <summary>
        /// Optional. When set, it is called on each update to pick the value's foreground brush.
        /// </summary>
        public ColoredDelegate Colored { get; set; }
        
        #region IView funcions
        /// <summary>
        /// Label override. When null or empty, the StatisticKey enum name is shown instead; either
        /// way the text is uppercased.
        /// </summary>
        public string DisplayName { get; set; }
        public StatisticKey StatisticKey { get; set; }
        public ViewIdentity ViewIdentity
        {
            get { return ViewIdentity.None; }
        }

        /// <summary>
        /// The control keeps no view state: reads return null and assigned values are discarded.
        /// </summary>
        public IViewState ViewState
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// No scroll position is tracked: reads always return 0 and writes are ignored.
        /// </summary>
        public double VerticalOffset
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        public void Initialize(ICommandParam param)
        {
            this.Update(param);
        }

        public void Process(IView source, Telmero.Common.Commands.ICommand command)
        {
            // Only ProcessActorChange triggers a redraw; every other command is ignored.
            switch (command.CommandKey)
            {
                case CommandEnum.ProcessActorChange:
                    this.Update(command.Param);
                    break;
                default:
                    break;
            }
        }

        private void Update(ICommandParam param)
        {
            // A param of another type, or null, leaves _actor unchanged, so the redraw below
            // reuses the previously set actor.
            AttributesCommandParam paramBox = param as AttributesCommandParam;
            if (paramBox != null)
            {
                _actor = paramBox.Actor;
            }

            // Nothing is written until an actor is known, so the XAML defaults stay visible until
            // the first valid param arrives.
            if (_actor != null)
            {
                // For example, with DisplayName empty and StatisticKey.Agility, the label reads
                // AGILITY.
                if (string.IsNullOrEmpty(DisplayName))
                    _name.Text = StatisticKey.ToString().ToUpper();
                else
                    _name.Text = DisplayName.ToUpper();

                // The value is looked up from the game's statistic system on every update rather
                // than cached.
                _value.Text = Repository.Game.StatisticSystem.GetEntityStatistic(_actor).GetValue(StatisticKey).ToString();

                if (Colored!=null)
                {
                    _value.Foreground = Colored(_actor);
                }

                if (TooltipValue != null)
                {
                    _value.ToolTip = TooltipValue(_actor);
                    // Name and value share one tooltip, so hovering either shows the same text.
                    _name.ToolTip = _value.ToolTip;
                }
            }
        }
        #endregion

        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A press with the right button held is marked handled and sends nothing.
            if (e.RightButton == MouseButtonState.Pressed)
            {
                e.Handled = true;
                return;
            }

            object content = null;

            // Knowledge and Mind both link to Intelligence. The condition and sense keys listed
            // below, and any unlisted key, leave content null.
            switch (StatisticKey)
            {
                case StatisticKey.Perception:
                    content = AttributeType.Insight;
                    break;
                case StatisticKey.Knowledge:
                    content = AttributeType.Intelligence;
                    break;
                case StatisticKey.Mind:
                    content = AttributeType.Intelligence;
                    break;
                case StatisticKey.Agility:
                    content = AttributeType.Finesse;
                    break;
                case StatisticKey.Endurance:
                    content = AttributeType.Fitness;
                    break;
                case StatisticKey.Force:
                    content = AttributeType.Strength;
                    break;
                case StatisticKey.Will:
                    content = AttributeType.Resolve;
                    break;
                case StatisticKey.StressLevel:
                    content = Repository.Game.InformationSystem.GetNamedLore("Stress");
                    break;
                case StatisticKey.VitalityLevel:
                    content = Repository.Game.InformationSystem.GetNamedLore("Vitality");
                    break;
                case StatisticKey.Size:
                    content = Repository.Game.InformationSystem.GetNamedLore("Encumbrance");
                    break;
                case StatisticKey.Concealability:
                    content = Repository.Game.InformationSystem.GetNamedLore("Concealment");
                    break;
                case StatisticKey.Condition:
                    break;
                case StatisticKey.SightCondition:
                    break;
                case StatisticKey.SightExtension:
                    break;
                case StatisticKey.SightVariability:
                    break;
                case StatisticKey.HearingRange:
                    break;
                case StatisticKey.SmellRange:
                    break;
                default:
                    break;
            }

            // Sent even when content is still null for unmapped keys.
            CommandHelper.SendLinkCommand(this, content);
        }

        private void UserControl_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            AttributesElement elem = e.Source as AttributesElement;
            if (elem != null)
            {
                // The generated document is used only when the host supplied no TooltipValue
                // delegate.
                if (elem.TooltipValue == null)
                {
                    Utilities.TooltipManager manager = new Utilities.TooltipManager();
                    FlowDocument doc = manager.GetAttributeInfo(elem.StatisticKey);
                    // Marking the event handled keeps an empty tooltip from opening; the empty
                    // document is still assigned below.
                    if (doc.Blocks.Count == 0)
                        e.Handled = true;
                    elem._tooltipContent.Document = doc;
                }
            }
        }
    }
}
