using System.Diagnostics.Contracts;

namespace CardGames.AI.Common
{
    public interface ICard
    {
        /// <summary>
        /// Id representing the original position of this card in the "fresh" deck.
        /// This id will not change during the game and cannot be manipulated.
        /// </summary>
        int Id { get; set; }

        /// <summary>
        /// Suit of the card: each card is part of 1 of 5 suits
        /// </summary>
        SuitType Suit { get; set; }

        /// <summary>
        /// The value of the card, which is the numeric value printed on the front face of the card
        /// </summary>
        int Value { get; set; }

        /// <summary>
        /// The value of the back of the card. This value is considered the maximum value that can be
        /// reached by this card (the highest is 10).
        /// </summary>
        int Value2 { get; set; }

        /// <summary>
        /// Reference to the deck to which this card is currently assigned
        /// </summary>
        object ParentDeck { get; set; }

        /// <summary>
        /// Order of the card within the deck: index 1 indicates the first card at the bottom
        /// of the deck, a farther index indicates the total number of cards within the deck (e.g.
        /// index 8 is the last card on top of a 8-cards deck).
        /// </summary>
        int OrderInDeck { get; set; }
    }


}
