/*
 * Lists, for multi-selection, the phemes that the combat round still has available for a spell. It
 * exposes the current selection and can restore an earlier selection by Guid. When hosted in a
 * popup window through HostWindow, hovering an item shows its description in that window, and
 * closing the tooltip hands back to the window's default description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telmero.CombatAndDuel;
using Telmero.DateAndTime;
using Telmero.Storage;
using Telmero.UI.Controls;
using Telmero.UI.Views.Common;
using ContentModel;
using Telmero.UI.Views.Calendar;

namespace Telmero.UI.Views.Duel
{
    public partial class PhemesControl : UserControl, IPhemesControl
    {
        Wrappers.SpellEx _spellEx;
        CombatRound _round;

        public CombatRound Round { get { return _round; } }
        public Wrappers.SpellEx SpellEx { get { return _spellEx; } }

        /// <summary>
        /// A new list is built on each call, in SelectedItems order; any non-Pheme item would make
        /// the foreach cast throw.
        /// </summary>
        public List<Pheme> SelectedPhemes
        {
            get
            {
                List<Pheme> list = new List<Pheme>();
                foreach (Pheme pheme in this.phemesListBox.SelectedItems)
                {
                    list.Add(pheme);
                }

                return list;
            }
        }

        public IPopupWindow HostWindow { get; set; }

        public PhemesControl(CombatRound round, Wrappers.SpellEx spellEx)
        {
            InitializeComponent();
            this._round=round;
            _spellEx = spellEx;
            
            this.phemesListBox.ItemsSource = _round.GetResiduaryPhemes(_spellEx);
        }

        /// <summary>
        /// For each given pheme, selects the first not-yet-selected entry with the same Guid, and
        /// keeps existing selections. Given two phemes with Guid G and three matching entries, the
        /// first two entries are selected. Phemes with no match are ignored.
        /// </summary>
        public void MarkSelectedPhemes(List<Pheme> selectedPhemes)
        {
            foreach (var sp in selectedPhemes)
            {
                for (int i = 0; i<this.phemesListBox.Items.Count; i++)
                {
                    // Every list item must be a Pheme; otherwise phemecc is null and the Guid
                    // check throws.
                    var phemecc = this.phemesListBox.Items[i] as Pheme;

                    if (phemecc.Guid == sp.Guid && !this.phemesListBox.SelectedItems.Contains(phemecc))
                    {
                        this.phemesListBox.SelectedItems.Add(phemecc);
                        break;
                    }
                }
            }
        }

        private void ScrollList_Click(object sender, RoutedEventArgs e)
        {
            if (sender == this.scrollDown)
                this.phemesListBox.ScrollDown();
            else if (sender == this.scrollUp)
                this.phemesListBox.ScrollUp();
        }

        private void On_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            if (e.Source is ListBoxItem)
            {
                ListBoxItem item = (ListBoxItem)e.Source;

                // Content may be an EntityCountControl or a Pheme; in both cases the name becomes
                // the tooltip and the entity is passed to the host.
                if (item.Content is EntityCountControl)
                {
                    item.ToolTip = ((EntityCountControl)item.Content).Entity.GameDisplayName;

                    if (HostWindow != null)
                        HostWindow.SetDescription(((EntityCountControl)item.Content).Entity);
                }
                else if (item.Content is Pheme)
                {
                    item.ToolTip = ((Pheme)item.Content).GameDisplayName;

                    if (HostWindow != null)
                        HostWindow.SetDescription((Pheme)item.Content);
                }
            }
        }

        private void On_ToolTipClosing(object sender, ToolTipEventArgs e)
        {
            // Passing null makes the host fall back to describing its right list's selected item.
            if (e.Source is ListBoxItem && HostWindow != null)
                HostWindow.SetDescription(null);
        }
    }
}
