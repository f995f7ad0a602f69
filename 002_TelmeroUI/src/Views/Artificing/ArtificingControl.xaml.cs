/*
 * A WPF control for crafting. The player picks an item from a list, chooses ingredient instances
 * for it and tries to make it through the game's artificing system, and the outcome is shown as a
 * rich-text document. When the control loads, LoadItems fetches the player's craftable items, and
 * once their list containers exist SetEnabledItems greys out the ones that cannot be made.
 * Selecting an item sets ActiveItem, which shows its requirements, binds the matching ingredient
 * instances and re-marks the ingredients already chosen. Ingredient selection changes are
 * forwarded to the artificing system, and the artifice button attempts the craft and shows a
 * success or failure document.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Telmero.UI.Controls;
using TextBlock = System.Windows.Controls.TextBlock;
using Telmero.Wrappers;
using Telmero.Common.Commands;
using Telmero.Storage;
using ContentModel;

namespace Telmero.UI.Views.Artificing
{
    /// <summary>
    /// Interaction logic for ArtificingControl.xaml
    /// </summary>
    public partial class ArtificingControl : UserControl
    {
    	#region Private Fields
        /// <summary>
        /// While false, IngredientsListBox_SelectionChanged ignores selection changes. ShowItemInfo
        /// clears it only while it re-marks selections in code.
        /// </summary>
        bool _useArtificingSystem = true;
        /// <summary>
        /// Holds whatever the items list reports as selected, so it is not always an ItemEx.
        /// </summary>
        object _activeItem;
        /// <summary>
        /// Optional receiver for the craft result, stored under the key "Artifice". It receives
        /// null when the craft fails.
        /// </summary>
        CommandParam _param;
        #endregion

        #region Constructor
        public ArtificingControl()
        {
            InitializeComponent();
        }
        #endregion

        #region Auto-Properties
        public CommandParam ArtificeParam
        {
           get { return _param; }
           set { _param = value; }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Assigning null stores null but leaves the shown info untouched. A value that is not an
        /// ItemEx reaches ShowItemInfo as null, which then does nothing.
        /// </summary>
        public object ActiveItem
        {
            get { return _activeItem; }
            set
            {
                _activeItem = value;
                if (_activeItem != null)
                    ShowItemInfo(_activeItem as ItemEx);
            }
        }
        #endregion
        #region Public Events
        public event EventHandler Artificed;
        /// <summary>
        /// Raises the event with a null sender rather than this control.
        /// </summary>
        protected virtual void OnArtificed()
        {
            if (Artificed != null) Artificed(null, EventArgs.Empty);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Rebinds the craftable items for the player and empties the ingredient list so instances
        /// from the previous item do not linger. It runs on load and again after each successful
        /// craft, so the grey/black flags follow the changed inventory.
        /// </summary>
        void LoadItems()
        {
            IList<ItemEx> itemEx = Repository.Game.ArtificingSystem.GetItemExsForArtifice(Repository.Game.SystemObjects.Player);
            _itemsListBox.ItemsSource = itemEx;
            // Containers are generated after ItemsSource is set, not at once, so the colouring
            // waits for the generator's status to change.
            _itemsListBox.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
            _ingredientsListBox.ItemsSource = null;
        }

        void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            SetEnabledItems();
        }

        void SetEnabledItems()
        {
            // Nothing is coloured until generation is complete. Even then ContainerFromIndex can
            // return null for items with no container, hence the null check below.
            if (_itemsListBox.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated) return;
            for (int i = 0; i < _itemsListBox.Items.Count; i++)
            {
                ListBoxItem lbItem = _itemsListBox.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
                if (lbItem != null)
                {
                    ItemEx item = _itemsListBox.Items[i] as ItemEx;
                    if (item != null)
                    {
                        // One failed check is enough to grey the entry. For example, an item with
                        // ingredients and a met prerequisite but no backpack room turns gray. The
                        // colour is only visual and the entry stays selectable.
                        if (!item.HasFreeSizeInBackpack || !item.HasIngredients || !item.HasSuccessPrerequisite)
                        {
                            lbItem.Foreground = new SolidColorBrush(Colors.Gray);
                        }
                        else
                        {
                            lbItem.Foreground = new SolidColorBrush(Colors.Black);
                        }
                    }

                }
            }
        }
        #endregion

        #region Event Handlers
        private void _itemsListDownButton_Click(object sender, RoutedEventArgs e)
        {
            _itemsListBox.ScrollDown();
        }

        private void _itemsListUpButton_Click(object sender, RoutedEventArgs e)
        {
            _itemsListBox.ScrollUp();
        }

        private void ItemsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ActiveItem = _itemsListBox.SelectedItem;
        }

        private void _ingredientsListDownButton_Click(object sender, RoutedEventArgs e)
        {
            _ingredientsListBox.ScrollDown();
        }

        private void _ingredientsListUpButton_Click(object sender, RoutedEventArgs e)
        {
            _ingredientsListBox.ScrollUp();
        }

        /// <summary>
        /// Each newly selected instance goes to the artificing system if CanSelectIngredient allows
        /// it; otherwise it is taken back out of the list's selection. Each deselected instance is
        /// reported to DeselectIngredient.
        /// </summary>
        private void IngredientsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns when no item is selected, or while ShowItemInfo is marking ingredients in
            // code, so those changes are not sent to the artificing system.
            if (_itemsListBox.SelectedItem == null || !_useArtificingSystem)
                return;
            ItemEx itemEx = _itemsListBox.SelectedItem as ItemEx;
            foreach (object addedItem in e.AddedItems)
            {
                if (Repository.Game.ArtificingSystem.CanSelectIngredient(itemEx, addedItem as ItemInstance))
                    Repository.Game.ArtificingSystem.SelectIngredient(itemEx, addedItem as ItemInstance);
                else
                    _ingredientsListBox.SelectedItems.Remove(addedItem);
            }
            foreach (object deselectedItem in e.RemovedItems)
                Repository.Game.ArtificingSystem.DeselectIngredient(itemEx, deselectedItem as ItemInstance);
        }

        /// <summary>
        /// Any exception from LoadItems is caught and discarded, leaving the lists as they were.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadItems();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Acts only for an item that has a recipe. Otherwise the previous document and ingredient
        /// list stay shown.
        /// </summary>
        void ShowItemInfo(ItemEx itemEx)
        {
            if (itemEx != null && itemEx.Item.Recipe != null)
            {
                
                _result.Document = CreateItemRequiresDocument(itemEx);             
                var itemInstances = Repository.Game.ArtificingSystem.GetItemInstancesForIngredients(Repository.Game.SystemObjects.Player, itemEx);
                _ingredientsListBox.ItemsSource = itemInstances;
                // The flag must be false here so the Clear and Add calls in
                // MarkSelectedIngredients are not sent to the artificing system as player choices.
                // It must be set back to true afterwards, or later player clicks would be ignored.
                _useArtificingSystem = false;
                MarkSelectedIngredients(itemEx.Ingredients);
                _useArtificingSystem = true;
            }
        }

        /// <summary>
        /// Clears the whole selection, then reselects each instance in the given ingredients, the
        /// ones the ItemEx already holds.
        /// </summary>
        void MarkSelectedIngredients(IEnumerable<ItemInstance> ingredients)
        {
            _ingredientsListBox.SelectedItems.Clear();
            foreach (ItemInstance ingredient in ingredients)
                _ingredientsListBox.SelectedItems.Add(ingredient);            
        }

        /// <summary>
        /// Acts only when the selected entry is an ItemEx. The result is passed to ArtificeParam
        /// whether or not the craft succeeded.
        /// </summary>
        private void _artifice_Click(object sender, RoutedEventArgs e)
        {
            ItemEx itemEx = _itemsListBox.SelectedItem as ItemEx;
            if (itemEx == null) return;

            _artifice.IsEnabled = false;
            ItemInstance item = Repository.Game.ArtificingSystem.ArtificeItem(Repository.Game.SystemObjects.Player, itemEx);
            if (ArtificeParam != null) ArtificeParam.SetValue("Artifice", item);
            if (item != null)
            {
                // A success gets the white popup background and a failure the ochre one. Both are
                // relative pack URIs to images in the Telmero.UI assembly.
                _resultBackground.Source = new BitmapImage(new Uri("/Telmero.UI;component/Images/Miscellaneous/UI-Popup-Background-white.png", UriKind.Relative));
                _result.Document = CreateItemArtifisedDocument(item);
                // Reloading refreshes the availability flags after the craft and empties the
                // ingredient list.
                LoadItems();
            }
            else
            {
                _resultBackground.Source = new BitmapImage(new Uri("/Telmero.UI;component/Images/Miscellaneous/UI-Popup-Background-occre.png", UriKind.Relative));
                _result.Document = CreateArtificingFailedDocument(itemEx);
            }
        }
       
        /// <summary>
        /// Builds the item's name, a header, one line per recipe ingredient, a line break, and then
        /// one line for each check the item fails.
        /// </summary>
        FlowDocument CreateItemRequiresDocument(ItemEx itemEx)
        {
            Item item = itemEx.Item;
            FlowDocument flowDocument = new FlowDocument();
            Paragraph paragraph = new Paragraph();
           
            AddLine(item.GameDisplayName, 14, TextAlignment.Left, new Size(110, 20), new Thickness(0, 0, 0, 0), paragraph);
            AddLine("This item requires :", 12, TextAlignment.Left, new Size(110, 20), new Thickness(0, 0, 0, 0), paragraph);
            // The double cast passes the ingredients to CreateList as a non-generic ICollection.
            // It throws at run time if the collection does not implement that interface.
            CreateList((System.Collections.ICollection)(object)item.Recipe.Ingredients, paragraph);
            paragraph.Inlines.Add(new LineBreak());
            if (!itemEx.HasIngredients)            
                AddLine("Not enought ingredients", 12, TextAlignment.Left, new Size(110, 15), new Thickness(0, 0, 0, 0), paragraph);
            if (!itemEx.HasSuccessPrerequisite)                            
                AddLine("Prerequisite failed", 12, TextAlignment.Left, new Size(110, 15), new Thickness(0, 0, 0, 0), paragraph);
            if (!itemEx.HasFreeSizeInBackpack)                            
                AddLine("Not enought space in knapsack", 12, TextAlignment.Left, new Size(110, 15), new Thickness(0, 0, 0, 0), paragraph);
          
            flowDocument.Blocks.Add(paragraph);
            return flowDocument;
        }

        /// <summary>
        /// The reasons come from the same three ItemEx flags SetEnabledItems uses. When all three
        /// hold, only the headings and the item name appear.
        /// </summary>
        FlowDocument CreateArtificingFailedDocument(ItemEx item)
        {
            FlowDocument flowDocument = new FlowDocument();
            Paragraph paragraph = new Paragraph();
          
            AddLine("Obtain filed :", 12, TextAlignment.Center, new Size(130, 20), new Thickness(0, 0, 0, 0), paragraph);
            AddLine(item.GameDisplayName, 12, TextAlignment.Left, new Size(130, 20), new Thickness(0, 0, 0, 0), paragraph);
            AddLine("Reasons :", 12, TextAlignment.Center, new Size(130, 20), new Thickness(0, 0, 0, 0), paragraph);
            if (!item.HasIngredients)
                AddLine("Not all ingredients are selected", 12, TextAlignment.Left, new Size(110, 15), new Thickness(0, 0, 0, 0), paragraph);
            if (!item.HasSuccessPrerequisite)
                AddLine("Prerequisite failed", 12, TextAlignment.Left, new Size(110, 15), new Thickness(0, 0, 0, 0), paragraph);
            if (!item.HasFreeSizeInBackpack)
                AddLine("Not enought space in knapsack", 12, TextAlignment.Left, new Size(110, 15), new Thickness(0, 0, 0, 0), paragraph);
            
            flowDocument.Blocks.Add(paragraph);
            return flowDocument;
        }

        /// <summary>
        /// Returns an empty document for a null item. The craft result lists quality, worth and
        /// each ability by display name.
        /// </summary>
        FlowDocument CreateItemArtifisedDocument(ItemInstance item)
        {
            FlowDocument flowDocument = new FlowDocument();
            if (item != null)
            {
                Paragraph paragraph = new Paragraph();
               
                AddLine("You obtain :", 12, TextAlignment.Center, new Size(130, 20), new Thickness(0, 0, 0, 0), paragraph);
                AddLine(item.GameDisplayName, 12, TextAlignment.Center, new Size(130, 20), new Thickness(0, 0, 0, 0), paragraph);
                // The left padding of 20 indents the quality and worth lines under the centred
                // headings.
                AddLine(string.Format("Quality = {0}", item.Quality), 12, TextAlignment.Left, new Size(110, 15), new Thickness(20, 0, 0, 0), paragraph);
                AddLine(string.Format("Worth = {0}", item.Worth), 12, TextAlignment.Left, new Size(110, 15), new Thickness(20, 0, 0, 0), paragraph);
                AddLine("Abilities", 12, TextAlignment.Center, new Size(110, 20), new Thickness(3, 0, 0, 0), paragraph);
                CreateList((System.Collections.ICollection)(object)item.Abilities, paragraph);
                
                flowDocument.Blocks.Add(paragraph);
            }
            return flowDocument;
        }

        /// <summary>
        /// Adds one TextBlock, 15 high, and a LineBreak for each element, so every entry sits on
        /// its own line. Each element must be a PersistEntity or the cast throws, and an empty
        /// collection adds nothing.
        /// </summary>
        void CreateList(System.Collections.ICollection dataObjects, Paragraph paragraph)
        {
        	TextBlock tb;
        	foreach(object obj in dataObjects) {
        		tb = new TextBlock {
        			Style = (Style)Resources["TextStyle"],
        			Height = 15,
					TextAlignment = TextAlignment.Left,
					Padding = new Thickness(0,0,0,0),
					Text = ((PersistEntity)obj).GameDisplayName,
					FontSize = 12,
					TextTrimming =TextTrimming.CharacterEllipsis
        		};
				paragraph.Inlines.Add(tb);
				paragraph.Inlines.Add(new LineBreak());
        	}
        }
        
        /// <summary>
        /// Adds a single fixed-size TextBlock with no LineBreak after it. Whether the next line
        /// starts below it depends on its width against the width of the document, and text longer
        /// than the width is cut off with an ellipsis.
        /// </summary>
        void AddLine(string text, int fontSize, TextAlignment aligment, Size size, Thickness padding, Paragraph paragraph)
        {
        	TextBlock tb = new TextBlock {
        			Style = (Style)Resources["TextStyle"],
        			Height = size.Height,
        			Width = size.Width,
					TextAlignment = aligment,
					Padding = padding,
					FontSize = fontSize,
					Text = text,
					TextTrimming =TextTrimming.CharacterEllipsis
        		};	
			paragraph.Inlines.Add(tb);
        }
        #endregion
    }
}
