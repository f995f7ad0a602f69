/*
 * Tracks, for each character, a home room, the location they are in now, and the locations they
 * have already visited, and drives visiting and exploring. ExploreRegion picks a random unvisited
 * location whose exploration difficulty is within the given power, runs Visit on it, then calls
 * Leave to send the character home. Visit requires the character to be at home and the target to
 * be unlocked, and records first visits. It also applies location abilities, fights alive monsters
 * and may start a discovery story. Initialize must create the home rooms first, and the three
 * dictionaries are saved and loaded in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentModel;
using Telmero.Storage;
using Telmero.Statistic;
using Telmero.CombatAndDuel;
using Telmero.Feedback;
using Telmero.Objects;
using System.IO;

namespace Telmero.GameSystems
{
    [Serializable]
    public class VisitSystem : BaseSystem
    {
        #region Fields

        /// <summary>
        /// Visited locations per character, created lazily by GetVisitedLocationList; the stored
        /// list itself is handed out, so adding to the returned list changes this state.
        /// </summary>
        private Dictionary<Character, List<Location>> _characterLocations = new Dictionary<Character, List<Location>>();
        /// <summary>
        /// Where each character is now; equal to the owner location whenever the character is not
        /// visiting, which Visit and ExploreRegion check before doing anything.
        /// </summary>
        private Dictionary<Character, Location> _currentLocations = new Dictionary<Character, Location>();
        /// <summary>
        /// Home rooms created in Initialize; GetOwnerLocation reads only this map.
        /// </summary>
        private Dictionary<Character, Location> _ownerLocations = new Dictionary<Character, Location>();

        #endregion

        #region Public methods


        /// <summary>
        /// Copies the region's locations before sorting, so region.Locations keeps its own order;
        /// List.Sort is not stable, so locations of equal difficulty may come out in any order.
        /// </summary>
        public List<Location> GetAllLocationsList(Region region)
        {
            List<Location> list = new List<Location>();
            list.AddRange(region.Locations);
            list.Sort(new LocationComparer());
            return list;
        }


        /// <summary>
        /// Except drops visited locations (and duplicates) by default equality while keeping the
        /// ascending difficulty order from GetAllLocationsList.
        /// </summary>
        public List<Location> GetAvailableLocationsList(Region region, Character character, int explorationPower)
        {
            List<Location> list = new List<Location>();
            foreach (var location in GetAllLocationsList(region).Except(GetVisitedLocationList(character)))
            {
                if (IsAvailable(location, character, explorationPower))
                {
                    list.Add(location);
                }
            }

            return list;
        }

        /// <summary>
        /// Only difficulty matters and the character is not consulted: with power 3, difficulty 3
        /// is available and difficulty 4 is not.
        /// </summary>
        public bool IsAvailable(Location location, Character character, int explorationPower)
        {
            var available = location.ExplorationDifficulty <= explorationPower;
            return available;
        }

        /// <summary>
        /// Draws one location at random from the unvisited available ones; the "as" cast yields
        /// null for a non-Location result, which ExploreRegion treats as failure.
        /// </summary>
        public Location GetResolvedDiscovery(Region region, Character character, int explorationPower)
        {
            List<Location> list = new List<Location>();
            foreach (var location in GetAvailableLocationsList(region, character, explorationPower))
            {
                if(!IsLocationVisited(location,character))
                {
                    list.Add(location);
                }
            }

            Location result = RootDB.GetRandomObject(list) as Location;
            return result;
        }

        /// <summary>
        /// With virtualMode set, the character is still moved and the location's abilities are
        /// applied, but reprimands, visit recording, information levels, combat, stories and phase
        /// feedback are skipped. Visiting the home room succeeds at once without changing anything.
        /// </summary>
        public SystemExecutionResult Visit(Location location, Character character, bool virtualMode)
        {            
            if (character == null || location == null ||
                GetOwnerLocation(character) != GetCurrentLocation(character))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            if (GetOwnerLocation(character) == location)
            {
                return SystemExecutionResult.Success;
            }

            if (Repository.Game.LockSystem.IsLocationLocked(location, character))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            SystemExecutionResult result = SystemExecutionResult.Success;
            
            bool hasVisitedNow = false;
            
            if (!virtualMode)
            {
                // Entering without visitation rights may trigger a reprimand, but trespass
                // feedback is produced only when the character is a Player.
                if (!HasCharacterVisitationRigths(location, character))
                {
                    if (Repository.Game.ReprimandSystem.ReprimandByChance(character, location) &&
                        character is Player)
                    {
                        ReprimandFeedbackRecord rfr =
                            FeedbackRecordFactory.GetReprimandFeedbackRecord(ReprimandFeedbackType.Tespassing);
                        Repository.Game.FeedbackSystem.SetSystemFeedbackToSecondSection(rfr);
                    }
                }

                List<Location> visitedLocationList = GetVisitedLocationList(character);
                if (!visitedLocationList.Contains(location))//2)Разрешаем посетить только в первый раз
                {
                    // Marks a first visit in this call; the discovery story below depends on it.
                    hasVisitedNow = true;
                    visitedLocationList.Add(location);
                    foreach (var topic in location.Topics)
                    {
                        Repository.Game.InformationSystem.Inform(Repository.Game.SystemObjects.DeusExMachina, character, topic);
                    }
                }

                // Item instances are upgraded only when the character already has full information
                // on the item's template.
                Repository.Game.InformationSystem.SetInformationLevel(character, location);
                foreach (ItemInstance item in location.Inventory)
                {
                    if (Repository.Game.InformationSystem.GetInformationLevel(character, item.Template) == InformationLevel.Full)
                    {
                        Repository.Game.InformationSystem.SetInformationLevel(character, item);
                    }                    
                }
            }
             
            // The move is recorded before combat, so after a lost fight the character stays at
            // this location until Leave is called.
            _currentLocations[character] = location;

            // A persisted condition object links the character to the location so the location's
            // ability values can be added to the character's statistic.
            LocationCondition visitingCondition =
                Repository.Game.RootDB.CreateAndSaveObject<LocationCondition>();
            visitingCondition.Location = location;
            visitingCondition.Character = character;
            Repository.Game.AbilitySystem.AddPersistentAbilitiesToStatistic(character,
                visitingCondition,
                Repository.Game.StatisticSystem.GetEntityStatistic(
                location).GetValues(StatisticKey.Abilities));

            if (!virtualMode)
            {
                // The first lost combat ends the visit with failure: later monsters are not fought
                // and no story or feedback runs, but the location is already in the visited list.
                foreach (var monster in location.AliveMonsters)
                {
                    CombatStatus combatStatus =
                        Repository.Game.CombatSystem.ProcessCombat(character, monster);

                    if (combatStatus == CombatStatus.Failure)
                    {
                        return SystemExecutionResult.DefaultFailure;
                    }
                }
            }

            // Only the game's Player, on a first real visit, gets the discovery story; its result
            // replaces Success and gates the feedback below.
            if (!virtualMode && location.DiscoveryStory != null && character == Repository.Game.SystemObjects.Player)
            {
                if (hasVisitedNow)//1)Сработает только первый раз
                {
                    result = Repository.Game.StorySystem.StartStory(character, location.DiscoveryStory, true);
                }
            }

            // The location's Guid is stored for the current phase only; phases other than morning,
            // afternoon and evening record nothing.
            if (result == SystemExecutionResult.Success)
            {
                if (character == Repository.Game.SystemObjects.Player && !virtualMode)
                {
                    GeneralFeedbackInfo gfi = Repository.Game.FeedbackSystem.GetGeneralFeedbackInfo();
                    if (Repository.Game.NowDateTime.Phase == PhaseAM.Morning)
                    {
                        gfi.MorningLocationGuid = location.Guid;
                    }
                    else if (Repository.Game.NowDateTime.Phase == PhaseAM.Afternoon)
                    {
                        gfi.AfternoonLocationGuid = location.Guid;
                    }
                    else if (Repository.Game.NowDateTime.Phase == PhaseAM.Evening)
                    {
                        gfi.EveningLocationGuid = location.Guid;
                    } 
                }
            }

            return result;
        }

        public SystemExecutionResult ExploreRegion(Character character,
            Region region, int explorationPower, out Location exploredLocation)
        {
            // Stays null on every failure path before the visit, and after it unless the location
            // ended up in the visited list.
            exploredLocation = null;

            if (character == null || region == null ||
                GetOwnerLocation(character) != GetCurrentLocation(character))
            {
                return SystemExecutionResult.DefaultFailure;
            }

            Location discoveredLocation =
                GetResolvedDiscovery(region, character, explorationPower);

            if (discoveredLocation == null)
            {
                return SystemExecutionResult.DefaultFailure;
            }

            SystemExecutionResult result = Visit(discoveredLocation, character,false);
            // Leave runs whatever Visit returned, so the character is back home even after a lost
            // fight.
            Leave(character);

            // A lock or the at-home check can reject the visit before it is recorded; a lost
            // combat cannot, so the location is still reported as explored in that case.
            if (IsLocationVisited(discoveredLocation, character))
            {
                exploredLocation = discoveredLocation;
            }


            return result;
        }

        /// <summary>
        /// The indexer on _ownerLocations throws KeyNotFoundException for a character with no home
        /// room. The statistic and ability updates run after the move back home.
        /// </summary>
        public void Leave(Character character)
        {
            _currentLocations[character] = _ownerLocations[character];

            Repository.Game.StatisticSystem
                .GetEntityStatistic(character).Update();
            Repository.Game.AbilitySystem.Update();
        }

        /// <summary>
        /// Falls back to the home room and caches it; a null result is not cached, so later calls
        /// look again.
        /// </summary>
        public Location GetCurrentLocation(Character character)
        {
            Location location = null;
            if (_currentLocations.TryGetValue(character, out location))
            {
                return location;
            }
            location =
                GetOwnerLocation(character);
            if (location != null)
            {
                _currentLocations[character] = location;
            }
            return location;
        }

        /// <summary>
        /// Returns null for characters without a home room, for example after CleanoutObject.
        /// </summary>
        public Location GetOwnerLocation(Character character)
        {
            Location location = null;
            if (_ownerLocations.TryGetValue(character, out location))
            {
                return location;
            }

            return null;
        }

        public bool IsLocationVisited(Location location, Character character)
        {
            List<Location> visitedLocationList =
                GetVisitedLocationList(character);
            return visitedLocationList.Contains(location);
        }

        /// <summary>
        /// Creates and stores an empty list on first request, so the result is never null and later
        /// additions persist.
        /// </summary>
        public List<Location> GetVisitedLocationList(Character character)
        {
            List<Location> list;
            if (_characterLocations.ContainsKey(character))
            {
                list = _characterLocations[character];
            }
            else
            {
                list = new List<Location>();
                _characterLocations[character] = list;
            }

            return list;
        }

        public Region GetRegion(Location location)
        {
            // Every owner room shares this name, so such rooms map to the region displayed as
            // "Telmero" instead of being searched in region location lists.
            if (location.Name == "Character's room")
            {
                return Repository.Game.RootDB.GetList<Region>(
                    p => p.GameDisplayName == "Telmero").FirstOrDefault();
            }

            // Returns the first region whose location list contains the location, or null when
            // none does.
            var list = Repository.Game.RootDB.GetList<Region>(
                delegate(PersistEntity entity)
                {
                    return ((Region)entity).Locations.Contains(location);
                });

            if (list.Count > 0)
            {
                return list[0];
            }

            return null;
        }

        #endregion

        #region BaseSystem

        /// <summary>
        /// Gives every character a fresh home room, both as owner and current location; running it
        /// again replaces existing rooms and drops any current visit.
        /// </summary>
        public override void Initialize()
        {
            foreach (Character character in Repository.Game.RootDB.GetList(typeof(Character)))
            {
                Location location = Repository.Game.RootDB.CreateAndSaveObject<Location>();
                _ownerLocations[character] = location;
                _currentLocations[character] = location;
                location.Name = "Character's room";
            }
        }

        /// <summary>
        /// Removes a cleaned-out character from all three maps so no stale references remain.
        /// </summary>
        public override void CleanoutObject(object cleanoutObject)
        {
            if (cleanoutObject is Character)
            {
                _characterLocations.Remove((Character)cleanoutObject);
                _currentLocations.Remove((Character)cleanoutObject);
                _ownerLocations.Remove((Character)cleanoutObject);
            }
        }



        /// <summary>
        /// Combines rights from the character's statistic with those from CharacterSystem;
        /// duplicates are kept.
        /// </summary>
        public List<PersistEntity> GetVisitationRights(Character character)
        {
            List<PersistEntity> list = Repository.Game.StatisticSystem.GetEntityStatistic(character).GetValues(StatisticKey.VisitationRights);

            return Repository.Game.CharacterSystem.GetValues(character, 
                StatisticKey.VisitationRights).Concat(list).ToList();
            
        }

        /// <summary>
        /// The write order must match LoadFromStream exactly: current locations, owner locations,
        /// then visited lists.
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            PersistEntitySerializer.WriteDictionary(_currentLocations, stream);
            PersistEntitySerializer.WriteDictionary(_ownerLocations, stream);
            WriteCharacterLocations(stream);
        }

        private void WriteCharacterLocations(Stream stream)
        {
            // Layout is a count followed by that many character and location-list pairs.
            PersistEntitySerializer.WriteInt32(_characterLocations.Count, stream);
            foreach (KeyValuePair<Character, List<Location>> kvp in _characterLocations)
            {
                PersistEntitySerializer.WritePersistEntity(kvp.Key, stream);
                PersistEntitySerializer.WritePersistEntityList(kvp.Value, stream);
            }
        }

        /// <summary>
        /// Reads in the same order SaveToStream wrote.
        /// </summary>
        public override void LoadFromStream(Stream stream)
        {
            PersistEntitySerializer.ReadDictionary(_currentLocations, stream);
            PersistEntitySerializer.ReadDictionary(_ownerLocations, stream);
            ReadCharacterLocations(stream);
        }

        private void ReadCharacterLocations(Stream stream)
        {
            // Cleared first so entries from a previous game do not survive the load.
            _characterLocations.Clear();
            int counter = PersistEntitySerializer.ReadInt32(stream);
            for (int i = 0; i < counter; i++)
            {
                Character character = PersistEntitySerializer.
                    ReadPersistEntity<Character>(stream);
                List<Location> list = PersistEntitySerializer.
                    ReadPersistEntityList<Location>(stream);
                _characterLocations[character] = list;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Membership uses the list's Contains, so the location must be one of the entities in the
        /// rights list.
        /// </summary>
        private bool HasCharacterVisitationRigths(PersistEntity location, Character character)
        {
            return GetVisitationRights(character).Contains(location);
        }

        #endregion

        /// <summary>
        /// Orders locations by ascending exploration difficulty for GetAllLocationsList.
        /// </summary>
        [Serializable]
        private class LocationComparer : IComparer<Location>
        {
            public int Compare(Location x, Location y)
            {
                return x.ExplorationDifficulty.CompareTo(y.ExplorationDifficulty);
            }
        }

    }
}
