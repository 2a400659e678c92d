using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CardGames.AI.Common;

public class DeckScript : MonoBehaviour, IDeck<CardScript> {

    //# VARIABILI PUBBLICHE
        
    public int UniqueId;
    private List<CardScript> cards; // lista delle carte nel mazzo
    public float cardsGap; // spazio tra le carte nel mazzo
    public bool IsPlayable; // flag che indica se è possibile interagire col mazzo
    public Sprite[] playableSprites; // sprite che mostra se il mazzo è interagibile o meno

    [SerializeField]
    private string tablePosition;
    [SerializeField]
    private int giocatoreId;

    public int deckSortingOrder;

    public bool CardShadows; // flag che indica se le ombre delle carte vanno mostrate

    public ParticleSystem particles; // sistema di particelle che viene mostrato quando si pesca una carta dal mazzo
    public SpriteRenderer playableRenderer; // componente che si occupa di mostrare il simbolo di playable
    public SpriteRenderer placeholderRenderer; // componente che si occupa di mostrare il simbolo di play/naps
    public GameObject cardCounter; // oggetto che mostra il conteggio delle carte
    public TextMesh cardCounterText; // testo del conteggio delle carte

    //# VARIABILI PRIVATE
    private Transform _transform; // reference ai parametri Trasform dell'oggetto corrente

    // flag che si occupa della mostrare il contatore delle carte
    private bool _isCardCounterEnabled;

    // "comparers" che si occupano di ordinare le carte nel mazzo per valore e/o seme
    private SuitComparer<SuitType> suitComparer = new SuitComparer<SuitType>(); 

    //# PROPRIETA'
    public string TablePosition
    {
        get
        {
            return tablePosition;
        }
        set
        {
            tablePosition = value;
        }
    }

    public int GiocatoreId
    {
        get
        {
            return giocatoreId;
        }
        set
        {
            giocatoreId = value;
        }
    }

    public List<CardScript> Cards
    {
        get
        {
            return cards;
        }
        set
        {
            cards = value;
        }
    }

    /// <summary>
    /// Metodo che si occupa di eliminare tutte le carte nel mazzo
    /// </summary>
    public void Clear()
    {
        // Every card GameObject is destroyed, not just detached; cards owned elsewhere must be
        // removed with RemoveCard before calling this. The list is replaced afterwards rather than
        // cleared, so callers holding the old list from Cards keep a stale list of destroyed
        // objects.
        if (cards.Count > 0)
        {
            foreach (CardScript card in cards)
            {
                Destroy(card.gameObject);
            }
        }
        cards = new List<CardScript>();
    }

    /// <summary>
    /// Metodo che si occupa di aggiungere al mazzo la carta passata come parametro
    /// </summary>
    /// <param name="card">carta da aggiungere al mazzo</param>
    public void AddCard(CardScript card)
    {
        // viene impostato il parentDeck della carta
        card.parentDeck = this;

        // carta inserita in mazzo
        cards.Add(card);

        // si imposta la posizione della carta in base alla posizione del mazzo
        card.gameObject.transform.parent = _transform;

        // viene settato il valore in mazzo della carta
        card.OrderInDeck = cards.Count + deckSortingOrder;

        // viene settata la visibilità delle ombre
        card.shadow.enabled = CardShadows;

        // si eseguono le sort utilizzando CardComparer
        Sort();

        // se il contatore è abilitato ma non visibile, lo mostra
        if (_isCardCounterEnabled && !cardCounter.activeInHierarchy)
        {
            // The counter object is only turned on here, never off; it is hidden again when the
            // last card is removed or when CardCounterEnabled is set to false.
            cardCounter.SetActive(true);
        }

        // viene aggiornato il numeratore delle carte
        cardCounterText.text = cards.Count.ToString();
    }

    /// <summary>
    /// Metodo che si occupa di aggiungere la lista passata come param delle carte al mazzo
    /// </summary>
    /// <param name="cardList">lista delle carte da aggiungere al mazzo</param>
    public void AddCards(List<CardScript> cardList)
    {
        foreach (CardScript c in cardList)
        {
            AddCard(c);
        }
    }

