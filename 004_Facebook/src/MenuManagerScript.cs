/*
 * Drives the main menu scene through a chain of button panels. Each panel is shown and hidden by
 * its Animator's openButtons and closeButtons triggers, leading from the main buttons through game
 * type, game mode and player count to the game scene. The settings panel writes deck and sound
 * choices into Settings. Choices reach the next scene only through static Common fields:
 * ScopaAsso, Scientifico, GameMode and numberOfPlayers. Start localizes texts, syncs the toggles
 * to Settings, caches ads, and schedules the user object and a full-screen ad by name with Invoke.
 * Most panel buttons do nothing while isStatsOpen is true.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuManagerScript : MonoBehaviour
{
    /// <summary>
    /// Static handle set in Awake; if several instances exist, the last one awakened wins.
    /// </summary>
    public static MenuManagerScript singleton;
    /// <summary>
    /// Contains main menu game objects
    /// </summary>
    public GameObject menuButtons;
    
    /// <summary>
    /// Contains game type (scopa classica or asso piglia tutto) game objects
    /// </summary>
    public GameObject gameTypeButtons;

    /// <summary>
    /// Contains game mode (single player or multi player) game objects
    /// </summary>
    public GameObject gameModeButtons;

    /// <summary>
    /// Contains the settings mode game objects
    /// </summary>
    public GameObject settingsModeButtons;

    /// <summary>
    /// Contains the two or four players choice game objects
    /// </summary>
    public GameObject numberOfPlayersButtons;

    /// <summary>
    /// Reference to francesi cards toggle
    /// </summary>
    public Toggle francesiToggle;

    /// <summary>
    /// Reference to napoletane cards
    /// </summary>
    public Toggle napoletaneToggle;

    /// <summary>
    /// Reference to sounds toggle
    /// </summary>
    public Toggle soundsToggle;

    /// <summary> 
    /// Reference to user object
    /// </summary>
    public GameObject userObject;
    /// <summary>
    /// Cached UserObjectScript, null until EnableUserObject runs, either from the 2 s Invoke in
    /// Start or on demand from ChartsButton or MultiPlayerButton.
    /// </summary>
    private UserObjectScript _userObject;
    
    /// <summary>
    /// Indicates that stats panel is opened
    /// </summary>
    [HideInInspector]
    public bool isStatsOpen;

    SmartLocalization.LanguageManager languageManager;

    /// <summary>
    /// True while the toggles are set from code, so FrancesiToggle and SoundsToggle skip the click
    /// sound; RefreshSettings clears it once the toggles match Settings.
    /// </summary>
    private bool disableSounds = true;

    void Awake()
    {
        singleton = this;
    }

    void Start()
    {
        disableSounds = true;

        // All panels are activated up front and their visibility is left to the Animator triggers,
        // starting with openButtons on the main buttons once the 1 s fade-in completes.
        menuButtons.SetActive(true);
        gameTypeButtons.SetActive(true);
        gameModeButtons.SetActive(true);
        settingsModeButtons.SetActive(true);
        numberOfPlayersButtons.SetActive(true);
        CameraFade.StartAlphaFade(Common.fadeColor, true, 1f, 0.5f, () =>
        {
            menuButtons.GetComponent<Animator>().SetTrigger("openButtons");
        });

        // Imposto la lingua
        try
        {
            // Any exception in localization is swallowed, leaving the scene texts untranslated;
            // the rest of Start still runs.
            languageManager = SmartLocalization.LanguageManager.Instance;
            SmartLocalization.SmartCultureInfo systemLanguage = languageManager.GetSupportedSystemLanguage();
            if (systemLanguage != null)
            {
                languageManager.ChangeLanguage(systemLanguage);
            }

            // TextMesh objects tagged "Text" keep their text when its key has no translation.
            GameObject[] textsMesh = GameObject.FindGameObjectsWithTag("Text");
            foreach (GameObject textMesh in textsMesh)
            {
                TextMesh text = textMesh.GetComponent<TextMesh>();
                string newText = languageManager.GetTextValue(text.text);
                if (newText != null)
                    text.text = newText;
            }

            // This runs after the panels were activated above, so their Text components are
            // included; FindObjectsOfType returns only active objects.
            Text[] texts = FindObjectsOfType<Text>();
            foreach (Text text in texts)
            {
                string newText = languageManager.GetTextValue(text.text);
                if (newText != null)
                    text.text = newText;
            }
        }
        catch
        {
        }

        // Syncs the toggles from Settings while disableSounds is still true, then turns click
        // sounds on.
        RefreshSettings();

        // Carico pubblicità
        AdBuddizBinding.SetLogLevel(AdBuddizBinding.ABLogLevel.Info);
        AdBuddizBinding.SetAndroidPublisherKey("YOUR_ADBUDDIZ_PUBLISHER_KEY");
        // Ads are cached here, 3 s before ShowFullAd is invoked.
        AdBuddizBinding.CacheAds();

        // Now that the scene has loaded, we can grab the user object
        Invoke("EnableUserObject", 2f);

        // Pubblicità
        Invoke("ShowFullAd", 3f);
    }

    void Update()
    {
        // Polled every frame; the Escape key, which is the Android back button, quits the
        // application from this menu.
        CheckBackButton();
    }

    public void OnEnable()
    {
        // OnEnable runs right after Awake and before Start, so AdsManagerScript.singleton must
        // already be set at that point or this throws.
        AdsManagerScript.singleton.ClearAds();
    }

    /// <summary>
    /// Moves from the main panel to the game-type panel. The click sound plays only after the
    /// isStatsOpen guard, so a blocked press is silent.
    /// </summary>
    public void PlayButton()
    {
        if (isStatsOpen)
            return;

        SoundsManagerScript.singleton.PlaySound("click", 0);
        menuButtons.GetComponent<Animator>().SetTrigger("closeButtons");
        gameTypeButtons.GetComponent<Animator>().SetTrigger("openButtons");
    }

    public void SettingsButton()
    {
        if (isStatsOpen)
            return;

        SoundsManagerScript.singleton.PlaySound("click", 0);
        menuButtons.GetComponent<Animator>().SetTrigger("closeButtons");
        settingsModeButtons.GetComponent<Animator>().SetTrigger("openButtons");
    }

    /// <summary>
    /// Unlike the panel buttons, this has no isStatsOpen guard.
    /// </summary>
    public void RulesButton()
    {
        SoundsManagerScript.singleton.PlaySound("click", 0);
        LoadScene("RulesScene");
    }

    public void ChartsButton()
    {
        SoundsManagerScript.singleton.PlaySound("click", 0);
        // Charts need a server login; when not logged in, the user object's login action is
        // started instead of loading the scene.
        if (UnitySingletonPersistent<DordaNixUniversalServerScript>.singleton.isLogged)
        {
            LoadScene("ChartScene");
        }
        else
        {
            // The user object may not be enabled yet if this runs within 2 s of Start.
            if (_userObject == null)
                EnableUserObject();
            _userObject.LoginLogoutButton();
        }
    }

    public void GameTypeBackButton()
    {
        if (isStatsOpen)
            return;

        SoundsManagerScript.singleton.PlaySound("click", 0);
        gameTypeButtons.GetComponent<Animator>().SetTrigger("closeButtons");
        menuButtons.GetComponent<Animator>().SetTrigger("openButtons");
    }

    public void ScopaClassicaButton()
    {
        if (isStatsOpen)
            return;

        SoundsManagerScript.singleton.PlaySound("click", 0);
        // Each of the three game-type buttons sets both ScopaAsso and Scientifico, so a flag from
        // an earlier choice never carries over.
        Common.ScopaAsso = false;
        Common.Scientifico = false;
        gameTypeButtons.GetComponent<Animator>().SetTrigger("closeButtons");
        gameModeButtons.GetComponent<Animator>().SetTrigger("openButtons");
    }

    public void ScopaAssoButton()
    {
        if (isStatsOpen)
            return;

        SoundsManagerScript.singleton.PlaySound("click", 0);
        Common.ScopaAsso = true;
        Common.Scientifico = false;
        gameTypeButtons.GetComponent<Animator>().SetTrigger("closeButtons");
        gameModeButtons.GetComponent<Animator>().SetTrigger("openButtons");
    }

    public void ScoponeScientificoButton()
    {
        if (isStatsOpen)
            return;

        SoundsManagerScript.singleton.PlaySound("click", 0);
        Common.ScopaAsso = false;
        Common.Scientifico = true;
        gameTypeButtons.GetComponent<Animator>().SetTrigger("closeButtons");
        gameModeButtons.GetComponent<Animator>().SetTrigger("openButtons");
    }

    public void GameModeBackButton()
    {
        if (isStatsOpen)
            return;

        SoundsManagerScript.singleton.PlaySound("click", 0);
        gameModeButtons.GetComponent<Animator>().SetTrigger("closeButtons");
        gameTypeButtons.GetComponent<Animator>().SetTrigger("openButtons");
    }

    public void SinglePlayerButton()
    {
        SoundsManagerScript.singleton.PlaySound("click", 0);
        // The player count and the scene load are handled by SetGameMode, which also applies the
        // isStatsOpen guard.
        SetGameMode(GameModes.SINGLEPLAYER);
    }

    public void MultiPlayerButton()
    {
        SoundsManagerScript.singleton.PlaySound("click", 0);
        // Multiplayer requires a login on the persistent server script; otherwise the login flow
        // opens and the game mode is not set.
        if (UnitySingletonPersistent<DordaNixUniversalServerScript>.singleton.isLogged)
        {
            SetGameMode(GameModes.MULTIPLAYER);
        }
        else
        {
            if (_userObject == null)
                EnableUserObject();
            _userObject.LoginLogoutButton();
        }
    }

    public void NumberOfPlayersBackButton()
    {
        if (isStatsOpen)
            return;

        SoundsManagerScript.singleton.PlaySound("click", 0);
        numberOfPlayersButtons.GetComponent<Animator>().SetTrigger("closeButtons");
        gameModeButtons.GetComponent<Animator>().SetTrigger("openButtons");
    }

    public void TwoPlayersButton()
    {
        if (isStatsOpen)
            return;

        SoundsManagerScript.singleton.PlaySound("click", 0);
        Common.numberOfPlayers = 2;
        numberOfPlayersButtons.GetComponent<Animator>().SetTrigger("closeButtons");
        // LoadGameScene is called by name 0.5 s after closeButtons is triggered; renaming the
        // method breaks this call without a compile error.
        Invoke("LoadGameScene", 0.5f);
    }

    public void FourPlayersButton()
    {
        if (isStatsOpen)
            return;

        SoundsManagerScript.singleton.PlaySound("click", 0);
        Common.numberOfPlayers = 4;
        numberOfPlayersButtons.GetComponent<Animator>().SetTrigger("closeButtons");
        Invoke("LoadGameScene", 0.5f);
    }

    public void FrancesiToggle(bool value)
    {
        if (!disableSounds)
            SoundsManagerScript.singleton.PlaySound("click", 0);

        // Keeps the two deck toggles mutually exclusive by setting the napoletane toggle to the
        // opposite. DeckType follows this toggle's isOn state, not the value argument.
        napoletaneToggle.isOn = !francesiToggle.isOn;

        if (francesiToggle.isOn)
        {
            Settings.DeckType = DeckType.FRANCESE_40;
        }
        else
        {
            Settings.DeckType = DeckType.NAPOLETANE;
        }
    }

    public void NapoletaneToggle(bool value)
    {
        // Mirror of FrancesiToggle, without the click sound.
        francesiToggle.isOn = !napoletaneToggle.isOn;

        if (napoletaneToggle.isOn)
        {
            Settings.DeckType = DeckType.NAPOLETANE;
        }
        else
        {
            Settings.DeckType = DeckType.FRANCESE_40;
        }
    }

    public void SoundsToggle(bool value)
    {
        // The sound toggle is on when sounds are off: IsSoundsOn stores the inverse of isOn, and
        // RefreshSettings applies the same inversion when loading.
        Settings.IsSoundsOn = !soundsToggle.isOn;
        
        if (!disableSounds)
            SoundsManagerScript.singleton.PlaySound("click", 0);
    }

    public void SettingsBackButton()
    {
        if (isStatsOpen)
            return;

        SoundsManagerScript.singleton.PlaySound("click", 0);
        settingsModeButtons.GetComponent<Animator>().SetTrigger("closeButtons");
        menuButtons.GetComponent<Animator>().SetTrigger("openButtons");
    }

    public void FacebookButton()
    {
        SoundsManagerScript.singleton.PlaySound("click", 0);
        Application.OpenURL("http://www.facebook.com/examplestudios");
    }

    public void DordanixButton()
    {
        SoundsManagerScript.singleton.PlaySound("click", 0);
        Application.OpenURL("http://www.studio.example");
    }

    public void TwitterButton()
    {
        SoundsManagerScript.singleton.PlaySound("click", 0);
        Application.OpenURL("https://twitter.com/example_studio");
    }

    public void DordaNixGamesButton()
    {
        SoundsManagerScript.singleton.PlaySound("click", 0);
        LoadScene("DordaNixGamesScene");
    }

    public void EnableUserObject()
    {
        // Activates the user object and caches its script; calling it again only re-activates the
        // object and re-reads the component.
        userObject.SetActive(true);
        _userObject = userObject.GetComponent<UserObjectScript>();
    }

    private void LoadGameScene()
    {
        LoadScene("GameScene");
    }

    private void RefreshSettings()
    {
        // Settings are initialized on the first menu load that finds them uninitialized.
        if (!Settings.IsInitialized)
            Settings.InitializeSettings();

        if (Settings.DeckType == DeckType.FRANCESE_40)
        {
            francesiToggle.isOn = true;
            napoletaneToggle.isOn = false;
        }
        else
        {
            francesiToggle.isOn = false;
            napoletaneToggle.isOn = true;
        }

        // Inverted, matching SoundsToggle.
        soundsToggle.isOn = !Settings.IsSoundsOn;

        // From here on, the toggle handlers play the click sound.
        disableSounds = false;
    }

    private void SetGameMode(GameModes mode)
    {
        if (isStatsOpen)
            return;

        Common.GameMode = mode;
        gameModeButtons.GetComponent<Animator>().SetTrigger("closeButtons");

        // Scopone scientifico always uses four players, so the player-count panel is skipped and
        // the game scene loads after 0.5 s. The other types open the count panel, whose buttons
        // set numberOfPlayers to 2 or 4.
        if (Common.Scientifico)
        {
            Common.numberOfPlayers = 4;
            Invoke("LoadGameScene", 0.5f);
        }
        else
        {
            numberOfPlayersButtons.GetComponent<Animator>().SetTrigger("openButtons");
        }
    }

    private void LoadScene(string sceneName)
    {
        // Ads are cleared before the 1 s fade-out, and the scene is loaded only in the fade's
        // completion callback.
        AdsManagerScript.singleton.ClearAds();
        CameraFade.StartAlphaFade(Common.fadeColor, false, 1f, 0f, () =>
        {
            Application.LoadLevel(sceneName);
        });
    }

    private void CheckBackButton()
    {
        // check for escape key (back button) is pressed and the function quit
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
    }

    void ShowFullAd()
    {
        // Invoked by name 3 s after Start; shows the ad AdBuddiz has cached.
        AdBuddizBinding.ShowAd();
    }
}
