using System.Collections.Generic;
using CardGames.AI.Common;
using CardGames.AI.FunnyScopa;
using Xunit;

public class CpuPlayerTests
{
    const SuitType Coppe = SuitType.HEARTS_COPPE, Denari = SuitType.DIAMONDS_DENARI, Bastoni = SuitType.CLUBS_BASTONI, Spade = SuitType.SPADES_SPADE;

    static int next = 1;

    static Card C(int value, SuitType suit)
    {
        return new Card { Id = next++, Value = value, Suit = suit };
    }

    static List<Card> L(params Card[] cards) { return new List<Card>(cards); }

    static Card Play(List<Card> hand, List<Card> table, bool scopaAsso = false, List<Card> taken = null)
    {
        return AI.GetCardToPlay(hand, table, taken ?? new List<Card>(), scopaAsso);
    }

    [Fact]
    public void CpuPlaysTheSevenThatTakesTheSettebelloOnARealTable()
    {
        var hand = new Deck<Card>();
        var table = new Deck<Card>();
        var seven = C(7, Spade);
        hand.AddCards(L(C(2, Coppe), seven, C(9, Bastoni)));
        table.AddCards(L(C(7, Denari), C(4, Coppe)));

        Assert.Same(seven, AI.GetCardToPlay(hand.Cards, table.Cards, new List<Card>(), false));
    }

    [Fact]
    public void GetCardToPlayBranches()
    {
        // one card in hand
        var only = C(5, Coppe);
        Assert.Same(only, Play(L(only), L(C(5, Denari))));

        // empty table: a value with all four cards seen goes first
        var three = C(3, Spade);
        Assert.Same(three, Play(L(C(5, Coppe), three, C(7, Denari)), L(), taken: L(C(3, Coppe), C(3, Denari), C(3, Bastoni))));

        // empty table: sevens are kept back even when seen more often
        var four = C(4, Spade);
        Assert.Same(four, Play(L(C(7, Coppe), four), null, taken: L(C(7, Denari), C(7, Bastoni), C(4, Coppe))));

        // a hand card equal to the table's total sweeps it
        var five = C(5, Bastoni);
        Assert.Same(five, Play(L(C(7, Denari), five, C(1, Coppe)), L(C(2, Coppe), C(3, Spade))));

        // a two is captured only with ScopaAsso; otherwise a safe card is left
        var two = C(2, Spade);
        var safeFour = C(4, Bastoni);
        var hand = L(two, C(9, Coppe), safeFour);
        var table = L(C(2, Denari), C(5, Coppe));
        Assert.Same(two, Play(hand, table, true));
        Assert.Same(safeFour, Play(hand, table, false));

        // with ScopaAsso, a three
        var threeSpade = C(3, Spade);
        Assert.Same(threeSpade, Play(L(threeSpade, C(8, Bastoni), C(5, Coppe)), L(C(3, Denari), C(6, Coppe)), true));

        // ScopaAsso: the ace when no ace is on the table and the settebello can't be taken
        var ace = C(1, Spade);
        var otherFour = C(4, Bastoni);
        hand = L(ace, otherFour, C(6, Coppe));
        table = L(C(7, Denari), C(2, Coppe));
        Assert.Same(ace, Play(hand, table, true));
        Assert.Same(otherFour, Play(hand, table, false));

        // the last resort: nothing safe, lowest suit first
        var sevenSpade = C(7, Spade);
        Assert.Same(sevenSpade, Play(L(sevenSpade, C(4, Bastoni)), L(C(3, Coppe))));
    }

    [Fact]
    public void ChoosingWhatToTakePrefersDenari()
    {
        var played = C(5, Spade);
        var denari = C(5, Denari);
        var coppe = C(5, Coppe);
        Assert.Same(denari, AI.ChooseCardToTake(played, L(coppe, denari)));
        Assert.Same(coppe, AI.ChooseCardToTake(played, L(coppe)));

        var plain = L(C(4, Coppe), C(3, Spade));
        var withDenari = L(C(5, Denari), C(2, Coppe));
        Assert.Same(plain, AI.ChooseCardsToTake(C(7, Bastoni), new List<List<Card>> { plain }));
        Assert.Same(withDenari, AI.ChooseCardsToTake(C(7, Bastoni), new List<List<Card>> { plain, withDenari }));
        Assert.Same(withDenari, AI.ChooseCardsToTake(C(7, Bastoni), new List<List<Card>> { withDenari, plain }));
    }
}
