namespace CardGames.AI.Common
{
    public enum SuitType
    {
        JOLLY = 0,

        HEARTS_COPPE = 1,

        DIAMONDS_DENARI = 2,

        CLUBS_BASTONI = 3,

        SPADES_SPADE = 4

    }

    /// <summary>
    /// Ranks suits for ordering: DIAMONDS_DENARI is highest, then HEARTS_COPPE, CLUBS_BASTONI and
    /// SPADES_SPADE, and JOLLY is lowest. T is not used.
    /// </summary>
    public class SuitComparer<T> : System.Collections.Generic.IComparer<CardGames.AI.Common.SuitType> {
        public int Compare(SuitType x, SuitType y) {
            if (x == y) return 0;
            // x is denari, and y is not denari
            else if (x == SuitType.DIAMONDS_DENARI && y != SuitType.DIAMONDS_DENARI) return 1;
            // y is denari, and x is not denari
            else if (y == SuitType.DIAMONDS_DENARI && x != SuitType.DIAMONDS_DENARI) return -1;

            // x is coppe, and y is not coppe
            else if (x == SuitType.HEARTS_COPPE) return 1;
            // y is coppe, and x is not coppe
            else if (y == SuitType.HEARTS_COPPE) return -1;

            // x is bastoni, and y is not bastoni
            else if (x == SuitType.CLUBS_BASTONI) return 1;
            // y is bastoni, and x is not bastoni
            else if (y == SuitType.CLUBS_BASTONI) return -1;

            // x is spade, and y is not spade
            else if (x == SuitType.SPADES_SPADE) return 1;
            // y is spade, and x is not spade
            else if (y == SuitType.SPADES_SPADE) return -1;
            else return 0;
        }
    }
}
