/*
 * Runs one scopa table in a Unity scene, either against CPU seats or online through a polling game
 * server. Start localizes the on-screen text, lays out the table for two or four players and the
 * chosen variant, then fades in and calls StartGame, which clears, rebuilds and shuffles the deck.
 * Distribute deals one card per call until the hands are full, and ShowBankCards lays out the
 * opening table. A play runs CheckMove, then PutCardOnTable or TakeCards, then NextPlayer, which
 * starts the next CpuMove; Redistribute either refills the hands or ends the hand through GameOver
 * and ScoreCalculation. The coroutines share currentPlayerIndex, isDistributing and isGamePaused,
 * and the server callbacks feed remote moves into ProcessingMove.
 */
using CardGames.AI.Common;
using CardGames.AI.FunnyScopa;
using SmartLocalization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Needs a CardsInputManagerScript on the same GameObject, which Awake fetches; every local tap
/// reaches the game through OnCardTapped.
/// </summary>
public class GameManagerScript : MonoBehaviour
{
    /// <summary>
    /// Static handle set in Awake; a second instance in the scene would overwrite it.
    /// </summary>
    public static GameManagerScript singleton;

    /// <summary>
    /// When set, Start takes the game mode from testGameMode and shows testPanel, CPU seats stop
    /// moving by themselves, and CPU hands get a wider card gap. When cleared, Awake hides
    /// testButton.
    /// </summary>
    public bool TEST;
    public GameModes testGameMode = GameModes.MULTIPLAYER;
    /// <summary>
    /// Read in Start only when TEST is set: 2 turns on ScopaAsso, and 3 turns on Scientifico with
    /// four players. StartOnlineGame also sends it as the server AppId when it is given a test
    /// player id.
    /// </summary>
    public int testAppId = 1;
    public Button testButton;

    public InputField giocatoreIdField;

    public GameObject testPanel;
    public GameObject cardFrancesePrefab;
    public GameObject cardNapoletanaPrefab;
    public RectTransform pauseButtonTransform;
    public GameObject scorePopup;
    public Animator multiplayerPanelAnimator;
    public PlayersPanelScript playersPanel;
    public GameObject playerItemPrefab;

    public Animator scopaImageAnimator;

    /// <summary>
    /// Seconds between two dealt cards. Distribute also uses it as the retry interval while the
    /// game is paused, and Start raises it to 0.15 for the scientifico variant.
    /// </summary>
    public float distributionDelay = 0.1f;
    public float cardMovementSpeed = 30;
    public float cardShiftSpeed = 50;
    /// <summary>
    /// Wait after a play before the turn passes. Redistribute waits this plus 0.2 s before it
    /// starts a new deal.
    /// </summary>
    public float nextPlayerDelay = 1f;
    public float cpuDelay = 1f;
    /// <summary>
    /// How long a capturing card stays on the table with the cards it takes before they all move to
    /// the taken pile.
    /// </summary>
    public float takeDelay = 1f;

    public DeckScript mainDeck;
    /// <summary>
    /// Table slots that each hold one card. GetBankCards reads the top card of each slot, and
    /// PutCardOnTable fills the first empty one.
    /// </summary>
    public DeckScript[] bankDecks;
    /// <summary>
    /// Gathering spot where several captured table cards are stacked before they move to a taken
    /// pile.
    /// </summary>
    public DeckScript takenBankDeck;
    /// <summary>
    /// Hands, indexed like currentPlayerIndex. Index 0 is the local player and index 2 is the seat
    /// opposite; in two-player games only 0 and 2 receive cards.
    /// </summary>
    public DeckScript[] playerDecks;
    /// <summary>
    /// Seat displays, indexed like playerDecks. Start hides seats 1 and 3 in two-player games.
    /// </summary>
    public PlayerSittingScript[] playerSittings;
    public GameObject playerSittingObject;

    public GameObject playerTakenObject;
    /// <summary>
    /// Captures by seat 0 go here, and in four-player games captures by seat 2 as well;
    /// opponentTakenDeck receives every other seat's captures.
    /// </summary>
    public DeckScript playerTakenDeck;
    /// <summary>
    /// Holds each capturing card that scored a scopa for this side. ScoreCalculation counts these
    /// cards first and then merges them into playerTakenDeck.
    /// </summary>
    public DeckScript playerScopaDeck;
    public GameObject opponentTakenObject;
    public DeckScript opponentTakenDeck;
    public DeckScript opponentScopaDeck;

    /// <summary>
    /// Anchors for opponentTakenObject: Start copies the position and rotation of the two-player
    /// anchor or of the four-player one.
    /// </summary>
    public Transform opponentTaken2Players;
    public Transform opponentTaken4Players;

    // parametri locali
    private int currentPlayerIndex;
    /// <summary>
    /// Set by ChooseCards while the local player picks which table cards to take. While it is set,
    /// tapping the highlighted hand card cancels the choice, and tapping another hand card cancels
    /// it and plays that card instead.
    /// </summary>
    private bool isChoosing;
    /// <summary>
    /// Card being played while choosing; its Value is the target that the sum of selectedCards must
    /// reach.
    /// </summary>
    private CardScript currentCard;
    /// <summary>
    /// Table cards tapped during a choice. ChooseCards creates the list and UndoChoosing sets it to
    /// null, so taps on table cards only make sense between the two.
    /// </summary>
    private List<CardScript> selectedCards;
    private LanguageManager languageManager;
    /// <summary>
    /// Its IsInputEnabled flag gates local taps. The flag is cleared when a play or deal starts and
    /// set again when the turn or the deal returns to seat 0.
    /// </summary>
    private CardsInputManagerScript _cardsInputManager;
    /// <summary>
    /// Blocks taps in OnCardTapped, holds Distribute in a retry loop and makes CpuMove wait. It is
    /// set by the pause popup and by GameOver.
    /// </summary>
    private bool isGamePaused;
    /// <summary>
    /// True from the first dealt card until the hand is in play, and during scoring. While it is
    /// set, NextPlayer neither starts a CPU move nor enables input, and ProcessingMove ignores
    /// remote moves. It is also saved, so that a resumed game knows whether to keep dealing.
    /// </summary>
    private bool isDistributing;
    /// <summary>
    /// Pile of the side that captured most recently; TakeLastCards sends the cards left on the
    /// table there.
    /// </summary>
    private DeckScript lastTakenDeck;

    private void Awake()
    {
        singleton = this;
        // Fetched here, before Start and StartGame need it to switch input off.
        _cardsInputManager = GetComponent<CardsInputManagerScript>();

        if (!TEST)
        {
            testButton.gameObject.SetActive(false);
        }
    }

    // Use this for initialization
    private void Start()
    {
        // Guarded so that settings which are already initialized are not initialized a second
        // time.
        if (!Settings.IsInitialized)
        {
            Settings.InitializeSettings();
        }

        try
        {
            languageManager = LanguageManager.Instance;
            // Switches to the device language only when the language manager supports it and
            // returns a culture; otherwise the current language stays.
            SmartCultureInfo systemLanguage = languageManager.GetSupportedSystemLanguage();
            if (systemLanguage != null)
            {
                languageManager.ChangeLanguage(systemLanguage);
            }

            GameObject[] textMeshes = GameObject.FindGameObjectsWithTag ("Text");
			foreach (GameObject obj in textMeshes) 
            {
				var textMesh = obj.GetComponent<TextMesh>();
				// Each tagged text mesh holds a localization key, which is replaced by the
				// translated value when there is one.
				string value = languageManager.GetTextValue (textMesh.text);
				if (value != null)
					textMesh.text = value;
			}

            // Every UI Text is also treated as a key. A text whose content has no translation gets
            // null back and keeps its content.
            Text[] textObjects = FindObjectsOfType<Text>();
            foreach (Text text in textObjects)
            {
                string result = languageManager.GetTextValue (text.text);
                if (result != null) {
                    text.text = result;
                }
            }
		}
		catch (Exception) 
        {
		}

        // Test settings are applied before the layout code below reads Common.ScopaAsso,
        // Common.Scientifico and Common.numberOfPlayers.
        if (TEST)
        {
            if (testAppId == 2)
            {
                Common.ScopaAsso = true;
            }

            if (testAppId == 3)
            {
                Common.Scientifico = true;
                Common.numberOfPlayers = 4;
            }
        }

        // Registers the eight statistic keys. StartGame, ResumeGame and SaveProgress later build
        // the same names with string.Format from the mode and Common.numberOfPlayers, for example
        // "Multiplayer4_GamesWon".
        PlayerDataManagerScript.singleton.Initialize
            (
                "Singleplayer2_GamesPlayed", "Singleplayer2_GamesWon",
                "Singleplayer4_GamesPlayed", "Singleplayer4_GamesWon",
                "Multiplayer2_GamesPlayed", "Multiplayer2_GamesWon",
                "Multiplayer4_GamesPlayed", "Multiplayer4_GamesWon"
            );

        // With two players the opponent's taken pile moves to the two-player anchor and the side
        // seats 1 and 3 are hidden.
        if (Common.numberOfPlayers == 2)
        {
            opponentTakenObject.transform.position = opponentTaken2Players.position;
            opponentTakenObject.transform.rotation = opponentTaken2Players.rotation;
            playerSittings[1].gameObject.SetActive(false);
            playerSittings[3].gameObject.SetActive(false);
        }
        else
        {
            opponentTakenObject.transform.position = opponentTaken4Players.position;
            opponentTakenObject.transform.rotation = opponentTaken4Players.rotation;
        }

        // Scientifico widens the seat strip by 40% on x (an x of 2.0 becomes 2.8), shrinks the
        // hands through SetCardsForScientifico, and moves the local hand 0.16 right and down by
        // 0.5 for napoletane cards or by 0.3 for the others.
        if (Common.Scientifico)
        {
            playerSittingObject.transform.position =
                new Vector3(playerSittingObject.transform.position.x * 1.4f,
                    playerSittingObject.transform.position.y,
                    playerSittingObject.transform.position.z);
            SetCardsForScientifico(true);

            if (Settings.DeckType == DeckType.NAPOLETANE)
            {
                playerDecks[0].gameObject.transform.position += Vector3.right * 0.16f;
                playerDecks[0].gameObject.transform.position -= Vector3.up * 0.5f;
            }
            else
            {
                playerDecks[0].gameObject.transform.position += Vector3.right * 0.16f;
                playerDecks[0].gameObject.transform.position -= Vector3.up * 0.3f;
            }

            distributionDelay = 0.15f;
        }

        // In TEST the mode is forced here, after the variant flags, so that the avatar block below
        // already sees the test mode.
        if (TEST)
        {
            Common.GameMode = testGameMode;

            testPanel.SetActive(true);
        }
        else
        {
            testPanel.SetActive(false);
        }

        // impostazione degli avatar
        if (Common.GameMode == GameModes.SINGLEPLAYER)
        {
            // A logged-in user gets their own name and avatar on seat 0. Otherwise seat 0 is
            // labelled with the localized "Text.Player" followed by 1.
            if (DordaNixUniversalServerScript.singleton.isLogged)
            {
                // giocatore 1
                playerSittings[0].SetText(DordaNixUniversalServerScript.singleton.currentUser.NomeCompleto, "S");
                playerSittings[0].SetAvatar(DordaNixUniversalServerScript.singleton.currentUser.StandardAvatar);
            }
            else
            {
                playerSittings[0].SetText(string.Format("{0} {1}", languageManager.GetTextValue("Text.Player"), "1"), "S");
            }

            // giocatori 2, 3, 4
            var singleplayerAvatars = new List<Sprite>(SpriteManagerScript.singleton.avatars);
            // Each CPU seat draws a random avatar and uses the sprite's name as its label, with
            // seat 1 marked E, seat 2 N and seat 3 W. Removing each drawn sprite keeps the three
            // seats distinct, which requires at least three avatars.
            for (int i = 1; i < 4; i++)
            {
                int randIndex = UnityEngine.Random.Range(0, singleplayerAvatars.Count);
                playerSittings[i].SetAvatar(singleplayerAvatars[randIndex]);
                switch (i)
                {
                    case 1:
                        playerSittings[i].SetText(singleplayerAvatars[randIndex].name, "E");
                        break;
                    case 2:
                        playerSittings[i].SetText(singleplayerAvatars[randIndex].name, "N");
                        break;
                    case 3:
                        playerSittings[i].SetText(singleplayerAvatars[randIndex].name, "W");
                        break;
                }
                singleplayerAvatars.RemoveAt(randIndex);
            }
        }

        // Sets the popup button sprite once here; every later PopupScript popup in this class uses
        // it.
        PopupScript.Instance().SetButtonSprites(Resources.Load<Sprite>("button"));

        // The first game is started only after the fade-in has finished.
        CameraFade.StartAlphaFade(Common.fadeColor, true, 1f, 0.5f, () => { 
            StartGame(true);
        });
    }
    // Update is called once per frame
    private void Update()
    {
        // Polled every frame so that the Escape key toggles the pause popup.
        CheckBackButton();
    }

