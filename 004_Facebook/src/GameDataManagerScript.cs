/*
 * Stores and restores a saved game in PlayerPrefs as one MiniJSON string under the key gameName
 * plus "GameData". Save flattens the cards of all decks into one list of dictionaries. Each card
 * keeps its deck id and its order in the deck so the layout can be rebuilt, and the caller's game
 * properties are stored beside the cards. Load returns those parts raw in a GameData, and Clear
 * deletes the key.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

public class GameDataManagerScript : MonoBehaviour
{
    private static GameDataManagerScript _singleton;

    public static GameDataManagerScript singleton
    {
        get 
        {
            if (_singleton == null)
            {
                var gameObject = new GameObject();
                _singleton = gameObject.AddComponent<GameDataManagerScript>();
                gameObject.name = "GameDataManagerScriptSingleton";
            }

            return _singleton;
        }
    }

	public void Save(string gameName, List<DeckScript> decks, Dictionary<string, object> gameProperties)
	{
		var serializedCards = new List<object>();

		foreach (var d in decks)
		{
            foreach (CardScript cardScript in d.Cards)
            {
                var serializedCard = new Dictionary<string, object>();

                serializedCard.Add("id", cardScript.Id);
                serializedCard.Add("orientation", (int)cardScript.CurrentOrientation);
                serializedCard.Add("deckId", cardScript.parentDeck.UniqueId);
                serializedCard.Add("orderInDeck", cardScript.OrderInDeck);
                // Positions are stored as text from float.ToString, so loaders must parse them
                // back into numbers.
                serializedCard.Add("localPositionX", cardScript.gameObject.transform.localPosition.x.ToString());
                serializedCard.Add("localPositionY", cardScript.gameObject.transform.localPosition.y.ToString());

                serializedCards.Add(serializedCard);
            }
		}

		var allData = new Dictionary<string, object>();
        string json;
		
		allData.Add("serializableCards", serializedCards);
		allData.Add("gameProperties", gameProperties);

        json = Json.Serialize(allData);

        PlayerPrefs.SetString(gameName + "GameData", json);
        // PlayerPrefs.Save writes to disk now instead of waiting for the application to quit.
        PlayerPrefs.Save();
	}

	public GameData Load(string gameName)
	{
        GameData result = null;
        // A missing key yields the empty default, which leads to a null result.
        string json = PlayerPrefs.GetString(gameName + "GameData", string.Empty);

        if (json != string.Empty)
        {
            var deserialized = Json.Deserialize(json) as Dictionary<string, object>;

            // Input that is not a JSON object also gives null, so callers must check the result
            // before use.
            if (deserialized != null)
            {
                result = new GameData();
                result.cards = deserialized["serializableCards"] as List<object>;
                result.gameProperties = deserialized["gameProperties"] as Dictionary<string, object>;
            }
        }

        return result;
	}

    public void Clear(string gameName)
    {
        PlayerPrefs.DeleteKey(gameName + "GameData");
    }
}
