/*
 * Maps a team play type to its subskill name, which is the enum member's name.
 */
using System;


namespace Telmero.Rimbal
{
    [Serializable]
    public static class RimbalTeamPlayTypeHelper
    {
        public static string GetSubskillName(RimbalTeamPlayType type)
        {
            return type.ToString();
        }
    }
}
