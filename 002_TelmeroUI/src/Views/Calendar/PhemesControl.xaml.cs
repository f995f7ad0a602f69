/*
 * Lets the player pick from the phemes the character system lists for them, each with a count from
 * 0 to 9. Setting SpellEx to a non-null value rebuilds the list as one EntityCountControl per
 * pheme, sorted by display name and wrapped in a ListBoxItem. The plus and minus buttons keep each
 * row's selection in step with its count, while mouse presses elsewhere in a row are swallowed.
 * SelectedPhemes reads and writes the choice as a flat list in which each pheme appears as many
 * times as its count. Hovering a row sends its entity to the HostWindow's description area, which
 * is cleared when the tooltip closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Telmero.Statistic;
using Telmero.Storage;
using Telmero.UI.Controls;
using Telmero.UI.Views.Common;
using Telmero.Wrappers;
using ContentModel;

namespace Telmero.UI.Views.Calendar
{
  public partial class PhemesControl : UserControl, IPhemesControl
  {
    #region fields
    private SpellEx _spellEx;
    #endregion

    /// <summary>
    /// Assigning a non-null value rebuilds the whole list and resets every count to zero; null only
    /// clears the field and leaves the rows as they are.
    /// </summary>
    public SpellEx SpellEx
    {
      get { return this._spellEx; }
      set
      {
        this._spellEx = value;
        if (this._spellEx != null)
        {
          this.SetPhemesList();
        }
      }
    }

    /// <summary>
    /// Counts become repeats: a row whose Count is 3 adds its pheme three times, and rows at 0 add
    /// nothing, so an empty result means nothing is chosen.
    /// </summary>
    public List<Pheme> SelectedPhemes
    {
      get
      {
        List<Pheme> pheme = new List<Pheme>();

        foreach (ListBoxItem item in this._phemesListBox.Items)
        {
          if (item.Content is EntityCountControl)
          {
            EntityCountControl control = (EntityCountControl)item.Content;

            for (int i = 0; i < control.Count; i++)
            {
              pheme.Add(control.Entity as Pheme);
            }
          }
        }

        return pheme;
      }

      // Matching is by reference, so the list must hold the same Pheme instances the repository
      // returned. A pheme listed twice sets its row's Count to 2 and selects the row, and rows not
      // listed are deselected and set to 0. An empty list changes nothing.
      set
      {
        if (value.Count > 0)
        {
          foreach (ListBoxItem item in this._phemesListBox.Items)
          {
            EntityCountControl control = item.Content as EntityCountControl;
            int count = value.Count(pheme => Object.ReferenceEquals(pheme, control.Entity));

            if (count > 0)
            {
              item.IsSelected = true;
              control.Count = count;
            }
            else
            {
              item.IsSelected = false;
              control.Count = 0;
            }

          }
        }
      }
    }

    public IPopupWindow HostWindow { get; set; }

    public PhemesControl()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Reloads the player's phemes from the character system and builds one row for each, with
    /// every count starting at 0 and capped at 9. Rows are ordered by String.Compare on display
    /// names, which uses culture-aware ordering.
    /// </summary>
    private void SetPhemesList()
    {
      // Clearing first keeps rows from piling up when SpellEx is assigned more than once.
      this._phemesListBox.Items.Clear();

      List<PersistEntity> pheme = Repository.Game.CharacterSystem.GetValues(Repository.Game.SystemObjects.Player, StatisticKey.Phemes);

      if (pheme.Count > 0)
      {
        pheme.Sort((x, y) => String.Compare(x.GameDisplayName, y.GameDisplayName));
      }

      foreach (PersistEntity entity in pheme)
      {
        EntityCountControl control = new EntityCountControl { DisplayNameLenght = 11, Entity = entity, Count = 0, MinCount = 0, MaxCount = 9 };
        // Hooked on each control so that presses outside the buttons are filtered and the button
        // clicks can update the row's selection.
        control.PreviewMouseDown += new MouseButtonEventHandler(entityCountControl_PreviewMouseDown);
        control._plus_Button.Click += new RoutedEventHandler(_plus_Button_Click);
        control._minus_Button.Click += new RoutedEventHandler(this._minus_Button_Click);

        ListBoxItem item = new ListBoxItem { Content = control };

        this._phemesListBox.Items.Add(item);
      }
    }

    /// <summary>
    /// Walks up the visual tree from the pressed element. Unless a TransparentButton is found on
    /// the way, the press is marked handled, so it stops here and does not reach the row's own
    /// mouse handling.
    /// </summary>
    private void entityCountControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      DependencyObject control = e.OriginalSource as DependencyObject;
      while (control != null && !(control is TransparentButton))
      {
        control = VisualTreeHelper.GetParent(control);
      }

      if (!(control is TransparentButton))
      {
        e.Handled = true;
      }
    }

    /// <summary>
    /// Climbs from the clicked element to its ListBoxItem and makes the row's selection follow its
    /// Count as read here: above zero keeps the row selected, and zero deselects it.
    /// </summary>
    private void _minus_Button_Click(object sender, RoutedEventArgs e)
    {
      DependencyObject item = e.OriginalSource as DependencyObject;
      while (item != null && !(item is ListBoxItem))
      {
        item = VisualTreeHelper.GetParent(item);
      }

      if (item is ListBoxItem)
      {
        EntityCountControl entityCount = ((ListBoxItem)item).Content as EntityCountControl;
        if (entityCount != null)
        {
          ((ListBoxItem)item).IsSelected = entityCount.Count > 0;
        }
      }
    }

    /// <summary>
    /// Any plus click selects the row, even when its count is already at the maximum.
    /// </summary>
    private void _plus_Button_Click(object sender, RoutedEventArgs e)
    {
      DependencyObject item = e.OriginalSource as DependencyObject;
      while (item != null && !(item is ListBoxItem))
      {
        item = VisualTreeHelper.GetParent(item);
      }

      if (item is ListBoxItem)
      {
        ((ListBoxItem)item).IsSelected = true;
      }
    }

    /// <summary>
    /// Both arrow buttons share this handler, and the sender decides which way to scroll.
    /// </summary>
    private void ScrollList_Click(object sender, RoutedEventArgs e)
    {
      if (sender == scrollDown)
      {
        this._phemesListBox.ScrollDown();
      }
      else if (sender == scrollUp)
      {
        this._phemesListBox.ScrollUp();
      }
    }

    #region Tooltip with descriptions handling
    /// <summary>
    /// Fills the row's tooltip with the entity's display name just before it shows. When a host
    /// window is set, the entity's description is also shown there.
    /// </summary>
    private void On_ToolTipOpening(object sender, ToolTipEventArgs e)
    {
      if (e.Source is ListBoxItem)
      {
        ListBoxItem item = (ListBoxItem)e.Source;
        if (item.Content is EntityCountControl)
        {
          item.ToolTip = ((EntityCountControl)item.Content).Entity.GameDisplayName;

          if (this.HostWindow != null)
          {
            this.HostWindow.SetDescription(((EntityCountControl)item.Content).Entity);
          }
        }
      }
    }

    /// <summary>
    /// Passing null clears the host window's description when a row's tooltip closes.
    /// </summary>
    private void On_ToolTipClosing(object sender, ToolTipEventArgs e)
    {
      if ((e.Source is ListBoxItem) && this.HostWindow != null)
      {
        this.HostWindow.SetDescription(null);
      }
    }
    #endregion
  }
}
