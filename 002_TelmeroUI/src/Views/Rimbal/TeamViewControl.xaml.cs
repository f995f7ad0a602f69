/*
 * Lays out one team in a grid in this order: a caption, the field players, a reserve header, the
 * reserves, the penalised players, and finally the team name. Each person is a TeamMemberControl
 * holding a reference back to this view. Setting Team rebuilds the whole grid through Update.
 * Players in the team's Red list are shown as injured whatever section they sit in.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Telmero.Rimbal;
using ContentModel;

namespace Telmero.UI.Views.Rimbal
{
    public partial class TeamViewControl : UserControl
    {
        /// <summary>
        /// Raised by Select with the chosen Character as sender rather than this control.
        /// </summary>
        public event EventHandler PlayerClick;
        private RimbalTeam _team;        
        public TeamViewControl()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Mirrors the caption's alignment. Existing member controls copy it only when Update next
        /// runs.
        /// </summary>
        public HorizontalAlignment PlayerAligment
        {
            get { return _teamCaption.HorizontalAlignment; }
            set { _teamCaption.HorizontalAlignment = value; } 
        }
        public RimbalTeam Team
        {
            get { return _team; }
            // Every assignment rebuilds the grid, so Team must not be null here.
            set { _team = value; Update(); }
        }
        public void Update()
        {
            // Clearing also removes the caption, reserve header and name elements, which is why
            // each one is added back below.
            _grid.Children.Clear();
            Grid.SetColumn(_teamCaption, 1);
            _grid.Children.Add(_teamCaption);
            int rowNumber = 0;
            List<ContentModel.Character> players = _team.FieldPlayers;
            // Field players take rows 1 to n under the caption. For example, 5 players, 2 reserves
            // and 1 penalised player give players rows 1–5, reserve header 6, reserves 7–8 and
            // penalised row 9.
            for (rowNumber = 0; rowNumber < players.Count; rowNumber++)
            {
                // Only field players can show the captain mark. Reserves and penalised players
                // always pass false.
                AppendMember(players[rowNumber], players[rowNumber] == _team.Captain, GetPlayerType(players[rowNumber], PlayerType.Default), rowNumber + 1);
            }
            _reserved.HorizontalAlignment = _teamCaption.HorizontalAlignment;
            Grid.SetRow(_reserved, rowNumber+1);
            Grid.SetColumn(_reserved, 1);
            _grid.Children.Add(_reserved);
            int reservedRow = 0;
            for (reservedRow = 0; reservedRow < _team.Reserved.Count; reservedRow++)
            {
                AppendMember(_team.Reserved[reservedRow], false, GetPlayerType(_team.Reserved[reservedRow], PlayerType.Reserve), rowNumber + 2 + reservedRow);
            }
            // Once its loop ends, reservedRow equals the reserve count, so penalised rows start
            // just below the last reserve.
            for (int penaltedRow = 0; penaltedRow < _team.Penalted.Count; penaltedRow++)
            {
                AppendMember(_team.Penalted[penaltedRow], false, GetPlayerType(_team.Penalted[penaltedRow], PlayerType.Penalty), rowNumber + 2 + reservedRow + penaltedRow);
            }
            // The name sits at a fixed row 10 regardless of how many rows the players used.
            Grid.SetRow(_teamName, 10);
            Grid.SetColumn(_teamName, 1);
            _grid.Children.Add(_teamName);
            _teamName.Text = _team.GameDisplayName;
        }
        private PlayerType GetPlayerType(Character character, PlayerType playerType)
        {
            // Membership in Red overrides the section's own type with Injure.
            if (_team.Red.Contains(character))
            {
                return PlayerType.Injure;
            }
            return playerType;
        }
        public void Select(Character Player)
        {
            if (PlayerClick != null)
            {
               PlayerClick(Player, EventArgs.Empty);
            }
        }
        void AppendMember(Character character, bool isCaptain, PlayerType playerType, int row)
        {
            TeamMemberControl member = new TeamMemberControl();
            // Giving each member this view lets it reach back to Select.
            member.TeamView         = this;
            member.IsCaptain        = isCaptain;
            member.Player           = character;
            member.PlayerAligment   = _teamCaption.HorizontalAlignment;
            member.PlayerType       = playerType;
            Grid.SetRow(member, row);
            Grid.SetColumn(member, 0);
            // Members span all three columns, unlike the headers, which sit in column 1 only.
            Grid.SetColumnSpan(member, 3);
            _grid.Children.Add(member);
        }
    }
}
