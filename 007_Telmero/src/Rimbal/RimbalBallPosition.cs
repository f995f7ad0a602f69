namespace Telmero.Rimbal
{
    /// <summary>
    /// Позиция мяча
    /// </summary>
    public enum RimbalBallPosition : byte
    {
        /// <summary>
        /// Members 0 to 4 run in order from the player's side to the rival's side, with Isle in the
        /// middle at 2.
        /// </summary>
        PortPlayerTeam = 0,
        SeaPlayerTeam,
        Isle,
        SeaRivalTeam,
        PortRivalTeam,

        /// <summary>
        /// Положение мяча, при котором активных/пассивных команд нет
        /// </summary>
        Tabula,

        /// <summary>
        /// Field spots the rimbal UI draws the ball at; the game logic never moves the ball to
        /// them.
        /// </summary>
        Center,
        Center1_2,
        Center2_2,
        Left1_2,
        Left2_2,
        Middle2_2
    }
}