    /// <summary>
    /// Metodo che si occupa di rimuovere la carta cart passata come param dal mazzo
    /// </summary>
    /// <param name="card">carta da rimuovere dal mazzo</param>
    public void RemoveCard(CardScript card)
    {
        // vengono rimossi solo i contenuti che fanno parte dei membri del mazzo
        // non vengono quindi mostrati errori in caso di rimozione di un elemento non 
        // contenuto nel mazzo
        if (cards.Contains(card))
        {
            // viene rimossa la carta dalla lista
            cards.Remove(card);

            // viene rimosso l'oggetto dalla divisione del mazzo
            card.gameObject.transform.parent = null;

            // viene impostato il parentDeck della carta
            card.parentDeck = null;

            // il flag dell'ombra viene disabilitato
            card.shadow.enabled = false;

            // tutti gli oggetti all'interno del mazzo aventi valore superiore a quella in uscita
            // devono venire decrementati di 1
            foreach (CardScript c in cards)
            {
                // Closing the gap keeps OrderInDeck contiguous: removing the card at 12 from
                // orders 11,12,13 leaves 11,12. The list order is unchanged, so no Sort is needed
                // here.
                if (c.OrderInDeck > card.OrderInDeck)
                {
                    c.OrderInDeck--;
                }
            }

            // la carta viene settata a 0
            card.OrderInDeck = 0;

            // viene aggiornato il numeratore delle carte
            cardCounterText.text = cards.Count.ToString();

            // se ora non ci sono più carte, il contatore di carte va rimosso
            if (cards.Count == 0)
            {
                // Going through the property also hides the counter object, but it leaves the flag
                // false, so the counter stays off when cards are added again until it is
                // re-enabled.
                CardCounterEnabled = false;
            }
        }
    }

    /// <summary>
    /// Metodo che ritorna l'indice della carta in cima al mazzo
    /// </summary>
    public int MaxOrderInDeck
    {
        // This returns the highest OrderInDeck, not an index; with deckSortingOrder 10 and three
        // cards it is 13. Starting max at 0 means an order of 0 or less is never reported.
        get
        {
            if (cards.Count == 0)
            {
                return 0;
            }
            int max = 0;
            foreach (CardScript card in cards)
            {
                if (card.OrderInDeck > max)
                {
                    max = card.OrderInDeck;
                }
            }
            return max;
        }
    }

