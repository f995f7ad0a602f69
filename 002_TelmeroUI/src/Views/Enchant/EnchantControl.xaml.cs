/*
 * Code-behind for an enchanting panel. On load it fills an item list from the enchant system and
 * builds one count control per pheme. Selecting an item shows its affinities, its enchanted phemes
 * and its template description. The enchant button queues each selected pheme as many times as its
 * count, runs the enchant, then shows the obtained phemes and the possible spells. Choosing a
 * spell enchants the item, records the item and abilities in the shared CommandParam and raises
 * Enchanted, so the spell step only becomes reachable after a pheme enchant.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Documents;
using Telmero.Common.Commands;
using Telmero.Storage;
using ContentModel;

namespace Telmero.UI.Views.Enchant
{
    using Ability = ContentModel.Ability;
    public partial class EnchantControl : UserControl
    {
        /// <summary>
        /// Raised after every spell enchant with a null sender and empty args, whether or not an
        /// ability was gained.
        /// </summary>
        public event EventHandler Enchanted;

        /// <summary>
        /// Set from the repository's player on load; only LoadItems reads it, while the other
        /// methods fetch the player from the repository again.
        /// </summary>
        Character _character;
        /// <summary>
        /// Optional bag that EnchantSpell writes "EnchantItem" and "EnchantAbilities" into; when it
        /// is null nothing is recorded.
        /// </summary>
        CommandParam _param;

        public EnchantControl()
        {
            InitializeComponent();
        }

        public CommandParam EnchantParam
        {
            get { return _param; }
            set { _param = value; }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Any exception while loading is swallowed, so the lists may simply stay empty with no
            // error shown.
            try
            {
                _character = Repository.Game.SystemObjects.Player;

                LoadItems();
                LoadPhemes();
            }
            catch
            {
            }
        }

        #region Items
        private void LoadItems()
        {
            _itemsListBox.ItemsSource = Repository.Game.EnchantSystem.GetItemIntstancesForEnchant(_character);
        }

        private void ItemsListDownButton_Click(object sender, RoutedEventArgs e)
        {
            _itemsListBox.ScrollDown();
        }

        private void ItemsListUpButton_Click(object sender, RoutedEventArgs e)
        {
            _itemsListBox.ScrollUp();
        }
        #endregion

        #region Phemes
        private void LoadPhemes()
        {
            _phemesListBox.Items.Clear();
            IList<Pheme> phemes = Repository.Game.EnchantSystem.GetPhemesForEnchant(Repository.Game.SystemObjects.Player);
            foreach (Pheme pheme in phemes)
            {
                    // Each pheme is wrapped in a ListBoxItem holding a count control that starts
                    // at 1 and ranges from 1 to 9; EnchantPhemes later reads this Count back
                    // through the container.
                    _phemesListBox.Items.Add(new ListBoxItem() { 
                        Content = new Views.Common.EntityCountControl() { Entity = pheme, Count = 1, MinCount = 1, MaxCount = 9 }
                    });
            }
        }
        private void PhemesListDownButton_Click(object sender, RoutedEventArgs e)
        {
            _phemesListBox.ScrollDown();
        }

        private void PhemesListUpButton_Click(object sender, RoutedEventArgs e)
        {
            _phemesListBox.ScrollUp();
        }

        private void PhemesListBox_ItemMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A right-button press is marked handled and leaves the current description unchanged.
            if (e.RightButton == MouseButtonState.Pressed)
            {
                e.Handled = true;
                return;
            }


            // The event source is the count control only when the click lands on it; any other
            // source clears the description.
            Common.EntityCountControl source = e.Source as Common.EntityCountControl;
            if (source != null && source.Entity is Pheme)
            {
                ShowPhemeDescription((Pheme)source.Entity);
            }
            else
            {
                ShowPhemeDescription(null);
            }
        }

        #region Description
        private void ShowPhemeDescription(Pheme pheme)
        {
            if (pheme != null)
                ShowDescription(pheme.Description);
            else
                ShowDescription(null);
        }

        private void ShowItemDescription(ItemInstance item)
        {
            if (item != null && item.Template != null)
                ShowDescription(item.Template.Description);
            else
                ShowDescription(null);
        }

        /// <summary>
        /// A null text clears the viewer; otherwise a one-paragraph document is built. This viewer
        /// is shared with the enchant result methods, so each overwrites the other's output.
        /// </summary>
        private void ShowDescription(String text)
        {
            if (text == null)
            {
                _description.Document = null;
                return;
            }

            FlowDocument doc = new FlowDocument();
            doc.PagePadding = new Thickness(8, 10, 8, 10);
            AddDescription(doc, text);
            _description.Document = doc;
        }

        private void AddDescription(FlowDocument doc, String text)
        {
            Paragraph par = new Paragraph();
            par.Style = (Style)Resources["DescriptionItemText"];
            par.Inlines.Add(text);
            doc.Blocks.Add(par);
        }

        /// <summary>
        /// Requires the control's template to contain a ScrollViewer named PART_ContentHost; if it
        /// is missing, the null result makes LineDown throw.
        /// </summary>
        private void DescriptionDownButton_Click(object sender, RoutedEventArgs e)
        {
            ((ScrollViewer)_description.Template.FindName("PART_ContentHost", _description)).LineDown();
        }

        private void DescriptionUpButton_Click(object sender, RoutedEventArgs e)
        {
            ((ScrollViewer)_description.Template.FindName("PART_ContentHost", _description)).LineUp();
        }
        #endregion
        #endregion

        //
        // item selection changed
        //
        private void ItemsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reads the selection from the list that raised the event; a null or non-item
            // selection clears the item description.
            ItemInstance item = ((UI.Controls.ExtraListBox)e.OriginalSource).SelectedItem as ItemInstance;
            if (item == null)
            {
                _itemDescription.Document = null;
                return;
            }

            FlowDocument doc = new FlowDocument();
            doc.PagePadding = new Thickness(8, 10, 8, 10);
            // The document lists the affinities, then the phemes already on the item, and a
            // placeholder line replaces each empty list.
            AddHeader(doc, "This Item has already Affinities:");
            if (item.Affinities.Count == 0)
            {

                AddBody(doc, "No affinity");
            }
            else
            {
                foreach (Affinity affinity in item.Affinities)
                {
                    AddBody(doc, affinity.GameDisplayName);
                }
            }

            AddHeader(doc, "This Item has already Phemes:");
            List<Pheme> phemes = Repository.Game.EnchantSystem.GetEnchantedPhemes(item);
            if (phemes.Count == 0)
            {
                AddBody(doc, "No phemes");
            }
            else
            {
                foreach (Pheme pheme in phemes)
                {
                    AddBody(doc, pheme.GameDisplayName);
                }
            }

            _itemDescription.Document = doc;

            // The template description goes to the separate description viewer, so one selection
            // updates both panels.
            ShowItemDescription(item);
        }

        //
        // item description
        //
        private void ItemDescriptionDownButton_Click(object sender, RoutedEventArgs e)
        {
            ((ScrollViewer)_itemDescription.Template.FindName("PART_ContentHost", _itemDescription)).LineDown();
        }

        private void ItemDescriptionUpButton_Click(object sender, RoutedEventArgs e)
        {
            ((ScrollViewer)_itemDescription.Template.FindName("PART_ContentHost", _itemDescription)).LineUp();
        }

        private void AddHeader(FlowDocument doc, String text)
        {
            Paragraph par = new Paragraph();
            par.Style = (Style)Resources["HeaderItemText"];
            par.Inlines.Add(text);
            doc.Blocks.Add(par);
        }

        private void AddBody(FlowDocument doc, String text)
        {
            Paragraph par = new Paragraph();
            par.Style = (Style)Resources["BodyItemText"];
            par.Inlines.Add(text);
            doc.Blocks.Add(par);
        }

        #region Enchant
        private void EnchantPhemes(object sender, RoutedEventArgs e)
        {
            // With no item selected the click does nothing and all controls stay enabled.
            ItemInstance item = _itemsListBox.SelectedItem as ItemInstance;
            if (item == null)
                return;

            // From here on, the item and pheme choices and the enchant button are locked, and the
            // spells panel is shown.
            _enchant.IsEnabled = false;
            _itemsListBox.IsEnabled = false;
            _phemesListBox.IsEnabled = false;
            _spells.Visibility = Visibility.Visible;

            // The selected entries are the ListBoxItems added in LoadPhemes, so the container
            // lookup yields the same item. For example, pheme A with count 3 and pheme B with
            // count 1 leads to four AddPotentialPheme calls, three of them for A.
            foreach (Object it in _phemesListBox.SelectedItems)
            {
                ListBoxItem lbItem = _phemesListBox.ItemContainerGenerator.ContainerFromItem(it) as ListBoxItem;
                Common.EntityCountControl eventCountControl = lbItem.Content as Common.EntityCountControl;
                Pheme pheme = eventCountControl.Entity as Pheme;

                int count = eventCountControl.Count;
                for (int i = 0; i < count; i++)
                {
                    Repository.Game.EnchantSystem.AddPotentialPheme(pheme, item);
                }
            }

            // The enchant runs only after every pheme has been queued, and it returns the phemes
            // actually obtained.
            List<Pheme> phemes = Repository.Game.EnchantSystem.EnchantPhemes(Repository.Game.SystemObjects.Player, item);
            ShowEnchantPhemesResult(phemes);
            ShowAvailableSpells(item);
        }

        private void ShowAvailableSpells(ItemInstance selectedItem)
        {
            // 执行刷新
            _spellsListBox.ItemsSource = null;
            // Setting ItemsSource to null first forces the list to rebuild, even when the call
            // returns the same collection instance.
            _spellsListBox.ItemsSource = Repository.Game.EnchantSystem.GetPotentiallySpells(Repository.Game.SystemObjects.Player, selectedItem);
        }

        private void ShowEnchantPhemesResult(List<Pheme> phemes)
        {
            // The result replaces whatever the description viewer showed, and "No phemes" appears
            // when the list is empty.
            FlowDocument doc = new FlowDocument();
            doc.PagePadding = new Thickness(8, 10, 8, 10);
            AddHeader(doc, "You obtain :");
            if (phemes.Count == 0)
            {
                AddBody(doc, "No phemes");
            }
            else
            {
                foreach (Pheme pheme in phemes)
                {
                    AddBody(doc, pheme.GameDisplayName);
                }
            }

            _description.Document = doc;
        }
        /// <summary>
        /// Writes to the same viewer as the pheme result and shows "No ability" when the enchant
        /// returned null.
        /// </summary>
        private void ShowEnchantSpellResult(Ability ability)
        {
            FlowDocument doc = new FlowDocument();
            doc.PagePadding = new Thickness(8, 10, 8, 10);
            AddHeader(doc, "You obtain the ability:");
            if (ability == null)
            {
                AddBody(doc, "No ability");
            }
            else
            {
                AddBody(doc, ability.GameDisplayName);
            }

            _description.Document = doc;
        }
        #endregion

        #region Spells
        private void SpellsListDownButton_Click(object sender, RoutedEventArgs e)
        {
            ((ScrollViewer)_spellsListBox.Template.FindName("PART_ContentHost", _spellsListBox)).LineDown();
        }

        private void SpellsListUpButton_Click(object sender, RoutedEventArgs e)
        {
            ((ScrollViewer)_spellsListBox.Template.FindName("PART_ContentHost", _spellsListBox)).LineUp();
        }

        private void EnchantSpell(object sender, RoutedEventArgs e)
        {
            // Either selection may be null and is passed to the enchant system as is.
            Spell spell = _spellsListBox.SelectedItem as Spell;
            ItemInstance item = _itemsListBox.SelectedItem as ItemInstance;
            Ability ability = Repository.Game.EnchantSystem.EnchantSpell(Repository.Game.SystemObjects.Player, item, spell);

            // 保存附魔后的物品到<参数>里
            if (_param != null)
            {
                // The item is stored only once, so later spell enchants keep the first item
                // recorded.
                if (_param.GetValue("EnchantItem") == null)
                {
                    _param.SetValue("EnchantItem", item);
                }

                // Abilities accumulate across calls: two enchants that each return an ability
                // leave two entries. A null ability is skipped, but the list is still written
                // back.
                List<Ability> abilities = _param.GetValue("EnchantAbilities") as List<Ability>;
                if (abilities == null)
                {
                    abilities = new List<Ability>();
                }

                if (ability != null)
                {
                    abilities.Add(ability);
                }

                _param.SetValue("EnchantAbilities", abilities);
            }

            // The spell list is refreshed from the item as it stands after this enchant.
            ShowAvailableSpells(item);

            ShowEnchantSpellResult(ability);
            if (this.Enchanted != null)
                this.Enchanted(null, EventArgs.Empty);
        }
        #endregion
    }
}
