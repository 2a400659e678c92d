/*
 * Checks the card model on its own, without the engine. The tests cover how Deck keeps OrderInDeck
 * numbered from 1 as cards are added, removed and moved, and how Shuffle reorders a deck by a list
 * of ids. They also cover the deck's counting and lookup helpers, the SubSetsOf extension and the
 * order SuitComparer sorts suits into.
 */
using System.Collections.Generic;
using System.Linq;
using CardGames.AI.Common;
using Xunit;

public class CardModelTests
{
    /// <summary>
    /// Builds a bare card; value and suit default to 1 and HEARTS_COPPE where a test does not care
    /// about them.
    /// </summary>
    static Card C(int id, int value = 1, SuitType suit = SuitType.HEARTS_COPPE)
    {
        return new Card { Id = id, Value = value, Suit = suit };
    }

    static int[] Orders(Deck<Card> deck) { return deck.Cards.Select(c => c.OrderInDeck).ToArray(); }

    static int[] Ids(Deck<Card> deck) { return deck.Cards.Select(c => c.Id).ToArray(); }

    [Fact]
    public void DeckTakesLosesAndMovesCardsKeepingOrder()
    {
        var hand = new Deck<Card>();
        var table = new Deck<Card>();
        hand.AddCards(new List<Card> { C(1), C(2), C(3) });
        table.AddCard(C(9));

        // Moving the middle card closes the gap in the hand (orders become 1, 2) and puts the card
        // on top of the table, after card 9.
        hand.GetCard(2).MoveToDeck(table);

        Assert.Equal(new[] { 1, 3 }, Ids(hand));
        Assert.Equal(new[] { 1, 2 }, Orders(hand));
        Assert.Equal(new[] { 9, 2 }, Ids(table));
        Assert.Equal(new[] { 1, 2 }, Orders(table));
        Assert.Same(table, table.GetCard(2).ParentDeck);
        Assert.Equal(2, table.GetCardOnTop().Id);
    }

    [Fact]
    public void RemoveCardRenumbersTheCardsAbove()
    {
        var deck = new Deck<Card>();
        deck.AddCards(Enumerable.Range(1, 5).Select(i => C(i)).ToList());
        var removed = deck.GetCard(3);

        deck.RemoveCard(removed);

        Assert.Equal(new[] { 1, 2, 4, 5 }, Ids(deck));
        Assert.Equal(new[] { 1, 2, 3, 4 }, Orders(deck));
        // A removed card is detached: its order goes back to 0 and it no longer names a deck.
        Assert.Equal(0, removed.OrderInDeck);
        Assert.Null(removed.ParentDeck);
    }

    [Fact]
    public void ShuffleFollowsTheIdSequenceGivenAsNumbersOrStrings()
    {
        var deck = new Deck<Card>();
        deck.AddCards(new List<Card> { C(1), C(2), C(3) });

        // The ids may come as long, int or string; the card listed first gets order 1.
        deck.Shuffle(new List<object> { 3L, 1, 2 });
        Assert.Equal(new[] { 3, 1, 2 }, Ids(deck));
        Assert.Equal(new[] { 1, 2, 3 }, Orders(deck));

        deck.Shuffle(new List<object> { "2", "3", "1" });
        Assert.Equal(new[] { 2, 3, 1 }, Ids(deck));
    }

    [Fact]
    public void TopCountsAndSubsets()
    {
        var deck = new Deck<Card>();
        Assert.Null(deck.GetCardOnTop());

        deck.AddCards(new List<Card> { C(1, 1, SuitType.DIAMONDS_DENARI), C(2, 2, SuitType.DIAMONDS_DENARI), C(3, 3, SuitType.SPADES_SPADE) });
        Assert.Equal(2, deck.CardCount(SuitType.DIAMONDS_DENARI, false));
        Assert.Equal(1, deck.CardCount(SuitType.DIAMONDS_DENARI, true));
        Assert.True(deck.ContainsCard(SuitType.SPADES_SPADE, 3));
        Assert.False(deck.ContainsSuit(SuitType.CLUBS_BASTONI));

        var subsets = deck.Cards.SubSetsOf().ToList();
        // Three cards give 2^3 = 8 subsets, the empty one included, and no two of them list the
        // same ids.
        Assert.Equal(8, subsets.Count);
        Assert.Equal(8, subsets.Select(s => string.Join(",", s.Select(c => c.Id))).Distinct().Count());
    }

    [Fact]
    public void SuitComparerRanksDenariCoppeBastoniSpadeJolly()
    {
        var suits = new List<SuitType> { SuitType.JOLLY, SuitType.SPADES_SPADE, SuitType.DIAMONDS_DENARI, SuitType.CLUBS_BASTONI, SuitType.HEARTS_COPPE };

        suits.Sort(new SuitComparer<SuitType>());

        // Ascending order puts JOLLY lowest and DIAMONDS_DENARI highest.
        Assert.Equal(new[] { SuitType.JOLLY, SuitType.SPADES_SPADE, SuitType.CLUBS_BASTONI, SuitType.HEARTS_COPPE, SuitType.DIAMONDS_DENARI }, suits);
    }
}
