/*
 * Runs at most one match between two colleges at a time: it builds both teams, starts the match,
 * forwards each round's play to it and drops it once it ends. Only the current game is written to
 * and read from a stream; the play catalog, the Rimbal skill and the captain level cache are
 * rebuilt in memory. InitializeDictionary must run before _rimbalSkill is read, and the
 * RimbalSkill and PlayList getters make sure of that. A team is built by OrganizeTeam: it filters
 * and sorts the students, splits them into runs of equal skill level and bonus with BreakGroups
 * and GetGroup, rolls who attends, and then lets SelectCaptainToTeam pick a captain from cached
 * levels, Courage and a random draw.
 */
using System;
using System.Collections.Generic;
using Telmero.Rimbal;
using Telmero.Statistic;
using Telmero.Storage;
using ContentModel;
using Storage.Publish;
using System.IO;

namespace Telmero.GameSystems
{
    [Serializable]
    [NonCustomSerialized]
    public class RimbalSystem : BaseSystem
    {
        /// <summary>
        /// The play catalog, filled once by InitializeDictionary; reads go through the PlayList
        /// getter so it has been built first.
        /// </summary>
        [NonSerialized]
        private List<RimbalTeamPlay> _playList = new List<RimbalTeamPlay>();

        /// <summary>
        /// The first Skill in RootDB named exactly "Rimbal", or null when there is none; set by
        /// InitializeDictionary.
        /// </summary>
        [NonSerialized]
        private Skill _rimbalSkill;

        /// <summary>
        /// Captain levels per character. OrganizeTeam makes a new dictionary for each team, and
        /// GetCaptainLevel reads and fills it, so captain selection only works while a team is
        /// being organized.
        /// </summary>
        [NonSerialized]
        private Dictionary<Character, int> _captainLevels;

        /// <summary>
        /// Guards the one-time setup; without it every getter call would append another full set of
        /// plays to _playList.
        /// </summary>
        [NonSerialized]
        private bool _isDictionaryInitialized = false;

        /// <summary>
        /// The only state kept across save and load; non-null means a match is running, and
        /// StartGame refuses a new match while it is set.
        /// </summary>
        private RimbalGame _currentGame;

        public Skill RimbalSkill
        {
            get
            {
                // Runs the setup so the skill lookup has been made before the field is returned.
                InitializeDictionary();
                return _rimbalSkill;
            }
        }

        public List<RimbalTeamPlay> PlayList
        {
            get
            {
                // Builds the catalog on first access, so callers never see an empty list.
                InitializeDictionary();
                return _playList;
            }
        }        

        /// <summary>
        /// Only the current game is written; the catalog and skill are looked up again after
        /// loading.
        /// </summary>
        public override void  SaveToStream(System.IO.Stream stream)
        {
            PersistEntitySerializer.WritePersistEntity(_currentGame, stream);
        }

        /// <summary>
        /// Replaces the current game with the one written by SaveToStream, so a match in progress
        /// resumes after loading.
        /// </summary>
        public override void  LoadFromStream(System.IO.Stream stream)
        {
            _currentGame = PersistEntitySerializer.ReadPersistEntity<RimbalGame>(stream);
        }
        
        /// <summary>
        /// Searches the catalog in insertion order and returns the first play of the given type; a
        /// type not added by InitializeDictionary gives null.
        /// </summary>
        public RimbalTeamPlay GetTeamPlay(RimbalTeamPlayType playType)
        {
            foreach(RimbalTeamPlay play in PlayList)
            {
                if(play.PlayType == playType)
                    return play;                
            }
            return null;
        }

        public bool IsPlayTargetEnabled(RimbalTeamPlayType playType)
        {
            // Six play types give false; every other type, such as Strike, Check, Spell, Guard or
            // Fatigue, falls to the default and gives true.
            switch(playType)
            {
                case RimbalTeamPlayType.Score:
                case RimbalTeamPlayType.Cast:
                case RimbalTeamPlayType.Foul:
                case RimbalTeamPlayType.Control:
                case RimbalTeamPlayType.Interfere:
                case RimbalTeamPlayType.Move:
                    return false;
                default:
                    return true;
            }
        }

        public bool IsRimbal
        {
            get
            {
                // True exactly while a match is held.
                return CurrentGame != null;
            }
        }

