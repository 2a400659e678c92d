using System.Linq;
using System.Reflection;
using CardGames.AI.Common;
using UnityEngine;
using Xunit;

public class GameTests
{
    static GameManagerScript StartGame(string variantButton, string playersButton = "TwoPlayersButton", int seed = 7)
    {
        Fresh.Start();
        // Fresh.Start seeds with 7; seeding again here lets a test choose its deal.
        UnityEngine.Random.InitState(seed);
        // Waits three seconds on the menu, then picks play, the variant and single player. After
        // the player count, a two-second wait must reach GameScene.
        Fresh.Host("MenuScene", "wait 3", "press PlayButton", "press " + variantButton, "press SinglePlayerButton");
        if (playersButton != null) Fresh.Run("press " + playersButton);
        Fresh.Run("wait 2");
        Assert.Equal("GameScene", StandIn.CurrentScene);
        return GameManagerScript.singleton;
    }

    /// <summary>
    /// One tap of a player who waits for the dealt cards to turn face up and the table to settle: a card to choose when the
    /// table offers a choice, else the player's first card on the player's turn. False when there
    /// is nothing to tap.
    /// </summary>
    internal static bool Tap(GameManagerScript game)
    {
        var hand = game.playerDecks[0].Cards;
        var played = hand.FirstOrDefault(c => c.IsHighlighted);
        var offered = game.bankDecks.SelectMany(d => d.Cards).Where(c => c.isVibrating).ToList();
        // A highlighted hand card means a capture choice is under way. Among the vibrating table
        // cards, the group being chosen is the first subset that adds up to the played card and
        // holds every table card already highlighted. For example, a 7 played with a 3 already
        // highlighted, and 3, 4, 5, 2 vibrating, finds {3, 4} and taps the 4.
        var group = played == null ? null : offered.SubSetsOf().FirstOrDefault(g => g.Sum(c => c.Value) == played.Value && offered.Where(c => c.IsHighlighted).All(g.Contains));
        var choice = group?.FirstOrDefault(c => !c.IsHighlighted);
        // Otherwise the first hand card is laid, but only on the player's turn with input on,
        // every hand card face up and idle, and no table card moving.
        if (choice != null) Fresh.Run("card " + choice.Id);
        else if (game.GetComponent<CardsInputManagerScript>().IsInputEnabled && game.playerSittings[0].IsSelected && hand.Count > 0
            && hand.All(c => c.CurrentOrientation == Orientation.FRONSIDE && c.State == CardState.IDLE)
            && game.bankDecks.All(d => d.Cards.All(c => c.State == CardState.IDLE))) Fresh.Run("card " + hand[0].Id);
        else return false;
        return true;
    }

    static void PlayUntilScore(GameManagerScript game, int maxSteps = 600)
    {
        var popup = game.scorePopup.GetComponent<Animator>();
        // Stops once the popup's animator has received the pauseEnter trigger, or after maxSteps
        // taps and waits. Whenever there is nothing to tap, half a second passes.
        for (int i = 0; i < maxSteps && !popup.history.Contains("trigger pauseEnter"); i++)
            if (!Tap(game)) Fresh.Run("wait 0.5");
    }