    /// <summary>
    /// Metodo getter/setter per abilitare/disabilitare 
    /// la modalità contatore sul mazzo
    /// </summary>
    public bool CardCounterEnabled
    {
        get
        {
            return _isCardCounterEnabled;
        }
        set
        {
            _isCardCounterEnabled = value;
            // The counter is shown only when both the flag is on and the deck has cards; an empty
            // deck hides it even when enabled.
            if (_isCardCounterEnabled && cards.Count > 0)
            {
                cardCounter.SetActive(true);
            }
            else
            {
                cardCounter.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Metodo di Mono che setta valori di inizializzazione
    /// </summary>
    private void Awake()
    {
        // The list must exist before any other script calls AddCard, Clear or RemoveCard, which is
        // why it is created in Awake rather than Start.
        cards = new List<CardScript>();
        _transform = GetComponent<Transform>();
    }

    /// <summary>
    /// Metodo che si occupa di costruire un mazzo di carte, setta prima tutti i parametri e 
    /// poi roda su ogni sprite settandolo  e aggiungendolo in mazzo
    /// </summary>
	public void BuildNewDeck(GameObject cardPrefab,
        Action<CardScript> onCardTappedAction,
        Action<CardScript> onCardDoubleTappedAction,
        DeckType deckType,
        BacksideColor backsideColor,
        BacksideType backsideType,
        float cardMovementSpeed = 15,
        float cardShiftSpeed = 25,
        SuitType? fixedSuit = null)
    {
        int numberOfCards;
        switch (deckType)
        {
            case DeckType.FRANCESE_40:
                // FRANCESE_40 also generates 52 positions; the loop below skips twelve of them to
                // reach 40 cards.
                numberOfCards = 52;
                break;
            case DeckType.FRANCESE_52:
                numberOfCards = 52;
                break;
            case DeckType.FRANCESE_54:
                numberOfCards = 54;
                break;
            case DeckType.NAPOLETANE:
                numberOfCards = 40;
                break;
            default:
                numberOfCards = 0;
                break;
        }
        // This local shadows the public UniqueId field, so building a deck never changes the
        // field. Ids run 1..N in creation order and do not follow i: for FRANCESE_40 they are
        // 1..40 while i skips values.
        int UniqueId = 1;
        for (int i = 1; i <= numberOfCards; i++)
        {
            // Positions 8–10, 21–23, 34–36 and 47–49 are the values 8, 9 and 10 of each
            // thirteen-card suit, so each suit keeps 1–7 and 11–13.
            if (deckType == DeckType.FRANCESE_40 && ((i >= 8 && i <= 10) || (i >= 21 && i <= 23) || (i >= 34 && i <= 36) || (i >= 47 && i <= 49)))
            {
                continue;
            }

            //GameObject to clone

            GameObject newCardObject = Instantiate(cardPrefab,
                                                   this.gameObject.transform.position,
                                                   Quaternion.identity) as GameObject;
            CardScript newCard = newCardObject.GetComponent<CardScript>();

            // Impostazione parametri di default della carta
            newCard.Id = UniqueId;
            newCard.movementSpeed = cardMovementSpeed;
            newCard.defaultMovementSpeed = cardMovementSpeed;
            newCard.shiftSpeed = cardShiftSpeed;

            SuitType? cardSuit = null;
            int cardValue = 0;

            // Each suit block is 13 positions for 52/54 decks and 10 for 40-card decks. For
            // example, i = 30 in a 52 deck gives CLUBS_BASTONI with value 4, and in a 40-card deck it
            // gives CLUBS_BASTONI with value 10.
            if (numberOfCards >= 52 && i >= 1 && i <= 13 || numberOfCards < 52 && i >= 1 && i <= 10)
            {
                // With fixedSuit set, every card takes that suit while values still repeat per
                // block, so the deck holds four copies of each value in one suit.
                cardSuit = fixedSuit == null ? SuitType.HEARTS_COPPE : fixedSuit.Value;
                cardValue = i;
            }
            if (numberOfCards >= 52 && i > 13 && i <= 26 || numberOfCards < 52 && i > 10 && i <= 20)
            {
                cardSuit = fixedSuit == null ? SuitType.DIAMONDS_DENARI : fixedSuit.Value;
                cardValue = i - (numberOfCards >= 52 ? 13 : 10);
            }
            if (numberOfCards >= 52 && i > 26 && i <= 39 || numberOfCards < 52 && i > 20 && i <= 30)
            {
                cardSuit = fixedSuit == null ? SuitType.CLUBS_BASTONI : fixedSuit.Value;
                cardValue = i - (numberOfCards >= 52 ? 26 : 20);
            }
            if (numberOfCards >= 52 && i > 39 && i <= 52 || numberOfCards < 52 && i > 30 && i <= 40)
            {
                cardSuit = fixedSuit == null ? SuitType.SPADES_SPADE : fixedSuit.Value;
                cardValue = i - (numberOfCards >= 52 ? 39 : 30);
            }
            // Only FRANCESE_54 reaches i > 52. Positions 53 and 54 get suit value 0 with values 1
            // and 2, and fixedSuit is ignored for them.
            if (i > 52)
            {
                cardSuit = 0;
                cardValue = i - 52;
            }

            // Si aggiungono al prefabbricato la referenza ad 
            // eventuali funzioni al click e al doppio click
            newCard.onCardTappedAction = onCardTappedAction;
            newCard.onCardDoubleTappedAction = onCardDoubleTappedAction;

            // settaggio dati carta
            newCard.SetCard(deckType,
                            cardSuit.Value,
                            cardValue,
                            backsideColor,
                            backsideType,
                            Orientation.BACKSIDE);

            // rimozione valori carte < 8
            if (deckType == DeckType.FRANCESE_40 && newCard.Value > 10)
            {
                // This closes the gap left by the skipped 8–10, so in FRANCESE_40 the values run
                // 1–10: for example 11 becomes 8 and 13 becomes 10.
                newCard.Value = newCard.Value - 3;
            }
            
            // aggiunta della carta al mazzo
            AddCard(newCard);

            // conteggio id carta
            UniqueId++;
        }
    }

    /// <summary>
    /// Metodo che setta il flag di mazzo attivabile
    /// </summary>
    /// <param name="isPlayable"></param>
    /// <param name="showSymbol"></param>
    public void SetPlayable(bool isPlayable, bool showSymbol)
    {
        // imposta stato della variabile isPlayable
        IsPlayable = isPlayable;

        // se la variabile showSymbol = true mostra oggetto di sprite
        if (showSymbol)
        {
            // Index 0 is the playable sprite and index 1 the not-playable one, so the array needs
            // at least two entries.
            playableRenderer.sprite = IsPlayable ? playableSprites[0] : playableSprites[1];
        }
        // altrimenti disabilita visual
        else
        {
            playableRenderer.sprite = null;
        }
    }

    /// <summary>
    /// Metodo che si occupa di rimuovere carte dal mazzo dalla lista di carte
    /// </summary>
    /// <param name="cardList">lista carte da rimuovere dal mazzo</param>
    public void RemoveCards(List<CardScript> cardList)
    {
        foreach (CardScript c in cardList)
        {
            RemoveCard(c);
        }
    }

    public void EnableCards(bool isEnabled, SuitType? suit = null, int? value = null)
    {
        foreach (CardScript card in cards)
        {
            // A null suit or value acts as a wildcard. Passing neither affects every card; passing
            // only a value matches that value in any suit.
            if (!suit.HasValue || (card.Suit == suit.Value))
            {
                if (value.HasValue && card.Value != value.Value)
                {
                    continue;
                }
                card.IsEnabled = isEnabled;
            }
        }
    }

    public CardScript GetCardOnTop()
    {
        if (cards != null && cards.Count > 0)
        {
            // After Sort the last element has the highest OrderInDeck, so "top" means the end of
            // the list.
            return cards[cards.Count - 1];
        }
        return null;
    }

    public List<CardScript> GetCardsOnTop(int numberOfCards)
    {
        List<CardScript> cardList = new List<CardScript>();

        // Asking for more cards than the deck holds returns all of them rather than throwing. The
        // result is ordered from the top down, and the cards stay in the deck.
        if (cards.Count < numberOfCards)
        {
            numberOfCards = cards.Count;
        }

        for (int i = 0; i < numberOfCards; i++)
        {
            cardList.Add(cards[cards.Count - 1 - i]);
        }

        return cardList;
    }

    public CardScript GetCard(SuitType suit, int value)
    {
        foreach (CardScript card in cards)
        {
            if (card.Suit == suit && card.Value == value)
            {
                return card;
            }
        }
        return null;
    }

    public CardScript GetCard(int id)
    {
        // Ids are expected to be unique; with duplicates this returns the first one in list order.
        if (cards.Any(c => c.Id == id))
        {
            return cards.First(c => c.Id == id);
        }
        return null;
    }

    public bool ContainsCard(SuitType suit, int value)
    {
        return cards.Any(c => c.Suit == suit && c.Value == value);
    }

    public bool ContainsSuit(SuitType suit)
    {
        return cards.Any(c => c.Suit == suit);
    }

    public int CardCount(SuitType suit, bool excluded = false)
    {
        int total = 0;
        foreach (CardScript card in cards)
        {
            // When excluded is true this counts the cards not of that suit; when false it counts
            // only that suit.
            if (card.Suit == suit && !excluded)
            {
                total++;
            }
            if (card.Suit != suit && excluded)
            {
                total++;
            }
        }
        return total;
    }

    public int CardCount(Orientation cardOrientation)
    {
        int total = 0;
        foreach (CardScript card in cards)
        {
            if (card.CurrentOrientation == cardOrientation)
            {
                total++;
            }
        }
        return total;
    }

    public int CardCount()
    {
        return cards.Count;
    }

    public int EnabledCardsCount()
    {
        int total = 0;
        foreach (CardScript card in cards)
        {
            if (card.IsEnabled)
            {
                total++;
            }
        }
        return total;
    }

    public int SelectedCardsCount()
    {
        int total = 0;
        foreach (CardScript card in cards)
        {
            if (card.IsSelected)
            {
                total++;
            }
        }
        return total;
    }

    /// <summary>
    /// Metodo che si occupa di effettuare lo shuffle del mazzo
    /// </summary>
    public void Shuffle(List<object> sortingSequence = null)
    {
        // se ci sono carte all'interno del mazzo
        if (cards.Count > 0)
        {
            // se la lista passata come parametro è null allora il mazzo viene 
            // mischiato in automatico
            if (sortingSequence == null)
            {
                // conteggio delle carte da ordinare
                int n = cards.Count;
                // si roda fino a quando n è maggiore di 1 (limite uguale a 1 per evitare overload)
                while (n > 1)
                {
                    // si esegue decremento di n
                    n--;
                    // creazione di numero casuale k con range [0, n+1]
                    int k = UnityEngine.Random.Range(0, n + 1);
                    // salvataggio valore in cache del cardOrder di i
                    int cacheCardOrder = cards[k].OrderInDeck;
                    // il valore di i diventa il valore di n
                    cards[k].OrderInDeck = cards[n].OrderInDeck;
                    // assegnamento a n del valore di i
                    cards[n].OrderInDeck = cacheCardOrder;
                }
            }
            // altrimenti le carte vengono ordinate utilizzando la sequenza
            // come ordinamento delle carte nella lista del mazzo
            else
            {
                int sortiningIncrementor = deckSortingOrder;
                // The sequence items are card Ids and each one gets consecutive orders from
                // deckSortingOrder. An Id not in the deck makes GetCard return null and this
                // throws. Cards left out of the sequence keep their old orders, which may then
                // collide with the new ones.
                foreach (object item in sortingSequence)
                {
                    int id = Convert.ToInt32(item);
                    CardScript c = GetCard(id);
                    c.OrderInDeck = sortiningIncrementor;
                    sortiningIncrementor++;
                }
            }

            // si esegue la sort per riordinare la lista finale
            Sort();
        }
    }

    /// <summary>
	/// Method that orders the deck's cards ascending by their order in the deck
	/// </summary>
	public void Sort()
	{
		// Ordering ascending using the Comparison function
		cards.Sort(CardComparer);
	}

    /// <summary>
    /// Metodo che si occupa di ordinare il mazzo per valore
    /// </summary>
    /// <param name="descending">flag per ordinare in maniera discendente o meno</param>
    public void SortByValueAndSuit(bool descending)
    {
        List<CardScript> sortedCards;
        if (descending)
        {
            // The Suit tiebreak goes through suitComparer. The result is copied to a new list
            // first because RemoveCards and AddCard change cards while the query would otherwise
            // still be reading it.
            sortedCards = new List<CardScript>(cards.OrderByDescending(c => c.Value)
                                                    .ThenByDescending(s => s.Suit, suitComparer));
                                                    
        }
        else
        {
            sortedCards = new List<CardScript>(cards.OrderBy(c => c.Value)
                                                    .ThenBy(s => s.Suit, suitComparer));
                                                    
        }
        // Removing everything and adding it back in sorted order renumbers OrderInDeck from
        // deckSortingOrder+1 upward, which is what Sort then follows. Removing also switches off
        // the card counter flag once the deck is empty, so the flag is set back afterwards.
        bool isCardCounterEnabled = _isCardCounterEnabled;
        RemoveCards(sortedCards);

        int orderIncrementor = 1;
        foreach (CardScript c in sortedCards)
        {
            AddCard(c);
            orderIncrementor++;
        }
        CardCounterEnabled = isCardCounterEnabled;
    }

    /// <summary>
    /// Metodo che si occupa di ordinare il mazzo sia per seme che per valore
    /// </summary>
    /// <param name="descending">flag per ordinare in maniera discendente o meno</param>
    public void SortBySuitAndValue(bool descending)
    {
        List<CardScript> sortedCards;
        if (descending)
        {
            sortedCards = new List<CardScript>(cards.OrderByDescending(s => s.Suit, suitComparer)
                                                    .ThenByDescending(c => c.Value));
        }
        else
        {
            sortedCards = new List<CardScript>(cards.OrderBy(s => s.Suit, suitComparer)
                                                    .ThenBy(c => c.Value));
        }
        // Same remove-then-readd renumbering as SortByValueAndSuit, with suit as the primary key.
        bool isCardCounterEnabled = _isCardCounterEnabled;
        RemoveCards(sortedCards);

        int orderIncrementor = 1;
        foreach (CardScript c in sortedCards)
        {
            AddCard(c);
            orderIncrementor++;
        }
        CardCounterEnabled = isCardCounterEnabled;
    }

    /// <summary>
    /// Metodo che si occupa di creare particelle all'interno del mazzo
    /// </summary>
    public void ShowEffect()
    {
        particles.Emit(30);
    }

    /// <summary>
    /// Metodo che si occupa di impostare il "lato" della carta, ossia se fronte o dorso
    /// </summary>
    /// <param name="orientation">orientamento della carta</param>
    public void SetOrientation(Orientation orientation)
    {
        foreach (CardScript c in cards)
        {
            c.CurrentOrientation = orientation;
        }
    }

    /// <summary>
    /// Coroutine che si occupa di effettuare la dealing delle carte dalla loro posizione
    /// in mazzo alla posizione di arrivo
    /// </summary>
    /// <param name="arrangementType">tipo di arrangiamento (Horizon-Vert-Stack)</param>
    /// <param name="delay">tempo di delay prima di partire</param>
    public IEnumerator ArrangeFromPosition(ArrangementType arrangementType, float delay)
    {
        // comparer distance
        if (cards.Count > 1)
        {
            yield return new WaitForSeconds(delay);
            // Cards are walked from the top down, and the offset shrinks by one gap each step.
            // With 4 cards and cardsGap 0.5 under HORIZONTAL_RIGHT, the top card is shifted by
            // 1.5, the next by 1.0 and 0.5, and the bottom card by 0.
            float caseInMazzo = (float)cards.Count - 1;
            float gapCarte_X = 0.0f;
            float gapCarte_Y = 0.0f;

            int i = cards.Count - 1;
            while (i >= 0)
            {
                // Si riporta la carta "zero"
                cards[i].gameObject.transform.localPosition = Vector3.zero;

                // calcolo gap in base al tipo di distanza
                switch (arrangementType)
                {
                    case ArrangementType.STACK:
                        gapCarte_X = 0;
                        gapCarte_Y = 0;
                        break;
                    case ArrangementType.VERTICAL_BOTTOM:
                        gapCarte_X = 0;
                        gapCarte_Y = -(cardsGap * caseInMazzo);
                        break;
                    case ArrangementType.VERTICAL_TOP:
                        gapCarte_X = 0;
                        gapCarte_Y = +(cardsGap * caseInMazzo);
                        break;
                    case ArrangementType.HORIZONTAL_RIGHT:
                        gapCarte_X = cardsGap * caseInMazzo;
                        gapCarte_Y = 0;
                        break;
                    case ArrangementType.HORIZONTAL_LEFT:
                        gapCarte_X = -(cardsGap * caseInMazzo);
                        gapCarte_Y = 0;
                        break;
                }
                cards[i].Shift(new Vector3(gapCarte_X, gapCarte_Y, 0));
                caseInMazzo--;
                i--;
            }
        }
    }

    /// <summary>
    /// Method that moves the cards inthe deck positioning them on top of each other
    /// in the distributed format
    /// </summary>
    /// <param name="arrangementType"></param>
    public void ArrangeFromPosition(ArrangementType arrangementType)
    {
        // comparer distance
        if (cards.Count > 1)
        {
            float caseInMazzo = (float)this.cards.Count - 1;
            float gapCarte_X = 0.0f;
            float gapCarte_Y = 0.0f;

            for (int i = cards.Count - 1; i >= 0; i--)
            {
                // Si riporta la carta "zero"
                cards[i].gameObject.transform.localPosition = Vector3.zero;

                switch (arrangementType)
                {
                    case ArrangementType.STACK:
                        gapCarte_X = 0;
                        gapCarte_Y = 0;
                        break;
                    case ArrangementType.VERTICAL_BOTTOM:
                        gapCarte_X = 0;
                        gapCarte_Y = -(cardsGap * caseInMazzo);
                        break;
                    case ArrangementType.VERTICAL_TOP:
                        gapCarte_X = 0;
                        gapCarte_Y = +(cardsGap * caseInMazzo);
                        break;
                    case ArrangementType.HORIZONTAL_RIGHT:
                        gapCarte_X = (cardsGap * caseInMazzo);
                        gapCarte_Y = 0;
                        break;
                    case ArrangementType.HORIZONTAL_LEFT:
                        gapCarte_X = -(cardsGap * caseInMazzo);
                        gapCarte_Y = 0;
                        break;
                }
                cards[i].transform.localPosition += new Vector3(gapCarte_X, gapCarte_Y, 0);
                caseInMazzo--;
            }
        }
    }

    /// <summary>
    /// Coroutine che si occupa di effettuare la dealing delle carte dalla loro posizione
    /// in mazzo alla posizione di arrivo
    /// </summary>
    /// <param name="arrangementType">tipo di arrangiamento (Horizon-Vert-Stack)</param>
    /// <param name="delay">tempo di delay prima di partire</param>
    public IEnumerator Arrange(ArrangementType arrangementType, float delay = 0)
    {
        // comparer distance
        if (cards.Count > 1)
        {
            yield return new WaitForSeconds(delay);
            int numero_di_carte = cards.Count;
            float caseInMazzo = 0;
            float gapCarte_X = 0;
            float gapCarte_Y = 0;

            // The layout is centred on the deck origin. With an odd count the middle card sits at
            // 0 and the others are spaced by cardsGap on each side. With 5 cards and gap 1 on
            // HORIZONTAL_LEFT, the X positions are 2, 1, 0, -1, -2 for indexes 0 to 4.
            if (numero_di_carte % 2 != 0)
            {
                // Num dispari di carte
                int centerIndex = numero_di_carte / 2;

                int x = centerIndex;
                while (x >= 0)
                {
                    switch (arrangementType)
                    {
                        case ArrangementType.STACK:
                            // In STACK mode only list index 0, the bottom card, keeps a shadow, so
                            // a pile casts a single shadow.
                            if (x == 0 && CardShadows)
                            {
                                this.cards[x].shadow.enabled = true;
                            }
                            else
                            {
                                this.cards[x].shadow.enabled = false;
                            }
                            gapCarte_X = 0;
                            gapCarte_Y = 0;
                            break;
                        case ArrangementType.VERTICAL_TOP:
                            gapCarte_X = 0;
                            gapCarte_Y = -(cardsGap * caseInMazzo);
                            break;
                        case ArrangementType.VERTICAL_BOTTOM:
                            gapCarte_X = 0;
                            gapCarte_Y = +(cardsGap * caseInMazzo);
                            break;
                        case ArrangementType.HORIZONTAL_LEFT:
                            gapCarte_X = (cardsGap * caseInMazzo);
                            gapCarte_Y = 0;
                            break;
                        case ArrangementType.HORIZONTAL_RIGHT:
                            gapCarte_X = -(cardsGap * caseInMazzo);
                            gapCarte_Y = 0;
                            break;
                    }
                    if (x < this.cards.Count)
                    {
                        // Subtracting the current localPosition turns the target offset into a
                        // relative shift for Shift.
                        Vector3 shiftAmount = Vector3.zero - this.cards[x].gameObject.transform.localPosition;
                        shiftAmount += new Vector3(gapCarte_X, gapCarte_Y, 0);
                        this.cards[x].Shift(shiftAmount);
                    }
                    caseInMazzo++;
                    x--;
                }

                // The centre card is handled in both loops; the second pass gives it offset 0
                // again, so it ends at the origin.
                caseInMazzo = 0;
                for (int y = centerIndex; y < numero_di_carte; y++)
                {
                    switch (arrangementType)
                    {
                        case ArrangementType.STACK:
                            if (y == 0 && CardShadows)
                            {
                                this.cards[y].shadow.enabled = true;
                            }
                            else
                            {
                                this.cards[y].shadow.enabled = false;
                            }
                            gapCarte_X = 0;
                            gapCarte_Y = 0;
                            break;
                        case ArrangementType.VERTICAL_TOP:
                            gapCarte_X = 0;
                            gapCarte_Y = -(cardsGap * caseInMazzo);
                            break;
                        case ArrangementType.VERTICAL_BOTTOM:
                            gapCarte_X = 0;
                            gapCarte_Y = +(cardsGap * caseInMazzo);
                            break;
                        case ArrangementType.HORIZONTAL_LEFT:
                            gapCarte_X = (cardsGap * caseInMazzo);
                            gapCarte_Y = 0;
                            break;
                        case ArrangementType.HORIZONTAL_RIGHT:
                            gapCarte_X = -(cardsGap * caseInMazzo);
                            gapCarte_Y = 0;
                            break;
                    }
                    if (y < this.cards.Count)
                    {
                        Vector3 shiftAmount = Vector3.zero - this.cards[y].gameObject.transform.localPosition;
                        // The right half uses the negated offset, mirroring the left half across
                        // the origin.
                        shiftAmount += new Vector3(-gapCarte_X, -gapCarte_Y, 0);
                        this.cards[y].Shift(shiftAmount);
                    }
                    caseInMazzo++;
                }

            }
            else
            {
                int sinistraIndex = (numero_di_carte / 2) - 1;
                int destraIndex = sinistraIndex + 1;
                caseInMazzo = 1;
                for (int b = sinistraIndex; b >= 0; b--)
                {
                    // With an even count no card sits at the centre, so offsets are half-gaps.
                    // With 4 cards and gap 1, indexes 1 and 2 sit at ±0.5 and indexes 0 and 3 at
                    // ±1.5.
                    float gap = (b == sinistraIndex) ? (cardsGap / 2) : ((cardsGap * caseInMazzo) - (cardsGap / 2));
                    switch (arrangementType)
                    {
                        case ArrangementType.STACK:
                            if (b == 0 && CardShadows)
                            {
                                this.cards[b].shadow.enabled = true;
                            }
                            else
                            {
                                this.cards[b].shadow.enabled = false;
                            }
                            gapCarte_X = 0;
                            gapCarte_Y = 0;
                            break;
                        case ArrangementType.VERTICAL_TOP:
                            gapCarte_X = 0;
                            gapCarte_Y = -gap;
                            break;
                        case ArrangementType.VERTICAL_BOTTOM:
                            gapCarte_X = 0;
                            gapCarte_Y = +(gap);
                            break;
                        case ArrangementType.HORIZONTAL_LEFT:
                            gapCarte_X = (gap);
                            gapCarte_Y = 0;
                            break;
                        case ArrangementType.HORIZONTAL_RIGHT:
                            gapCarte_X = -(gap);
                            gapCarte_Y = 0;
                            break;
                    }
                    if (b < this.cards.Count)
                    {
                        Vector3 shiftAmount = Vector3.zero - this.cards[b].gameObject.transform.localPosition;
                        shiftAmount += new Vector3(gapCarte_X, gapCarte_Y, 0);
                        this.cards[b].Shift(shiftAmount);
                    }
                    caseInMazzo++;
                }

                caseInMazzo = 1;
                for (int c = destraIndex; c < numero_di_carte; c++)
                {
                    float gap = (c == destraIndex) ? (cardsGap / 2) : ((cardsGap * caseInMazzo) - (cardsGap / 2));
                    switch (arrangementType)
                    {
                        case ArrangementType.STACK:
                            if (c == 0 && CardShadows)
                            {
                                this.cards[c].shadow.enabled = true;
                            }
                            else
                            {
                                this.cards[c].shadow.enabled = false;
                            }
                            gapCarte_X = 0;
                            gapCarte_Y = 0;
                            break;
                        case ArrangementType.VERTICAL_TOP:
                            gapCarte_X = 0;
                            gapCarte_Y = -gap;
                            break;
                        case ArrangementType.VERTICAL_BOTTOM:
                            gapCarte_X = 0;
                            gapCarte_Y = +(gap);
                            break;
                        case ArrangementType.HORIZONTAL_LEFT:
                            gapCarte_X = (gap);
                            gapCarte_Y = 0;
                            break;
                        case ArrangementType.HORIZONTAL_RIGHT:
                            gapCarte_X = -(gap);
                            gapCarte_Y = 0;
                            break;
                    }
                    if (c < this.cards.Count)
                    {
                        Vector3 shiftAmount = Vector3.zero - this.cards[c].gameObject.transform.localPosition;
                        shiftAmount += new Vector3(-gapCarte_X, -gapCarte_Y, 0);
                        this.cards[c].Shift(shiftAmount);
                    }
                    caseInMazzo++;
                }
            }
        }
    }

    /// <summary>
    /// Coroutine che si occupa di effettuare il "giro" delle carte del mazzo presenti in 
    /// una determinata direzione
    /// </summary>
    /// <param name="direction">direzione del giro</param>
    /// <param name="delay">tempo di delay prima di partire</param>
    public IEnumerator TurnDeckCards(TurnDirection direction, float delay)
    {
        yield return new WaitForSeconds(delay);
        float cardDelay = 0;
        foreach (CardScript c in cards)
        {
            c.Turn(direction, cardDelay);
            // Each card starts its turn 0.02 s after the previous one, so a 40-card deck takes
            // about 0.78 s to finish starting.
            cardDelay += 0.02f;
        }
    }

    public void TurnDeckCards()
    {
        foreach (CardScript c in cards)
        {
            // This toggles each card independently, so a deck with mixed orientations stays mixed,
            // with every card flipped.
            if (c.CurrentOrientation == Orientation.FRONSIDE)
            {
                c.CurrentOrientation = Orientation.BACKSIDE;
            }
            else
            {
                c.CurrentOrientation = Orientation.FRONSIDE;
            }
        }
    }

    /// <summary>
    /// Method that compares cards in the deck, using their order in the deck
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <returns></returns>
    int CardComparer(CardScript x, CardScript y)
    {
        // This orders ascending by OrderInDeck, so the highest value ends at the list end, where
        // GetCardOnTop reads. Equal orders compare as 0 and List.Sort does not keep their relative
        // order.
        if (x.OrderInDeck == y.OrderInDeck)
        {
            return 0;
        }
        else if (x.OrderInDeck > y.OrderInDeck)
        {
            return 1;
        }
        else
        {
            return -1;
        }
    }
}