    #region CALLBACK
    /// <summary>
    /// Subscribes the seven server callbacks. OnDisable removes exactly the same handlers, so the
    /// two lists must change together.
    /// </summary>
    public void OnEnable()
    {
        DordaNixUniversalServerScript.singleton.OnErrorOccured += OnErrorOccured;
        DordaNixUniversalServerScript.singleton.OnStanzeReceived += OnStanzeReceived;
        DordaNixUniversalServerScript.singleton.OnPartiteReceived += OnPartiteReceived;
        DordaNixUniversalServerScript.singleton.OnJoinPartita += OnJoinPartita;
        DordaNixUniversalServerScript.singleton.OnPartitaStarted += OnPartitaStarted;
        DordaNixUniversalServerScript.singleton.OnMossaReceived += OnMossaReceived;
        DordaNixUniversalServerScript.singleton.OnStatoPartitaReceived += OnStatoPartitaReceived;

        AdsManagerScript.singleton.ShowAds(AdPosition.TOP_CENTER);
    }

    public void OnDisable()
    {
        DordaNixUniversalServerScript.singleton.OnErrorOccured -= OnErrorOccured;
        DordaNixUniversalServerScript.singleton.OnStanzeReceived -= OnStanzeReceived;
        DordaNixUniversalServerScript.singleton.OnPartiteReceived -= OnPartiteReceived;
        DordaNixUniversalServerScript.singleton.OnJoinPartita -= OnJoinPartita;
        DordaNixUniversalServerScript.singleton.OnPartitaStarted -= OnPartitaStarted;
        DordaNixUniversalServerScript.singleton.OnMossaReceived -= OnMossaReceived;
        DordaNixUniversalServerScript.singleton.OnStatoPartitaReceived -= OnStatoPartitaReceived;
    }
    #endregion CALLBACK

    /// <summary>
    /// Seat 0 is the local player in every mode.
    /// </summary>
    private bool IsPlayerTurn { get { return this.currentPlayerIndex == 0; } }

    #region ACTIONS
    public void PauseButton()
    {
        // The save runs one second later through Invoke by method name, so renaming SaveGame
        // breaks it without a compile error.
        Invoke("SaveGame", 1.0f);

        SoundsManagerScript.singleton.PlaySound("click", 0f);
        SoundsManagerScript.singleton.PlaySound("popup", 0f);
        isGamePaused = true;
        // Exit leads to ExitButton and Resume to ResumeButton; until one of them runs,
        // isGamePaused stays true.
        PopupScript.Instance().ShowPopup(string.Empty, languageManager.GetTextValue("Text.Pause"), languageManager.GetTextValue("Button.ExitGame"), null,
                                    languageManager.GetTextValue("Button.Resume"), ExitButton, null, ResumeButton);
    }

    public void ResumeButton()
    {
        SoundsManagerScript.singleton.PlaySound("click", 0f);
        isGamePaused = false;
    }

    public void ExitButton()
    {
        // Fireworks from a score popup are stopped before leaving.
        scorePopup.GetComponent<ScorePopupScript>().StopFireworks();

        // In multiplayer the server is told that the player left and polling stops before the
        // scene changes half a second later.
        if (Common.GameMode == GameModes.MULTIPLAYER)
        {
            DordaNixUniversalServerScript.singleton.PostAbbandonaPartita();
            DordaNixUniversalServerScript.singleton.StopPolling();
        }

        SoundsManagerScript.singleton.PlaySound("click", 0f);
        Invoke("BackToMainMenu", 0.5f);
    }

    public void ContinueGameButton()
    {
        scorePopup.GetComponent<ScorePopupScript>().StopFireworks();

        SoundsManagerScript.singleton.PlaySound("click", 0f);
        isGamePaused = false;

        scorePopup.GetComponent<Animator>().SetTrigger("pauseExit");

        // A nonzero winnerId means the match is decided; zero means only this hand has ended and
        // another hand is dealt.
        if (GameScore.winnerId != 0)
        {
            if (Common.GameMode == GameModes.MULTIPLAYER)
            {
                // Yes restarts with the same players through StartGame(true, true). No leaves the
                // table on the server and reloads the scene.
                PopupScript.Instance().ShowPopup(languageManager.GetTextValue("Text.PlayAgain"), languageManager.GetTextValue("Text.NewGame"),
                                    languageManager.GetTextValue("Button.Yes"), null, languageManager.GetTextValue("Button.No"),
                                    () => { StartGame(true, true); }, null,
                                    () => { 
                                        DordaNixUniversalServerScript.singleton.PostAbbandonaPartita();
                                        AdsManagerScript.singleton.ClearAds();
                                        Application.LoadLevel("GameScene");
                                    });
            }
            else
            {
                AdsManagerScript.singleton.ClearAds();
                Application.LoadLevel("GameScene");
            }
        }
        else
        {
            // The current totals become the previous ones before the next hand starts.
            GameScore.playerPreviousScore = GameScore.playerTotalScore;
            GameScore.opponentPreviousScore = GameScore.opponentTotalScore;
            StartGame(false);
        }
    }

    public void TestStartButton()
    {
        StartOnlineGame(false);
    }

    /// <summary>
    /// Routes a tap either to playing a hand card or to toggling a table card during a choice. Taps
    /// while paused and taps on decks that are not playable are ignored.
    /// </summary>
    public void OnCardTapped(CardScript card)
    {
        if (isGamePaused)
        {
            return;
        }

        print("OnCardTapped = " + card.Suit.ToString() + " " + card.Value.ToString());
        if (card.parentDeck.IsPlayable)
        {
            // Only the current player's own hand starts a play, and only through CheckMove; a tap
            // during a choice cancels that choice first.
            if (card.parentDeck.TablePosition == playerDecks[currentPlayerIndex].TablePosition)
            {
                if (isChoosing)
                {
                    if (card.IsHighlighted)
                    {
                        UndoChoosing();
                    }
                    else
                    {
                        UndoChoosing();
                        CheckMove(card);
                    }
                }
                else
                {
                    CheckMove(card);
                }
            }

            // Table taps count only for cards that ChooseCards marked as vibrating, which are the
            // candidates for the pending capture.
            if (card.parentDeck.TablePosition == "BANK" && card.isVibrating)
            {
                card.IsHighlighted = !card.IsHighlighted;

                if (card.IsHighlighted)
                {
                    selectedCards.Add(card);
                }
                else
                {
                    selectedCards.Remove(card);
                }

                // Example: playing a 7 and tapping a 3 then a 4 sums to 7, so those two cards are
                // taken and the turn passes. Tapping a 5 then a 4 sums to 9, which is above 7, so
                // the choice is cancelled and the card is not played.
                var selectedCardsSum = selectedCards.Select(c => { return c.Value; }).Sum();
                if (selectedCardsSum == currentCard.Value)
                {
                    TakeCards(currentCard, selectedCards);

                    UndoChoosing();

                    StartCoroutine(NextPlayer(nextPlayerDelay));
                }
                else if (selectedCardsSum > currentCard.Value)
                {
                    UndoChoosing();
                }
            }
        }
    }
    #endregion ACTIONS

    #region GAME CONFIG
    /// <summary>
    /// Clears every deck, builds and shuffles a fresh main deck, and starts the deal or the online
    /// setup. With newGame false it continues the match with the next hand and keeps the score;
    /// samePlayers reuses the current online table.
    /// </summary>
    private void StartGame(bool newGame, bool samePlayers = false)
    {
        // Input stays off until ArrangeDecks or a resumed game turns it back on.
        _cardsInputManager.IsInputEnabled = false;

        // pulizia mazzi
        mainDeck.Clear();
        playerTakenDeck.Clear();
        playerScopaDeck.Clear();
        opponentTakenDeck.Clear();
        opponentScopaDeck.Clear();

        foreach (DeckScript deck in bankDecks)
        {
            deck.Clear();
        }

        foreach (DeckScript deck in playerDecks)
        {
            deck.Clear();
        }

        // generazione del mazzo
        mainDeck.BuildNewDeck(Settings.DeckType == DeckType.FRANCESE_40 ? cardFrancesePrefab : cardNapoletanaPrefab,
            OnCardTapped,
            null,
            Settings.DeckType,
            BacksideColor.BLUE,
            Settings.DeckType == DeckType.FRANCESE_40 ? BacksideType.TYPE_1 : BacksideType.TYPE_1,
            cardMovementSpeed,
            25);
        // In multiplayer this local order is replaced when ProcessingMove receives MazzoIniziale
        // or MazzoRimescolato and reorders the deck by the server's id list before dealing.
        mainDeck.Shuffle();
        
        if (Common.Scientifico)
        {
            SetCardsForScientifico(true);
        }

        if (newGame)
        {
            GameScore.Reset();

            if (Common.GameMode == GameModes.SINGLEPLAYER)
            {
                // Only single-player games draw the first player here; online, IniziaPartita sets
                // it from the server's PosizioneIniziale.
                RandomFirstPlayer();
            }
        }

        // abilitazione mazzo
        mainDeck.EnableCards(true);

        // gestione posizione mazzo iniziale
        mainDeck.SetOrientation(Orientation.BACKSIDE);
        StartCoroutine(mainDeck.Arrange(ArrangementType.STACK));

        // check del salvataggio
        GameData data = GameDataManagerScript.singleton.Load(GetGameName());
        data = null;

        if (data != null)
        {
            ResumeGame(data);
        }
        else
        {
            if (newGame)
            {
                // salvataggio dati statistici
                if (Common.GameMode == GameModes.SINGLEPLAYER)
                {
                    // A game counts as played when it starts, for example as
                    // "Singleplayer2_GamesPlayed" for a two-player game against the CPU.
                    PlayerDataManagerScript.singleton.IncrementValue(string.Format("Singleplayer{0}_GamesPlayed", Common.numberOfPlayers), 1);
                }
                else
                {
                    PlayerDataManagerScript.singleton.IncrementValue(string.Format("Multiplayer{0}_GamesPlayed", Common.numberOfPlayers), 1);
                }
                PlayerDataManagerScript.singleton.Save();
            }
            else
            {
                // se non è un nuovo gioco devo prendere il giocatore di turno e far partire il timer,
                // ricordandomi di cambiarlo nel caso sia il testimone di rimescolata...
                if (Common.GameMode == GameModes.MULTIPLAYER)
                {
                    if (IsPlayerTurn)
                    {
                        DordaNixUniversalServerScript.singleton.PostRimescola();
                    }

                    NextPlayer();
                    DordaNixUniversalServerScript.singleton.StartPolling(DordaNixApiType.MOSSA);
                }
                else
                {
                    NextPlayer();
                }
            }

            // Single player deals after one second. Online, a new game first looks for a table,
            // and later hands wait for the server's deck move.
            if (Common.GameMode == GameModes.SINGLEPLAYER)
            {
                Invoke("Distribute", 1f);
            }
            else if (newGame)
            {
                StartOnlineGame(samePlayers);
            }
        }
    }

