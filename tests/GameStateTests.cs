/*
 * Checks game state that outlives a scene: settings and player statistics saved through
 * PlayerPrefs, and a whole game written, read back and cleared by GameDataManagerScript. It also
 * checks the hand and match score rules in GameScore, text wrapping and a localized label. The
 * persistence tests use Fresh.Start for empty prefs and Fresh.Restart for a new launch, which
 * keeps only what reached the prefs file.
 */
using System.Collections.Generic;
using CardGames.AI.Common;
using SmartLocalization.Editor;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GameStateTests
{
    [Fact]
    public void SettingsAreSavedAndReadBackOnTheNextStart()
    {
        Fresh.Start();
        // With empty prefs the defaults are the Napoletane deck and sound on.
        Settings.InitializeSettings();
        Assert.Equal(DeckType.NAPOLETANE, Settings.DeckType);
        Assert.True(Settings.IsSoundsOn);

        Settings.DeckType = DeckType.FRANCESE_40;
        Settings.IsSoundsOn = false;
        // Restart reloads PlayerPrefs from the file, so the test expects both setters to have
        // saved.
        Fresh.Restart();
        Settings.InitializeSettings();

        Assert.Equal(DeckType.FRANCESE_40, Settings.DeckType);
        Assert.False(Settings.IsSoundsOn);
    }

    [Fact]
    public void PlayerDataCountsOnlyItsKeysAndKeepsWhatWasSaved()
    {
        Fresh.Start();
        var data = PlayerDataManagerScript.singleton;
        data.Initialize("Singleplayer2_GamesPlayed", "Singleplayer2_GamesWon");
        data.IncrementValue("Singleplayer2_GamesPlayed", 1);
        data.IncrementValue("Singleplayer2_GamesPlayed", 1);
        data.SetValue("Singleplayer2_GamesWon", 1);
        // A key not named in Initialize is ignored: setting it stores nothing and reading it gives
        // 0.
        data.SetValue("Unknown", 5);
        Assert.Equal(0, data.GetValue("Unknown"));
        data.Save();
        // This third game is counted after Save, so after the restart the count is 2, not 3.
        data.IncrementValue("Singleplayer2_GamesPlayed", 1);

        Fresh.Restart();
        data = PlayerDataManagerScript.singleton;
        data.Initialize("Singleplayer2_GamesPlayed", "Singleplayer2_GamesWon");

        Assert.Equal(2, data.GetValue("Singleplayer2_GamesPlayed"));
        Assert.Equal(1, data.GetValue("Singleplayer2_GamesWon"));
    }

    /// <summary>
    /// Builds the deck, its counter and the cards inside one scene. Each card gets a sprite
    /// renderer plus separate ones set as its selection and shadow, and then moves into the deck at
    /// its own x.
    /// </summary>
    static DeckScript Deck(int uniqueId, params (int id, float x)[] cards)
    {
        StandIn.BeginScene();
        var deckObject = new GameObject("deck" + uniqueId);
        var deck = deckObject.AddComponent<DeckScript>();
        deck.UniqueId = uniqueId;
        deck.cardCounter = new GameObject("counter");
        deck.cardCounterText = deck.cardCounter.AddComponent<TextMesh>();
        var made = new List<CardScript>();
        foreach (var c in cards)
        {
            var cardObject = new GameObject("card" + c.id);
            cardObject.AddComponent<SpriteRenderer>();
            var card = cardObject.AddComponent<CardScript>();
            card.Id = c.id;
            card.selection = new GameObject().AddComponent<SpriteRenderer>();
            card.shadow = new GameObject().AddComponent<SpriteRenderer>();
            made.Add(card);
        }
        StandIn.EndScene();
        for (int i = 0; i < made.Count; i++)
            made[i].MoveToDeck(deck, new Vector3(cards[i].x, 0, 0));
        return deck;
    }

    [Fact]
    public void GameDataSavesLoadsAndClearsAGame()
    {
        Fresh.Start();
        var deck = Deck(4, (11, 0.5f), (12, -1f));
        GameScore.Reset();
        GameScore.playerScope = 2;
        GameScore.opponentSettebello = true;
        // The saved properties are GameScore's own data plus the seat whose turn it is.
        var properties = new Dictionary<string, object>(GameScore.serializableData) { { "currentPlayerIndex", 2 } };

        GameDataManagerScript.singleton.Save("classica2", new List<DeckScript> { deck }, properties);
        GameScore.Reset();
        Fresh.Restart();
        var data = GameDataManagerScript.singleton.Load("classica2");

        Assert.Equal(2, data.cards.Count);
        var second = (Dictionary<string, object>)data.cards[1];
        // After the round trip, whole numbers come back as long, and the x position is read by
        // parsing its text. Card 12, the second one moved in, has order 2 in deck 4.
        Assert.Equal(12L, second["id"]);
        Assert.Equal(4L, second["deckId"]);
        Assert.Equal(2L, second["orderInDeck"]);
        Assert.Equal(-1f, float.Parse(second["localPositionX"].ToString()));
        Assert.Equal(2L, data.gameProperties["currentPlayerIndex"]);
        GameScore.SetData(data.gameProperties);
        Assert.Equal(2, GameScore.playerScope);
        Assert.True(GameScore.opponentSettebello);

        GameDataManagerScript.singleton.Clear("classica2");
        Assert.Null(GameDataManagerScript.singleton.Load("classica2"));
        // Load gives null both for a cleared slot and for one never saved.
        Assert.Null(GameDataManagerScript.singleton.Load("asso2"));
    }

    [Fact]
    public void GameScoreCountsTheHandAndDecidesTheWinner()
    {
        GameScore.Reset();
        GameScore.playerCards = 21; GameScore.opponentCards = 19;
        GameScore.playerDenari = 5; GameScore.opponentDenari = 5;
        GameScore.playerPrimiera = 70; GameScore.opponentPrimiera = 76;
        GameScore.playerSettebello = true;
        GameScore.playerScope = 2; GameScore.opponentScope = 1;
        GameScore.playerNapola = 3;

        // The player gets 1 for cards (21 to 19), 1 for settebello, 2 for scope and 3 for napola,
        // 7 in all. Denari 5 to 5 scores nobody. The opponent gets 1 for primiera (76 to 70) and 1
        // for a scopa, 2 in all. With no earlier points neither side has won, so winnerId is 0.
        Assert.Equal(7, GameScore.GetPlayerHandScore());
        Assert.Equal(2, GameScore.GetOpponentHandScore());
        Assert.Equal(0, GameScore.winnerId);

        GameScore.playerPreviousScore = 4;
        // 4 + 7 = 11 against the opponent's 2, so the player (1) wins.
        Assert.Equal(11, GameScore.playerTotalScore);
        Assert.Equal(1, GameScore.winnerId);

        GameScore.opponentPreviousScore = 10;
        // 10 + 2 = 12 beats the player's 11, so the opponent wins (-1).
        Assert.Equal(-1, GameScore.winnerId);

        GameScore.opponentPreviousScore = 9;
        // 9 + 2 = 11 ties the player's 11, so no one has won yet.
        Assert.Equal(11, GameScore.opponentTotalScore);
        Assert.Equal(0, GameScore.winnerId);
    }

    [Fact]
    public void ResolveTextSizeWrapsWordsAtTheLineLength()
    {
        // Words stay whole: a line breaks before the word that would take it past the length. A
        // word longer than the length keeps its own line.
        Assert.Equal("Mario Rossi\nBianchi Verdi", GameHelper.ResolveTextSize("Mario Rossi Bianchi Verdi", 16));
        Assert.Equal("Supercalifragilistic\nx", GameHelper.ResolveTextSize("Supercalifragilistic x", 10));
        Assert.Equal("Mario", GameHelper.ResolveTextSize("Mario", 16));
    }

    [Fact]
    public void LocalizedTextShowsItsKeysText()
    {
        Fresh.Start();
        var label = new GameObject("label").AddComponent<LocalizedText>();
        label.localizedKey = "Button.Resume";

        // The text is filled in during a frame, not when the key is set.
        StandIn.RunFrame();

        Assert.Equal("Resume", label.GetComponent<Text>().text);
    }
}