        public RimbalGame CurrentGame 
        {
            get
            {
                return _currentGame;
            }
            // The setter assigns directly, without the college and running-match checks that
            // StartGame makes.
            set 
            { 
                _currentGame = value; 
            }
        }

        public bool IsGamePlay(RimbalGame game)
        {
            // Compares the given game with the held one.
            return _currentGame == game;
        }

        /// <summary>
        /// Lets the game run its own ending first, then clears it and updates statistics; both
        /// branches call EndGame, so statistics are updated even when no match is running.
        /// </summary>
        public void End()
        {
            if (CurrentGame != null)
            {
                CurrentGame.End();
                EndGame();
            }
            else
            {
                EndGame();
            }
        }

        public RimbalGameResult StartGame(College college1, College college2)
        {
            // Two teams from the same college, or a match already running, give an Error result
            // with no game.
            if (college1 == college2 || _currentGame != null)
                return new RimbalGameResult(null, RimbalResult.Error);            

            // Both teams are created and saved in RootDB before the game knows whether it can
            // start.
            RimbalTeam team1 = OrganizeTeam(college1);
            RimbalTeam team2 = OrganizeTeam(college2);
            // The game object is saved before Start runs; it is held only when Start reports
            // NextRound, otherwise just the result goes back to the caller.
            RimbalGame game = Repository.Game.RootDB.CreateAndSaveObject<RimbalGame>();
            RimbalGameResult result = game.Start(team1, team2);
            if (result.Result == RimbalResult.NextRound)
                _currentGame = game;

            return result;
        }

        public RimbalGameResult NextPlay(RimbalRoundPlay play)
        {
            // Without a running match there is nothing to forward the play to.
            if (_currentGame == null)
                return new RimbalGameResult(null, RimbalResult.Error);

            RimbalGameResult result = _currentGame.NextPlay(play);
            // Draw, Victory and Fail end the match, so it is dropped and a new StartGame call
            // becomes possible. The statistic update in EndGame is not made on this path.
            if (result.Result == RimbalResult.Draw || result.Result == RimbalResult.Victory ||
                result.Result == RimbalResult.Fail)
            {
                _currentGame = null;
            }

            return result;
        }

