/*
 * Panel of attribute views for an actor. The constructor hands each child view colour and tooltip
 * callbacks, and those callbacks read the actor's statistics and inventory limits to return red or
 * black and a message. Initialize passes its parameter to every child in the panel. Process
 * forwards only the current-character change and ignores every other command. The IContextView
 * members return fixed values, and their setters do nothing.
 */
namespace Telmero.UI.Views.Common
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Markup;
	using Telmero.Inventory;
	using ContentModel;
	using System.Windows.Media;
	using Telmero.Storage;
	using Telmero.Statistic;
	using Telmero.Common.View;
	using Telmero.Core.Interfaces;
	using Telmero.Common.Commands;

	public partial class AdditionalAttributes : UserControl, IContextView
	{
		public AdditionalAttributes()
		{
			InitializeComponent();
			// Each callback takes the actor and queries the game's statistic and inventory systems
			// on every call, so results follow the current game state.
			this._stresses.Colored = ColorStress;
			this._vitality.Colored = ColorVitality;
			this._encumbrance.Colored = ColorSize;
			this._concealment.Colored = ColorConcealability;
			this._stresses.TooltipValue = TooltipStress;
			this._encumbrance.TooltipValue = TooltipSize;
			this._concealment.TooltipValue = TooltipConcealability;
		}
		
		public ViewIdentity ViewIdentity
		{
			get
			{
				return ViewIdentity.Empty;
			}
		}
		public IViewState ViewState
		{
			get
			{
				return null;
			}
			set
			{
			}
		}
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
			// The typed foreach casts each panel child to IView, so a child that does not
			// implement it throws InvalidCastException.
			foreach (IView item in this._attributesPanel.Children)
				item.Initialize(param);
		}
		public void Process(IView source, ICommand command)
		{
			switch (command.CommandKey)
			{
				default:
					break;
				// Only this command reaches the children; the default case drops all others.
				case CommandEnum.CurrentCharacterChanged:
					foreach (IView item in this._attributesPanel.Children)
						item.Process(source, command);
					break;
			}
		}
		private Brush ColorStress(PersonalizedActor actor)
		{
			// The comparison is strict. Stress 10 against a maximum of 10 stays black, while 11
			// turns red.
			if (Storage.Repository.Game.StatisticSystem.GetEntityStatistic(actor).GetValue(StatisticKey.StressLevel) >
				Storage.Repository.Game.StatisticSystem.GetEntityStatistic(actor).GetValue(StatisticKey.StressMaximum))
			{
				return Brushes.Red;
			}
			return Brushes.Black;
		}
		private Brush ColorVitality(PersonalizedActor actor)
		{
			// Red whenever vitality is below its maximum, e.g. 7 of 10. Only a full 10 of 10 gives
			// black.
			if (Storage.Repository.Game.StatisticSystem.GetEntityStatistic(actor).GetValue(StatisticKey.VitalityLevel) <
				Storage.Repository.Game.StatisticSystem.GetEntityStatistic(actor).GetValue(StatisticKey.VitalityMaximum))
			{
				return Brushes.Red;
			}
			return Brushes.Black;
		}
		private Brush ColorSize(PersonalizedActor actor)
		{
			// Only characters have an inventory checked. Any other actor is always black.
			if (actor is Character)
			{
				Inventory inv = Storage.Repository.Game.InventorySystem.GetInventory((Character)actor);
				if (Storage.Repository.Game.StatisticSystem.GetEntityStatistic(actor).GetValue(StatisticKey.Size) > inv.SizeLimit)
				{
					return Brushes.Red;
				}
			}
			return Brushes.Black;
		}
		private Brush ColorConcealability(PersonalizedActor actor)
		{
			if (actor is Character)
			{
				Inventory inv = Storage.Repository.Game.InventorySystem.GetInventory((Character)actor);
				// Same rule as ColorSize, but it compares the Concealability statistic against the
				// inventory's concealability limit.
				if (Storage.Repository.Game.StatisticSystem.GetEntityStatistic(actor).GetValue(StatisticKey.Concealability) > inv.ConcealabilityLimit)
				{
					return Brushes.Red;
				}
			}
			return Brushes.Black;
		}
		private string TooltipStress(PersonalizedActor actor)
		{
			int max = Storage.Repository.Game.StatisticSystem.GetEntityStatistic(actor).GetValue(StatisticKey.StressMaximum);
			int current = Storage.Repository.Game.StatisticSystem.GetEntityStatistic(actor).GetValue(StatisticKey.StressLevel);
			// Current stress comes first in the message and the maximum second, the reverse of the
			// order they are read above.
			return string.Format("Your current Stress is {0}. Your Stress Maximum is {1}.", current, max);
		}
		private string TooltipVitality(PersonalizedActor actor)
		{
			int max = Storage.Repository.Game.StatisticSystem.GetEntityStatistic(actor).GetValue(StatisticKey.VitalityMaximum);
			int current = Storage.Repository.Game.StatisticSystem.GetEntityStatistic(actor).GetValue(StatisticKey.VitalityLevel);
			return string.Format("Your current Vitality is {0}. Your Vitality Maximum is {1}.", current, max);
		}
		private string TooltipSize(PersonalizedActor actor)
		{
			// Non-characters get a null tooltip rather than text.
			if (actor is Character)
			{
				Inventory inv = Storage.Repository.Game.InventorySystem.GetInventory((Character)actor);
				return "You can carry " + inv.SizeLimit + ".";
			}
			return null;
		}
		private string TooltipConcealability(PersonalizedActor actor)
		{
			if (actor is Character)
			{
				Inventory inv = Storage.Repository.Game.InventorySystem.GetInventory((Character)actor);
				return "You can hide " + inv.ConcealabilityLimit + ".";
			}
			return null;
		}
	}
}
