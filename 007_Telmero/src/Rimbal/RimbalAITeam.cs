/*
 * Chooses a team's plays in a Rimbal match each round: GetRoundPlay picks a team play and, on
 * offence, an optional key play with its performer, and EndRound updates the counters those
 * choices read. Create makes and saves the entity, Initialize seeds per-player reliability from
 * the captain's relationships and sets a round offset, and SaveToStream and LoadFromStream persist
 * every field in one fixed order. Offence and defence first try forced cases tied to ball position
 * and round number, then fall back to rolls and GetBestPlay. Key-play performers are chosen by
 * reliability, then by roll bonus, and the captain can step in on a courage roll.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Telmero.Statistic;
using Telmero.Storage;
using ContentModel;

namespace Telmero.Rimbal
{
    [Serializable]
    public class RimbalAITeam :
        PersistEntity
    {
        private RimbalGame _game;
        private RimbalTeam _team;
        /// <summary>
        /// Holds reliability per non-captain team player, seeded in Initialize; only players with
        /// an entry can be picked by GetReliabilityPlayers, and ReliabilityComparer reads it
        /// directly.
        /// </summary>
        private Dictionary<Character, int> _reliabilityLevels = new Dictionary<Character, int>();
        /// <summary>
        /// DecreaseReliability skips any character listed here.
        /// </summary>
        private List<Character> _decreasedRelationshipCharacters = new List<Character>();
        /// <summary>
        /// This offset is subtracted from Time.Round in standard rounds; it is 0, or 3 when the
        /// team starts without the ball, so that with 3 the first-round check is true at Round 4.
        /// </summary>
        private int _roundCountAdditionalPart;
        /// <summary>
        /// Counts the consecutive non-standard rounds in which this team holds the ball; null means
        /// no count is running, and the round checks then return false.
        /// </summary>
        private int? _roundCount = null;
        /// <summary>
        /// This value is passed to the guard key-play roll, and EndRound keeps it within 0 to 100.
        /// </summary>
        private int _guardPlayChance;

        #region Create and Save

        /// <summary>
        /// The entity is created and saved through RootDB before _game and _team are assigned;
        /// Initialize should follow, because until then _reliabilityLevels is empty and no player
        /// qualifies as reliable.
        /// </summary>
        public static RimbalAITeam Create(RimbalGame game, RimbalTeam team)
        {
            RimbalAITeam rimbalAiTeam =
                Repository.Game.RootDB.CreateAndSaveObject<RimbalAITeam>();

            rimbalAiTeam._game = game;
            rimbalAiTeam._team = team;
            return rimbalAiTeam;
        }

        #endregion

        #region Stream Manipulation

        /// <summary>
        /// The field order must mirror LoadFromStream. The nullable round count is written as a
        /// presence flag plus the value only when present, e.g. null writes false alone, and 2
        /// writes true then 2.
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);

            PersistEntitySerializer.WritePersistEntity(_game, stream);
            PersistEntitySerializer.WritePersistEntity(_team, stream);
            PersistEntitySerializer.WriteDictionary(_reliabilityLevels, stream);
            PersistEntitySerializer.WritePersistEntityList(_decreasedRelationshipCharacters, stream);
            PersistEntitySerializer.WriteInt32(_roundCountAdditionalPart, stream);
            PersistEntitySerializer.WriteBoolean(_roundCount != null, stream);
            if (_roundCount != null)
            {
                PersistEntitySerializer.WriteInt32(_roundCount.Value, stream);
            }
            PersistEntitySerializer.WriteInt32(_guardPlayChance, stream);
        }

        /// <summary>
        /// Reads back in SaveToStream's order; the reliability dictionary is filled in place, and
        /// the round count is read only when its flag is true.
        /// </summary>
        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);

            _game = PersistEntitySerializer.ReadPersistEntity<RimbalGame>(stream);
            _team = PersistEntitySerializer.ReadPersistEntity<RimbalTeam>(stream);
            PersistEntitySerializer.ReadDictionary<Character>(_reliabilityLevels, stream);
            _decreasedRelationshipCharacters = PersistEntitySerializer.ReadPersistEntityList<Character>(stream);
            _roundCountAdditionalPart = PersistEntitySerializer.ReadInt32(stream);
            if (PersistEntitySerializer.ReadBoolean(stream))
            {
                _roundCount = PersistEntitySerializer.ReadInt32(stream);
            }
            _guardPlayChance = PersistEntitySerializer.ReadInt32(stream);
        }

        #endregion

        /// <summary>
        /// Gives every team player except the captain a reliability equal to the captain's
        /// relationship level toward them. The captain has no entry, so a key play can reach the
        /// captain only through the courage substitution roll or the random fallback.
        /// </summary>
        public void Initialize()
        {
            foreach (Character character in _team.TeamPlayers)
            {
                if (character != _team.Captain)
                {
                    _reliabilityLevels[character] =
                        Repository.Game.RelationshipSystem.GetRelationshipLevel(
                            _team.Captain, character);
                }
            }

            // Starting without the ball shifts standard-round numbering by three, so Round 4
            // counts as round 1.
            if (_game.BallPossession.Team != _team)
            {
                _roundCountAdditionalPart = 3;
            }

            Repository.Game.RollSystem.BonusSystem.GetBonus(
                _team.Captain, Repository.Game.RimbalSystem.GetRimbalSkill(_team.Captain));
        }

        /// <summary>
        /// A ball whose possession type is not Team gives Control; possession by this team gives an
        /// offence play plus an optional key play; possession by the rival gives a defence play.
        /// Only the offence branch fills key-play fields.
        /// </summary>
        public RimbalRoundPlay GetRoundPlay()
        {
            RimbalRoundPlay roundPlay = null;

            if (_game.BallPossession.PossessionType == RimbalPossessionType.Team)
            {
                if (_game.BallPossession.Team == _team)
                {
                    roundPlay = GetOffencePlay();
                    KeyPlay keyPlay = GetOffenceKeyPlay(roundPlay);
                    if (keyPlay != null)
                    {
                        // GetOffencePlay runs again, so the returned team play is drawn afresh,
                        // and the key play chosen from the first result is copied onto it.
                        roundPlay = GetOffencePlay();
                        roundPlay.KeyPlay = keyPlay.RimbalKeyPlay;
                        roundPlay.KeyPlayCharacter = keyPlay.KeyPlayCharacter;
                        roundPlay.KeyPlaySpell = keyPlay.KeyPlaySpell;
                        roundPlay.KeyPlayTarget = keyPlay.KeyPlayTarget;
                    }
                }
                else
                {
                    roundPlay = GetDefencePlay();
                }
            }
            else
            {
                roundPlay = CreateRoundPlay(RimbalTeamPlayType.Control);
            }

            return roundPlay;
        }

        /// <summary>
        /// The counter resets to null in standard rounds or when this team lacks the ball;
        /// otherwise it advances null, 1, 2, 3 over consecutive rounds.
        /// </summary>
        public void EndRound(RimbalRoundPlay oppositePlay)
        {
            if (IsStandardRound() ||
                _game.BallPossession.Team != _team)
            {
                _roundCount = null;
            }
            else if (_roundCount == null)
            {
                _roundCount = 1;
            }
            else if (_roundCount != null)
            {
                _roundCount =
                    _roundCount + 1;
            }

            // An opposing key play raises the guard chance by 25 and a round without one lowers it
            // by 5, then the value is clamped; e.g. 90 + 25 = 115 becomes 100, and 3 - 5 = -2
            // becomes 0.
            if (oppositePlay.KeyPlay != null)
            {
                _guardPlayChance = _guardPlayChance + 25;
            }
            else
            {
                _guardPlayChance = _guardPlayChance - 5;
            }

            if (_guardPlayChance > 100)
            {
                _guardPlayChance = 100;
            }
            if (_guardPlayChance < 0)
            {
                _guardPlayChance = 0;
            }
        }

        #region Block Roun Play Create (GetDefencePlay, GetOffencePlay, GetOffenceKeyPlay)

        /// <summary>
        /// Forced cases come first. Then a ball at SeaRivalTeam or Isle takes Move on a 70 roll, a
        /// second 70 roll takes Interfere, and the rest fall to GetBestPlay.
        /// </summary>
        private RimbalRoundPlay GetDefencePlay()
        {
            RimbalRoundPlay roundPlay = GetSpecialDeffenseCaseResult();
            if (roundPlay == null)
            {
                if ((_game.BallPosition == RimbalBallPosition.PortRivalTeam ||
                     _game.BallPosition == RimbalBallPosition.SeaRivalTeam ||
                     _game.BallPosition == RimbalBallPosition.Isle) &&
                    ChanceGenerator.ChanceLessOrEqualRealized(70))
                {
                    roundPlay = CreateRoundPlay(RimbalTeamPlayType.Move);
                }
                else if (ChanceGenerator.ChanceLessOrEqualRealized(70))
                {
                    roundPlay = CreateRoundPlay(RimbalTeamPlayType.Interfere);
                }
                else
                {
                    roundPlay = GetBestPlay();
                }
            }

            return roundPlay;
        }

        /// <summary>
        /// A ball in the player team's port forces Score and a ball at PortRivalTeam forces Move, whichever team
        /// holds it.
        /// </summary>
        private RimbalRoundPlay GetSpecialDeffenseCaseResult()
        {
            if (_game.BallPosition == RimbalBallPosition.PortPlayerTeam)
            {
                return CreateRoundPlay(RimbalTeamPlayType.Score);
            }
            if (_game.BallPosition == RimbalBallPosition.PortRivalTeam)
            {
                return CreateRoundPlay(RimbalTeamPlayType.Move);
            }

            return null;
        }

        /// <summary>
        /// Move needs both the 50 roll inside NeedMove and a further 50 roll here; otherwise
        /// GetBestPlay decides.
        /// </summary>
        private RimbalRoundPlay GetOffencePlay()
        {
            RimbalRoundPlay roundPlay = GetSpecialOffenseCaseResult();
            if (roundPlay == null)
            {
                if (NeedMove() &&
                    ChanceGenerator.ChanceLessOrEqualRealized(50))
                {
                    roundPlay = CreateRoundPlay(RimbalTeamPlayType.Move);
                }
                else
                {
                    roundPlay = GetBestPlay();
                }
            }

            return roundPlay;
        }

        /// <summary>
        /// A successful roll on _guardPlayChance gives a Guard key play whose performer is forced
        /// through the random fallback. Otherwise the key play copies the team play's type, spell
        /// and target, but only when a reliable performer exists; with none it returns null and the
        /// round has no key play.
        /// </summary>
        private KeyPlay GetOffenceKeyPlay(RimbalRoundPlay teamPlay)
        {
            Character keyPlayCharacter = null;
            if (ChanceGenerator.ChanceLessOrEqualRealized(_guardPlayChance))
            {
                KeyPlay keyPlay = new KeyPlay();
                keyPlay.RimbalKeyPlay = Repository.Game.RimbalSystem.GetTeamPlay(RimbalTeamPlayType.Guard);
                keyPlayCharacter = GetKeyPlayCharacter(RimbalTeamPlayType.Guard, true);
                // The roll uses 15 plus the chosen character's Courage, e.g. Courage 20 gives 35,
                // and the captain takes over only if among the field players.
                if (ChanceGenerator.ChanceLessOrEqualRealized(
                    15 + Repository.Game.StatisticSystem.GetEntityValue(keyPlayCharacter, StatisticKey.Courage))
                            && _team.FieldPlayers.Contains(_team.Captain))
                {
                    keyPlayCharacter = _team.Captain;
                }
                keyPlay.KeyPlayCharacter = keyPlayCharacter;
                keyPlay.KeyPlaySpell = null;
                keyPlay.KeyPlayTarget = null;
                return keyPlay;
            }
            else
            {
                keyPlayCharacter =
                    GetKeyPlayCharacter(teamPlay.TeamPlay.PlayType, false);
                if (keyPlayCharacter != null)
                {
                    KeyPlay keyPlay = new KeyPlay();
                    keyPlay.RimbalKeyPlay = teamPlay.TeamPlay;

                    // Captain substitution on this route is limited to Cast and Score.
                    if (teamPlay.TeamPlay.PlayType == RimbalTeamPlayType.Cast ||
                        teamPlay.TeamPlay.PlayType ==  RimbalTeamPlayType.Score)
                    {
                        if (ChanceGenerator.ChanceLessOrEqualRealized(
                            15 + Repository.Game.StatisticSystem.GetEntityValue(keyPlayCharacter, StatisticKey.Courage))
                                && _team.FieldPlayers.Contains(_team.Captain))
                        {
                            keyPlayCharacter = _team.Captain;
                        }
                    }

                    keyPlay.KeyPlayCharacter = keyPlayCharacter;
                    keyPlay.KeyPlaySpell = teamPlay.TeamPlaySpell;
                    keyPlay.KeyPlayTarget = teamPlay.TeamPlayTarget;
                    return keyPlay;
                }
            }

            return null;
        }

        #endregion

        #region Other Methods

        /// <summary>
        /// When necessarily is set, a null search result is replaced by a random field player; when
        /// it is not, null tells the caller to skip the key play. In overtime, players with zero or
        /// negative reliability also qualify.
        /// </summary>
        private Character GetKeyPlayCharacter(RimbalTeamPlayType playType, bool necessarily)
        {
            Character keyPlayCharacter =
                GetReliabilityPlayers(playType, IsOvertimeRound());
            if (necessarily && keyPlayCharacter == null)
            {
                keyPlayCharacter =
                    (Character)RootDB.GetRandomObject(_team.FieldPlayers);
            }

            return keyPlayCharacter;
        }

        /// <summary>
        /// A candidate needs a reliability entry, a reliability above zero unless selectZero is
        /// set, and a personal subskill level strictly above the team's. The list is cut to those
        /// tied at the top reliability, then to those tied at the top bonus, and one is drawn at
        /// random. E.g. reliabilities 3, 3, 1 keep the two 3s, and bonuses 5 and 2 then leave the
        /// 5.
        /// </summary>
        private Character GetReliabilityPlayers(RimbalTeamPlayType playType, bool selectZero)
        {
            List<Character> players = new List<Character>();

            Skill subSkill = _game.GetSubskill(_team, playType);
            int teamSubSkillLevel = _team.GetSkillLevel(subSkill);

            foreach (Character player in _team.FieldPlayers)
            {
                if (_reliabilityLevels.ContainsKey(player))
                {
                    if (selectZero || (!selectZero && _reliabilityLevels[player] > 0))
                    {
                        if (teamSubSkillLevel <
                            Repository.Game.SkillSystem.GetActorSkillLevel(player, subSkill))
                        {
                            players.Add(player);
                        }
                    }
                }
            }
            if (players.Count == 0)
            {
                return null;
            }

            players.Sort(new ReliabilityComparer(this));
            // After the descending sort, players[0] holds the highest reliability, and the first
            // entry that differs marks where the list is cut.
            int relation = _reliabilityLevels[players[0]];
            for (int i = 1; i < players.Count; i++)
            {
                if (_reliabilityLevels[players[i]] != relation)
                {
                    while (players.Count > i)
                    {
                        players.RemoveAt(i);
                    }
                    break;
                }
            }
            if (players.Count > 1)
            {
                players.Sort(new BonusLevelComparer(subSkill));
                int bonus = Repository.Game.RollSystem.BonusSystem.GetBonus(
                    players[0], subSkill);
                for (int i = 1; i < players.Count; i++)
                {
                    if (Repository.Game.RollSystem.BonusSystem.GetBonus(
                        players[i], subSkill) != bonus)
                    {
                        while (players.Count > i)
                        {
                            players.RemoveAt(i);
                        }
                        break;
                    }
                }

                return (Character)RootDB.GetRandomObject(players);
            }

            return players[0];
        }

        /// <summary>
        /// Excludes Score, Guard and Cast and scores each remaining play by the team's subskill
        /// level. At least one eligible play must exist, or bestPlayList[0] throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private RimbalRoundPlay GetBestPlay()
        {
            List<BestPlay> bestPlayList = new List<BestPlay>();
            BestPlay bestPlay;

            foreach (RimbalTeamPlay teamPlay in _game.GetPossibleTeamPlayList(_team))
            {
                if (teamPlay.PlayType != RimbalTeamPlayType.Score &&
                    teamPlay.PlayType != RimbalTeamPlayType.Guard &&
                    teamPlay.PlayType != RimbalTeamPlayType.Cast)
                {
                    bestPlay = new BestPlay();
                    bestPlay.Play = teamPlay;
                    bestPlay.Level = _team.GetSkillLevel(_game.GetSubskill(_team, teamPlay.PlayType));
                    bestPlayList.Add(bestPlay);
                }
            }

            bestPlayList.Sort(new BestPlayComparer());
            List<RimbalTeamPlay> teamPlayList = new List<RimbalTeamPlay>();
            int level = bestPlayList[0].Level;
            teamPlayList.Add(bestPlayList[0].Play);
            // Each pass adds the next play, so teamPlayList ends as the first three or fewer
            // entries of the level-sorted list.
            for (int i = 1; i < bestPlayList.Count; i++)
            {
                if (bestPlayList[i].Level == level)
                {
                    teamPlayList.Add(bestPlayList[i].Play);
                }
                else
                {
                    teamPlayList.Add(bestPlayList[i].Play);
                    level = bestPlayList[i].Level;
                }

                if (teamPlayList.Count >= 3)
                {
                    break;
                }
            }

            RimbalTeamPlay selectedPlay =
                (RimbalTeamPlay)RootDB.GetRandomObject(teamPlayList);

            RimbalRoundPlay roundPlay = null;
            if (selectedPlay.PlayType == RimbalTeamPlayType.Spell)
            {
                // On offence a Spell play looks for spells with the hostile action type, on
                // defence for spells with the beneficial one; a null action type leaves the list
                // empty.
                ActionType actionType = null;
                if (_game.BallPossession.Team == _team)
                {
                    actionType = Repository.Game.ActionSystem.HostleActionType;
                }
                else
                {
                    actionType = Repository.Game.ActionSystem.BeneficialActionType;
                }

                List<Spell> spells = new List<Spell>();
                if (actionType != null)
                {
                    foreach (Spell spell in _team.GetSpellList())
                    {
                        if (spell.ActionTypes.Contains(actionType))
                        {
                            spells.Add(spell);
                        }
                    }
                }
                if (spells.Count > 0)
                {
                    roundPlay = CreateRoundPlay(selectedPlay.PlayType);
                    roundPlay.TeamPlaySpell = (Spell)RootDB.GetRandomObject(spells);
                }
                else
                {
                    // With no matching spell, plays are redrawn at random until a non-Spell one
                    // comes up. The Exists check stops the loop when every listed play is Spell,
                    // in which case a Spell play is created without a spell.
                    while (selectedPlay.PlayType == RimbalTeamPlayType.Spell &&
                           teamPlayList.Exists(p => p.PlayType != RimbalTeamPlayType.Spell))
                    {
                        selectedPlay =
                            (RimbalTeamPlay)RootDB.GetRandomObject(teamPlayList);
                    }

                    roundPlay = CreateRoundPlay(selectedPlay.PlayType);
                }
            }
            else
            {
                roundPlay = CreateRoundPlay(selectedPlay.PlayType);
            }

            return roundPlay;
        }

        /// <summary>
        /// A ball at either port forces a play in every round. In the third round each position
        /// ends in Cast or Move, and Isle takes Cast on a roll of 25 plus the captain's Courage. In
        /// rounds 1 and 2, only SeaPlayerTeam can force Cast, with a captain courage threshold of
        /// 25 or 40; every other case returns null.
        /// </summary>
        private RimbalRoundPlay GetSpecialOffenseCaseResult()
        {
            if (_game.BallPosition == RimbalBallPosition.PortRivalTeam)
            {
                return CreateRoundPlay(RimbalTeamPlayType.Move);
            }

            if (_game.BallPosition == RimbalBallPosition.PortPlayerTeam)
            {
                return CreateRoundPlay(RimbalTeamPlayType.Score);
            }

            if (Is3rdRound())
            {
                if (_game.BallPosition == RimbalBallPosition.SeaPlayerTeam)
                {
                    return CreateRoundPlay(RimbalTeamPlayType.Cast);
                }

                if (_game.BallPosition == RimbalBallPosition.SeaRivalTeam)
                {
                    return CreateRoundPlay(RimbalTeamPlayType.Move);
                }

                if (_game.BallPosition == RimbalBallPosition.Isle &&
                    ChanceGenerator.ChanceMoreOrEqualRealized(
                        25 + Repository.Game.StatisticSystem.GetEntityValue(
                            _team.Captain, StatisticKey.Courage)))
                {
                    return CreateRoundPlay(RimbalTeamPlayType.Cast);
                }

                return CreateRoundPlay(RimbalTeamPlayType.Move);
            }
            else
            {
                if (_game.BallPosition == RimbalBallPosition.SeaPlayerTeam)
                {
                    if (Is1stRound())
                    {
                        return GetCastPlayByCaptainChance(25);
                    }

                    if (Is2ndRound())
                    {
                        return GetCastPlayByCaptainChance(40);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Cast is possible only when the captain's courage is above the threshold. The chance
        /// passed to the roll is courage minus chance. For example, threshold 25 with courage 40
        /// gives 15.
        /// </summary>
        private RimbalRoundPlay GetCastPlayByCaptainChance(int chance)
        {
            int captainCourage = Repository.Game.StatisticSystem.GetEntityValue(
                _team.Captain, StatisticKey.Courage);
            if (captainCourage > chance &&
                ChanceGenerator.ChanceLessOrEqualRealized(captainCourage - chance))
            {
                return CreateRoundPlay(RimbalTeamPlayType.Cast);
            }

            return null;
        }

        /// <summary>
        /// Skips characters listed in _decreasedRelationshipCharacters and those without an entry.
        /// Reliability drops by one while it stays at zero or above; below that the stored value is
        /// left alone and the captain's relationship with the character drops by one instead. E.g.
        /// 2 becomes 1, while 0 stays 0 and costs a relationship point.
        /// </summary>
        private void DecreaseReliability(Character character)
        {
            if (_decreasedRelationshipCharacters.Contains(character))
            {
                return;
            }

            if (! _reliabilityLevels.ContainsKey(character))
            {
                return;
            }

            int reliability = _reliabilityLevels[character];
            if (reliability >= 0)
            {
                reliability = reliability - 1;
            }

            if (reliability >= 0)
            {
                _reliabilityLevels[character] = reliability;
            }
            if (reliability < 0)
            {
                Repository.Game.RelationshipSystem.ExpandRelationshipLevel(_team.Captain, character, -1);
            }
        }

        /// <summary>
        /// Standard rounds use Time.Round minus the offset, e.g. Round 4 with offset 3 gives 1;
        /// other rounds use the possession counter, where null yields false.
        /// </summary>
        private bool Is1stRound()
        {
            if (IsStandardRound())
            {
                return _game.Time.Round - _roundCountAdditionalPart == 1;
            }

            return (_roundCount == 1) == true;
        }

        /// <summary>
        /// Uses the same scheme as Is1stRound, with count 2.
        /// </summary>
        private bool Is2ndRound()
        {
            if (IsStandardRound())
            {
                return _game.Time.Round - _roundCountAdditionalPart == 2;
            }

            return (_roundCount == 2) == true;
        }

        /// <summary>
        /// Uses the same scheme as Is1stRound, with count 3.
        /// </summary>
        private bool Is3rdRound()
        {
            if (IsStandardRound())
            {
                return _game.Time.Round - _roundCountAdditionalPart == 3;
            }

            return (_roundCount == 3) == true;
        }

        /// <summary>
        /// Orders up to 11 are standard except Order 6; e.g. 5 is standard, while 6 and 12 are not.
        /// </summary>
        private bool IsStandardRound()
        {
            return _game.Time.Order != 6 &&
                   _game.Time.Order <= 11;
        }

        /// <summary>
        /// Order 6 is non-standard but not overtime; only orders above 11 are overtime.
        /// </summary>
        private bool IsOvertimeRound()
        {
            return _game.Time.Order > 11;
        }

        /// <summary>
        /// Never returns true with the ball at PortPlayerTeam; elsewhere a 50 roll decides.
        /// </summary>
        private bool NeedMove()
        {
            if (_game.BallPosition == RimbalBallPosition.PortPlayerTeam)
            {
                return false;
            }

            if (ChanceGenerator.ChanceLessOrEqualRealized(50))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Fills only the team play and team; callers set the key-play, spell and target fields.
        /// </summary>
        private RimbalRoundPlay CreateRoundPlay(RimbalTeamPlayType playType)
        {
            RimbalRoundPlay play = new RimbalRoundPlay();
            play.TeamPlay =
                Repository.Game.RimbalSystem.GetTeamPlay(
                    playType);
            play.Team = _team;

            return play;
        }

        #endregion

        #region Nested Classes/Structures

        /// <summary>
        /// Pairs a candidate play with the team subskill level that ranks it.
        /// </summary>
        [Serializable]
        private class BestPlay
        {
            public int Level;
            public RimbalTeamPlay Play;
        }

        /// <summary>
        /// Negating CompareTo sorts by Level, highest first.
        /// </summary>
        [Serializable]
        private class BestPlayComparer : Comparer<BestPlay>
        {
            public override int Compare(BestPlay x, BestPlay y)
            {
                return -x.Level.CompareTo(y.Level);
            }
        }

        [Serializable]
        private class KeyPlay
        {
            public RimbalTeamPlay RimbalKeyPlay;
            public Character KeyPlayCharacter;
            public Character KeyPlayTarget;
            public Spell KeyPlaySpell;
        }

        /// <summary>
        /// Sorts by reliability, highest first; both characters need an entry in
        /// _reliabilityLevels, or the indexer throws KeyNotFoundException.
        /// </summary>
        [Serializable]
        private class ReliabilityComparer : IComparer<Character>
        {
            private RimbalAITeam _aiTeam;

            public ReliabilityComparer(RimbalAITeam aiTeam)
            {
                _aiTeam = aiTeam;
            }

            #region IComparer<Character> Members

            public int Compare(Character x, Character y)
            {
                return -_aiTeam._reliabilityLevels[x].CompareTo(_aiTeam._reliabilityLevels[y]);
            }

            #endregion
        }

        /// <summary>
        /// Sorts by roll bonus for the given skill, highest first, looking up both bonuses again on
        /// every comparison.
        /// </summary>
        [Serializable]
        private class BonusLevelComparer : IComparer<Character>
        {
            private Skill _compareSkill;

            public BonusLevelComparer(Skill compareSkill)
            {
                _compareSkill = compareSkill;
            }

            #region IComparer<Character> Members

            public int Compare(Character x, Character y)
            {
                return -Repository.Game.RollSystem.BonusSystem.GetBonus(x, _compareSkill).CompareTo(
                    Repository.Game.RollSystem.BonusSystem.GetBonus(y, _compareSkill));
            }

            #endregion
        }

        #endregion
    }
}