        /// <summary>
        /// This reads the skill through RimbalSkill, so InitializeDictionary runs first when it
        /// has not run yet.
        /// </summary>
        public ActorSkill GetRimbalSkill(Character character)
        {
            // When no Rimbal skill exists at all, the character's skills are not scanned.
            if (RimbalSkill != null)
            {
                ActorSkillProvider provider =
                    Repository.Game.SkillSystem.GetActorSkills(character);
                // Scans the character's skills for the one whose Skill is the same object as the
                // cached Rimbal skill, compared with ==; the first match is returned.
                foreach (ActorSkill actorSkill in provider)
                {
                    if (actorSkill.Skill == _rimbalSkill)
                        return actorSkill;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a fixed rules text; the string is the same on every call and depends on no
        /// state.
        /// </summary>
        public string GetRules()
        {
            // A verbatim literal keeps the line breaks and blank lines exactly as written.
            string text = 
@"I. Overview
Rimbal is a sport which has its origins in Cagallo, the non-magical form of Rimbal. The game is played with 6 Players to a side (plus 2 Players in reserve), on a field of 100 paces.


II. Teams
Games are organized between Colleges, with the 8 highest Rimbal Skill Students on each team. When a Game is initiated via the Rimbal Effect, the top 8 Students in each College are ranked by Rimbal Skill, ties resolved by Bonus, and then Randomly. Each Student then has a 95% chance of attending the Rimbal Game. Players are not given an invitation, unless they are among the top 8. Should a Student decide not to play, another Student is selected to take their place, again subject to a 95% chance. At least 6 Students must decide to play in each College, in order for there to be a game.
N.B. Characters which have scheduled activities for the game, such as Hall Sessions, never attend Rimbal Games.
N.B. Games always take place on the Anacub, Action Phase 2 (Afternoon), after the Rimbal Effect is executed. 

III. Team Captain
The Team Captain is always the Player, if the Player is on the Team. Otherwise, the Team Captain is the Character with the highest (Fitness + Rimbal Skill Roll) + (Strength + Charm). Ties are resolved by the highest Courage Chance, then randomly. 

IV. Team Statistics
The Attributes and Skills of the Team are determined by the average Attribute and Skill of the Players on the Field. The Team only has the Spells which every member on the Field has, and is Informed about. Team Statistics change due to the effects of Spells, Fatigue, or Team and Key Plays. 

V. Organization of the Game
Gameplay is organized into 11 Orders, of 6 Rounds each. A Round consists of exactly 1 Play. 

VI. Order Phases
Orders are subdivided into a Top and a Bottom. The Top of an Order is the first 3 Rounds within it. The Bottom of the Order is the last 3 Rounds within it. Except for Order 6, and Overtime Orders, one Team is in Possession of the Ball for the Top, and the other is in Possession of the Ball for the Bottom. 

VII. Order Phases and Possession
The Team that initially takes Possession of the Ball is determined by a Fitness + Rimbal Skill Roll between the two Team Captains, ties are resolved randomly. The first 5 Orders begin with the winner in Possession of the Ball at the Top of the Order. The last 5 Orders begin with the loser in Possession of the Ball at the Top of the Order. Order 6, as well as any Overtime Orders, have Neutral Possession.
Possession of the Ball continues until the Order changes from Top to Bottom, or a Casting attempt is made, in which case the Order Phase immediately ends, no matter how many Rounds would normally remain. 

VIII. Possession of the Ball
When a Team has Possession of the Ball, they may Score Points via the Score and Cast Plays. 

IX. Neutral Possession
During Order 6, and all Overtime Orders, the Ball is considered Neutral Possession. Neither Team may use the Score and Cast Plays, until they have sucessfully used the Control Play. Successful use of the Control Play gives Possession to the Team for 3 Rounds, after which the Ball becomes Neutral again. 

X. Field Position
The Game begins with the Ball in the Isle. The Ball’s position is reset after Scoring, Casting, and at the end of Order 5, 6 and 11 (in case of Tie games). 

XI. The Playing Field
A Rimbal Field is organized into 5 different sections: 2 Ports, 2 Seas and 1 Isle. 

XII. Ports
Each Team has a Port. The Score Play may only be used when the Ball is in the Opposing Team’s Port. 

XIII. Seas and the Isle
These areas have no game effect, apart from modifiers to Casting, below. 

XIV. Plays
Every Round, the Offense and the Defense may choose 1 Team Play, and, optionally, 1 Key Play. Team Plays use Team Statistics to resolve. Key Plays use Character Statistics.
N.B. If a Key Play is used, that Character is not included in the Team Statistics calculation. If a Guard Play is used, that Character is also not included in the Team Statistics calculation. 

XV. Team Plays
Team Plays are resolved by a Fitness + Offense Play Skill Roll vs. Fitness + Defense Play Skill Roll. The Team with the higher score’s Play is considered successful. Ties cancel all Plays.
N.B. Casting is resolved somewhat differently.


Team Plays may be the following:
a) Move. This Play moves the Ball towards the Defensive Team’s Port (Offense), or the Offensive Team’s Port (Defensive). Both Offense and Defense may select this Play.
b) Score. This Play may only be selected when the Ball is in the opposing Team’s Port. Both Offense and Defense may select this Play.
c) Cast. This Play is used to make a Cast against the Tabula. Only the Offense may select this Play.
d) Spell. This Play is used to cast an Action Phase Spell on the Ball. The Spell cast must be known by all members of the Team on the Field (Reserve Players do not need to know it). Both Offense and Defense may select this Play.
e) Strike. This Play is used to attempt to strike a Player, placing them in Reserve. Both Offense and Defense may select this Play.
f) Interfere. This Play is used to attempt to cause a Team to lose control of the Ball, which ends the Round. Only the Defense may select this Play.
g) Control. This Play is used to take control of a Neutral Ball, thereby becoming ‘Offense’. This Play may only be selected during Order 6 and Overtime Orders. Both Teams may select this Play.
h) Check. This Play is used to Foul, and possibly Injure, a Player. Both Offense and Defense may select this Play.
i) Foul the Ball. This Play is used to Foul the Ball, cancelling all Spells in play. Both Offense and Defense may select this Play.
j) Fatigue. This Play is used to Fatigue a Player. Both Offense and Defense may select this Play.