    [Fact]
    public void AWholeHandOfClassicaForTwoIsPlayedToTheScorePopup()
    {
        var game = StartGame("ScopaClassicaButton");
        PlayUntilScore(game);

        Assert.Contains("trigger pauseEnter", game.scorePopup.GetComponent<Animator>().history);
        // All 40 cards are counted between the two sides, ten of them denari.
        Assert.Equal(40, GameScore.playerCards + GameScore.opponentCards);
        Assert.Equal(10, game.playerTakenDeck.CardCount(SuitType.DIAMONDS_DENARI) + game.opponentTakenDeck.CardCount(SuitType.DIAMONDS_DENARI));
        Assert.True(Fresh.Printed.Count(l => l.StartsWith("[log] OnCardTapped")) >= 18);
        var score = game.scorePopup.GetComponent<ScorePopupScript>();
        Assert.Equal(GameScore.playerTotalScore.ToString(), score.playerTotalScoreText.text);
        // The hand counts one game played.
        Assert.Equal(1, PlayerDataManagerScript.singleton.GetValue("Singleplayer2_GamesPlayed"));

        // After one hand from zero no one has won, so Continue deals a new hand of the same match.
        Assert.Equal(0, GameScore.winnerId);
        int total = GameScore.playerTotalScore;
        Fresh.Run("press ContinueGameButton", "wait 6");
        Assert.Equal(total, GameScore.playerPreviousScore);
        // The new hand leaves 30 cards in the deck: 40 less 4 on the table and 3 in each of two
        // hands.
        Assert.Equal(30, game.mainDeck.CardCount());
        Assert.Equal(3, game.playerDecks[0].CardCount());
        // Continuing a match does not count another game.
        Assert.Equal(1, PlayerDataManagerScript.singleton.GetValue("Singleplayer2_GamesPlayed"));
    }

    [Fact]
    public void WhenThePlayerLaysTheRoundsLastCardTheNextDealGivesEachHandThreeCardsWhileNoCardIsLaid()
    {
        // The loop waits up to two seconds for all 40 cards to be gathered back in the deck. With
        // seed 1 the CPU in seat 2 leads.
        var game = StartGame("ScopaClassicaButton", seed: 1);
        for (int i = 0; i < 20 && game.mainDeck.CardCount() < 40; i++) Fresh.Run("wait 0.1");
        Assert.Equal(2, Seat(game));
        // The CPU leads and the player is dealt three aces; the fourth lies at the bottom, so the
        // player's last ace takes nothing.
        var aces = game.mainDeck.Cards.Where(c => c.Value == 1).ToList();
        var others = game.mainDeck.Cards.Except(aces).ToList();
        // Shuffle takes the ids in deck order: the fourth ace opens the list, and the other three
        // aces alternate with three other cards at its end.
        game.mainDeck.Shuffle(new[] { aces[3] }.Concat(others.Skip(3)).Concat(new[] { aces[2], others[2], aces[1], others[1], aces[0], others[0] }).Select(c => (object)c.Id).ToList());

        // Cards still to lay are those in seat 0, seat 2 and the deck: 3 + 3 + 30 = 36 after the
        // deal, and 30 once both hands are empty.
        int notPlayed() => game.playerDecks[0].CardCount() + game.playerDecks[2].CardCount() + game.mainDeck.CardCount();
        for (int i = 0; i < 100 && notPlayed() > 30; i++)
            if (!Tap(game)) Fresh.Run("wait 0.5");
        // The ace the player laid last captured nothing and lies on the table.
        Assert.Contains(game.bankDecks.SelectMany(d => d.Cards), c => c.Value == 1);
        // During the next deal, cards only pass from the deck to the hands, so the count stays 30
        // for 3.5 seconds. A card laid meanwhile would lower it.
        for (int i = 0; i < 35; i++)
        {
            Fresh.Run("wait 0.1");
            Assert.Equal(30, notPlayed());
        }
        // 30 less 3 for each of two hands leaves 24.
        Assert.Equal(24, game.mainDeck.CardCount());
        Assert.Equal(3, game.playerDecks[0].CardCount());
        Assert.Equal(3, game.playerDecks[2].CardCount());
    }