    /// <summary>
    /// Asks whether to resume. Yes restores the saved state and then either keeps dealing or lets
    /// Redistribute decide; No clears the save, counts a new game played and starts fresh.
    /// </summary>
    private void ResumeGame(GameData data)
    {
        // riprendere partita salvata?
        PopupScript.Instance().ShowPopup(languageManager.GetTextValue("Text.ResumeGameQuestion"), languageManager.GetTextValue("Text.NewGame"),
                            languageManager.GetTextValue("Button.Yes"), null, languageManager.GetTextValue("Button.No"), () =>
            {
                // prendo i dati del gioco salvato
                LoadGame(data);

                for (int i = 0; i < playerSittings.Length; i++)
                {
                    // Highlights only the seat whose turn was saved.
                    playerSittings[i].IsSelected = i == currentPlayerIndex;
                }

                // Lets a CPU seat play at once if the saved turn belongs to one.
                StartCoroutine(CpuMove());

                _cardsInputManager.IsInputEnabled = true;

                // se la partita è stata salvata nella fase di distribuzione, continua, altrimenti ridistribuisci
                if (isDistributing)
                {
                    Invoke("Distribute", distributionDelay);
                }
                else
                {
                    // Redistribute deals only if every hand is empty and no deal is running, so a
                    // save taken mid-hand simply continues.
                    StartCoroutine(Redistribute(1f));
                }
            }, null, () =>
            {
                // start a new game
                GameDataManagerScript.singleton.Clear(GetGameName());

                // salvataggio dati statistici
                if (Common.GameMode == GameModes.SINGLEPLAYER)
                {
                    PlayerDataManagerScript.singleton.IncrementValue(string.Format("Singleplayer{0}_GamesPlayed", Common.numberOfPlayers), 1);
                }
                else
                {
                    PlayerDataManagerScript.singleton.IncrementValue(string.Format("Multiplayer{0}_GamesPlayed", Common.numberOfPlayers), 1);
                }
                PlayerDataManagerScript.singleton.Save();

                if (Common.GameMode == GameModes.SINGLEPLAYER)
                {
                    Invoke("Distribute", 1f);
                }
                else
                {
                    // In multiplayer the No branch asks for a test player id, 1 or 2, and passes
                    // it to StartOnlineGame.
                    PopupScript.Instance().ShowPopup("Scegli l'ID giocatore di test", "TEST MULTIPLAYER",
                        "1", null, "2", () => { StartOnlineGame(false, 1); }, 
                        null, () => { StartOnlineGame(false, 2); });
                }
            });
    }

    /// <summary>
    /// Builds the save key from the variant and the player count: with ScopaAsso and two players it
    /// is "asso2". When both variant flags are set, "asso" wins because it is assigned last.
    /// </summary>
    private string GetGameName()
    {
        string name = "classica";
        if (Common.Scientifico)
        {
            name = "scientifico";
        }

        if (Common.ScopaAsso)
        {
            name = "asso";
        }

        name += Common.numberOfPlayers.ToString();

        return name;
    }

    private void SaveGame()
    {
        // Hands, table slots, main deck, gathering spot and the four piles are saved together.
        var cards = new List<DeckScript>(playerDecks);
        cards.AddRange(bankDecks);
        cards.Add(mainDeck);
        cards.Add(takenBankDeck);
        cards.Add(playerTakenDeck);
        cards.Add(playerScopaDeck);
        cards.Add(opponentTakenDeck);
        cards.Add(opponentScopaDeck);

        // The constructor copies GameScore's dictionary, so the three extra keys do not go into
        // it. Add throws if GameScore already uses one of these key names.
        var data = new Dictionary<string, object>(GameScore.serializableData);
        data.Add("currentPlayerIndex", currentPlayerIndex);
        // -1 means no capture yet; LoadGame maps it back to null.
        data.Add("lastTakenDeckId", lastTakenDeck != null ? lastTakenDeck.UniqueId : -1);
        data.Add("isDistributing", isDistributing);

        GameDataManagerScript.singleton.Save(GetGameName(), cards, data);
    }

    /// <summary>
    /// Restores the score, the turn and the last capturer from the keys written by SaveGame, and
    /// restores card positions only if the save was not taken mid-deal.
    /// </summary>
    private void LoadGame(GameData data)
    {
        GameScore.SetData(data.gameProperties);

        // When the save was taken mid-deal, no card is moved; the freshly built deck stays stacked
        // and ResumeGame restarts Distribute.
        isDistributing = bool.Parse(data.gameProperties["isDistributing"].ToString());
        if (!isDistributing)
        {

            // Each saved entry holds a card id and the UniqueId of its deck. The card is looked up
            // in the freshly built main deck and moved to the deck with that id, with its saved
            // local x and y, face and order.
            foreach (Dictionary<string, object> d in data.cards)
            {
                // cerco la carta nel mazzo più grande
                var card = mainDeck.GetCard(int.Parse(d["id"].ToString()));

                foreach (DeckScript deck in playerDecks)
                {
                    if (deck.UniqueId == int.Parse(d["deckId"].ToString()))
                    {
                        card.MoveToDeck(deck, new Vector3(float.Parse(d["localPositionX"].ToString()), float.Parse(d["localPositionY"].ToString()), 0));

                        card.CurrentOrientation = (Orientation)int.Parse(d["orientation"].ToString());
                        card.OrderInDeck = int.Parse(d["orderInDeck"].ToString());
                    }
                }

                foreach (DeckScript deck in bankDecks)
                {
                    if (deck.UniqueId == int.Parse(d["deckId"].ToString()))
                    {
                        card.MoveToDeck(deck, new Vector3(float.Parse(d["localPositionX"].ToString()), float.Parse(d["localPositionY"].ToString()), 0));

                        card.CurrentOrientation = (Orientation)int.Parse(d["orientation"].ToString());
                        card.OrderInDeck = int.Parse(d["orderInDeck"].ToString());
                    }
                }

                if (takenBankDeck.UniqueId == int.Parse(d["deckId"].ToString()))
                {
                    card.MoveToDeck(takenBankDeck, new Vector3(float.Parse(d["localPositionX"].ToString()), float.Parse(d["localPositionY"].ToString()), 0));

                    card.CurrentOrientation = (Orientation)int.Parse(d["orientation"].ToString());
                    card.OrderInDeck = int.Parse(d["orderInDeck"].ToString());
                }

                if (playerTakenDeck.UniqueId == int.Parse(d["deckId"].ToString()))
                {
                    card.MoveToDeck(playerTakenDeck, new Vector3(float.Parse(d["localPositionX"].ToString()), float.Parse(d["localPositionY"].ToString()), 0));

                    card.CurrentOrientation = (Orientation)int.Parse(d["orientation"].ToString());
                    card.OrderInDeck = int.Parse(d["orderInDeck"].ToString());

                    // The taken piles are restacked after each card so that they stay a neat pile.
                    StartCoroutine(card.parentDeck.Arrange(ArrangementType.STACK));
                }

                if (playerScopaDeck.UniqueId == int.Parse(d["deckId"].ToString()))
                {
                    card.MoveToDeck(playerScopaDeck, new Vector3(float.Parse(d["localPositionX"].ToString()), float.Parse(d["localPositionY"].ToString()), 0));

                    card.CurrentOrientation = (Orientation)int.Parse(d["orientation"].ToString());
                    card.OrderInDeck = int.Parse(d["orderInDeck"].ToString());
                }

                if (opponentTakenDeck.UniqueId == int.Parse(d["deckId"].ToString()))
                {
                    card.MoveToDeck(opponentTakenDeck, new Vector3(float.Parse(d["localPositionX"].ToString()), float.Parse(d["localPositionY"].ToString()), 0));

                    card.CurrentOrientation = (Orientation)int.Parse(d["orientation"].ToString());
                    card.OrderInDeck = int.Parse(d["orderInDeck"].ToString());

                    StartCoroutine(card.parentDeck.Arrange(ArrangementType.STACK));
                }

                if (opponentScopaDeck.UniqueId == int.Parse(d["deckId"].ToString()))
                {
                    card.MoveToDeck(opponentScopaDeck, new Vector3(float.Parse(d["localPositionX"].ToString()), float.Parse(d["localPositionY"].ToString()), 0));

                    card.CurrentOrientation = (Orientation)int.Parse(d["orientation"].ToString());
                    card.OrderInDeck = int.Parse(d["orderInDeck"].ToString());
                }
            }

            mainDeck.CardCounterEnabled = true;
        }

        currentPlayerIndex = int.Parse(data.gameProperties["currentPlayerIndex"].ToString());

        int lastTakenDeckId = int.Parse(data.gameProperties["lastTakenDeckId"].ToString());
        // Any id other than the local pile's maps to opponentTakenDeck.
        if (lastTakenDeckId > -1)
        {
            if (playerTakenDeck.UniqueId == lastTakenDeckId)
            {
                lastTakenDeck = playerTakenDeck;
            }
            else
            {
                lastTakenDeck = opponentTakenDeck;
            }
        }
        else
        {
            lastTakenDeck = null;
        }
    }

    /// <summary>
    /// Sets the hand layout for the scientifico variant. compressed true shrinks seat 0's cards and
    /// gap for a full hand, and false restores the wider layout once the hand is small. The special
    /// decks stay at 0.8 scale in both cases.
    /// </summary>
    private void SetCardsForScientifico(bool compressed)
    {
        float currentCardsGapPlayer1;
        Vector3 currentScalePlayer1;

        float currentCardsGapOthers;
        Vector3 currentScaleOthers;
        Vector3 currentScaleSpecialDecks;

        if (compressed)
        {
            currentCardsGapPlayer1 = 1.13f;
            currentScalePlayer1 = Vector3.one * 0.8f;

            currentCardsGapOthers = 1f;
            currentScaleOthers = Vector3.one * 0.9f;

            currentScaleSpecialDecks = Vector3.one * 0.8f;

        }
        else
        {
            currentCardsGapPlayer1 = 1.6f;
            currentScalePlayer1 = Vector3.one;

            currentCardsGapOthers = 1.4f;
            currentScaleOthers = Vector3.one;

            currentScaleSpecialDecks = Vector3.one * 0.8f;
        }

        // Napoletane cards use the player values, other deck types the "others" values; either way
        // only seat 0 changes here.
        if (Settings.DeckType == DeckType.NAPOLETANE)
        {
            playerDecks[0].cardsGap = currentCardsGapPlayer1;
            playerDecks[0].gameObject.transform.localScale = currentScalePlayer1;
            playerTakenDeck.gameObject.transform.localScale = currentScaleSpecialDecks;
            playerScopaDeck.gameObject.transform.localScale = currentScaleSpecialDecks;
        }
        else
        {
            playerDecks[0].cardsGap = currentCardsGapOthers;
            playerDecks[0].gameObject.transform.localScale = currentScaleOthers;
            playerTakenDeck.gameObject.transform.localScale = currentScaleSpecialDecks;
            playerScopaDeck.gameObject.transform.localScale = currentScaleSpecialDecks;
        }

        // CPU hands overlap at a 0.15 gap, or at 0.5 when TEST is set.
        playerDecks[1].cardsGap = TEST ? 0.5f : 0.15f;
        playerDecks[2].cardsGap = TEST ? 0.5f : 0.15f;
        playerDecks[3].cardsGap = TEST ? 0.5f : 0.15f;
    }
    #endregion GAME CONFIG

    #region DISTRIBUTION
    /// <summary>
    /// Deals one card to the current seat, advances the seat and reschedules itself after
    /// distributionDelay, until no hand needs cards. It then lays out the opening table or hands
    /// play over.
    /// </summary>
    private void Distribute()
    {
        // Set before the pause check so that a save taken while paused records that dealing was
        // under way.
        isDistributing = true;
        if (isGamePaused)
        {
            Invoke("Distribute", distributionDelay);
            return;
        }

        var needsCards = false;

        // Two-player games fill only seats 0 and 2, up to three cards each. Four-player games keep
        // dealing while any hand has fewer than three.
        if (Common.numberOfPlayers == 2)
        {
            if (playerDecks[0].CardCount() < 3 || playerDecks[2].CardCount() < 3)
            {
                needsCards = true;
            }
        }
        else
        {
            foreach (DeckScript deck in playerDecks)
            {
                if (deck.CardCount() < 3)
                {
                    needsCards = true;
                    break;
                }
            }
        }

        // In scientifico, dealing goes on until the main deck is empty, so the whole deck goes
        // into the hands.
        if (Common.Scientifico)
        {
            if (mainDeck.CardCount() > 0)
            {
                needsCards = true;
            }
        }

        if (needsCards)
        {
            SoundsManagerScript.singleton.PlaySound("card", 0f);
            var card = mainDeck.GetCardOnTop();

            card.IsEnabled = true;
            // The dealt card goes to the current seat's hand; the seat advances on the next line.
            StartCoroutine(card.MoveToDeck(playerDecks[currentPlayerIndex], 180));

            // Only the seat changes here, since isDistributing suppresses CPU moves and input. In
            // two-player games the seats alternate 0, 2, 0, 2, 0, 2 for six cards.
            NextPlayer();
            Invoke("Distribute", distributionDelay);
        }
        else
        {
            // The four opening table cards are laid out only on the very first deal of a hand,
            // when the table is empty and neither side has taken anything yet. The scientifico
            // variant never puts opening cards on the table.
            if (!Common.Scientifico && opponentTakenDeck.CardCount() == 0 && playerTakenDeck.CardCount() == 0 && GetBankCards() == null)
            {
                StartCoroutine(ShowBankCards());
            }
            else
            {
                // The hands were refilled in the middle of a hand: lay them out, let a CPU seat
                // move, resume move polling online, and end the deal.
                StartCoroutine(ArrangeDecks(0.5f));
                StartCoroutine(CpuMove(1f));

                if (Common.GameMode == GameModes.MULTIPLAYER)
                {
                    DordaNixUniversalServerScript.singleton.StartPolling(DordaNixApiType.MOSSA);
                }
                isDistributing = false;
            }
        }
    }

