/*
 * Holds an ordered list of mods, created on first access, and compares two such lists entry by
 * entry.
 */
using System;
using System.Collections.Generic;

namespace RepositoryCache
{
    [Serializable]
    public class GameModsInfo
    {
        private List<GameModInfo> _mods;

        public List<GameModInfo> Mods
        {
            get
            {
                if(_mods == null)
                {
                    _mods = new List<GameModInfo>();
                }
                return _mods;
            }

            set
            {
                _mods = value;
            }
        }        

        /// <summary>
        /// Equal only when both lists have the same count and matching keys at the same positions,
        /// so the same mods in another order compare unequal.
        /// </summary>
        public bool AreEquals(GameModsInfo modsInfo)
        {
            if(this.Mods.Count != modsInfo.Mods.Count)
            {
                return false;
            }

            // Reading Mods above has already created _mods, so the field is not null here.
            for(int i=0; i<_mods.Count; i++)
            {
                if(!this.Mods[i].AreEquals(modsInfo.Mods[i]))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
