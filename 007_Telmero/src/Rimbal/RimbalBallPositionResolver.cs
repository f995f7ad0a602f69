/*
 * Turns a ball position into a display name, giving both teams' Port or Sea positions one shared
 * label.
 */
namespace Telmero.Rimbal
{
  public static class RimbalBallPositionResolver
  {
    public static string GetName(RimbalBallPosition ballPosition)
    {
      switch (ballPosition)
      {
        case RimbalBallPosition.PortPlayerTeam:
        case RimbalBallPosition.PortRivalTeam:
          return "Port";
        case RimbalBallPosition.SeaPlayerTeam:
        case RimbalBallPosition.SeaRivalTeam:
          return "Sea";
        // Any other position shows its enum member name.
        default:
          return ballPosition.ToString();
      }
    }
  }
}