    /// <summary>
    /// Called half a second after each play. It acts only when every hand is empty and no deal or
    /// scoring is running: an empty main deck ends the hand, and otherwise a new deal starts.
    /// </summary>
    private IEnumerator Redistribute(float delay)
    {
        yield return new WaitForSeconds(delay);

        var anyPlayerHasCards = playerDecks.Any(p => { return p.CardCount() > 0; });
        if (!anyPlayerHasCards && !isDistributing)
        {
            // The deal, or the scoring, counts as under way from here: the turn change from the
            // last play starts no CPU move, and a second Redistribute starts neither again.
            isDistributing = true;
            // No cards left to deal means this hand is over, so the last table cards and the
            // scores follow in GameOver.
            if (mainDeck.CardCount() == 0)
            {
                StartCoroutine(GameOver(1.5f));
            }
            else
            {
                if (Common.GameMode == GameModes.MULTIPLAYER)
                {
                    // Polling pauses during the deal; the last Distribute call restarts it.
                    DordaNixUniversalServerScript.singleton.StopPolling();
                }

                // Waits slightly longer than nextPlayerDelay so that the turn change from the last
                // play lands before dealing starts.
                Invoke("Distribute", nextPlayerDelay + 0.2f);
            }
        }
    }

    /// <summary>
    /// Sorts and lays out seat 0's hand, then the other hands in seat order, each one awaited,
    /// flips the local cards face up one by one, and re-enables input.
    /// </summary>
    private IEnumerator ArrangeDecks(float delay)
    {
        yield return new WaitForSeconds(delay);

        playerDecks[0].SortByValueAndSuit(true);
        SoundsManagerScript.singleton.PlaySound("take", 0f);
        yield return StartCoroutine(playerDecks[0].Arrange(ArrangementType.HORIZONTAL_LEFT));

        if (Common.numberOfPlayers == 4)
        {
            yield return StartCoroutine(playerDecks[1].Arrange(ArrangementType.HORIZONTAL_LEFT));
        }

        yield return StartCoroutine(playerDecks[2].Arrange(ArrangementType.HORIZONTAL_LEFT));
           
        if (Common.numberOfPlayers == 4)
        {
            yield return StartCoroutine(playerDecks[3].Arrange(ArrangementType.HORIZONTAL_LEFT));
        }

        // Flip delays grow per card: three cards turn at 0.1, 0.2 and 0.3 s, or at 0.1, 0.15 and
        // 0.2 s in scientifico.
        float cardDelay = 0.1f;
        foreach (CardScript card in playerDecks[0].Cards)
        {
            card.Turn(TurnDirection.VERTICAL, cardDelay);
            cardDelay += Common.Scientifico ? 0.05f : 0.1f;
        }

        yield return new WaitForSeconds(0.2f);

        // Input returns only after the flips have started.
        _cardsInputManager.IsInputEnabled = true;
    }

    /// <summary>
    /// Moves a card from a hand, or from the main deck during the opening deal, into the first
    /// empty table slot, posts it to the server unless told not to, and schedules Redistribute.
    /// </summary>
    private void PutCardOnTable(CardScript card, bool notifyServer = true)
    {
        SoundsManagerScript.singleton.PlaySound("card", 0f);

        // notifyServer is false for the opening table cards and for remote moves replayed by
        // ProcessingMove, so these are not posted back.
        if (notifyServer)
        {
            SendMove(card, null);
        }

        // Each table card gets its own slot, which is tilted at random by up to 10 degrees either
        // way.
        DeckScript firstFreeBankDeck = GetFirstFreeBankDeck();
        firstFreeBankDeck.gameObject.transform.rotation = Quaternion.identity;
        firstFreeBankDeck.gameObject.transform.Rotate(0, 0, UnityEngine.Random.Range(-10f, 10f));

        card.OrderInDeck = 1000;
        StartCoroutine(card.MoveToDeck(firstFreeBankDeck, IsPlayerTurn ? 180 : 0, 0, Vector3.zero));
        if (card.CurrentOrientation == Orientation.BACKSIDE)
        {
            card.Turn(TurnDirection.HORIZONTAL);
        }

        // For cards not coming from the main deck, the card's deck is laid out again. In
        // scientifico, deck UniqueId 1 returns to the wider layout once it holds 2 to 6 cards and
        // the card is face up.
        if (card.parentDeck.TablePosition != "MAIN")
        {
            if (Common.Scientifico && card.parentDeck.UniqueId == 1)
            {
                if (card.parentDeck.CardCount() > 1 && card.parentDeck.CardCount() <= 6 && card.CurrentOrientation == Orientation.FRONSIDE)
                {
                    SetCardsForScientifico(false);
                }
            }

            StartCoroutine(card.parentDeck.Arrange(ArrangementType.HORIZONTAL_LEFT, 0.1f));
        }
        // After every placement, Redistribute checks half a second later whether all hands are
        // empty.
        StartCoroutine(Redistribute(0.5f));
    }

    private void TakeCards(CardScript card, List<CardScript> cardsToTake, bool notifyServer = true)
    {
        // Fire-and-forget wrapper. Callers start NextPlayer themselves, so the capture animation
        // and the turn change run side by side.
        StartCoroutine(TakeCardsCoroutine(card, cardsToTake, notifyServer));
    }

    /// <summary>
    /// Animates a capture, detects a scopa and routes the cards to the side's taken or scopa pile,
    /// then schedules Redistribute. With cardsToTake null, which only happens for an ace on an
    /// empty table in ScopaAsso, the card alone goes to the taken pile.
    /// </summary>
    private IEnumerator TakeCardsCoroutine(CardScript card, List<CardScript> cardsToTake, bool notifyServer = true)
    {
        _cardsInputManager.IsInputEnabled = false;

        // Remembered before the card moves, so that the hand it left can be laid out again at the
        // end.
        DeckScript sourceDeck = card.parentDeck;

        SoundsManagerScript.singleton.PlaySound("card", 0f);

        if (notifyServer)
        {
            SendMove(card, cardsToTake);
        }

        bool scopa = false;
        // A scopa requires every table card to be taken. The count is taken before any card moves,
        // while the table is still full.
        if (cardsToTake != null && GetBankCards().Count == cardsToTake.Count)
        {
             // The final play of the final deal scores no scopa: with the main deck empty, the
             // card being played is the only one left in any hand, so the count is 1.
             if (mainDeck.CardCount() > 0 || GetPlayersCards().Count > 1)
             {
                // In ScopaAsso, clearing the table with an ace is not a scopa.
                if (!Common.ScopaAsso || card.Value != 1)
                {
                    SoundsManagerScript.singleton.PlaySound("bonus", 0f);
                    scopaImageAnimator.SetTrigger("scopaEnter");
                    scopa = true;
                }
            }
        }

        DeckScript destinationDeck;
        // With no taken cards the card is shown in slot 0; with one card it lands on that card's
        // slot; with several, those cards gather in takenBankDeck first.
        if (cardsToTake == null || cardsToTake.Count == 0)
        {
            destinationDeck = bankDecks[0];
        }
        else if (cardsToTake.Count == 1)
        {
            destinationDeck = cardsToTake[0].parentDeck;
        }
        else
        {
            destinationDeck = takenBankDeck;
            destinationDeck.gameObject.transform.rotation = Quaternion.identity;
            destinationDeck.gameObject.transform.Rotate(0, 0, UnityEngine.Random.Range(-10f, 10f));

            foreach (CardScript c in cardsToTake)
            {
                StartCoroutine(c.MoveToDeck(destinationDeck, 0, 0.2f, Vector3.zero));
            }
        }

        DeckScript takesDeck;
        DeckScript scopaDeck;

        // Seats 0 and 2 form a team only with four players; with two players seat 2 is the
        // opponent and uses opponentTakenDeck.
        if (currentPlayerIndex == 0 || (Common.numberOfPlayers == 4 && currentPlayerIndex == 2))
        {
            takesDeck = playerTakenDeck;
            scopaDeck = scopa ? playerScopaDeck : null;
        }
        else
        {
            takesDeck = opponentTakenDeck;
            scopaDeck = scopa ? opponentScopaDeck : null;
        }

        // Recorded on every capture, so the leftover table cards at the end of the hand go to
        // whoever captured last.
        lastTakenDeck = takesDeck;

        // The capturing card lands on the destination with a random tilt of up to 10 degrees, and
        // its order is raised to 1000 once it arrives.
        yield return StartCoroutine(card.MoveToDeck(destinationDeck, IsPlayerTurn ? 180 : 0, 0, Vector3.zero, Vector3.forward * UnityEngine.Random.Range(-10f, 10f), -1, () =>
        {
            card.OrderInDeck = 1000;
        }));

        if (card.CurrentOrientation == Orientation.BACKSIDE)
        {
            card.Turn(TurnDirection.HORIZONTAL);
        }

        yield return new WaitForSeconds(takeDelay);

        card.OrderInDeck = 1000;
        // Only a capturing card that scored no scopa is turned on its way to the pile.
        if (!scopa)
        {
            card.Turn(TurnDirection.HORIZONTAL, 0.6f);
        }
        // A scopa card goes to the scopa pile, everything else goes to the taken pile, all with
        // the same 0.5 s delay.
        StartCoroutine(card.MoveToDeck(scopaDeck == null ? takesDeck : scopaDeck, 0, 0.5f, Vector3.zero));

        if (cardsToTake != null)
        {
            foreach (CardScript c in cardsToTake)
            {
                c.Turn(TurnDirection.HORIZONTAL, 0.6f);
                StartCoroutine(c.MoveToDeck(takesDeck, 0, 0.5f, Vector3.zero));
            }
        }
        // The pile is restacked after the cards have had 0.6 s to arrive.
        StartCoroutine(takesDeck.Arrange(ArrangementType.STACK, 0.6f));
        SoundsManagerScript.singleton.PlaySound("take", 0.5f);

        if (card.parentDeck.TablePosition != "MAIN")
        {
            if (Common.Scientifico && card.parentDeck.UniqueId == 1)
            {
                if (card.parentDeck.CardCount() > 1 && card.parentDeck.CardCount() <= 5 && card.CurrentOrientation == Orientation.FRONSIDE)
                {
                    SetCardsForScientifico(false);
                }
            }

            StartCoroutine(sourceDeck.Arrange(ArrangementType.HORIZONTAL_LEFT, 0.1f));
        }
        StartCoroutine(Redistribute(0.5f));
    }

    private void NextPlayer()
    {
        // Starts the turn change with no delay, used while dealing and when a hand or game starts.
        StartCoroutine(NextPlayer(0f));
    }