XVI. Key Plays
Key Plays are resolved by a Character’s Fitness + Offense Play Skill Roll vs. Character’s Fitness + Defense Play Skill Roll. The opposing Character is a random Character on the opposing Team, or, if they are using a Guard Play, the Player Selected for that Key Play. The Character with the higher score’s Play is considered successful. Ties cancel all Plays.
N.B. Casting is resolved somewhat differently.


Key Plays may be the following:
a) Move. This Play moves the Ball towards the Defensive Team’s Port (Offense), or the Offensive Team’s Port (Defensive). Both Offense and Defense may select this Play.
b) Score. This Play may only be selected when the Ball is in the opposing Team’s Port. Both Offense and Defense may select this Play.
c) Cast. This Play is used to make a Cast against the Tabula. Only the Offense may select this Play.
d) Spell. This Play is used to cast an Action Phase Spell on the Ball. The Spell cast must be known by all members of the Team on the Field (Reserve Players do not need to know it). Both Offense and Defense may select this Play.
e) Strike. This Play is used to attempt to strike a Player, placing them in Reserve. Both Offense and Defense may select this Play.
f) Interfere. This Play is used to attempt to cause a Team to lose control of the Ball, which ends the Round. Only the Defense may select this Play.
g) Control. This Play is used to take control of a Neutral Ball, thereby becoming ‘Offense’. This Play may only be selected during Order 6 and Overtime Orders. Both Teams may select this Play.
h) Check. This Play is used to Foul, and possibly Injure, a Player. Both Offense and Defense may select this Play.
i) Foul the Ball. This Play is used to Foul the Ball, cancelling all Spells in play. Both Offense and Defense may select this Play.
j) Fatigue. This Play is used to Fatigue a Player. Both Offense and Defense may select this Play.
k) Guard. This Play is used to set a Player against any Key Plays the opposition is using. This is a Key Play only, and both Offense and Defense may select this Play.


XVII. Scoring
Score a Goal is worth 10 Points. 

