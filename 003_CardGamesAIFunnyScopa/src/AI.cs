/*
 * Picks which card a computer player plays, and which bank cards it takes, from lists of ICard
 * values. GetCardToPlay is the entry point: it hands off to NoBankCards when the bank is null or
 * empty and to WithBankCards otherwise. WithBankCards tries preference rules in a fixed order and
 * returns at the first that yields a card, calling TryToTake for single target values. All suit
 * orderings share the static suitComparer. The two Choose methods settle which matching card or
 * group is taken once a play is fixed.
 */
using System.Collections.Generic;
using System.Linq;
using CardGames.AI.Common;

namespace CardGames.AI.FunnyScopa
{
    public static class AI
    {
        /// <summary>
        /// playerCards must not be empty, since the fallbacks at the end of both helpers call
        /// First. takenCards is only consulted when the bank is empty.
        /// </summary>
        public static T GetCardToPlay<T>(List<T> playerCards, List<T> bankCards, List<T> takenCards, bool ScopaAsso) where T : ICard
        {
            if (playerCards.Count == 1)
                return playerCards.First();
            
            if(bankCards == null || bankCards.Count == 0)
               return NoBankCards(playerCards, takenCards, ScopaAsso);

            return WithBankCards(playerCards, bankCards, ScopaAsso);
        }

        /// <summary>
        /// Throws if sameCards is empty. With one card that card is returned; with several, the
        /// first DIAMONDS_DENARI card wins, else the first card.
        /// </summary>
        public static T ChooseCardToTake<T>(T cardToPlay,List<T> sameCards) where T:ICard
        {
            T choosenCard = default(T);

            if (sameCards.Count > 1)
              if(sameCards.Any(c => c.Suit == SuitType.DIAMONDS_DENARI))
                        choosenCard = sameCards.Where(c => c.Suit == SuitType.DIAMONDS_DENARI).First();

            if (choosenCard == null)
                  choosenCard = sameCards.First();

            return choosenCard;
        }

        /// <summary>
        /// Ties keep the earlier group. For coin sums 0, 3, 3 the second group is chosen, because
        /// the third is not strictly higher.
        /// </summary>
        public static List<T> ChooseCardsToTake<T>(T cardToPlay, List<List<T>> groups) where T : ICard
        {
            List<T> group = null;

            if (groups.Count > 1)
            {
                int bestValue = 0;
                foreach (List<T> gr in groups)
                {
                    // The first group is always taken; a later one replaces it only with a higher sum
                    // of coins values.
                    if (group == null || gr.Where(c => c.Suit == SuitType.DIAMONDS_DENARI).Sum(s => s.Value) > bestValue )
                    {
                        bestValue = gr.Where(c => c.Suit == SuitType.DIAMONDS_DENARI).Sum(s => s.Value);
                        group = gr;
                    }
                }
            }
            else
            {
                group = groups.First();
            }
            return group;
        }

