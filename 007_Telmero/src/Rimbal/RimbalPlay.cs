/*
 * Content data for rimbal play: a named team play with a description and a play type, and a plain
 * serializable result record naming the winning and beaten round plays with the power each had.
 * Neither type holds logic; all values are set from outside.
 */
using System;

namespace Telmero.Rimbal
{
    using ContentModel;

    using global::Storage.Publish;

    /// <summary>
    /// RimbalTeamPlay class
    /// </summary>
    [Serializable]
    [NonCustomSerialized]
    public class RimbalTeamPlay : NamedEntity
    {
        private string _description;
        private RimbalTeamPlayType _playType;
        /// <summary>
        /// Description
        /// </summary>
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
        /// <summary>
        /// Play type
        /// </summary>
        public RimbalTeamPlayType PlayType
        {
            get { return _playType; }
            set { _playType = value; }
        }
    }

    /// <summary>
    /// Public fields only, with no check tying the two powers to the winner and beaten plays.
    /// </summary>
    [Serializable]
    public class RimbalRoundPlayResult
    {
        public RimbalRoundPlay Winner;
        public RimbalRoundPlay Beaten;
        public int WinnerPower;
        public int BeatenPower;
    }
}