";
            return text;
        }

        /// <summary>
        /// Clears the match before the statistic update, so IsRimbal is already false while
        /// statistics are recomputed.
        /// </summary>
        internal void EndGame()
        {
            _currentGame = null;
            Repository.Game.StatisticSystem.Update();
        }

        /// <summary>
        /// Adds eleven plays, one per type, in a fixed order that GetTeamPlay and PlayList readers
        /// see, and then looks up the Rimbal skill; the flag is set only after both steps.
        /// </summary>
        private void InitializeDictionary()
        {
            if (_isDictionaryInitialized) return;
            // Play objects come from CreateObject, not CreateAndSaveObject, unlike the team and
            // game objects.
            _playList.Add(CreatePlay(RimbalTeamPlayType.Move,
                "Move",
                "This Play moves the Ball towards the Defensive Team’s Port (Offense), or the Offensive Team’s Port (Defensive)."));
            _playList.Add(CreatePlay(RimbalTeamPlayType.Score,
                "Score",
                "This Play may only be selected when the Ball is in the opposing Team’s Port. In such cases, both Offense and Defense may select it."));
            _playList.Add(CreatePlay(RimbalTeamPlayType.Cast,
                "Cast",
                "This Play is used to make a Cast against the Tabula. Only the Offense may select this Play."));
            _playList.Add(CreatePlay(RimbalTeamPlayType.Spell,
                "Spell",
                "This Play is used to cast an Action Phase Spell on the Ball. The Spell cast must be known by all members of the Team on the Field (Reserve Players do not need to know it)."));
            _playList.Add(CreatePlay(RimbalTeamPlayType.Strike,
                "Strike",
                "This Play is used to attempt to strike a Player, ejecting him from the Round."));
            _playList.Add(CreatePlay(RimbalTeamPlayType.Interfere,
                "Interfere",
                "This Play is used to attempt to cause a Team to lose control of the Ball, ending the Round."));
            _playList.Add(CreatePlay(RimbalTeamPlayType.Control,
                "Control",
                "This Play is used to take control of a loose Ball, thereby becoming ‘Offense’. This Play may only be selected during Order 6."));
            _playList.Add(CreatePlay(RimbalTeamPlayType.Check,
                "Check",
                "This Play is used to Foul, and possibly Injure, a Player."));
            _playList.Add(CreatePlay(RimbalTeamPlayType.Foul,
                "Foul the Ball",
                "This Play is used to Foul the Ball, cancelling all Spells in play."));
            _playList.Add(CreatePlay(RimbalTeamPlayType.Guard,
                "Guard",
                "This Play is used to set a Player against any Key Plays the opposition is using."));
            _playList.Add(CreatePlay(RimbalTeamPlayType.Fatigue,
                "Fatigue",
                "This Play is used to Fatigue a Player."));

            // Takes the first skill named exactly "Rimbal"; if none matches, _rimbalSkill stays
            // null and GetRimbalSkill returns null for every character.
            foreach (Skill skill in Repository.Game.RootDB.GetList(typeof(Skill)))
            {
                if (skill.Name == "Rimbal")
                {
                    _rimbalSkill = skill;
                    break;
                }
            }
            _isDictionaryInitialized = true;
        }

        private RimbalTeam OrganizeTeam(College college)
        {
            // A fresh cache per team keeps one captain roll per character; CaptainComparer asks
            // for levels many times during a sort, and re-rolling on each comparison would give
            // the sort inconsistent values.
            _captainLevels = new Dictionary<Character, int>();
            RimbalTeam team = Repository.Game.RootDB.CreateAndSaveObject<RimbalTeam>();
            team.College = college;
            team.DisplayName = GetRimbalTeamName(college);
            team.Attitude = GetAttitude(college);
            List<Character> students = new List<Character>();
            // Students in a Hall Session are left out before any count or roll.
            foreach (Character s in college.Students)
            {
                if (Repository.Game.ReprimandSystem.IsCharacterHallSession(s) == false)
                {
                    students.Add(s);
                }
            }

            // With fewer than eight eligible students there is no attendance roll: everyone is
            // placed, the first six stay on the field and the rest go to reserve.
            if (students.Count < 8)
            {
                // This path calls team.Initialize() when a captain was found, but returns before
                // _captainLevels is cleared, so the cached levels stay in place until the next
                // OrganizeTeam call.
                team.Players.AddRange(students);
                // Moves players from the end of the list; for 7 students the one at index 6 goes
                // to Reserved, leaving 6 on the field.
                while (team.Players.Count > 6)
                {
                    team.Reserved.Add(team.Players[team.Players.Count - 1]);
                    team.Players.RemoveAt(team.Players.Count - 1);
                }
                // With no students the team stays empty, no captain is found and Initialize is
                // skipped.
                SelectCaptainToTeam(team);
                if (team.Captain != null)
                    team.Initialize();
                return team;
            }

            //Order reglament
            if (students.Count > 0)
            {
                // Orders students by descending Rimbal level, then descending bonus, with those
                // lacking the skill last; List.Sort is unstable, so the order within full ties is
                // not fixed.
                students.Sort(new RimbalSkillComparer(this));

                // The number of field places filled from attending students before the rest are
                // set aside for reserve.
                int minimalCount = 6;
                // Splits the sorted list into runs that share the same level and bonus, so a whole
                // run is handled before the next weaker one.
                List<List<Character>> groups = BreakGroups(students);
                List<Character> ignorants = new List<Character>();
                List<Character> backstage = new List<Character>();
                int i = 0;
                for (; i < groups.Count; i++)
                {
                    List<Character> group = groups[i];
                    foreach (Character character in group)
                    {
                        // Each character passes or fails a 95 chance check; those who pass fill
                        // the field up to six, later passers go to backstage, and those who fail
                        // go to ignorants.
                        if (ChanceGenerator.ChanceLessOrEqualRealized(95))
                        {
                            if (team.Players.Count < minimalCount)
                                team.Players.Add(character);
                            else
                                backstage.Add(character);
                        }
                        else
                        {
                            ignorants.Add(character);
                        }
                    }
                }
                if (backstage.Count == 0)
                {
                    if ((i + 1) < groups.Count) backstage.AddRange(groups[++i]);
                    else backstage.AddRange(ignorants);
                }
                // Two reserves are wanted, drawn at random from the backstage pool.
                List<PersistEntity> randomReserved;
                int reservedCount = 2;
                randomReserved = RootDB.GetRandomObjects(backstage, reservedCount);

                // When the draw is short of two, the pool is rebuilt, filled from ignorants if
                // still small, and only the missing count is drawn again.
                if (randomReserved.Count < reservedCount)
                {
                    backstage.Clear();
                    while ((i + 1) < groups.Count)
                        backstage.AddRange(groups[++i]);

                    if (backstage.Count < reservedCount)
                        backstage.AddRange(ignorants);
                    randomReserved.AddRange(RootDB.GetRandomObjects(backstage, reservedCount - randomReserved.Count));
                }
                // Randomly drawn reserves go into Reserved in the order returned.
                foreach (Character character in randomReserved)
                {
                    team.Reserved.Add(character);
                }

                // Captain selection sees the final field and reserve lists, since it may move a
                // player between them.
                SelectCaptainToTeam(team);
            }

            // The cache is emptied and dropped once the team is built; GetCaptainLevel cannot be
            // used again until the next OrganizeTeam call sets a new one.
            team.Initialize();
            _captainLevels.Clear();
            _captainLevels = null;
            return team;
        }

        private string GetRimbalTeamName(College college)
        {
            // Starts from the default "<college> Rimbal Team" and replaces it for seven college
            // names; "Hedi" gives "Wonders", while an unlisted college "X" keeps "X Rimbal Team".
            string divid = string.Format("{0} Rimbal Team", college.Name);
            switch (college.Name)
            {
                case "Aranaz": divid = "Spellchasers"; break;
                case "Avila": divid = "Defiants"; break;
                case "Durand": divid = "Mageknights"; break;
                case "Godina": divid = "Racers"; break;
                case "Hedi": divid = "Wonders"; break;
                case "Morvidus": divid = "Wolves"; break;
                case "Vernin": divid = "Hammers"; break;
            }
            return divid;
        }

        private string GetAttitude(College college)
        {
            // Gives the same text for every college.
            return "Hungry against L.Shaw";
        }


        /// <summary>
        /// Builds the runs by calling GetGroup from each run's end index until the end index is the
        /// last position, then adds a one-member group when the last character was not yet
        /// included. Example with levels 5,5,3,3,3,1: GetGroup(0) gives [5,5] and index 2,
        /// GetGroup(2) gives [3,3,3] and index 5, the loop stops at 5, and GetGroup(5) adds [1].
        /// </summary>
        private List<List<Character>> BreakGroups(List<Character> characters)
        {
            List<List<Character>> returnGroups = new List<List<Character>>();
            int i = 0;
            // Needs at least one character, since GetGroup reads the first index directly.
            List<Character> firstGroup = GetGroup(characters, 0, out i);
            returnGroups.Add(firstGroup);
            while (i != (characters.Count - 1))
            {
                List<Character> group = GetGroup(characters, i, out i);
                returnGroups.Add(group);
            }
            if (!returnGroups[returnGroups.Count - 1].Contains(characters[characters.Count - 1]))
                returnGroups.Add(GetGroup(characters, characters.Count - 1, out i));

            return returnGroups;

        }

        /// <summary>
        /// The captain is kept outside both lists, and in every case where a captain is chosen the
        /// field list ends up one shorter: taking the captain from the field removes them, and
        /// taking them from reserve also moves the last field player to the front of the reserve.
        /// Example: 6 on the field and 2 in reserve give 5 and 2.
        /// </summary>
        private void SelectCaptainToTeam(RimbalTeam team)
        {
            // The player becomes captain whenever they are on their own college's team; otherwise
            // the choice falls through to captain levels.
            if (team.College == Repository.Game.SystemObjects.Player.College)
            {
                //selecting player
                if (team.Players.Contains(Repository.Game.SystemObjects.Player))
                {
                    team.Captain = Repository.Game.SystemObjects.Player;
                    team.Players.Remove(Repository.Game.SystemObjects.Player);
                    return;
                }
                else if (team.Reserved.Contains(Repository.Game.SystemObjects.Player))
                {
                    team.Captain = Repository.Game.SystemObjects.Player;
                    team.Reserved.Remove(Repository.Game.SystemObjects.Player);
                    team.Reserved.Insert(0, team.Players[team.Players.Count - 1]);
                    team.Players.RemoveAt(team.Players.Count - 1);
                    return;
                }
            }

            //Select captain
            List<Character> levelSorter = new List<Character>(team.Players);
            levelSorter.AddRange(team.Reserved);
            // Sorted by descending cached level, so the top candidates are at the front.
            levelSorter.Sort(new CaptainComparer(this));
            List<Character> competitors = new List<Character>();
            Character captain = null;
            // Because levelSorter is sorted by descending level, the candidates tied for the top
            // level sit at the front, and the loop stops at the first lower value. An empty team
            // has no candidates and is left without a captain.
            if (levelSorter.Count == 0) return;
            int topCaptainLevel = GetCaptainLevel(levelSorter[0]);
            competitors.Add(levelSorter[0]);
            for (int i = 1; i < levelSorter.Count; i++)
            {
                if (GetCaptainLevel(levelSorter[i]) != topCaptainLevel) break;
                competitors.Add(levelSorter[i]);
            }
            if (competitors.Count == 1)
            {
                captain = competitors[0];
            }
            else
            {
                // Candidates tied on level are ordered by descending Courage, and those tied again
                // on Courage are drawn at random.
                competitors.Sort(new CourageComparer());
                List<Character> last = new List<Character>();
                int topCaorage = ((Student) competitors[0]).Courage;
                last.Add(competitors[0]);
                for (int i = 1; i < competitors.Count; i++)
                {
                    if (((Student) competitors[i]).Courage != topCaorage) break;
                    last.Add(competitors[i]);
                }
                if (last.Count == 1)
                {
                    captain = last[0];
                }
                else
                {
                    captain = (Character)RootDB.GetRandomObject(last);
                }
            }
            team.Captain = captain;
            // Removing the captain from whichever list holds them keeps them from also being
            // counted as a field or reserve player.
            if (team.Players.Contains(captain))
            {
                team.Players.Remove(captain);
                return;
            }
            if (team.Reserved.Contains(captain))
            {
                team.Reserved.Remove(captain);
                // A reserve captain is replaced on the field by nobody; instead the last field
                // player moves to the front of the reserve, so the reserve size stays the same.
                team.Reserved.Insert(0, team.Players[team.Players.Count - 1]);
                team.Players.RemoveAt(team.Players.Count - 1);
                return;
            }
        }

        /// <summary>
        /// The level is a roll from Fitness and Rimbal skill level, plus Strength and Charm, made
        /// once per character and then served from the cache. Example: a roll of 12 with Strength 5
        /// and Charm 3 gives 20.
        /// </summary>
        private int GetCaptainLevel(Character captain)
        {
            if (_captainLevels.ContainsKey(captain))
            {
                return _captainLevels[captain];
            }

            // GetRimbalSkill can return null when no skill named Rimbal exists or the
            // character does not have it.
            int rimbalSkillRoll = Repository.Game.RollSystem.Power(
                Repository.Game.StatisticSystem.GetEntityValue(captain, StatisticKey.Fitness),
                Repository.Game.SkillSystem.GetActorSkillLevel(GetRimbalSkill(captain)));


            int level = rimbalSkillRoll +
                   Repository.Game.StatisticSystem.GetEntityValue(captain, StatisticKey.Strength) +
                   Repository.Game.StatisticSystem.GetEntityValue(captain, StatisticKey.Charm);
            // Caching the rolled value keeps repeated sort comparisons and the tie checks in
            // SelectCaptainToTeam on the same number.
            _captainLevels[captain] = level;

            return level;
        }


        /// <summary>
        /// Starts a run at firstIndex and extends it while level and bonus both equal those of the
        /// first character. lastIndex ends at the first differing index, or at the last index when
        /// the run reaches the end. Example: levels 5,5,3 from index 0 give [5,5] and lastIndex 2.
        /// </summary>
        private List<Character> GetGroup(List<Character> characters, int firstIndex, out int lastIndex)
        {
            List<Character> group = new List<Character>();
            ActorSkill skill = GetRimbalSkill(characters[firstIndex]);
            int validityValue = Repository.Game.SkillSystem.GetActorSkillLevel(skill);
            int validityBonus = Repository.Game.RollSystem.BonusSystem.GetBonus(characters[firstIndex], skill);

            group.Add(characters[firstIndex]);
            lastIndex = firstIndex;
            for (int i = firstIndex + 1; i < characters.Count; i++)
            {
                lastIndex = i;

                ActorSkill iskill = GetRimbalSkill(characters[i]);
                int iCurrentValidityIndex = Repository.Game.SkillSystem.GetActorSkillLevel(iskill);
                // A difference in either level or bonus ends the run; two characters with equal
                // level but different bonus fall into separate groups.
                if ((validityValue != iCurrentValidityIndex) ||
                    (validityBonus != Repository.Game.RollSystem.BonusSystem.GetBonus(characters[i], iskill))) break;

                group.Add(characters[i]);
            }

            return group;
        }

        private RimbalTeamPlay CreatePlay(RimbalTeamPlayType rimbalTeamPlayType, string name, string description)
        {
            // Only the three fields below are set on the new play object.
            RimbalTeamPlay play = Repository.Game.RootDB.CreateObject<RimbalTeamPlay>();
            play.Name = name;
            play.Description = description;
            play.PlayType = rimbalTeamPlayType;

            return play;
        }




        /// <summary>
        /// Orders Students by descending Courage and puts Students before other characters; two
        /// non-Students compare as equal.
        /// </summary>
        [Serializable]
        private class CourageComparer : IComparer<Character>
        {
            public CourageComparer()
            {
            }

            public int Compare(Character x, Character y)
            {
                if ((x is Student) && (y is Student))
                {
                    // Negating CompareTo makes the order descending: Courage 7 against 4 gives -1,
                    // so the braver character comes first.
                    return -((Student) x).Courage.CompareTo(((Student) y).Courage);
                }
                if ((x is Student) && (!(y is Student))) return -1;
                if ((!(x is Student)) && (y is Student)) return 1;

                return 0;

            }
        }

        /// <summary>
        /// Orders characters by descending captain level read through GetCaptainLevel, so it only
        /// works while the cache exists during OrganizeTeam.
        /// </summary>
        [Serializable]
        private class CaptainComparer : IComparer<Character>
        {
            private RimbalSystem _rSystem;

            public CaptainComparer(RimbalSystem rSystem)
            {
                _rSystem = rSystem;
            }

            public int Compare(Character x, Character y)
            {
                // The same object compares equal without reading its level.
                if (x == y) return 0;

                int rollX = _rSystem.GetCaptainLevel(x);
                int rollY = _rSystem.GetCaptainLevel(y);
                return -rollX.CompareTo(rollY);
            }
        }

        /// <summary>
        /// Orders characters by descending Rimbal level, then descending bonus; a character with
        /// the skill sorts ahead of one without it, and two without it compare as equal.
        /// </summary>
        [Serializable]
        private class RimbalSkillComparer : IComparer<Character>
        {
            private RimbalSystem _rSystem;

            public RimbalSkillComparer(RimbalSystem rSystem)
            {
                _rSystem = rSystem;
            }

            #region IComparer<Character> Members

            public int Compare(Character x, Character y)
            {
                ActorSkill xSkill = _rSystem.GetRimbalSkill(x);
                ActorSkill ySkill = _rSystem.GetRimbalSkill(y);
                if ((xSkill != null) && (ySkill != null))
                {
                    int xLevel = Repository.Game.SkillSystem.GetActorSkillLevel(xSkill);
                    int yLevel = Repository.Game.SkillSystem.GetActorSkillLevel(ySkill);
                    // Levels 4 against 3 give -1, so the higher level comes first; equal levels
                    // fall through to the bonus.
                    if (xLevel != yLevel) return -xLevel.CompareTo(yLevel);

                    int xBonus = Repository.Game.RollSystem.BonusSystem.GetBonus(x, xSkill);
                    int yBonus = Repository.Game.RollSystem.BonusSystem.GetBonus(y, ySkill);
                    // With equal levels, bonuses 2 against 1 put x first; equal bonuses give 0 and
                    // leave the order to the sort.
                    return -xBonus.CompareTo(yBonus);
                }
                if ((xSkill != null) && (ySkill == null)) return -1;
                if ((xSkill == null) && (ySkill != null)) return 1;

                return 0;
            }

            #endregion
        }
    }
}