    /// <summary>
    /// Advances currentPlayerIndex after the delay, highlights the seat, enables input for seat 0,
    /// and lets a CPU seat move unless a deal is under way.
    /// </summary>
    private IEnumerator NextPlayer(float delay)
    {
        yield return new WaitForSeconds(delay);

        // Two players alternate 0 and 2, so index 1 and index 3 are never used. Four players cycle
        // 0, 1, 2, 3, 0.
        if (Common.numberOfPlayers == 2)
        {
            currentPlayerIndex = currentPlayerIndex == 0 ? 2 : 0;
        }
        else
        {
            currentPlayerIndex++;
            if (currentPlayerIndex >= playerDecks.Length)
            {
                currentPlayerIndex = 0;
            }
        }

        for (int i = 0; i < playerSittings.Length; i++)
        {
            playerSittings[i].IsSelected = i == currentPlayerIndex;
        }

        // The flag is checked after the delay, so a deal that starts during the wait keeps input
        // off.
        if (IsPlayerTurn && !isDistributing)
        {
            _cardsInputManager.IsInputEnabled = true;
        }

        yield return null;

        // CpuMove itself returns at once when the seat is local or the game is online.
        if (!isDistributing)
        {
            StartCoroutine(CpuMove());
        }
    }

    /// <summary>
    /// Steps the turn back with the same rules as NextPlayer; it only updates the index and the
    /// seat highlight and starts no move.
    /// </summary>
    private void PreviousPlayer()
    {
        if (Common.numberOfPlayers == 2)
        {
            currentPlayerIndex = currentPlayerIndex == 0 ? 2 : 0;
        }
        else
        {
            currentPlayerIndex--;
            if (currentPlayerIndex < 0)
            {
                currentPlayerIndex = playerDecks.Length - 1;
            }
        }

        for (int i = 0; i < playerSittings.Length; i++)
        {
            playerSittings[i].IsSelected = i == currentPlayerIndex;
        }
    }

    /// <summary>
    /// Scans the slots in array order; returns null when every slot holds a card.
    /// </summary>
    private DeckScript GetFirstFreeBankDeck()
    {
        foreach (DeckScript deck in bankDecks)
        {
            if (deck.CardCount() == 0)
            {
                return deck;
            }
        }

        return null;
    }

    /// <summary>
    /// Lays four cards from the main deck onto the table as the opening table, lays out the hands,
    /// and either voids the deal or starts play.
    /// </summary>
    private IEnumerator ShowBankCards()
    {
        for (int i = 0; i < 4; i++)
        {
            var card = mainDeck.GetCardOnTop();
            // Each call also starts Redistribute, which does nothing here because isDistributing
            // is still set.
            PutCardOnTable(card, false);
            yield return new WaitForSeconds(0.2f);
        }

        yield return StartCoroutine(ArrangeDecks(0.5f));
        mainDeck.CardCounterEnabled = true;

        // Three or more 10s on the opening table void the deal. For example, a table of 10, 10,
        // 10, 4 sends every card back and deals again.
        if (GetBankCards().Count(c => { return c.Value == 10; }) >= 3)
        {
            _cardsInputManager.IsInputEnabled = false;
            StartCoroutine(RestartGame(2));
        }
        else
        {
            StartCoroutine(CpuMove(1f));

            if (Common.GameMode == GameModes.MULTIPLAYER)
            {
                DordaNixUniversalServerScript.singleton.StartPolling(DordaNixApiType.MOSSA);
            }
            isDistributing = false;
        }
    }

    /// <summary>
    /// Returns every hand card and then every table card to the main deck one at a time, turning
    /// face-up cards face down, then calls StartGame(false). No new game is counted and the score
    /// is kept.
    /// </summary>
    private IEnumerator RestartGame(float delay)
    {
        yield return new WaitForSeconds(delay);

        var playersCards = GetPlayersCards();
        foreach (CardScript playerCard in playersCards)
        {
            yield return StartCoroutine(playerCard.MoveToDeck(mainDeck));
            if (playerCard.CurrentOrientation == Orientation.FRONSIDE)
            {
                playerCard.Turn(TurnDirection.HORIZONTAL, 0.2f);
            }
        }

        var bankCards = GetBankCards();
        foreach (CardScript bankCard in bankCards)
        {
            yield return StartCoroutine(bankCard.MoveToDeck(mainDeck));
            if (bankCard.CurrentOrientation == Orientation.FRONSIDE)
            {
                bankCard.Turn(TurnDirection.HORIZONTAL, 0.2f);
            }
        }

        yield return new WaitForSeconds(delay);

        StartGame(false);
    }
    #endregion DISTRIBUTION

    #region GAMEPLAY
    /// <summary>
    /// Draws 0 to 3. With two players, 0 or 1 picks seat 0 and 2 or 3 picks seat 2, half the time
    /// each; with four players the draw is the seat.
    /// </summary>
    private void RandomFirstPlayer()
    {
        int rand = UnityEngine.Random.Range(0, 4);
        if (Common.numberOfPlayers == 2)
        {
            if (rand <= 1)
            {
                currentPlayerIndex = 0;
            }
            else
            {
                currentPlayerIndex = 2;
            }
        }
        else
        {
            currentPlayerIndex = rand;
        }
    }

    /// <summary>
    /// Two-tap confirmation for a hand card. The first tap raises the card by 1.3 and returns
    /// false; a second tap on the raised card returns true. A lone card in the hand, or an ongoing
    /// choice, confirms at once.
    /// </summary>
    private bool CardConfirmed(CardScript card)
    {
        if (isChoosing)
        {
            return true;
        }

        if (card.parentDeck.CardCount() == 1)
        {
            return true;
        }

        if (card.parentDeck.Cards.Any(c => { return c.IsHighlighted; }))
        {
            var highlitedCard = card.parentDeck.Cards.First(c => { return c.IsHighlighted; });

            if (highlitedCard.Id == card.Id)
            {
                return true;
            }
            else
            {
                // Tapping another card moves the raise: the old card drops and the new one rises,
                // still unconfirmed.
                highlitedCard.IsHighlighted = false;
                highlitedCard.Shift(Vector3.down * 1.3f);

                card.shiftSpeed = cardShiftSpeed;
                card.IsHighlighted = true;
                card.Shift(Vector3.up * 1.3f);

                return false;
            }
        }
        else
        {
            card.shiftSpeed = cardShiftSpeed;
            card.IsHighlighted = true;
            card.Shift(Vector3.up * 1.3f);

            return false;
        }
    }

    /// <summary>
    /// Decides what a played card does: a take by equal value, the ScopaAsso ace sweep, a take by a
    /// sum of cards, or placing the card on the table. Each path that resolves the play also starts
    /// the turn change.
    /// </summary>
    private void CheckMove(CardScript card)
    {
        // Input stays off for the whole play; NextPlayer or ChooseCards turns it back on.
        _cardsInputManager.IsInputEnabled = false;

        var bankCards = GetBankCards();
        if (bankCards != null)
        {
            // In ScopaAsso an ace sweeps the whole table, unless an ace already lies on it, in
            // which case the normal matching below applies.
            if (Common.ScopaAsso && card.Value == 1)
            {
                if (!bankCards.Any(c => { return c.Value == 1; }))
                {
                    TakeCards(card, GetBankCards());
                    StartCoroutine(NextPlayer(nextPlayerDelay));
                    return;
                }
            }

            // With a single table card only an equal value takes it; no sums are tried, so for
            // example a 7 on a lone 3 is placed on the table.
            if (bankCards.Count == 1)
            {
                if (bankCards[0].Value == card.Value)
                {
                    TakeCards(card, new List<CardScript> { bankCards[0] });
                    StartCoroutine(NextPlayer(nextPlayerDelay));
                    return;
                }
            }
            else
            {
                // Several table cards: collect every card of equal value first, since an equal
                // card takes priority over sums.
                var sameCards = new List<CardScript>();
                foreach (CardScript bankCard in bankCards)
                {
                    if (card.Value == bankCard.Value)
                    {
                        sameCards.Add(bankCard);
                    }
                }

                // Exactly one equal card is taken directly.
                if (sameCards.Count == 1)
                {
                    TakeCards(card, sameCards);
                    StartCoroutine(NextPlayer(nextPlayerDelay));
                    return;
                }
                else if (sameCards.Count > 1)
                {
                    // Two or more equal cards need a choice: the local player picks by tapping,
                    // and a CPU seat asks the AI.
                    if (IsPlayerTurn)
                    {
                        ChooseCards(card, sameCards);
                    }
                    else
                    {
                        CpuChooseCards(card, sameCards);
                    }

                    return;
                }
                else
                {
                    // No equal card: CheckCouples tries sums of two or more cards, and only if
                    // none fit does the card go down below.
                    if (CheckCouples(card, bankCards))
                    {
                        return;
                    }
                }
            }
        }
        else
        {
            // Empty table: in ScopaAsso an ace still counts as a capture of nothing and goes to a
            // taken pile instead of the table.
            if (Common.ScopaAsso && card.Value == 1)
            {
                TakeCards(card, null);
                StartCoroutine(NextPlayer(nextPlayerDelay));
                return;
            }
        }

        PutCardOnTable(card);
        StartCoroutine(NextPlayer(nextPlayerDelay));
    }

    /// <summary>
    /// Starts an interactive choice: highlights the played card, marks the candidate table cards as
    /// vibrating and enabled, and hands input back to the local player.
    /// </summary>
    private void ChooseCards(CardScript card, List<CardScript> sameCards)
    {
        // A fresh list for each call, so with groups only the list from the last call remains.
        selectedCards = new List<CardScript>();

        card.IsHighlighted = true;

        currentCard = card;

        foreach (DeckScript deck in bankDecks)
        {
            foreach (CardScript c in deck.Cards)
            {
                if (sameCards.Contains(c))
                {
                    c.isVibrating = true;
                    c.IsEnabled = true;
                }
            }
        }

        // Second pass: every table card not marked is disabled, so only candidates react to taps.
        foreach (DeckScript deck in bankDecks)
        {
            foreach (CardScript c in deck.Cards)
            {
                c.IsEnabled = c.isVibrating;
            }
        }

        isChoosing = true;
        _cardsInputManager.IsInputEnabled = true;
    }

    /// <summary>
    /// Calls the single-group version for each group; the marks add up, so every card that appears
    /// in any group becomes a candidate and OnCardTapped then accepts any of them whose sum equals
    /// the played value.
    /// </summary>
    private void ChooseCards(CardScript card, List<List<CardScript>> groups)
    {
        foreach (List<CardScript> sameCards in groups)
        {
            ChooseCards(card, sameCards);
        }
    }

    /// <summary>
    /// Clears the choice state, lowers raised cards in the current hand and re-enables all table
    /// cards. It runs after a take and after a cancelled choice.
    /// </summary>
    private void UndoChoosing()
    {
        selectedCards = null;
        currentCard = null;

        foreach (CardScript card in playerDecks[currentPlayerIndex].Cards)
        {
            card.IsHighlighted = false;
            // Any card with a nonzero local y counts as raised and is lowered by the same 1.3 used
            // to raise it.
            if (card.transform.localPosition.y != 0)
            {
                card.Shift(Vector3.down * 1.3f);
            }
        }

        foreach (DeckScript deck in bankDecks)
        {
            foreach (CardScript c in deck.Cards)
            {
                c.isVibrating = false;
                c.IsHighlighted = false;
                c.IsEnabled = true;
            }
        }
    }

