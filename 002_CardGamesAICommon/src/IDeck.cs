using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;

namespace CardGames.AI.Common
{
    /// <summary>
    /// The interface covers only membership. Ordering, lookup and counting exist on Deck&lt;T&gt;
    /// alone.
    /// </summary>
    public interface IDeck<T> where T:ICard
    {
        
        string TablePosition { get; set; }

        int GiocatoreId { get; set; }
        /// <summary>
        /// The setter lets the whole list be replaced. A list replaced this way keeps no ParentDeck
        /// or OrderInDeck link to its cards.
        /// </summary>
        List<T> Cards { get; set; }

        /// <summary>
        /// Clear the whole deck
        /// </summary>
       void Clear();

        /// <summary>
        /// Add a single card
        /// </summary>
        /// <param name="card"></param>
        void AddCard(T card);

        /// <summary>
        /// Add a list of cards to the deck
        /// </summary>
        /// <param name="cardList"></param>
        void AddCards(List<T> cardList);

        /// <summary>
        /// Remove a card from this deck
        /// </summary>
        /// <param name="card"></param>
        void RemoveCard(T card);






    }
}
