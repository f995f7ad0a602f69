/*
 * Lets the player build one round of a rimbal game. The panel shows the player's team and
 * attribute scores and offers a team play with its target, plus an optional key play with its
 * player and target. Update does nothing until the Loaded handler has assigned the team. The
 * selection handlers then cascade from key play action to key player to key target. Go packs the
 * current choices into a RimbalRoundPlay and passes it to CurrentGame.NextPlay. Open and Close
 * swap a door cover and the team view. Clicking the player's own character closes the panel, and
 * clicking any other character raises PlayerClick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Telmero.Core.Data;
using Telmero.Core.Interfaces;
using Telmero.Common.View;
using Telmero.Rimbal;
using ContentModel;
using Telmero.Storage;
using Telmero.Statistic;

namespace Telmero.UI.Views.Rimbal
{
    /// <summary>
    /// Interaction logic for PlayerRimbalControl.xaml
    /// </summary>
    public partial class PlayerRimbalControl : UserControl
    {
        /// <summary>
        /// Set only once the Loaded handler has assigned the team, which keeps Update from touching
        /// the controls earlier.
        /// </summary>
        private Boolean _teamLoaded;

        public PlayerRimbalControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised with the clicked character as sender, never for the player's own character.
        /// </summary>
        public event EventHandler PlayerClick;

        /// <summary>
        /// Refreshes the team and scores without touching any selection.
        /// </summary>
        public void UpdatePart()
        {
            _playerTeam.Update();
            UpdateStatistic();
        }

        public void Update()
        {
            if (!_teamLoaded)
                return;
            UpdatePart();
            List<RimbalTeamPlay> plays = Repository.Game.RimbalSystem.CurrentGame.GetPossiblePlayerTeamPlayList();
            _teamPlayAction.SourceObjects = plays;
            RimbalTeamPlay play1 = null;
            // The default team play is the first Offence play, then the first Defence play, else
            // none.
            play1 = plays.Find(delegate(RimbalTeamPlay teamPlay)
            { return teamPlay.PlayType == RimbalTeamPlayType.Offence; });
            if(play1 == null)
            {
                play1 = plays.Find(delegate(RimbalTeamPlay teamPlay)
                { return teamPlay.PlayType == RimbalTeamPlayType.Defence; });
            }
            _teamPlayAction.SelectedObject = play1;
            _teamPlayAction.Update();

            _keyPlayAction.SourceObjects =  Repository.Game.RimbalSystem.CurrentGame.GetPossiblePlayerKeyPlayList();
            // The key play resets to none on every Update.
            _keyPlayAction.SelectedObject = null;
            _keyPlayAction.Update();

            // These run after both action lists are set, so all three dependent selections end up
            // empty and disabled whatever the change handlers loaded.
            DisableSelection(_teamPlayTarget);
            DisableSelection(_keyPlayTarget);
            DisableSelection(_keyPlayPlayer);
        }

        public RimbalGameResult Go()
        {
            RimbalRoundPlay roundPlay = new RimbalRoundPlay();
            // Always a played round, never a forfeit.
            roundPlay.Forfeiture = false;
            roundPlay.Team = _playerTeam.Team;
            roundPlay.TeamPlay = _teamPlayAction.SelectedObject as RimbalTeamPlay;
            // A Spell goes to TeamPlaySpell. Anything else is stored as a Character target, and a
            // non-Character leaves it null.
            if (_teamPlayTarget.SelectedObject is Spell)
            {
                roundPlay.TeamPlaySpell = (Spell)_teamPlayTarget.SelectedObject;
            }
            else
            {
                roundPlay.TeamPlayTarget = _teamPlayTarget.SelectedObject as Character;
            }

            // Key play fields stay unset unless a key play is chosen.
            if (_keyPlayAction.SelectedObject != null)
            {
                roundPlay.KeyPlay = _keyPlayAction.SelectedObject as RimbalTeamPlay;
                roundPlay.KeyPlayCharacter = _keyPlayPlayer.SelectedObject as Character;
                if (_keyPlayTarget.SelectedObject is Spell)
                {
                    roundPlay.KeyPlaySpell = (Spell)_keyPlayTarget.SelectedObject;
                }
                else
                {
                    roundPlay.KeyPlayTarget = _keyPlayTarget.SelectedObject as Character;
                }
            }
            return Repository.Game.RimbalSystem.CurrentGame.NextPlay(roundPlay);
        }

        private void UpdateStatistic()
        {
            UpdateAttribute(_strength, AttributeType.Strength);
            UpdateAttribute(_luck, AttributeType.Luck);
            UpdateAttribute(_intellege, AttributeType.Intelligence);
            UpdateAttribute(_insight, AttributeType.Insight);

            UpdateAttribute(_fitness, AttributeType.Fitness);
            UpdateAttribute(_finesse, AttributeType.Finesse);
            UpdateAttribute(_charm, AttributeType.Charm);
        }

        /// <summary>
        /// The parameter receives whichever score control is passed, not only the strength one.
        /// </summary>
        private void UpdateAttribute(RimbalScoreControl _strength, AttributeType attributeType)
        {
            // Scores always come from the current game's player team, whatever team the panel
            // displays.
            _strength.Score = Repository.Game.RimbalSystem.CurrentGame.PlayerTeam.GetAttributeValue(attributeType);
        }

        /// <summary>
        /// Keeps the current selection while that character is still on the field. Otherwise it
        /// falls back to the captain if fielded, then the first field player, then null. For
        /// example, a selected player who has left the field is replaced by a fielded captain. An
        /// empty field list disables the control.
        /// </summary>
        private void LoadSelectionControlPlayers(RimbalTeam team, RimbalSelectionControl ctrl)
        {
            List<Character> players = team.FieldPlayers;
            ctrl.SourceObjects = players;
            Character currentCharacter = ctrl.SelectedObject as Character;
            if (currentCharacter == null || !players.Contains(currentCharacter))
            {
                if (players.Contains(team.Captain))
                {
                    ctrl.SelectedObject = team.Captain;
                }
                else
                {
                    ctrl.SelectedObject = players.Count > 0 ? players[0] : null;
                }
            }
            ctrl.Enable(players.Count > 0);
            ctrl.Update();
        }

        public void Close()
        {
            // The door covers the team while closed.
            _door.Visibility = Visibility.Visible;
            _team.Visibility = Visibility.Hidden;
        }

        public void Open()
        {
            _door.Visibility = Visibility.Hidden;
            _team.Visibility = Visibility.Visible;
        }

        private void _closeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void _openButton_Click(object sender, RoutedEventArgs e)
        {
            Open();
        }

        /// <summary>
        /// The target list is offered only when the rimbal system allows a target for this play
        /// type. Spell lists the player team's spells with the first one picked. Strike, Check and
        /// Fatigue list the AI team's field players. Heal and Recover leave the list as it was.
        /// </summary>
        private void _teamPlayAction_SelectedObjectChanged(object sender, EventArgs e)
        {
            // The direct cast accepts null but throws for any object that is not a RimbalTeamPlay.
            RimbalTeamPlay teamPlay = (RimbalTeamPlay)_teamPlayAction.SelectedObject;
            Boolean enabled = false;
            if (teamPlay != null)
            {
                enabled = Repository.Game.RimbalSystem.IsPlayTargetEnabled(teamPlay.PlayType);
                if (enabled)
                {
                    switch (teamPlay.PlayType)
                    {
                        case RimbalTeamPlayType.Heal:
                        case RimbalTeamPlayType.Recover:
                            break;
                        case RimbalTeamPlayType.Spell:
                            List<Spell> spells = Repository.Game.RimbalSystem.CurrentGame.PlayerTeam.GetSpellList();
                            _teamPlayTarget.SourceObjects = spells;
                            if (spells.Count > 0)
                            {
                                _teamPlayTarget.SelectedObject = spells[0];
                            }
                            break;
                        case RimbalTeamPlayType.Strike:
                        case RimbalTeamPlayType.Check:
                        case RimbalTeamPlayType.Fatigue:
                            LoadSelectionControlPlayers(Repository.Game.RimbalSystem.CurrentGame.AITeam, _teamPlayTarget);
                            break;

                    }
                }
            }
            else
            {
                // The target list is cleared only when no play is selected. A play whose target is
                // not allowed keeps its old list and is merely disabled below.
                _teamPlayTarget.SourceObjects = null;
                _teamPlayTarget.SelectedObject = null;
            }
            _teamPlayTarget.Update();
            _teamPlayTarget.Enable(enabled);
        }

        private void _keyPlayAction_SelectedObjectChanged(object sender, EventArgs e)
        {
            RimbalTeamPlay teamPlay = _keyPlayAction.SelectedObject as RimbalTeamPlay;
            if (teamPlay == null)
            {
                DisableSelection(_keyPlayPlayer);
                DisableSelection(_keyPlayTarget);
                return;
            }
            // This chain feeds the next one: choosing a key play loads the key players, and the
            // key player then drives the key target.
            _keyPlayPlayer.Enable(true);
            LoadSelectionControlPlayers(Repository.Game.RimbalSystem.CurrentGame.PlayerTeam, _keyPlayPlayer);
            // Called directly so the target is rebuilt for the freshly loaded player even if the
            // player selection itself did not change.
            _keyPlayPlayer_SelectedObjectChanged(null, null);
            // Runs after the player handler, so a play without an allowed target wipes whatever
            // that handler loaded.
            Boolean enabled = Repository.Game.RimbalSystem.IsPlayTargetEnabled(teamPlay.PlayType);
            if (!enabled)
            {
                DisableSelection(_keyPlayTarget);
            }

        }

        /// <summary>
        /// Also called with null sender and arguments from the key play handler.
        /// </summary>
        private void _keyPlayPlayer_SelectedObjectChanged(object sender, EventArgs e)
        {
            RimbalTeamPlay teamPlay = _keyPlayAction.SelectedObject as RimbalTeamPlay;
            Character character = _keyPlayPlayer.SelectedObject as Character;
            if (teamPlay == null)
            {
                DisableSelection(_keyPlayTarget);
                return;
            }
            switch (teamPlay.PlayType)
            {
                case RimbalTeamPlayType.Spell:
                    // Spells come from the chosen character's spell statistic. With no
                    // spells the target is cleared.
                    List<PersistEntity> spells = Repository.Game.CharacterSystem.GetValues(character, StatisticKey.Spells);
                    if (spells.Count > 0)
                    {
                        _keyPlayTarget.SourceObjects = spells;
                        _keyPlayTarget.SelectedObject = spells[0];
                        _keyPlayTarget.Enable(true);
                        _keyPlayTarget.Update();
                    }
                    else
                    {
                        DisableSelection(_keyPlayTarget);
                    }
                    break;
                case RimbalTeamPlayType.Strike:
                case RimbalTeamPlayType.Check:
                case RimbalTeamPlayType.Fatigue:
                    LoadSelectionControlPlayers(Repository.Game.RimbalSystem.CurrentGame.AITeam,_keyPlayTarget);
                    break;
                // These play types leave the key target as it was.
                case RimbalTeamPlayType.Heal:
                case RimbalTeamPlayType.Recover:
                case RimbalTeamPlayType.UseCommandItem:
                    break;
                // A Combo never takes a target.
                case RimbalTeamPlayType.Combo:
                    DisableSelection(_keyPlayTarget);
                    break;
            }

        }

        /// <summary>
        /// Disables first, then clears the list and the selection, then refreshes the control.
        /// </summary>
        private void DisableSelection(RimbalSelectionControl ctrl)
        {
            ctrl.Enable(false);
            ctrl.SourceObjects = null;
            ctrl.SelectedObject = null;
            ctrl.Update();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Any exception here is swallowed. If it happens before _teamLoaded is set, later
            // Update calls stay no-ops.
            try
            {
                _playerTeam.Team = Repository.Game.RimbalSystem.CurrentGame.PlayerTeam;
                _teamLoaded = true;
                Update();
            }
            catch (Exception)
            {
                
            }
        }

        private void _playerTeam_PlayerClick(object sender, EventArgs e)
        {
            // Compares the sender with the player object by reference.
            if (sender == Repository.Game.SystemObjects.Player)
            {
                this.Close();
            }
            else
            {
                if (PlayerClick!=null)
                {
                    PlayerClick(sender,EventArgs.Empty);
                }
            }
        }
    }
}
