using UnityEngine;

/// <summary>
/// Game-wide choices shared by the screens: the variant, the mode and the number of players picked
/// in the menu, the match goal and the fade colour.
/// </summary>
public static class Common
{
    public static Color fadeColor = Color.black;

    /// <summary>
    /// Points a side needs to win the match (see GameScore.winnerId).
    /// </summary>
    public static int ScoreGoal = 11;

    public static bool ScopaAsso;
    public static bool Scientifico;
    public static int numberOfPlayers = 2;
    public static GameModes GameMode;

    /// <summary>
    /// Set when the application quits, so scripts being disabled then leave the singletons alone.
    /// </summary>
    public static bool isApplicationClosing;
}
