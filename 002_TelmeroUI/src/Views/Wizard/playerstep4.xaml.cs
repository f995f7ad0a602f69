/*
 * Fourth page of the player-creation wizard, where a college and six class slots are chosen. On
 * load it lists the colleges from the repository, selects the player's current college and sends
 * WizardSetParams. A college change fills the slots: the college's own classes, sorted by name,
 * are fixed and disabled, and the rest offer additional classes from CharacterCreationSystem.
 * Picks are remembered per college, so switching back restores them. A class change rebuilds the
 * lists of the enabled slots so that no class is chosen twice. Handlers are detached during every
 * rebuild, and the choice is written to the player on WizardNextViewActivated or ShowWizard5.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telmero.Common.Commands;
using Telmero.Common.View;
using Telmero.Core.Interfaces;
using Telmero.Storage;
using ContentModel;

namespace Telmero.UI.Views.Wizard
{
	public partial class PlayerStep4
		: IContainerView
	{
		/// <summary>
		/// Six class slots in a fixed order; an index here matches the index in the stored lists
		/// and in player.Clazzes.
		/// </summary>
		private readonly ComboBox[] cmbBoxClazzArray;
		/// <summary>
		/// For each college, the class in each slot at the moment the user switched away from it;
		/// the college SelectionChanged handler writes and reads this.
		/// </summary>
		private readonly Dictionary<College, List<Clazz>> selectedClazzesByCollege =
			new Dictionary<College, List<Clazz>>();

		public PlayerStep4 ()
		{
			InitializeComponent();

			cmbBoxClazzArray = new[]
			                   	{
			                   		cmbBoxClazz1, cmbBoxClazz2, cmbBoxClazz3,
			                   		cmbBoxClazz4, cmbBoxClazz5, cmbBoxClazz6
			                   	};
		}

		#region IContainerView Members

		public ViewIdentity ViewIdentity
		{
			get { return ViewIdentity.PlayerStep4; }
		}

		public Telmero.Common.View.IViewState ViewState
		{
			get { return null; }
			set
			{
			}
		}

		public double VerticalOffset
		{
			get { return 0; }
			set
			{
			}
		}

		public void Process (Telmero.Common.View.IView source, Telmero.Common.Commands.ICommand command)
		{
			switch (command.CommandKey)
			{
				case CommandEnum.WizardNextViewActivated:
				// What the wizard sends this page before it moves on to page 5.
				case CommandEnum.ShowWizard5:
					SaveSelection();
					break;
			}
		}

		public void Initialize (Telmero.Common.Commands.ICommandParam param)
		{
		}

		#endregion

		private College SelectedCollege
		{
			get { return cmbBoxCollege.SelectedValue as College; }
		}

		private void SaveSelection ()
		{
			Player player = Repository.Game.SystemObjects.Player;

			// Null when nothing is selected.
			player.College = SelectedCollege;

			var clazzes = new List<Clazz>();
			foreach (ComboBox cmbBoxClazz in cmbBoxClazzArray)
			{
				// One entry per combo, so the list always has six entries, with null for an empty
				// slot.
				clazzes.Add(cmbBoxClazz.SelectedValue as Clazz);
			}
			player.Clazzes = clazzes;
		}

		private void UserControl_Loaded (object sender, RoutedEventArgs e)
		{
			var player = Repository.Game.SystemObjects.Player;

			// The handler is detached while the item list is replaced so the swap does not run it;
			// it is reattached before SelectedValue so selecting the player's college fills the
			// class slots.
			cmbBoxCollege.SelectionChanged -= cmbBoxCollege_SelectionChanged;
			cmbBoxCollege.ItemsSource = Repository.GetList<College>();
			cmbBoxCollege.SelectionChanged += cmbBoxCollege_SelectionChanged;
			cmbBoxCollege.SelectedValue = player.College;

			UpdateWizard();
		}

		private void cmbBoxCollege_SelectionChanged (object sender, SelectionChangedEventArgs e)
		{
			// The previous college's picks are saved before the slots are refilled, so they can be
			// restored later.
			if (e.RemovedItems.Count > 0)
			{
				var college = e.RemovedItems[0] as College;
				List<Clazz> selectedClazzes;
				if (selectedClazzesByCollege.ContainsKey(college))
				{
					selectedClazzes = selectedClazzesByCollege[college];
				}
				else
				{
					selectedClazzes = new List<Clazz>(cmbBoxClazzArray.Length);
					selectedClazzesByCollege.Add(college, selectedClazzes);
				}

				selectedClazzes.Clear();
				foreach (ComboBox classBox in cmbBoxClazzArray)
				{
					selectedClazzes.Add(classBox.SelectedValue as Clazz);
				}
			}

			// The class handlers are detached while slots are filled in code; otherwise each
			// assignment would rerun cmbBoxClazz_SelectionChanged.
			SubscribeOnCmbBoxClazzSelection(false);

			// newCollege is null when the selection is cleared; the college-class list is then
			// empty and every slot is treated as free.
			var newCollege = e.AddedItems.Count > 0 ? e.AddedItems[0] as College : null;
			if (newCollege != null)
			{
				_descriptionTextBox.Text = newCollege.Description;
			}

			IList<Clazz> college_clazzes = GetCollegeClazzes(newCollege);

			var addedClasses = new List<Clazz>();
			List<Clazz> currentSelectedClazzes =
				newCollege != null && selectedClazzesByCollege.ContainsKey(newCollege)
					? selectedClazzesByCollege[newCollege]
					: null;
			int i = 0;
			foreach (ComboBox cmbBox in cmbBoxClazzArray)
			{
				// The first N slots hold the college's N own classes, locked. For example, a
				// college with 2 classes locks slots 1–2 and leaves slots 3–6 to choose.
				if (i < college_clazzes.Count)
				{
					Clazz clazz = college_clazzes[i];
					cmbBox.ItemsSource = new[] { clazz };
					cmbBox.SelectedValue = clazz;
					cmbBox.IsEnabled = false;
				}
				else
				{
					// Queried again for each free slot, passing the classes already placed in
					// earlier free slots.
					IList<Clazz> additionalClasses = GetAdditionalClasses(newCollege, addedClasses);
					Clazz clazz = null;
					if (currentSelectedClazzes != null)
					{
						// A remembered pick for this college is restored by slot index, which
						// works because the stored lists always have six entries.
						clazz = currentSelectedClazzes[i];
					}
					else if (additionalClasses.Count > 0)
					{
						clazz = additionalClasses[0];
					}
					cmbBox.ItemsSource = additionalClasses;
					cmbBox.SelectedValue = clazz;
					// A slot with no additional classes on offer is disabled.
					cmbBox.IsEnabled = additionalClasses.Count > 0;
					addedClasses.Add(clazz);
				}
				++i;
			}

			// Removes each chosen class from the other slots' lists.
			CorrectCmbClazzItemsSources();
			SubscribeOnCmbBoxClazzSelection(true);
		}

		private void cmbBoxClazz_SelectionChanged (object sender, SelectionChangedEventArgs e)
		{
			SubscribeOnCmbBoxClazzSelection(false);

			var cmbBox = sender as ComboBox;
			if (cmbBox != null
			    && cmbBox.SelectedValue is Clazz)
			{
				_descriptionTextBox.Text = ((Clazz) cmbBox.SelectedValue).Description;
			}

			List<Clazz> selectedClazzes = GetSelectedClazzes();

			// Adjusts the snapshot by the event's removed and added items, adding no duplicates.
			foreach (Clazz clazz in e.RemovedItems)
			{
				selectedClazzes.Remove(clazz);
			}

			foreach (Clazz clazz in e.AddedItems)
			{
				if (!selectedClazzes.Contains(clazz))
				{
					selectedClazzes.Add(clazz);
				}
			}

			// Disabled slots hold a college's fixed class and are left untouched.
			foreach (ComboBox _cmbBox in cmbBoxClazzArray)
			{
				if (!_cmbBox.IsEnabled)
				{
					continue;
				}

				List<Clazz> additionalClasses = GetAdditionalClasses(SelectedCollege, selectedClazzes);
				var prevClazz = _cmbBox.SelectedValue as Clazz;
				Clazz currClazz = null;
				// The slot's current class is put back into its own list so it stays present and
				// selected.
				if (prevClazz != null)
				{
					additionalClasses.Add(prevClazz);
					currClazz = prevClazz;
				}
				else if (additionalClasses.Count > 0)
				{
					currClazz = additionalClasses[0];
				}
				additionalClasses.Sort(ClazzComparer);
				_cmbBox.ItemsSource = additionalClasses;
				_cmbBox.SelectedValue = currClazz;
			}

			CorrectCmbClazzItemsSources();
			SubscribeOnCmbBoxClazzSelection(true);
		}

		private List<Clazz> GetSelectedClazzes ()
		{
			var result = new List<Clazz>();
			foreach (ComboBox cmbBox in cmbBoxClazzArray)
				result.Add(cmbBox.SelectedItem as Clazz);
			return result;
		}

		private void CorrectCmbClazzItemsSources ()
		{
			var selectedClazzes = GetSelectedClazzes();
			
			foreach (var cmbBox in cmbBoxClazzArray)
			{
				// Only List<Clazz> sources are pruned; the single-item arrays of the locked slots
				// fail this cast and are skipped.
				var itemsSource = cmbBox.ItemsSource as List<Clazz>;
				if (itemsSource != null)
				{
					foreach (var selectedClazz in selectedClazzes)
					{
						// Removes classes chosen in other slots and keeps this slot's own
						// selection.
						if (selectedClazz != null && selectedClazz != (cmbBox.SelectedItem as Clazz))
							itemsSource.Remove(selectedClazz);
					}

					var selectedClazz1 = cmbBox.SelectedItem as Clazz;
					// The same List instance is reassigned through null because List<T> sends no
					// change notifications; the ComboBox rebuilds its items, and the saved
					// selection is then restored.
					cmbBox.ItemsSource = null;
					cmbBox.ItemsSource = itemsSource;
					cmbBox.SelectedItem = selectedClazz1;
				}
			}
		}

		/// <summary>
		/// Adds or removes the handler once per combo; calls must stay paired, or a change would
		/// run the handler more than once.
		/// </summary>
		private void SubscribeOnCmbBoxClazzSelection (bool subscribe)
		{
			foreach (ComboBox cmbBox in cmbBoxClazzArray)
			{
				if (subscribe)
				{
					cmbBox.SelectionChanged += cmbBoxClazz_SelectionChanged;
				}
				else
				{
					cmbBox.SelectionChanged -= cmbBoxClazz_SelectionChanged;
				}
			}
		}

		private void UpdateWizard ()
		{
			var wizardParams = new WizardParams
			                   	{
			                   		CanBack = true,
			                   		CanNext = true,
			                   		Caption = FindResource("Caption") as string
			                   	};

			// The wizard is allowed to go both back and forward; the caption comes from the
			// "Caption" resource.
			CommandDispatcher.Instance.SendCommand(this, new Command
			                                             	{
			                                             		CommandKey = CommandEnum.WizardSetParams,
			                                             		Param = wizardParams
			                                             	});
		}

		private static List<Clazz> GetCollegeClazzes (College college)
		{
			// A null college yields an empty list.
			if (college == null) return new List<Clazz>(0);
			var result = new List<Clazz>(college.Classes);
			result.Sort(ClazzComparer);
			return result;
		}

		private static List<Clazz> GetAdditionalClasses (College college, ICollection<Clazz> selectedClazzes)
		{
			var result = new List<Clazz>(Repository.Game.CharacterCreationSystem.GetAdditionalClasses(college, selectedClazzes));
			result.Sort(ClazzComparer);
			return result;
		}

		private static int ClazzComparer (Clazz a, Clazz b)
		{
			// Orders by Name with the invariant comparer; every class list on this page uses this
			// order.
			return Comparer.DefaultInvariant.Compare(a.Name, b.Name);
		}

		/// <summary>
		/// Shows the description of the current college or class when the drop-down opens; any
		/// other value leaves the text unchanged.
		/// </summary>
		private void cmbBoxCollege_DropDownOpened (object sender, System.EventArgs e)
		{
			var ctrl = sender as ComboBox;

			if (ctrl != null && ctrl.SelectedValue is PersistEntity)
			{
				if (ctrl.SelectedValue is College)
				{
					_descriptionTextBox.Text = ((College) ctrl.SelectedValue).Description;
					return;
				}

				if (ctrl.SelectedValue is Clazz)
				{
					_descriptionTextBox.Text = ((Clazz) ctrl.SelectedValue).Description;
				}
			}
		}
	}
}