    [Fact]
    public void AWonMatchCountsAWinAndContinuesWithANewMatch()
    {
        var game = StartGame("ScopaClassicaButton");
        Fresh.Run("wait 1.5");
        // From 20 earlier points, the player's total after this hand decides the match for the
        // player (winnerId 1).
        GameScore.playerPreviousScore = 20;
        PlayUntilScore(game);

        Assert.Equal(1, GameScore.winnerId);
        Assert.Equal("You win!", game.scorePopup.GetComponent<ScorePopupScript>().titleText.text);
        Assert.Equal(1, PlayerDataManagerScript.singleton.GetValue("Singleplayer2_GamesWon"));
        Fresh.Run("wait 1");
        Assert.True(Fresh.Saw("[sound] fireworks"));

        // Continuing after a won match builds a new manager, starts again from zero and counts a
        // second game played.
        Fresh.Run("press ContinueGameButton", "wait 3");
        Assert.NotSame(game, GameManagerScript.singleton);
        Assert.Equal(0, GameScore.playerPreviousScore);
        Assert.Equal(2, PlayerDataManagerScript.singleton.GetValue("Singleplayer2_GamesPlayed"));
    }

    [Fact]
    public void PauseSavesTheGameASecondLaterThenResumesOrExits()
    {
        var game = StartGame("ScopaClassicaButton");
        // Four seconds in, the pause popup opens. Half a second later nothing is saved yet, and by
        // 1.1 seconds the whole game, all 40 cards, is.
        Fresh.Run("wait 4", "press PauseButton", "wait 0.5");
        Assert.Equal("Pause", PopupScript.Instance().titleText.text);
        Assert.Null(GameDataManagerScript.singleton.Load("classica2"));
        Fresh.Run("wait 0.6");
        Assert.Equal(40, GameDataManagerScript.singleton.Load("classica2").cards.Count);

        // The right button resumes and closes the popup, Escape opens it again, and the left
        // button leaves for the menu.
        Fresh.Run("press rightButton");
        Assert.False(PopupScript.Instance().modalPanelObject.activeSelf);
        Fresh.Run("key Escape");
        Assert.True(PopupScript.Instance().modalPanelObject.activeSelf);
        Fresh.Run("press leftButton", "wait 2");
        Assert.Equal("MenuScene", StandIn.CurrentScene);
    }

    // ---- the rules the game rests on, on a table laid out by hand ----

    const SuitType Coppe = SuitType.HEARTS_COPPE, Denari = SuitType.DIAMONDS_DENARI, Bastoni = SuitType.CLUBS_BASTONI, Spade = SuitType.SPADES_SPADE;

    /// <summary>A dealt game whose CPU seats do not play (the script's TEST switch).</summary>
    static GameManagerScript TestGame(int players, bool asso, float wait = 8)
    {
        Fresh.Start();
        Common.numberOfPlayers = players;
        Common.ScopaAsso = asso;
        Common.Scientifico = false;
        StandIn.SceneBuilder = Scenes.Build;
        StandIn.LoadScene("GameScene");
        var game = GameManagerScript.singleton;
        // TEST and the game mode are set after loading but before any frame runs. Then the given
        // seconds of frames run, 8 unless a test asks for fewer.
        game.TEST = true;
        game.testGameMode = GameModes.SINGLEPLAYER;
        StandIn.Run(wait);
        return game;
    }

