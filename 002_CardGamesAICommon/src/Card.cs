using System;
using System.Diagnostics.Contracts;
using System.Linq;

namespace CardGames.AI.Common
{
    /// <summary>
    /// A card is kept in at most one deck at a time: ParentDeck points back to the deck that holds
    /// it, and OrderInDeck is its 1-based position there.
    /// </summary>
    public class Card:ICard
    {
        public int Id
        {
            get;
            set;
        }

        public int OrderInDeck
        {
            get;
            set;
        }

        public SuitType Suit
        {
            get;
            set;
        }

        public int Value
        {
            get;
            set;
        }

        public int Value2
        {
            get;
            set;
        }

        public object ParentDeck
        {
            get;
            set;

        }

        /// <summary>
        /// Move this card toa nother deck: this will remove this card from its previous deck and insert
        /// it into the destination deck.
        /// </summary>
        /// <param name="destinationDeck"></param>
        public void MoveToDeck(Deck<Card> destinationDeck)
        {
            // The old deck is read through a cast to Deck<Card>, so a card held by a deck of
            // another type is not removed from it.
            if (ParentDeck != null)
                (ParentDeck as Deck<Card>).RemoveCard(this);
            destinationDeck.AddCard(this);
            // AddCard already sorts, so this second Sort leaves the order unchanged.
            destinationDeck.Sort();
        }
    }
}
