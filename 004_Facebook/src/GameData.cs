using System.Collections.Generic;

/// <summary>
/// A saved game as GameDataManagerScript loads it: the serialized cards and the game's properties.
/// </summary>
public class GameData
{
    public List<object> cards;
    public Dictionary<string, object> gameProperties;
}