    static object Call(GameManagerScript game, string method, params object[] args)
    {
        // The private method is found by the runtime types of the arguments, so each must match a
        // parameter type exactly (Redistribute gets 0.5f, a float). A mismatch makes GetMethod
        // return null, and the Invoke then throws.
        return typeof(GameManagerScript).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, args.Select(a => a.GetType()).ToArray(), null).Invoke(game, args);
    }

    static int Seat(GameManagerScript game) { return (int)typeof(GameManagerScript).GetField("currentPlayerIndex", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(game); }

    /// <summary>
    /// With one 40-card deck, a value and a suit name a single card.
    /// </summary>
    static CardScript Find(int value, SuitType suit) { return Object.FindObjectsOfType<CardScript>().First(c => c.Value == value && c.Suit == suit); }

    /// <summary>Lays the table, gives the player the card and plays it on the player's turn.</summary>
    static CardScript Play(GameManagerScript game, (int value, SuitType suit) played, params (int value, SuitType suit)[] table)
    {
        // Clears the board first: the player's hand and every table card go back to the deck, so
        // only the cards laid out here can be captured.
        foreach (var c in game.playerDecks[0].Cards.Concat(game.bankDecks.SelectMany(d => d.Cards)).ToList()) c.MoveToDeck(game.mainDeck, Vector3.zero);
        // Table card i goes to bank deck i, one card per slot.
        for (int i = 0; i < table.Length; i++) Find(table[i].value, table[i].suit).MoveToDeck(game.bankDecks[i], Vector3.zero);
        var card = Find(played.value, played.suit);
        card.MoveToDeck(game.playerDecks[0], Vector3.zero);
        typeof(GameManagerScript).GetField("currentPlayerIndex", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(game, 0);
        Call(game, "CheckMove", card);
        return card;
    }

    static bool Taken(GameManagerScript game, params (int value, SuitType suit)[] cards)
    {
        return cards.All(c => game.playerTakenDeck.Cards.Contains(Find(c.value, c.suit)));
    }

    static bool OnTable(GameManagerScript game, params (int value, SuitType suit)[] cards)
    {
        return cards.All(c => game.bankDecks.Any(d => d.Cards.Contains(Find(c.value, c.suit))));
    }

    [Fact]
    public void CheckMoveCapturesEqualCardsFirstThenSums()
    {
        var game = TestGame(2, false);

        // A 7 on a lone 7 clears the table, which is a scopa, so the played card goes to the scopa
        // deck.
        Play(game, (7, Spade), (7, Coppe));
        Fresh.Run("wait 3");
        Assert.True(Taken(game, (7, Coppe)));
        Assert.Contains(Find(7, Spade), game.playerScopaDeck.Cards);

        // An equal card is taken before a sum: the 7 takes the 7, not 3 + 4.
        Play(game, (7, Denari), (7, Bastoni), (3, Bastoni), (4, Spade));
        Fresh.Run("wait 3");
        Assert.True(Taken(game, (7, Denari), (7, Bastoni)));
        Assert.True(OnTable(game, (3, Bastoni), (4, Spade)));

        // With no equal card, the 9 takes 3 + 6 and leaves the 5.
        Play(game, (9, Denari), (3, Coppe), (6, Spade), (5, Bastoni));
        Fresh.Run("wait 3");
        Assert.True(Taken(game, (9, Denari), (3, Coppe), (6, Spade)));
        Assert.True(OnTable(game, (5, Bastoni)));

        // Two equal cards make the player choose: both fives vibrate and the 2 does not. Tapping
        // the Denari five takes it and leaves the other five.
        Play(game, (5, Spade), (5, Coppe), (5, Denari), (2, Spade));
        Assert.True(Find(5, Coppe).isVibrating && Find(5, Denari).isVibrating);
        Assert.False(Find(2, Spade).isVibrating);
        Fresh.Run("card " + Find(5, Denari).Id, "wait 3");
        Assert.True(Taken(game, (5, Spade), (5, Denari)));
        Assert.True(OnTable(game, (5, Coppe), (2, Spade)));

        // A 2 that matches nothing is laid next to the 9.
        Play(game, (2, Coppe), (9, Coppe));
        Fresh.Run("wait 3");
        Assert.True(OnTable(game, (2, Coppe), (9, Coppe)));
    }

    [Fact]
    public void InAssoTheAceTakesTheWholeTableUnlessAnAceLiesThere()
    {
        var game = TestGame(2, true);

        // In the asso variant the ace takes the whole table, and it counts no scopa.
        Play(game, (1, Denari), (5, Coppe), (2, Bastoni));
        Fresh.Run("wait 3");
        Assert.True(Taken(game, (1, Denari), (5, Coppe), (2, Bastoni)));
        Assert.Empty(game.playerScopaDeck.Cards);

        // With an ace on the table, the played ace takes only that ace.
        Play(game, (1, Spade), (1, Coppe), (4, Spade));
        Fresh.Run("wait 3");
        Assert.True(Taken(game, (1, Spade), (1, Coppe)));
        Assert.True(OnTable(game, (4, Spade)));
    }

    static void Collect(DeckScript deck, params (int value, SuitType suit)[] cards)
    {
        foreach (var c in cards) Find(c.value, c.suit).MoveToDeck(deck, Vector3.zero);
    }

    [Fact]
    public void ScoreCalculationCountsPrimieraAndNapola()
    {
        foreach (var asso in new[] { false, true })
        {
            var game = TestGame(2, asso, 3);
            // Primiera takes the best card per suit: 21 for a 7, 18 for a 6 and 16 for an ace.
            // Denari 7, Coppe 7, Bastoni 6 and Spade ace give 21 + 21 + 18 + 16 = 76; the opponent
            // has no Bastoni and gets 0. The Denari run from ace to 7 gives napola 7 in asso, and
            // the 6 of Denari in the scopa deck counts among the 7 denari.
            Collect(game.playerTakenDeck, (7, Denari), (7, Coppe), (6, Bastoni), (1, Spade), (2, Spade), (1, Denari), (2, Denari), (3, Denari), (4, Denari), (5, Denari));
            Collect(game.playerScopaDeck, (6, Denari));
            Collect(game.opponentTakenDeck, (10, Denari), (6, Coppe), (9, Spade));

            Call(game, "ScoreCalculation");

            Assert.Equal(76, GameScore.playerPrimiera);
            Assert.Equal(0, GameScore.opponentPrimiera);
            Assert.Equal(asso ? 7 : 0, GameScore.playerNapola);
            Assert.Equal(0, GameScore.opponentNapola);
            // One card in the scopa deck is one scopa.
            Assert.Equal(1, GameScore.playerScope);
            Assert.True(GameScore.playerSettebello);
            Assert.Equal(7, GameScore.playerDenari);
        }

        // the napola row hidden for one variant shows in full again for asso
        var popup = GameManagerScript.singleton.scorePopup.GetComponent<ScorePopupScript>();
        Common.ScopaAsso = false;
        popup.LoadData();
        // Outside asso the opponent's napola text is hidden.
        Assert.False(popup.opponentNapolaText.enabled);
        Common.ScopaAsso = true;
        popup.LoadData();
        Assert.True(popup.napolaCaptionText.enabled && popup.playerNapolaText.enabled && popup.opponentNapolaText.enabled);
    }

    [Fact]
    public void CardsMoveOneAfterAnotherShiftAtTheirSpeedAndSortsKeepTheCounter()
    {
        var game = TestGame(2, false);

        // a move's callback that starts a second move: the second one's callback fires too
        var card = game.mainDeck.GetCardOnTop();
        bool second = false;
        // The first move's final callback starts the second move on the same card.
        card.StartCoroutine(card.MoveToDeck(game.bankDecks[0], finalCallback: () => card.StartCoroutine(card.MoveToDeck(game.bankDecks[1], finalCallback: () => second = true))));
        Fresh.Run("wait 3");
        Assert.Contains(card, game.bankDecks[1].Cards);
        Assert.True(second);

        // 5 up at 25 a second is halfway after 0.1 s, whatever the card's last move was
        var y = card.transform.localPosition.y;
        card.shiftSpeed = 25;
        card.Shift(Vector3.up * 5);
        Fresh.Run("wait 0.1");
        // Compared to three decimal places.
        Assert.Equal(y + 2.5f, card.transform.localPosition.y, 3);

        Assert.True(game.mainDeck.CardCounterEnabled);
        // Sorting either way leaves the counter on and its object active.
        game.mainDeck.SortByValueAndSuit(true);
        game.mainDeck.SortBySuitAndValue(false);
        Assert.True(game.mainDeck.CardCounterEnabled);
        Assert.True(game.mainDeck.cardCounter.activeSelf);
    }

    [Fact]
    public void TwoPlaysThatBothEndTheHandScoreItOnce()
    {
        var game = TestGame(2, false);
        Collect(game.playerScopaDeck, (7, Spade));
        // Every card now lies in a taken or scopa deck, so the hand is over.
        Collect(game.opponentTakenDeck, Object.FindObjectsOfType<CardScript>().Where(c => c.parentDeck != game.playerScopaDeck).Select(c => (c.Value, c.Suit)).ToArray());

        game.StartCoroutine((System.Collections.IEnumerator)Call(game, "Redistribute", 0.5f));
        Fresh.Run("wait 0.2");
        // The second call starts 0.2 s after the first. If both scored, the count would be 80, not
        // 40.
        game.StartCoroutine((System.Collections.IEnumerator)Call(game, "Redistribute", 0.5f));
        Fresh.Run("wait 5");
        Assert.Equal(40, GameScore.playerCards + GameScore.opponentCards);
    }

    [Fact]
    public void NextPlayerGoesRoundTheSeatsInUse()
    {
        // With two players the seats in use are 0 and 2, so from 0 the turn goes 2, 0, 2; with
        // four it goes 1, 2, 3, 0.
        foreach (var (players, order) in new[] { (2, new[] { 2, 0, 2 }), (4, new[] { 1, 2, 3, 0 }) })
        {
            var game = TestGame(players, false);
            typeof(GameManagerScript).GetField("currentPlayerIndex", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(game, 0);
            foreach (int expected in order)
            {
                Call(game, "NextPlayer");
                Fresh.Run("wait 0.1");
                Assert.Equal(expected, Seat(game));
                Assert.True(game.playerSittings[expected].IsSelected);
            }
        }
    }

    [Fact]
    public void ThreeTensAmongTheOpeningTableCardsMeanANewDeal()
    {
        var game = TestGame(2, false, 2);
        var tens = game.mainDeck.Cards.Where(c => c.Value == 10).Take(3).ToList();
        var others = game.mainDeck.Cards.Except(tens).ToList();
        // The three tens go at list positions 31 to 33, among the other 37 cards, so that they
        // come out as opening table cards.
        game.mainDeck.Shuffle(others.Take(31).Concat(tens).Concat(others.Skip(31)).Select(c => (object)c.Id).ToList());

        Fresh.Run("wait 4");
        Assert.Equal(3, game.bankDecks.SelectMany(d => d.Cards).Count(c => c.Value == 10));
        bool backInTheDeck = false;
        // Within 20 seconds all 40 cards must be gathered back. A new deal then lays 4 table cards
        // and leaves 30 in the deck.
        for (int i = 0; i < 200 && !backInTheDeck; i++) { Fresh.Run("wait 0.1"); backInTheDeck = game.mainDeck.CardCount() == 40; }
        Assert.True(backInTheDeck);
        Fresh.Run("wait 6");
        Assert.Equal(4, game.bankDecks.Count(d => d.CardCount() > 0));
        Assert.Equal(30, game.mainDeck.CardCount());
    }

    [Fact]
    public void ALaterRoundWithNoCapturesYetDealsNoOpeningTableCards()
    {
        var game = TestGame(2, false);
        var handCards = game.playerDecks.SelectMany(d => d.Cards).ToList();
        // The six hand cards go onto bank decks 4 to 9. The hands are now empty, the table holds 4
        // + 6 = 10 cards and nothing is taken yet.
        for (int i = 0; i < handCards.Count; i++) handCards[i].MoveToDeck(game.bankDecks[4 + i], Vector3.zero);

        // Distribute deals only the hands: the table stays at 10 and the deck drops from 30 to 24.
        Call(game, "Distribute");
        Fresh.Run("wait 4");

        Assert.Equal(10, game.bankDecks.Sum(d => d.CardCount()));
        Assert.Equal(24, game.mainDeck.CardCount());
        Assert.Equal(3, game.playerDecks[0].CardCount());
    }
}