    /// <summary>
    /// Searches for groups of table cards whose values add up to the played card, starting from
    /// each card and adding the others greedily. It takes or hands over the choice and returns true
    /// if any group was found, and returns false otherwise.
    /// </summary>
    private bool CheckCouples(CardScript cardToPlay, List<CardScript> bankCards)
    {
        var groups = new List<List<CardScript>>();
        foreach (CardScript card in bankCards)
        {
            var currentValue = card.Value;
            var group = new List<CardScript>() { card };
            foreach (CardScript card1 in bankCards)
            {
                if (card != card1)
                {
                    // Greedy step: add the next card while the sum stays within the target. For a
                    // 7 on a table of 3, 4, 2, starting from the 3: 3 + 4 = 7 gives the group {3,
                    // 4}.
                    if (currentValue + card1.Value <= cardToPlay.Value)
                    {
                        currentValue += card1.Value;
                        group.Add(card1);
                    }
                    else if (group.Count > 1)
                    {
                        // Over the target: try dropping one card of the group so that the new card
                        // fits exactly. Starting from the 2 with {2, 3}, a 4 would make 9, but
                        // dropping the 2 gives 3 + 4 = 7, so the group becomes {3, 4}.
                        for (int i = 0; i < group.Count; i++)
                        {
                            var leftSum = 0;
                            for (int j = 0; j < group.Count; j++)
                            {
                                if (j != i)
                                {
                                    leftSum += group[j].Value;
                                }
                            }

                            if (leftSum + card1.Value == cardToPlay.Value)
                            {
                                currentValue = leftSum + card1.Value;
                                group.RemoveAt(i);
                                group.Add(card1);
                                break;
                            }
                        }
                    }

                    if (currentValue == cardToPlay.Value)
                    {
                        // A group counts as a duplicate when all its cards already appear in an
                        // earlier group. In the example, the {4, 3} reached from the 4 matches {3,
                        // 4}, so one group remains.
                        var groupExists = false;
                        foreach (var existingGroup in groups)
                        {
                            groupExists = true;
                            foreach (var groupCard in group)
                            {
                                if (!existingGroup.Contains(groupCard))
                                {
                                    groupExists = false;
                                }
                            }

                            if (groupExists)
                            {
                                break;
                            }
                        }

                        if (!groupExists)
                        {
                            groups.Add(group);
                        }
                        // After a match, the search restarts from the starting card alone to look
                        // for another group.
                        currentValue = card.Value;
                        group = new List<CardScript>() { card };
                    }
                }
            }
        }

        // One group is taken directly; several groups go to a choice, by the local player or by
        // the AI.
        if (groups.Count > 0)
        {
            if (groups.Count > 1)
            {
                if (IsPlayerTurn)
                {
                    ChooseCards(cardToPlay, groups);
                }
                else
                {
                    CpuChooseCards(cardToPlay, groups);
                }
            }
            else
            {
                TakeCards(cardToPlay, groups.First());
                StartCoroutine(NextPlayer(nextPlayerDelay));
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Collects the top card of each table slot. Returns null rather than an empty list when the
    /// table is empty, which callers test for.
    /// </summary>
    private List<CardScript> GetBankCards()
    {
        List<CardScript> cards = null;
        foreach (DeckScript deck in bankDecks)
        {
            CardScript card = deck.GetCardOnTop();
            if (card != null)
            {
                if (cards == null)
                {
                    cards = new List<CardScript>();
                }

                cards.Add(card);
            }
        }

        return cards;
    }

    /// <summary>
    /// Both sides' taken cards together; the AI receives them so that it can see which cards are
    /// already gone.
    /// </summary>
    private List<CardScript> GetTakenCards()
    {
        var cards = new List<CardScript>(playerTakenDeck.Cards);
        cards.AddRange(opponentTakenDeck.Cards);

        return cards;
    }

    /// <summary>
    /// All cards in every hand. It is null only when playerDecks is empty.
    /// </summary>
    private List<CardScript> GetPlayersCards()
    {
        List<CardScript> cards = null;
        foreach (DeckScript deck in playerDecks)
        {
            if (cards == null)
            {
                cards = new List<CardScript>();
            }
            cards.AddRange(deck.Cards);
        }

        return cards;
    }

    /// <summary>
    /// Turns the cards left on the table and sends them to the last side that captured, then waits
    /// one second for them to arrive.
    /// </summary>
    private IEnumerator TakeLastCards()
    {
        var bankCards = GetBankCards();
        if (bankCards != null && bankCards.Count > 0)
        {
            SoundsManagerScript.singleton.PlaySound("take", 0f);

            foreach (CardScript card in bankCards)
            {
                card.Turn(TurnDirection.HORIZONTAL, 0.2f);
                StartCoroutine(card.MoveToDeck(lastTakenDeck));
            }

            yield return new WaitForSeconds(1f);
        }

        yield return null;
    }

    /// <summary>
    /// Ends a hand: takes the last table cards, computes the scores, reports the winners online,
    /// records a win and clears the save when the match is decided, and shows the score popup.
    /// </summary>
    private IEnumerator GameOver(float delay)
    {
        // The pause stops taps and CPU moves while scoring; ContinueGameButton or ResumeButton
        // clears it.
        isGamePaused = true;
        if (Common.GameMode == GameModes.MULTIPLAYER)
        {
            DordaNixUniversalServerScript.singleton.StopPolling();
        }

        yield return new WaitForSeconds(delay);

        yield return StartCoroutine(TakeLastCards());

        ScoreCalculation();

        // The winners' ids are read from the seats before ClearSittings resets them.
        if (Common.GameMode == GameModes.MULTIPLAYER)
        {
            var winnerIds = GetWinnersId();
            if (winnerIds != string.Empty)
            {
                StartCoroutine(DordaNixUniversalServerScript.singleton.PostFinePartita(winnerIds));
            }
        }

        // A decided match clears the save and the seats. Only a winnerId of 1, the local player's
        // side, counts as a win in the statistics.
        if (GameScore.winnerId != 0)
        {
            if (GameScore.winnerId == 1)
            {
                SaveProgress();
            }

            GameDataManagerScript.singleton.Clear(GetGameName());
            ClearSittings();
        }

        SoundsManagerScript.singleton.PlaySound("popup", 0f);
        scorePopup.GetComponent<ScorePopupScript>().LoadData();
        scorePopup.GetComponent<Animator>().SetTrigger("pauseEnter");
        // The hand is scored: the next hand's deal may start.
        isDistributing = false;
    }

    /// <summary>
    /// Resets every hand's seat letter and player id and every seat display to the default avatar
    /// with "-", so that the next online match seats everyone again.
    /// </summary>
    private void ClearSittings()
    {
        foreach (DeckScript d in playerDecks)
        {
            d.TablePosition = string.Empty;
            d.GiocatoreId = 0;
        }

        foreach (PlayerSittingScript t in playerSittings)
        {
            t.SetAvatar(Resources.Load<Sprite>("user-default"));
            t.SetText(string.Empty, "-");
        }
    }

    /// <summary>
    /// Formats the winning side's player ids, each followed by "|". With four players and ids 5 and
    /// 8 at seats 0 and 2, a winnerId of 1 gives "5|8|". A winnerId of 0 gives an empty string,
    /// which GameOver does not post.
    /// </summary>
    private string GetWinnersId()
    {
        if (GameScore.winnerId == 1)
        {
            if (Common.numberOfPlayers == 2)
            {
                return playerDecks[0].GiocatoreId + "|";
            }
            else
            {
                return playerDecks[0].GiocatoreId + "|" + playerDecks[2].GiocatoreId + "|";
            }
        }
        else if (GameScore.winnerId == -1)
        {
            if (Common.numberOfPlayers == 2)
            {
                return playerDecks[2].GiocatoreId + "|";
            }
            else
            {
                return playerDecks[1].GiocatoreId + "|" + playerDecks[3].GiocatoreId + "|";
            }
        }
        else
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Fills GameScore for both sides with scopas, card count, denari count, napola, primiera and
    /// settebello. The two halves repeat the same steps for the local pile and the opponent pile.
    /// </summary>
    private void ScoreCalculation()
    {
        // punteggi giocatore
        GameScore.playerScope = playerScopaDeck.CardCount();

        // Scopa cards are counted first and then merged in, so that the card and denari counts
        // include them.
        playerTakenDeck.AddCards(playerScopaDeck.Cards);

        GameScore.playerCards = playerTakenDeck.CardCount();
        GameScore.playerDenari = playerTakenDeck.CardCount(SuitType.DIAMONDS_DENARI);

        int playerNapola = 0;
        // Napola needs the ace, 2 and 3 of denari and then counts the unbroken run upward: 1 to 5
        // held without the 6 gives 5, while 1 to 3 without the 4 gives 3.
        if (Common.ScopaAsso)
        {
            if (playerTakenDeck.ContainsCard(SuitType.DIAMONDS_DENARI, 1) &&
                playerTakenDeck.ContainsCard(SuitType.DIAMONDS_DENARI, 2) &&
                playerTakenDeck.ContainsCard(SuitType.DIAMONDS_DENARI, 3))
            {
                playerNapola = 3;

                for (int i = 4; i <= 10; i++)
                {
                    if (playerTakenDeck.ContainsCard(SuitType.DIAMONDS_DENARI, i))
                    {
                        playerNapola++;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        // Primiera counts only with at least one card of each suit. It sums the best card per suit
        // on the 7=21, 6=18, ace=16, 5=15, 4=14, 3=13, 2=12, 8 to 10=10 scale. For example, the 7
        // of one suit, a 6, an ace and a 5 give 21+18+16+15 = 70.
        int playerPrimiera = 0;
        if (playerTakenDeck.ContainsSuit(SuitType.DIAMONDS_DENARI) &&
                playerTakenDeck.ContainsSuit(SuitType.CLUBS_BASTONI) &&
                playerTakenDeck.ContainsSuit(SuitType.SPADES_SPADE) &&
                playerTakenDeck.ContainsSuit(SuitType.HEARTS_COPPE))
        {
            // The suit loop uses the ints 1 to 4, which must match the SuitType values of the four
            // suits checked above.
            for (var suit = 1; suit <= 4; suit++)
            {
                int currentCardTotalValue = 0;
                foreach (CardScript card in playerTakenDeck.Cards.Where(c => { return (int)c.Suit == suit; }))
                {
                    int currentCardValue = 0;
                    switch (card.Value)
                    {
                        case 7:
                            currentCardValue = 21;
                            break;
                        case 6:
                            currentCardValue = 18;
                            break;
                        case 1:
                            currentCardValue = 16;
                            break;
                        case 5:
                            currentCardValue = 15;
                            break;
                        case 4:
                            currentCardValue = 14;
                            break;
                        case 3:
                            currentCardValue = 13;
                            break;
                        case 2:
                            currentCardValue = 12;
                            break;
                        case 8:
                        case 9:
                        case 10:
                            currentCardValue = 10;
                            break;
                    }

                    if (currentCardValue > currentCardTotalValue)
                    {
                        currentCardTotalValue = currentCardValue;
                    }
                }

                playerPrimiera += currentCardTotalValue;
            }
        }

        GameScore.playerPrimiera = playerPrimiera;
        GameScore.playerNapola = playerNapola;

        GameScore.playerSettebello = playerTakenDeck.ContainsCard(SuitType.DIAMONDS_DENARI, 7);

        // punteggi giocatore 2
        GameScore.opponentScope = opponentScopaDeck.CardCount();
        // The opponent half reuses the playerNapola and playerPrimiera locals after resetting them
        // to 0.
        opponentTakenDeck.AddCards(opponentScopaDeck.Cards);

        GameScore.opponentCards = opponentTakenDeck.CardCount();
        GameScore.opponentDenari = opponentTakenDeck.CardCount(SuitType.DIAMONDS_DENARI);

        playerNapola = 0;
        if (Common.ScopaAsso)
        {
            if (opponentTakenDeck.ContainsCard(SuitType.DIAMONDS_DENARI, 1) &&
                opponentTakenDeck.ContainsCard(SuitType.DIAMONDS_DENARI, 2) &&
                opponentTakenDeck.ContainsCard(SuitType.DIAMONDS_DENARI, 3))
            {
                playerNapola = 3;

                for (int i = 4; i <= 10; i++)
                {
                    if (opponentTakenDeck.ContainsCard(SuitType.DIAMONDS_DENARI, i))
                    {
                        playerNapola++;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        playerPrimiera = 0;
        if (opponentTakenDeck.ContainsSuit(SuitType.DIAMONDS_DENARI) &&
                opponentTakenDeck.ContainsSuit(SuitType.CLUBS_BASTONI) &&
                opponentTakenDeck.ContainsSuit(SuitType.SPADES_SPADE) &&
                opponentTakenDeck.ContainsSuit(SuitType.HEARTS_COPPE))
        {
            for (var suit = 1; suit <= 4; suit++)
            {
                int currentCardTotalValue = 0;
                foreach (CardScript card in opponentTakenDeck.Cards.Where(c => { return (int)c.Suit == suit; }))
                {
                    int currentCardValue = 0;
                    switch (card.Value)
                    {
                        case 7:
                            currentCardValue = 21;
                            break;
                        case 6:
                            currentCardValue = 18;
                            break;
                        case 1:
                            currentCardValue = 16;
                            break;
                        case 5:
                            currentCardValue = 15;
                            break;
                        case 4:
                            currentCardValue = 14;
                            break;
                        case 3:
                            currentCardValue = 13;
                            break;
                        case 2:
                            currentCardValue = 12;
                            break;
                        case 8:
                        case 9:
                        case 10:
                            currentCardValue = 10;
                            break;
                    }

                    if (currentCardValue > currentCardTotalValue)
                    {
                        currentCardTotalValue = currentCardValue;
                    }
                }

                playerPrimiera += currentCardTotalValue;
            }
        }

        GameScore.opponentPrimiera = playerPrimiera;
        GameScore.opponentNapola = playerNapola;

        GameScore.opponentSettebello = opponentTakenDeck.ContainsCard(SuitType.DIAMONDS_DENARI, 7);
    }

    /// <summary>
    /// Adds 1 to the GamesWon counter for the current mode and player count, for example
    /// "Singleplayer4_GamesWon", and saves it.
    /// </summary>
    private void SaveProgress()
    {
        if (Common.GameMode == GameModes.SINGLEPLAYER)
        {
            PlayerDataManagerScript.singleton.SetValue(string.Format("Singleplayer{0}_GamesWon", Common.numberOfPlayers),
                PlayerDataManagerScript.singleton.GetValue(string.Format("Singleplayer{0}_GamesWon", Common.numberOfPlayers)) + 1);
        }
        else
        {
            PlayerDataManagerScript.singleton.SetValue(string.Format("Multiplayer{0}_GamesWon", Common.numberOfPlayers),
                PlayerDataManagerScript.singleton.GetValue(string.Format("Multiplayer{0}_GamesWon", Common.numberOfPlayers)) + 1);
        }
        PlayerDataManagerScript.singleton.Save();
    }
    #endregion GAMEPLAY

    #region UTILITY
    /// <summary>
    /// Ads are cleared before the fade-out, and the menu scene loads only when the fade completes.
    /// </summary>
    private void BackToMainMenu()
    {
        AdsManagerScript.singleton.ClearAds();
        CameraFade.StartAlphaFade(Common.fadeColor, false, 1f, 0, () => { 
            Application.LoadLevel("MenuScene");
        });
    }

    /// <summary>
    /// Escape while paused closes the popup and resumes; otherwise it opens the pause popup.
    /// </summary>
    private void CheckBackButton()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (isGamePaused)
            {
                PopupScript.Instance().ClosePopup();
                ResumeButton();
            }
            else
            {
                PauseButton();
            }
        }
    }
    #endregion UTILITY

    #region AI
    /// <summary>
    /// Plays for a CPU seat in single player after cpuDelay plus additionalDelay, asking the AI for
    /// a card and passing it to CheckMove. While the game is paused it restarts itself and waits
    /// again.
    /// </summary>
    private IEnumerator CpuMove(float additionalDelay = 0f)
    {
        if (!IsPlayerTurn && Common.GameMode == GameModes.SINGLEPLAYER)
        {
            yield return new WaitForSeconds(cpuDelay + additionalDelay);
            if (isGamePaused)
            {
                yield return StartCoroutine(CpuMove());
            }
            else
            {
                // Checked again after the wait, because the turn or the hand may have changed in
                // the meantime.
                if (!IsPlayerTurn && playerDecks[currentPlayerIndex].CardCount() > 0)
                {
                    // In TEST, CPU seats do not move on their own; TestButton plays for whichever
                    // seat is current.
                    if (!TEST)
                    {
                        CheckMove(AI.GetCardToPlay(playerDecks[currentPlayerIndex].Cards, GetBankCards(), GetTakenCards(), Common.ScopaAsso));
                    }
                }
            }
        }
    }

    /// <summary>
    /// The AI picks one of the equal-valued table cards, and the turn passes after nextPlayerDelay.
    /// </summary>
    private void CpuChooseCards(CardScript cardToPlay, List<CardScript> sameCards)
    {
        CardScript cardToChoose = AI.ChooseCardToTake(cardToPlay, sameCards);
        TakeCards(cardToPlay, new List<CardScript> { cardToChoose });

        StartCoroutine(NextPlayer(nextPlayerDelay));
    }

    /// <summary>
    /// The AI picks one of the groups found by CheckCouples; the rest follows the single-card
    /// version.
    /// </summary>
    private void CpuChooseCards(CardScript cardToPlay, List<List<CardScript>> groups)
    {
        List<CardScript> cardsToChoose = AI.ChooseCardsToTake(cardToPlay, groups);
        TakeCards(cardToPlay, cardsToChoose);

        StartCoroutine(NextPlayer(nextPlayerDelay));
    }
    #endregion AI

    #region MULTIPLAYER
    /// <summary>
    /// Adds a player entry to the waiting panel. The local player's entry uses the avatar of the
    /// logged-in user, and a missing avatar falls back to "user-default".
    /// </summary>
    private void NewPlayerItem(Giocatore giocatore)
    {
        GameObject playerItem = Instantiate(playerItemPrefab) as GameObject;
        PlayerItemScript itemScript = playerItem.GetComponent<PlayerItemScript>();
        itemScript.GiocatoreId = giocatore.Id;

        if (giocatore.Id == DordaNixUniversalServerScript.singleton.currentUser.Id)
        {
            itemScript.Avatar = (DordaNixUniversalServerScript.singleton.currentUser.StandardAvatar == null)
                ? Resources.Load<Sprite>("user-default")
                : DordaNixUniversalServerScript.singleton.currentUser.StandardAvatar;
        }
        else
        {
            itemScript.Avatar = (giocatore.StandardAvatar == null) ? Resources.Load<Sprite>("user-default") : giocatore.StandardAvatar;
        }

        itemScript.PlayerName = giocatore.NomeCompleto;

        playersPanel.AddPlayer(itemScript);
        playersPanel.SetStatus(PlayerPanelStatus.WaitingPlayers);
    }

    /// <summary>
    /// Removes the panel entries of players missing from the latest list and empties their seats.
    /// The loop requires playerDecks to be at least as long as playerSittings.
    /// </summary>
    private void RemoveUnusedPlayerItems(IEnumerable<Giocatore> giocatori)
    {
        var itemsToRemove = new List<int>();

        foreach (PlayerItemScript item in playersPanel.players)
        {
            if (!giocatori.Any(g => g.Id == item.GiocatoreId))
            {
                itemsToRemove.Add(item.GiocatoreId);
            }
        }

        if (itemsToRemove.Count > 0)
        {
            foreach (int itemId in itemsToRemove)
            {
                playersPanel.RemovePlayer(itemId);
                for (int i = 0; i < playerSittings.Count(); i++)
                {
                    if (playerDecks[i].GiocatoreId == itemId)
                    {
                        playerSittings[i].SetText(string.Empty, "-");
                        playerSittings[i].SetAvatar(Resources.Load<Sprite>("user-default"));
                        // A freed seat gets id -1, whereas ClearSittings uses 0.
                        playerDecks[i].GiocatoreId = -1;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Selects the server AppId (1 classic, 2 asso, 3 scientifico, scientifico winning when both
    /// flags are set) and opens the waiting panel. It then either rejoins the current room and
    /// table or asks for the room list.
    /// </summary>
    private void StartOnlineGame(bool samePlayers, int testPlayerId = -1)
    {
        // A test player id turns TEST on and overrides both the AppId and the id of the current
        // user.
        if (testPlayerId > -1)
        {
            TEST = true;
            DordaNixUniversalServerScript.singleton.AppId = testAppId;
            DordaNixUniversalServerScript.singleton.currentUser.Id = testPlayerId;
        }
        else
        {
            DordaNixUniversalServerScript.singleton.AppId = 1;
            if (Common.ScopaAsso)
            {
                DordaNixUniversalServerScript.singleton.AppId = 2;
            }

            if (Common.Scientifico)
            {
                DordaNixUniversalServerScript.singleton.AppId = 3;
            }
        }

        multiplayerPanelAnimator.SetTrigger("enter");

        playersPanel.ResetPlayers();
        playersPanel.numberOfPlayers = Common.numberOfPlayers;
        playersPanel.SetStatus(PlayerPanelStatus.NewGame);
        playersPanel.StartTimeCounter();
        if (samePlayers)
        {
            DordaNixUniversalServerScript.singleton.PostCreaJoinPartita(DordaNixUniversalServerScript.singleton.StanzaCorrente, DordaNixUniversalServerScript.singleton.TavoloCorrente);
        }
        else
        {
            // The room list arrives in OnStanzeReceived, which leads to OnPartiteReceived, the
            // join, and room-state polling in OnStatoPartitaReceived until OnPartitaStarted fires.
            DordaNixUniversalServerScript.singleton.GetStanze();
        }
    }

    /// <summary>
    /// After the delay, closes the waiting panel, starts the turn from PosizioneIniziale and polls
    /// for move number 1.
    /// </summary>
    private IEnumerator IniziaPartita(Partita partita, float delay)
    {
        yield return new WaitForSeconds(delay);

        multiplayerPanelAnimator.SetTrigger("exit");

        // PosizioneIniziale is a seat letter, and NextPlayer then advances from that seat. In a
        // two-player game where PosizioneIniziale is the local seat, the index becomes 0 and the
        // first turn goes to seat 2.
        currentPlayerIndex = Array.IndexOf(playerDecks, playerDecks.FirstOrDefault(p => p.TablePosition == partita.PosizioneIniziale));
        NextPlayer();

        DordaNixUniversalServerScript.singleton.mossaCorrente = 1;
        DordaNixUniversalServerScript.singleton.StartPolling(DordaNixApiType.MOSSA);
    }

    /// <summary>
    /// Applies one polled move. Echoes of the local player's own card plays only advance the move
    /// counter, moves arriving during a deal are skipped, and all other moves are replayed without
    /// posting them back. Every path ends with polling restarted.
    /// </summary>
    private void ProcessingMove(Mossa mossa)
    {
        CardScript cardToPlay = null;
        List<CardScript> cardsToTake = null;

        // A move from the local player that is not a deck command was already played locally, so
        // only the counter advances.
        if (mossa.GiocatoreId == DordaNixUniversalServerScript.singleton.currentUser.Id
            && mossa.Azioni[0]["Comando"].ToString() != "MazzoIniziale"
            && mossa.Azioni[0]["Comando"].ToString() != "MazzoRimescolato")
        {
            DordaNixUniversalServerScript.singleton.mossaCorrente += 1;
            DordaNixUniversalServerScript.singleton.StartPolling(DordaNixApiType.MOSSA);
        }
        else
        {
            if (isDistributing)
            {
                DordaNixUniversalServerScript.singleton.StartPolling(DordaNixApiType.MOSSA);
            }
            else
            {
                foreach (Dictionary<string, object> azione in mossa.Azioni)
                {
                    switch (azione["Comando"].ToString())
                    {
                        // Both deck commands carry the card id order; the deck is reordered to
                        // match and the deal starts one second later.
                        case "MazzoIniziale":
                        case "MazzoRimescolato":
                            DordaNixUniversalServerScript.singleton.StopPolling();

                            List<object> listaId = azione["Valore"] as List<object>;
                            mainDeck.Shuffle(listaId);
                            Invoke("Distribute", 1f);
                            DordaNixUniversalServerScript.singleton.mossaCorrente += 1;
                            break;

                        // A remote played card is looked up in the hand of the seat whose
                        // GiocatoreId matches the sender.
                        case "CartaGiocata":
                            int cardId = Convert.ToInt32(azione["Valore"]);
                            print(cardId);
                            if (mossa.GiocatoreId != DordaNixUniversalServerScript.singleton.currentUser.Id)
                            {
                                cardToPlay = playerDecks.First(d => d.GiocatoreId == mossa.GiocatoreId).GetCard(cardId);
                            }
                            else
                            {
                                DordaNixUniversalServerScript.singleton.mossaCorrente += 1;
                            }
                            break;

                        // The taken cards are listed by id and looked up among the table cards
                        // that are on top of their slots.
                        case "CartePrese":
                            List<object> lista = azione["Valore"] as List<object>;
                            foreach (object value in lista)
                            {
                                int id = Convert.ToInt32(value);
                                if (cardsToTake == null)
                                {
                                    cardsToTake = new List<CardScript>();
                                }

                                var bankCards = GetBankCards();
                                cardsToTake.Add(bankCards.First(c => c.Id == id));
                            }

                            break;
                        // Another player left: the popup's only button leaves the table, stops
                        // polling and returns to the menu.
                        case "Abbandono":
                            PopupScript.Instance().ShowPopup(string.Format(languageManager.GetTextValue("Text.PlayerLeavesGame"), azione["Valore"].ToString()),
                                                        languageManager.GetTextValue("Text.Game"), null, languageManager.GetTextValue("Button.ExitGame"), null, null, 
                                                        () => { 
                                                            DordaNixUniversalServerScript.singleton.PostAbbandonaPartita();
                                                            DordaNixUniversalServerScript.singleton.StopPolling();
                                                            BackToMainMenu();
                                                        }, null);
                            
                            break;
                    }
                }

                // Replays the remote play with notifyServer false, using the same ScopaAsso ace
                // rule as CheckMove for an empty table.
                if (cardToPlay != null)
                {
                    if (cardsToTake != null)
                    {
                        TakeCards(cardToPlay, cardsToTake, false);
                    }
                    else
                    {
                        if (Common.ScopaAsso && cardToPlay.Value == 1)
                        {
                            var cards = GetBankCards();
                            if (Common.ScopaAsso && cards == null)
                            {
                                TakeCards(cardToPlay, null, false);
                            }
                            else
                            {
                                PutCardOnTable(cardToPlay, false);
                            }
                        }
                        else
                        {
                            PutCardOnTable(cardToPlay, false);
                        }
                    }

                    DordaNixUniversalServerScript.singleton.mossaCorrente += 1;
                    StartCoroutine(NextPlayer(nextPlayerDelay));
                }

                DordaNixUniversalServerScript.singleton.StartPolling(DordaNixApiType.MOSSA);
            }
        }
    }

    /// <summary>
    /// Posts a local play as a Mossa with a CartaGiocata action holding the card id and, for a
    /// capture, a CartePrese action holding the taken ids. Outside multiplayer it does nothing.
    /// </summary>
    private void SendMove(CardScript card, List<CardScript> cardsToTake)
    {
        if (Common.GameMode != GameModes.MULTIPLAYER)
        {
            return;
        }

        var mossa = new Mossa();
        var azioni = new List<Dictionary<string, object>>();

        azioni.Add(new Dictionary<string, object>() { { "Comando", "CartaGiocata" }, { "Valore", card.Id } });

        if (cardsToTake != null)
        {
            azioni.Add(new Dictionary<string, object>() { { "Comando", "CartePrese" }, { "Valore", cardsToTake.Select(c => { return c.Id; }).ToArray() } });
        }

        mossa.Azioni = azioni.ToArray();

        DordaNixUniversalServerScript.singleton.PostMossa(mossa, true);
    }
    #endregion MULTIPLAYER

    #region CALLBACK DORDANIX
    private void OnErrorOccured(object error)
    {
        print("[OnErrorOccured] error: " + error.ToString());
    }

    /// <summary>
    /// Picks the room named for the current player count, enters it and asks for its games. A room
    /// with that exact name must be in the list.
    /// </summary>
    private void OnStanzeReceived(object result)
    {
        List<Stanza> stanze = result as List<Stanza>;
        string errorText = string.Empty;
        if (stanze != null && stanze.Count > 0)
        {
            print(stanze[0].Id + " " + stanze[0].Nome + " " + stanze[0].NumeroPartite);

            string nomeStanza = (Common.numberOfPlayers == 2) ? @"Stanza a due giocatori" : @"Stanza a quattro giocatori";
            var selectedStanza = stanze.FirstOrDefault(st => st.Nome == nomeStanza);

            int stanzaId = selectedStanza.Id;
            DordaNixUniversalServerScript.singleton.EntraInStanza(stanzaId);
            DordaNixUniversalServerScript.singleton.GetPartite(stanzaId);
        }
        else
        {
            errorText = "No rooms available!";
        }

        if (errorText != string.Empty)
        {
            print("[OnStanzeReceived] error: " + errorText);
        }
    }

    /// <summary>
    /// Joins the open game (DataInizio null) that has the most players; if there is none, or no
    /// list arrives, it asks the server to create a table by passing null.
    /// </summary>
    private void OnPartiteReceived(object result)
    {
        List<Partita> partite = result as List<Partita>;
        if (partite != null)
        {
            if (partite.Count(p => { return p.DataInizio == null; }) > 0)
            {
                DordaNixUniversalServerScript.singleton.PostCreaJoinPartita(DordaNixUniversalServerScript.singleton.StanzaCorrente,
                    partite.Where(w => w.DataInizio == null)
                    .OrderByDescending(o => o.NumeroGiocatori)
                    .First().IdTavolo);
            }
            else
            {
                DordaNixUniversalServerScript.singleton.PostCreaJoinPartita(DordaNixUniversalServerScript.singleton.StanzaCorrente, null);
            }
        }
        else
        {
            DordaNixUniversalServerScript.singleton.PostCreaJoinPartita(DordaNixUniversalServerScript.singleton.StanzaCorrente, null);
        }
    }

    /// <summary>
    /// Once joined, room-state polling feeds OnStatoPartitaReceived.
    /// </summary>
    private void OnJoinPartita(object result)
    {
        DordaNixUniversalServerScript.singleton.StartPolling(DordaNixApiType.STATO_STANZA);
    }

    /// <summary>
    /// Seats the players from a room-state update: the local player goes to seat 0, the other seats
    /// are labelled relative to it, each active remote player is placed by seat letter, and
    /// departed players are removed.
    /// </summary>
    private void OnStatoPartitaReceived(object result)
    {
        Partita partita = result as Partita;

        print("[OnStatoPartitaReceived]");
        print("Stato=" + partita.Stato +
            Environment.NewLine + "numeroGiocatori=" + partita.NumeroGiocatori +
            " - numeroGiocatoriAttivi=" + partita.NumeroGiocatoriAttivi +
            " - IdTavolo=" + partita.IdTavolo +
            " - PosizioneIniziale=" + partita.PosizioneIniziale +
            Environment.NewLine);

        var mainPlayer = partita.Giocatori.FirstOrDefault(p => p.Id == DordaNixUniversalServerScript.singleton.currentUser.Id);
        // Runs once per assignment: it is skipped while seat 0 already holds the local player's
        // id.
        if (mainPlayer != null && playerDecks[0].GiocatoreId != mainPlayer.Id)
        {
            playerDecks[0].TablePosition = mainPlayer.Posizione;
            playerDecks[0].GiocatoreId = mainPlayer.Id;

            // The letters turn with the local seat, so that seat 2 is always opposite. For
            // example, a local N puts W at seat 1, S at seat 2 and E at seat 3.
            switch (mainPlayer.Posizione)
            {
                case "N":
                    playerDecks[1].TablePosition = "W";
                    playerDecks[2].TablePosition = "S";
                    playerDecks[3].TablePosition = "E";
                    break;
                case "W":
                    playerDecks[1].TablePosition = "S";
                    playerDecks[2].TablePosition = "E";
                    playerDecks[3].TablePosition = "N";
                    break;
                case "S":
                    playerDecks[1].TablePosition = "E";
                    playerDecks[2].TablePosition = "N";
                    playerDecks[3].TablePosition = "W";
                    break;
                case "E":
                    playerDecks[1].TablePosition = "N";
                    playerDecks[2].TablePosition = "W";
                    playerDecks[3].TablePosition = "S";
                    break;
            }

            playerSittings[0].SetText(mainPlayer.NomeCompleto, playerDecks[0].TablePosition);
            playerSittings[0].SetAvatar((DordaNixUniversalServerScript.singleton.currentUser.StandardAvatar == null)
                ? Resources.Load<Sprite>("user-default")
                : DordaNixUniversalServerScript.singleton.currentUser.StandardAvatar);

            NewPlayerItem(mainPlayer);
        }

        // Two-player games always put the opponent at seat 2; four-player games find the seat by
        // its letter.
        foreach (Giocatore giocatore in partita.Giocatori.Where(g => g.Attivo))
        {
            int index = 0;
            if (giocatore.Posizione != playerDecks[0].TablePosition)
            {
                if (Common.numberOfPlayers == 2)
                {
                    index = 2;
                }
                else
                {
                    index = Array.IndexOf(playerDecks, playerDecks.FirstOrDefault(p => p.TablePosition == giocatore.Posizione));
                }

                if (playerDecks[index].GiocatoreId != giocatore.Id)
                {
                    
                    playerSittings[index].SetText(giocatore.NomeCompleto, giocatore.Posizione);
                    playerSittings[index].SetAvatar((giocatore.StandardAvatar == null) 
                        ? Resources.Load<Sprite>("user-default")
                        : giocatore.StandardAvatar);
                    playerDecks[index].TablePosition = giocatore.Posizione;
                    playerDecks[index].GiocatoreId = giocatore.Id;

                    NewPlayerItem(giocatore);
                }
            }
        }

        // Runs on every update, so that players who left disappear from the panel and from their
        // seats.
        RemoveUnusedPlayerItems(partita.Giocatori);
    }

    private void OnPartitaStarted(object result)
    {
        Partita partita = result as Partita;
        // The panel shows that the game is starting, and the table starts three seconds later.
        playersPanel.SetStatus(PlayerPanelStatus.StartingGame);

        StartCoroutine(IniziaPartita(partita, 3f));
    }

    private void OnMossaReceived(object result)
    {
        Mossa mossa = result as Mossa;

        print("[OnMossaReceived]");
        print("Sequenza=" + mossa.Sequenza + " - GiocatoreId=" + mossa.GiocatoreId +
            Environment.NewLine + "GiocatoreDiTurnoId=" + mossa.GiocatoreDiTurnoId +
            " - Azione Comando=" + mossa.Azioni[0]["Comando"].ToString() + " - Azione Valore=" + mossa.Azioni[0]["Valore"].ToString());

        // Polling stops before the move is handled; ProcessingMove starts it again on every path.
        DordaNixUniversalServerScript.singleton.StopPolling();

        ProcessingMove(mossa);
    }
    #endregion CALLBACK DORDANIX

    #region TEST

    /// <summary>
    /// Plays the AI's chosen card for whichever seat is current, including seat 0.
    /// </summary>
    public void TestButton()
    {
        CheckMove(AI.GetCardToPlay(playerDecks[currentPlayerIndex].Cards, GetBankCards(), GetTakenCards(), Common.ScopaAsso));
    }

    /// <summary>
    /// Shows the end-of-game popup with the local side's scopas forced to 5, bypassing the rest of
    /// the game flow.
    /// </summary>
    public void TestButtonGameOverWinner()
    {
        isGamePaused = true;
        if (Common.GameMode == GameModes.MULTIPLAYER)
        {
            DordaNixUniversalServerScript.singleton.StopPolling();
        }

        GameScore.playerScope = 5;

        if (GameScore.winnerId != 0)
        {
            ClearSittings();
        }

        if (Common.GameMode == GameModes.MULTIPLAYER)
        {
            var winnerIds = GetWinnersId();
            if (winnerIds != string.Empty)
            {
                StartCoroutine(DordaNixUniversalServerScript.singleton.PostFinePartita(winnerIds));
            }
        }

        SoundsManagerScript.singleton.PlaySound("popup", 0f);
        scorePopup.GetComponent<ScorePopupScript>().LoadData();
        scorePopup.GetComponent<Animator>().SetTrigger("pauseEnter");
    }

    /// <summary>
    /// Same as the winner version, but forces the opponent's scopas to 5.
    /// </summary>
    public void TestButtonGameOverLoser()
    {
        isGamePaused = true;
        if (Common.GameMode == GameModes.MULTIPLAYER)
        {
            DordaNixUniversalServerScript.singleton.StopPolling();
        }

        GameScore.opponentScope = 5;

        if (GameScore.winnerId != 0)
        {
            ClearSittings();
        }

        if (Common.GameMode == GameModes.MULTIPLAYER)
        {
            var winnerIds = GetWinnersId();
            if (winnerIds != string.Empty)
            {
                StartCoroutine(DordaNixUniversalServerScript.singleton.PostFinePartita(winnerIds));
            }
        }

        SoundsManagerScript.singleton.PlaySound("popup", 0f);
        scorePopup.GetComponent<ScorePopupScript>().LoadData();
        scorePopup.GetComponent<Animator>().SetTrigger("pauseEnter");
    }
    #endregion TEST
}