        /// <summary>
        /// Each rule below returns as soon as it matches, so their order sets the priority. Many
        /// rules only accept a capture that leaves a bank sum above 10. For bank 4,5,6 (total 15),
        /// capturing the 5 leaves 10, which fails.
        /// </summary>
        private static T WithBankCards<T>(List<T> playerCards, List<T> bankCards, bool ScopaAsso) where T : ICard
        {
            T choosenCard = default(T);

            int bankTotal = bankCards.Select(b => b.Value).Sum();

            
            // A hand card equal to the bank total wins outright; among several, the one ranked
            // highest by suitComparer is played.
            if (playerCards.Any(c => c.Value == bankTotal))
                return playerCards.Where(c => c.Value == bankTotal).OrderByDescending(s => s.Suit, suitComparer).First();

            // The value 7 is tried before anything else, and 2 then 3 only when ScopaAsso is set.
            // TryToTake signals failure with default(T), hence the null checks.
            choosenCard = TryToTake(7, playerCards, bankCards, ScopaAsso);

            if (choosenCard != null)
                return choosenCard;

            if (ScopaAsso)
            {
                choosenCard = TryToTake(2, playerCards, bankCards, ScopaAsso);
                if (choosenCard != null)
                    return choosenCard;

                choosenCard = TryToTake(3, playerCards, bankCards, ScopaAsso);
                if (choosenCard != null)
                    return choosenCard;
            }

            // This step matches bank DIAMONDS_DENARI cards by value; the next loop matches the
            // hand's own DIAMONDS_DENARI cards against any bank value.
            foreach (T playerCard in playerCards)
            {
                if (bankCards.Any(c => c.Value == playerCard.Value && c.Suit == SuitType.DIAMONDS_DENARI))
                    if (bankCards.Sum(c => c.Value) - playerCard.Value > 10)
                        return playerCard;
            }

            foreach (T playerCard in playerCards.Where(c => c.Suit == SuitType.DIAMONDS_DENARI))
            {
                if (bankCards.Any(c => c.Value == playerCard.Value))
                    if (bankCards.Sum(c => c.Value) - playerCard.Value > 10)
                        return playerCard;
            }

            // Cards are tried from highest suit and value down, playing the first whose value
            // equals a SubSetsOf group sum with more than 10 left behind.
            var orderedList = playerCards.OrderByDescending(o => o.Suit, suitComparer).ThenByDescending(v => v.Value);

            foreach (T playerCard in orderedList)
            {
                var resultsubsequenzeenumeration = bankCards.SubSetsOf().Where(w => w.Sum(c => c.Value) == playerCard.Value);

                if (resultsubsequenzeenumeration != null)
                    foreach (IEnumerable<T> result_list in resultsubsequenzeenumeration)
                        if (bankCards.Sum(c => c.Value) - result_list.Sum(c => c.Value) > 10)
                            return playerCard;
            }

            // This step plays a card, lowest first, that captures nothing, lifts the bank above 10
            // and cannot join a group to make 7. For bank 3,9 and card 2: no group sums to 2, 12+2
            // > 10, and no group sums to 5, so the 2 is played.
            foreach (T playerCard in playerCards.OrderBy(s => s.Suit, suitComparer).ThenBy(v => v.Value))
            {
                if (!bankCards.SubSetsOf().Any(w => w.Sum(c => c.Value) == playerCard.Value))
                    if (bankCards.Sum(c => c.Value) + playerCard.Value > 10)
                        if (!bankCards.SubSetsOf().Any(w => w.Sum(c => c.Value) + playerCard.Value == 7))
                            return playerCard;
            }

            //GIOCO SICURO
            foreach (T playerCard in playerCards.Where(c => c.Value != 7))
            {
                // Bank cards equal in value to the candidate are excluded from the group search
                // here, so a plain same-value match does not disqualify it.
                if (!bankCards.Where(c => c.Value != playerCard.Value).SubSetsOf().Any(w => w.Sum(c => c.Value) == playerCard.Value))
                    if (!bankCards.SubSetsOf().Any(w => w.Sum(c => c.Value) + playerCard.Value == 7))
                        return playerCard;
            }

            if(ScopaAsso)
                if (playerCards.Any(c => c.Value == 1))
                    return playerCards.Where(c => c.Value == 1).OrderByDescending(s => s.Suit, suitComparer).First();

            // This is the last resort: the lowest suit by suitComparer, highest value within it.
            return playerCards.OrderBy(s => s.Suit, suitComparer).ThenByDescending(o => o.Value).First();
        }

        /// <summary>
        /// Each count includes the hand card itself, so a total of 4 means every card of that value
        /// seen so far is in the hand or already taken. For example, one 5 in hand plus three taken
        /// 5s gives 4, and a 5 is played.
        /// </summary>
        private static T NoBankCards<T>(List<T> playerCards, List<T> takencards, bool ScopaAsso) where T : ICard
        {
            foreach (T playerCard in playerCards)
            {
                if (takencards.Count(p => p.Value == playerCard.Value) + playerCards.Count(c => c.Value == playerCard.Value) == 4)
                    return playerCards.Where(c => c.Value == playerCard.Value).OrderBy(c => c.Suit, suitComparer).First();
            }

            // Non-7 values are checked at count 3 and then 2 before 7s get the same two checks, so
            // 7s are held back longer.
            foreach (T playerCard in playerCards.Where(c => c.Value != 7))
            {
                if (takencards.Count(p => p.Value == playerCard.Value) + playerCards.Count(c => c.Value == playerCard.Value) == 3)
                    return playerCards.Where(c => c.Value == playerCard.Value).OrderBy(c => c.Suit, suitComparer).First();
            }

            foreach (T playerCard in playerCards.Where(c => c.Value != 7))
            {
                if (takencards.Count(p => p.Value == playerCard.Value) + playerCards.Count(c => c.Value == playerCard.Value) == 2)
                    return playerCards.Where(c => c.Value == playerCard.Value).OrderBy(c => c.Suit, suitComparer).First();
            }

            foreach (T playerCard in playerCards.Where(c => c.Value == 7))
            {
                if (takencards.Count(p => p.Value == playerCard.Value) + playerCards.Count(c => c.Value == playerCard.Value) == 3)
                    return playerCards.Where(c => c.Value == playerCard.Value).OrderBy(c => c.Suit, suitComparer).First();
            }

            foreach (T playerCard in playerCards.Where(c => c.Value == 7))
            {
                if (takencards.Count(p => p.Value == playerCard.Value) + playerCards.Count(c => c.Value == playerCard.Value) == 2)
                    return playerCards.Where(c => c.Value == playerCard.Value).OrderBy(c => c.Suit, suitComparer).First();
            }

            if(ScopaAsso)
                if (playerCards.Any(c => c.Value == 1))
                    return playerCards.Where(c => c.Value == 1).OrderByDescending(s => s.Suit, suitComparer).First();

            // A non-7 card is preferred; only a hand of 7s falls to the final line.
            if (playerCards.Any(c => c.Value != 7))
              return playerCards.Where(c => c.Value != 7).OrderBy(c => c.Suit, suitComparer).First();
            else
              return playerCards.OrderBy(s => s.Suit, suitComparer).First();
        }

