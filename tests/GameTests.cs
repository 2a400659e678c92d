using System.Linq;
using CardGames.AI.Common;
using UnityEngine;
using Xunit;

public class GameTests
{
    static GameManagerScript StartGame(string variantButton, string playersButton = "TwoPlayersButton")
    {
        Fresh.Start();
        Fresh.Host("MenuScene", "wait 3", "press PlayButton", "press " + variantButton, "press SinglePlayerButton");
        if (playersButton != null) Fresh.Run("press " + playersButton);
        Fresh.Run("wait 2");
        Assert.Equal("GameScene", StandIn.CurrentScene);
        return GameManagerScript.singleton;
    }

    /// <summary>
    /// Plays on by tapping, as a player who waits for the dealt cards to turn face up: a card to
    /// choose when the table offers a choice, else the player's first card.
    /// </summary>
    static void PlayUntilScore(GameManagerScript game, int maxSteps = 600)
    {
        var popup = game.scorePopup.GetComponent<Animator>();
        var input = game.GetComponent<CardsInputManagerScript>();
        for (int i = 0; i < maxSteps && !popup.history.Contains("trigger pauseEnter"); i++)
        {
            var hand = game.playerDecks[0].Cards;
            var played = hand.FirstOrDefault(c => c.IsHighlighted);
            var offered = game.bankDecks.SelectMany(d => d.Cards).Where(c => c.isVibrating).ToList();
            var group = played == null ? null : offered.SubSetsOf().FirstOrDefault(g => g.Sum(c => c.Value) == played.Value && offered.Where(c => c.IsHighlighted).All(g.Contains));
            var choice = group?.FirstOrDefault(c => !c.IsHighlighted);
            if (choice != null) Fresh.Run("card " + choice.Id);
            else if (input.IsInputEnabled && game.playerSittings[0].IsSelected && hand.Count > 0
                && hand.All(c => c.CurrentOrientation == Orientation.FRONSIDE && c.State == CardState.IDLE)) Fresh.Run("card " + hand[0].Id);
            else Fresh.Run("wait 0.5");
        }
    }

    [Fact]
    public void AWholeHandOfClassicaForTwoIsPlayedToTheScorePopup()
    {
        var game = StartGame("ScopaClassicaButton");
        PlayUntilScore(game);
        System.IO.File.WriteAllLines("/tmp/out.txt", Fresh.Printed);

        Assert.Contains("trigger pauseEnter", game.scorePopup.GetComponent<Animator>().history);
        Assert.Equal(40, GameScore.playerCards + GameScore.opponentCards);
        Assert.Equal(10, game.playerTakenDeck.CardCount(SuitType.DIAMONDS_DENARI) + game.opponentTakenDeck.CardCount(SuitType.DIAMONDS_DENARI));
        Assert.True(Fresh.Printed.Count(l => l.StartsWith("[log] OnCardTapped")) >= 18);
        var score = game.scorePopup.GetComponent<ScorePopupScript>();
        Assert.Equal(GameScore.playerTotalScore.ToString(), score.playerTotalScoreText.text);
        Assert.Equal(1, PlayerDataManagerScript.singleton.GetValue("Singleplayer2_GamesPlayed"));
    }
}
