/*
 * Drives the game's scenes through scripted steps and checks what they leave behind: the current
 * scene, shared fields in Common and Settings, widget state, and lines collected in Fresh.Printed.
 * Every test begins with Fresh.Start. Fresh.Host then loads a scene and runs a step list of waits,
 * presses, toggles, keys, typing or taps, and later Fresh.Run calls continue from whatever state
 * those steps left. Fresh.Saw checks that a printed line is present and Fresh.Count checks how
 * often it appears. Clearing Printed limits a check to lines printed after that point.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class ScreenTests
{
    /// <summary>
    /// Returns one active object of type T, or null if there is none; with several instances it is
    /// not specified which one comes back.
    /// </summary>
    static T Screen<T>() where T : Object { return Object.FindObjectOfType<T>(); }

    /// <summary>
    /// First throws when no Text has that name, so a missing label fails at the lookup rather than
    /// at the assertion.
    /// </summary>
    static Text Label(string name) { return Object.FindObjectsOfType<Text>().First(t => t.name == name); }

    [Fact]
    public void SplashFadesInThenLoadsTheMenu()
    {
        Fresh.Start();
        Fresh.Host("SplashScene", "wait 4");
        Assert.Equal("SplashScene", StandIn.CurrentScene);
        // The splash is still current after 4 seconds; 1.5 more (5.5 in total) must be enough to
        // reach the menu.
        Fresh.Run("wait 1.5");
        Assert.Equal("MenuScene", StandIn.CurrentScene);
    }

    [Fact]
    public void MenuLeadsThroughVariantModeAndPlayersToTheGame()
    {
        Fresh.Start();
        // Variant, mode and player count are picked in that order, and after the final 2-second
        // wait each choice must show in Common.
        Fresh.Host("MenuScene", "wait 3", "press PlayButton", "press ScopaAssoButton", "press SinglePlayerButton", "press FourPlayersButton", "wait 2");

        Assert.Equal("GameScene", StandIn.CurrentScene);
        Assert.True(Common.ScopaAsso);
        Assert.False(Common.Scientifico);
        Assert.Equal(4, Common.numberOfPlayers);
        Assert.Equal(GameModes.SINGLEPLAYER, Common.GameMode);
    }

    [Fact]
    public void MenuBranches()
    {
        Fresh.Start();
        Fresh.Host("MenuScene", "wait 3", "press PlayButton", "press ScoponeScientificoButton", "press SinglePlayerButton");
        // With the scientifico variant no player-count press is made; the mode buttons close
        // without the count buttons opening, yet the game starts with 4 players.
        Assert.True(Fresh.Saw("[animator] gameModeButtons: trigger closeButtons"));
        Assert.False(Fresh.Saw("[animator] numberOfPlayersButtons: trigger openButtons"));
        Fresh.Run("wait 2");
        Assert.Equal("GameScene", StandIn.CurrentScene);
        Assert.Equal(4, Common.numberOfPlayers);

        Fresh.Start();
        Fresh.Host("MenuScene", "wait 3", "press PlayButton", "press GameTypeBackButton");
        // Expected twice: once when the menu first appears and once more after GameTypeBackButton
        // returns to it.
        Assert.Equal(2, Fresh.Count("[animator] menuButtons: trigger openButtons"));

        Fresh.Run("press PlayButton", "press ScopaClassicaButton", "press MultiPlayerButton");
        // Choosing multiplayer opens the login panel instead of setting the game mode.
        Assert.True(Fresh.Saw("[animator] loginPanel: trigger enter"));
        Assert.NotEqual(GameModes.MULTIPLAYER, Common.GameMode);

        Fresh.Run("press OpenCloseStatsButton");
        // Clearing here means only the next two presses are checked: with the stats panel open,
        // they must trigger no animator at all.
        Fresh.Printed.Clear();
        Fresh.Run("press GameModeBackButton", "press PlayButton");
        Assert.DoesNotContain(Fresh.Printed, l => l.StartsWith("[animator]"));

        Fresh.Run("key Escape");
        Assert.True(StandIn.QuitRequested);
    }

    [Fact]
    public void SettingsTogglesAreSavedAndReadBackOnTheNextStart()
    {
        Fresh.Start();
        Fresh.Host("MenuScene", "wait 3", "press SettingsButton", "toggle francesiToggle on", "toggle soundsToggle on");
        Assert.Equal(DeckType.FRANCESE_40, Settings.DeckType);
        // Sounds were just switched on, yet leaving settings must not print a click.
        Fresh.Printed.Clear();
        Fresh.Run("press SettingsBackButton");
        Assert.DoesNotContain("[sound] click", Fresh.Printed);

        Fresh.Restart();
        Fresh.Host("MenuScene", "wait 1");
        // After Restart the saved toggle states are read back, while Settings.IsSoundsOn is
        // checked on its own and stays false.
        Assert.True(Screen<MenuManagerScript>().francesiToggle.isOn);
        Assert.False(Screen<MenuManagerScript>().napoletaneToggle.isOn);
        Assert.True(Screen<MenuManagerScript>().soundsToggle.isOn);
        Assert.False(Settings.IsSoundsOn);
    }

    [Fact]
    public void LinksOpenAndAdsFollowTheScreens()
    {
        Fresh.Start();
        Fresh.Host("MenuScene", "wait 3.2", "press FacebookButton", "press DordanixButton", "press TwitterButton");
        // Waiting 3.2 seconds on the menu is followed by a full-screen ad, and each link button
        // prints its own url line.
        Assert.True(Fresh.Saw("[ads] show full-screen ad"));
        Assert.True(Fresh.Saw("[url] http://www.facebook.com/examplestudios"));
        Assert.True(Fresh.Saw("[url] http://www.studio.example"));
        Assert.True(Fresh.Saw("[url] https://twitter.com/example_studio"));

        Fresh.Run("scene GameScene", "wait 2");
        // Only the latest banner line counts: the game scene ends with the banner on, and leaving
        // through pause to the menu turns it off.
        Assert.Equal("[ads] banner on", Fresh.Printed.Last(l => l.StartsWith("[ads] banner")));
        Fresh.Run("press PauseButton", "press leftButton", "wait 2");
        Assert.Equal("MenuScene", StandIn.CurrentScene);
        Assert.Equal("[ads] banner off", Fresh.Printed.Last(l => l.StartsWith("[ads] banner")));
    }

    [Fact]
    public void RulesShowEachVariantAndGoBack()
    {
        Fresh.Start();
        // Texts are fetched before the scene loads, in the order classica, asso, scientifico, so
        // rules[2] is the scientifico text.
        var rules = LanguageRules();
        Fresh.Host("RulesScene");
        var screen = Screen<RulesManagerScript>();
        Assert.Equal(rules[0], screen.rulesText.text);
        // Only the shown variant's button is disabled; pressing another variant moves the disabled
        // state to that button.
        Assert.False(screen.scopaClassicaButton.interactable);

        Fresh.Run("press ScoponeScientificoButton");
        Assert.Equal(rules[2], screen.rulesText.text);
        Assert.False(screen.scoponeScientificoButton.interactable);
        Assert.True(screen.scopaClassicaButton.interactable);

        Fresh.Run("press HomeButton", "wait 1.5");
        Assert.Equal("MenuScene", StandIn.CurrentScene);
        // Both HomeButton and Escape return to the menu within 1.5 seconds.
        Fresh.Run("scene RulesScene", "key Escape", "wait 1.5");
        Assert.Equal("MenuScene", StandIn.CurrentScene);
    }

    static string[] LanguageRules()
    {
        var language = SmartLocalization.LanguageManager.Instance;
        // Each key goes through GetTextValue, and the array keeps the key order the indices above
        // rely on.
        return new[] { "Text.ScopaClassicaRules", "Text.ScopaAssoRules", "Text.ScoponeScientificoRules" }.Select(language.GetTextValue).ToArray();
    }

    [Fact]
    public void StatsPanelShowsPlayedAndWonForEachMode()
    {
        Fresh.Start();
        // Keys follow mode, player count and statistic; only three are set, so others read 0, as
        // "Won: 0" for multiplayer four players shows.
        PlayerPrefs.SetInt("Singleplayer2_GamesPlayed", 5);
        PlayerPrefs.SetInt("Singleplayer4_GamesWon", 2);
        PlayerPrefs.SetInt("Multiplayer2_GamesPlayed", 3);
        Fresh.Host("MenuScene", "wait 2.5", "press OpenCloseStatsButton");
        Assert.Equal("Single player", Label("statsTitle").text);
        Assert.Equal("Played: 5", Label("twoPlayersGamesPlayedText").text);
        Assert.Equal("Won: 2", Label("fourPlayersGamesWonText").text);

        Fresh.Run("toggle multiplayerToggle on");
        Assert.Equal("Multiplayer", Label("statsTitle").text);
        Assert.Equal("Played: 3", Label("twoPlayersGamesPlayedText").text);
        Assert.Equal("Won: 0", Label("fourPlayersGamesWonText").text);
        // The two mode toggles exclude each other: turning multiplayer on turns single player off.
        Assert.False(Screen<UserObjectScript>().singleplayerToggle.isOn);

        Fresh.Run("toggle singleplayerToggle on");
        Assert.Equal("Played: 5", Label("twoPlayersGamesPlayedText").text);
    }

    [Fact]
    public void PopupShowsOneTwoOrThreeButtons()
    {
        Fresh.Start();
        Fresh.Host("TestScene", "press TestManagerScript.TestButton");
        var popup = PopupScript.Instance();
        Assert.True(popup.modalPanelObject.activeSelf);
        Assert.Equal("titolo", popup.titleText.text);
        // The test button's popup uses only the central button, so the left one stays hidden.
        Assert.False(popup.leftButton.gameObject.activeSelf);
        Assert.Equal("PROVA", popup.centralButton.GetComponentInChildren<Text>().text);
        Fresh.Run("press centralButton");
        Assert.True(Fresh.Saw("[log] central button"));
        Assert.False(popup.modalPanelObject.activeSelf);

        int pressed = 0;
        // Each callback adds a different power of ten, so the total shows which ones ran: 100
        // means only the right one, and 101 later means the left one added 1.
        popup.ShowPopup("m", "t", "a", "b", "c", () => pressed += 1, () => pressed += 10, () => pressed += 100);
        Assert.True(popup.leftButton.gameObject.activeSelf && popup.centralButton.gameObject.activeSelf && popup.rightButton.gameObject.activeSelf);
        var canvas = popup.modalPanelObject.transform.parent;
        // The shown popup is moved to the last child of its parent, which Unity UI draws above its
        // siblings.
        Assert.Same(popup.modalPanelObject.transform, canvas.GetChild(canvas.childCount - 1));
        Fresh.Run("press rightButton");
        Assert.Equal(100, pressed);

        // A null central label hides the central button.
        popup.ShowPopup("m", "t", "a", null, "c", () => pressed += 1, null, () => pressed += 100);
        Assert.False(popup.centralButton.gameObject.activeSelf);
        Fresh.Run("press leftButton");
        Assert.Equal(101, pressed);
    }

    [Fact]
    public void TabAndShiftTabMoveBetweenTheFormsFields()
    {
        Fresh.Start();
        Fresh.Host("MenuScene", "wait 2.5", "press RegisterButton");
        Assert.DoesNotContain(Object.FindObjectsOfType<Transform>(), t => t.name == "waitPanel");
        Fresh.Run("type emailField a@b.it", "key Tab");
        // Tab moves the selection forward from the email field to the next field.
        Assert.Equal("passwordField", EventSystem.current.currentSelectedGameObject.name);
        Fresh.Run("key Tab");
        Assert.Equal("confirmPasswordField", EventSystem.current.currentSelectedGameObject.name);
        Fresh.Run("key LeftShift+Tab");
        Assert.Equal("passwordField", EventSystem.current.currentSelectedGameObject.name);
        // Shift+Tab steps back one field, and that field also gets input focus, not just
        // selection.
        Assert.True(Screen<RegisterManagerScript>().passwordField.isFocused);
    }

    [Fact]
    public void ProgressRingCountsMinutesAndSeconds()
    {
        Fresh.Start();
        Fresh.Host("GameScene");
        var ring = Screen<ProgressRingScript>();
        ring.StartTimeCounter();
        Fresh.Run("wait 75");
        // 75 seconds is shown as minutes and two-digit seconds, "1:15"; calling StartTimeCounter
        // again resets the text to "0:00".
        Assert.Equal("1:15", ring.GetComponentInChildren<Text>().text);
        ring.StartTimeCounter();
        Assert.Equal("0:00", ring.GetComponentInChildren<Text>().text);
    }

    [Fact]
    public void TestSceneButtonsAndSpriteButtons()
    {
        Fresh.Start();
        Fresh.Host("TestScene", "press OrientationButton");
        // Each OrientationButton press switches between landscape and portrait.
        Assert.Equal(ScreenOrientation.Landscape, UnityEngine.Screen.orientation);
        Fresh.Run("press OrientationButton");
        Assert.Equal(ScreenOrientation.Portrait, UnityEngine.Screen.orientation);

        var push = Object.FindObjectsOfType<ButtonScript>().First(b => b.name == "pushButton");
        Fresh.Run("tap -3 -5");
        Assert.True(Fresh.Saw("[button] pushButton clicked"));
        Assert.False(push.IsPressed);
        Fresh.Run("tap 3 -5");
        // The tap at (3, -5) hits the check button, whose pressed state flips on every click, so
        // two taps give True then False.
        Assert.True(Fresh.Saw("[button] checkButton clicked, pressed True"));
        Fresh.Run("tap 3 -5");
        Assert.True(Fresh.Saw("[button] checkButton clicked, pressed False"));
        // One click sound per clicked tap: the push tap and both check taps.
        Assert.Equal(3, Fresh.Count("[sound] click"));

        // pressed, then released off the button: no click, and the press ends
        Input.Mouse(new Vector3(-3, -5, 0), true);
        // A frame runs after each mouse change so that the press and the release are handled as
        // separate frames.
        StandIn.RunFrame();
        Assert.True(push.IsPressed);
        Input.Mouse(new Vector3(0, 5, 0), false);
        StandIn.RunFrame();
        Assert.False(push.IsPressed);
        // The count still reflects only the earlier tap.
        Assert.Equal(1, Fresh.Count("[button] pushButton clicked"));
    }
}