        /// <summary>
        /// This single shared instance orders suits for every OrderBy and OrderByDescending above,
        /// so changing it changes every tie-break.
        /// </summary>
        private static SuitComparer<SuitType> suitComparer = new SuitComparer<SuitType>();

        /// <summary>
        /// Returns default(T) when no rule applies. The first block only runs when the bank holds a
        /// DIAMONDS_DENARI card of valueToTake; if it finds nothing, the general block below still
        /// runs.
        /// </summary>
        private static T TryToTake<T>(int valueToTake, List<T> playerCards, List<T> bankCards, bool ScopaAsso) where T : ICard
        {
            if (bankCards.Any(c => c.Value == valueToTake && c.Suit == SuitType.DIAMONDS_DENARI))
            {
                if (playerCards.Any(c => c.Value == valueToTake))
                    return playerCards.Where(c => c.Value == valueToTake).OrderBy(o => o.Suit, suitComparer).First();

                // A higher card qualifies if it equals valueToTake plus a group sum from the other
                // bank cards. For bank 7,2 with valueToTake 7, a 9 qualifies, since 2+7 = 9.
                if (playerCards.Any(c => c.Value > valueToTake))
                    foreach (T playerCard in playerCards.Where(c => c.Value > valueToTake))
                       if( bankCards.Where(c => c.Value != valueToTake).SubSetsOf().Any(w => w.Sum(c => c.Value) + valueToTake == playerCard.Value) )
                            return playerCard;

                if (ScopaAsso)
                    if (playerCards.Any(c => c.Value == 1))
                        if(!bankCards.Any(c => c.Value == 1))
                            return playerCards.Where(c => c.Value == 1).OrderByDescending(s => s.Suit, suitComparer).First();
            }

            if (bankCards.Any(c => c.Value == valueToTake) || bankCards.SubSetsOf().Any(s => s.Sum(c => c.Value) == valueToTake))
            {
                // A same-value card is played if more than 10 stays in the bank or the hand's copy
                // is DIAMONDS_DENARI; the highest suit is chosen.
                if (playerCards.Any(c => c.Value == valueToTake))
                    if (bankCards.Sum(c => c.Value) - valueToTake > 10 || playerCards.Any(c => c.Value == valueToTake && c.Suit == SuitType.DIAMONDS_DENARI))
                            return playerCards.Where(c => c.Value == valueToTake).OrderByDescending(s => s.Suit, suitComparer).First();

                if (playerCards.Any(c => c.Value > valueToTake))
                    foreach (T playerCard in playerCards.Where(c => c.Value > valueToTake))
                        if (bankCards.Any(c => c.Value == valueToTake))
                        {
                            // With bank 7,2,9,4 (sum 22) and a 9 in hand, the group 2 gives 2+7 =
                            // 9. That leaves 22-9 = 13, above 10, so the 9 is played.
                            var resultsubsequenzeenumeration = bankCards.Where(c => !(c.Value == valueToTake)).SubSetsOf().Where(w => w.Sum(c => c.Value) + valueToTake == playerCard.Value);

                            if (resultsubsequenzeenumeration != null)
                                foreach (IEnumerable<T> result_list in resultsubsequenzeenumeration)
                                    if (bankCards.Sum(c => c.Value) - (result_list.Sum(c => c.Value) + valueToTake) > 10)
                                        return playerCard;
                        }
                        else
                        {
                            // With no exact valueToTake card in the bank, only groups of two or
                            // more cards whose sum exceeds valueToTake and equals the card count.
                            var resultsubsequenzeenumeration = bankCards.SubSetsOf().Where(w => w.Count() > 1).Where(w => w.Sum(c => c.Value) > valueToTake && w.Sum(c => c.Value) == playerCard.Value);

                            if (resultsubsequenzeenumeration != null)
                                foreach (IEnumerable<T> result_list in resultsubsequenzeenumeration)
                                    if (bankCards.Sum(c => c.Value) - result_list.Sum(c => c.Value) > 10)
                                        return playerCard;
                        }

                if (ScopaAsso)
                    if (playerCards.Any(c => c.Value == 1))
                        if (!bankCards.Any(c => c.Value == 1))
                            return playerCards.Where(c => c.Value == 1).OrderByDescending(s => s.Suit, suitComparer).First();
            }
            
            return default(T);
        }
    }
}
