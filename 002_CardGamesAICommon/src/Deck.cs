using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;

namespace CardGames.AI.Common
{
    public class Deck<T>:IDeck<T> where T:ICard
    {
        #region Constructor

        public Deck()
        {
            Cards = new List<T>();
        }
        #endregion

        #region Properties

        public List<T> Cards
        {
            get;
            set;
        }

        public int GiocatoreId{get;set;}

        public string TablePosition
        {
            get;
            set;
        }

        #endregion

        #region Public Methods
        


        /// <summary>
        /// Clear the whole deck
        /// </summary>
        public void Clear()
        {
            if (Cards.Count > 0)
                Cards = new List<T>();
        }

        /// <summary>
        /// Add a single card
        /// </summary>
        /// <param name="card"></param>
        public void AddCard(T card)
        {
            //reference the host deck
            card.ParentDeck = this as Deck<Card>;

            //add to the list of cards
            Cards.Add(card);
            
            //card is always put last in the deck
            card.OrderInDeck = Cards.Count;
            
            //sort the deck
            Sort();
        }

        /// <summary>
        /// Add a list of cards to the deck
        /// </summary>
        /// <param name="cardList"></param>
        public void AddCards(List<T> cardList)
        {
            foreach (T card in cardList)
                AddCard(card);
        }

        /// <summary>
        /// Remove a card from this deck
        /// </summary>
        /// <param name="card"></param>
        public void RemoveCard(T card)
        {
            if (Cards.Contains(card))
            {
                Cards.Remove(card);
                card.ParentDeck = null;

                //rearrange the sorting in the deck
                foreach ( T c in Cards)
                {
                    // Every card above the removed one drops down one place, so positions stay
                    // 1..Count with no gap, e.g. removing 3 from 1..5 leaves 1..4.
                    if (c.OrderInDeck > card.OrderInDeck)
                        c.OrderInDeck--;
                }

                // A card outside any deck has order 0.
                card.OrderInDeck = 0;

            }
        }

        public T GetCard(int id)
        {
            // Returns default(T) (null for classes) when no card has the id. Callers must check
            // before using the result.
            if (Cards.Any(c => c.Id == id))
                return Cards.First(c => c.Id == id);
            else
                return default(T);
        }

        /// <summary>
        /// Gets the top card of this deck
        /// </summary>
        /// <returns></returns>
        public T GetCardOnTop()
        {
            if (Cards != null)
            {
                // An empty deck returns default(T). The top is the last item because Sort orders
                // by rising OrderInDeck.
                if (Cards.Count > 0)
                    return Cards[Cards.Count - 1];
            }
            
            return default(T);
        }

        /// <summary>
        /// Shuffle the cards inside the deck
        /// </summary>
        /// <param name="sortingSequence">A list of cards IDs defining also their sequence for the new reordering</param>
        public void Shuffle(List<object> sortingSequence = null)
        {
            // Called with null or on an empty deck, nothing changes.
            if (sortingSequence != null)
            {
                if (Cards.Count > 0)
                {

                    // Positions from the sequence start at 1 to match AddCard. Ids are converted
                    // through Convert.ToInt32, so boxed numbers and numeric strings both work.
                    int index = 1;
                    foreach (var cardId in sortingSequence)
                    {
                        int id = Convert.ToInt32(cardId);
                        //identify the card by its ID and change its ordinal position
                        T card = GetCard(id);
                        card.OrderInDeck = index;
                        index++;
                    }

                    Sort();
                }
            }
        }


        /// <summary>
        /// Sort the cards of the deck
        /// </summary>
        public void Sort()
        {
            // List.Sort is not stable, so the relative order of cards that share an OrderInDeck is
            // not defined.
            Cards.Sort(CardComparer);
        }

        /// <summary>
        /// Compare two cards based on their ordinal number
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public int CardComparer(T x, T y)
        {

            if (x.OrderInDeck == y.OrderInDeck)
            {
                return 0;
            }
            if (x.OrderInDeck > y.OrderInDeck)
                return 1;
            else return -1;

        }

        /// <summary>
        /// Count cards of a suit.
        /// </summary>
        /// <param name="suit"></param>
        /// <returns></returns>
        public int CardCount(SuitType suit, bool excluded)
        {
            int count = 0;
            foreach (T c in Cards)
            {
                //count cards only of the given type
                if (c.Suit == suit && excluded == false)
                    count++;
                if (c.Suit != suit && excluded)
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Checks if a specific card is present in this deck.
        /// </summary>
        /// <param name="suit"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool ContainsCard(SuitType suit, int value)
        {
            // The match uses the face Value, not Value2.
            return Cards.Any(c => c.Suit == suit && c.Value == value);
        }

        /// <summary>
        /// Check if a specific suit is present in this deck
        /// </summary>
        /// <param name="suit"></param>
        /// <returns></returns>
        public bool ContainsSuit(SuitType suit)
        {
            return Cards.Any(c => c.Suit == suit);
        }

       


        #endregion
    }
}
