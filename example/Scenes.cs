// The host's scenes: for each scene name it builds the objects and references that the screen's
// scripts read, wired as the scene would wire them (Unity's scene files are not written).
using System;
using System.Linq;
using System.Reflection;
using FBC.Core;
using SmartLocalization.Editor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// Each of these names has its own case in Build.
    /// </summary>
    public static readonly string[] Names = { "SplashScene", "MenuScene", "RulesScene", "ChartScene", "DordaNixGamesScene", "GameScene", "FBCrossExample", "TestScene" };

    /// <summary>The app id and secret the FBCrossExample screen is set up with.</summary>
    public const string FacebookAppId = "scopa-example", FacebookAppSecret = "example-secret";

    /// <summary>
    /// Every scene, known or not, first gets the main camera and the EventSystem; an unknown name
    /// leaves only those two and prints a note.
    /// </summary>
    public static void Build(string scene)
    {
        Camera();
        switch (scene)
        {
            case "SplashScene": Make<SplashManagerScript>("splash"); break;
            case "MenuScene": Menu(); break;
            case "RulesScene":
                var rules = Make<RulesManagerScript>("rules");
                Buttons(rules, "HomeButton", "ScopaClassicaButton", "ScopaAssoButton", "ScoponeScientificoButton");
                Fill(rules);
                break;
            case "ChartScene": Chart(); break;
            case "DordaNixGamesScene": Games(); break;
            case "GameScene": Game(); break;
            case "FBCrossExample":
                var example = Obj("example").AddComponent<FBCrossExample>();
                example.facebookAppId = FacebookAppId;
                example.appSecret = FacebookAppSecret;
                Fill(example);
                break;
            case "TestScene": Test(); break;
            default: StandIn.Print("[host] no scene " + scene); break;
        }
    }

    // ---- building blocks ----

    public static GameObject Obj(string name, GameObject parent = null, float x = 0, float y = 0)
    {
        // The position is set after parenting, so x and y are relative to the parent; with no
        // parent they are world coordinates.
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform);
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    static T Make<T>(string name, GameObject parent = null) where T : Component { return Obj(name, parent).AddComponent<T>(); }

    static void Camera()
    {
        var camera = Obj("Main Camera");
        // The MainCamera tag is what Camera.main looks for.
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        Obj("EventSystem").AddComponent<EventSystem>();
    }

    /// <summary>
    /// The generic step: every still empty GameObject or component field of the script gets the
    /// child of the same name, or else a new child named after the field with the component it
    /// needs (whose own fields are filled the same way).
    /// </summary>
    static T Fill<T>(T script) where T : Component
    {
        // Walks from the script's own type up to MonoBehaviour, so inherited fields are filled
        // too; DeclaredOnly keeps each field from being visited twice on the way up.
        for (var type = script.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Fields already set are kept, which is why callers wire fields by hand before
                // calling Fill.
                if (f.GetValue(script) != null || f.IsDefined(typeof(HideInInspector))) continue;
                // Only fields Unity would serialize are filled: public ones or those marked
                // SerializeField.
                if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                // Only direct children are searched and case is ignored, so the field waitPanel
                // would take a child named "WaitPanel".
                var child = Enumerable.Range(0, script.transform.childCount).Select(script.transform.GetChild)
                    .FirstOrDefault(c => string.Equals(c.gameObject.name, f.Name, StringComparison.OrdinalIgnoreCase));
                // A GameObject field takes the matching child, or else a new empty child named
                // after the field.
                if (f.FieldType == typeof(GameObject)) f.SetValue(script, child != null ? child.gameObject : Obj(f.Name, script.gameObject));
                else if (child != null && child.GetComponent(f.FieldType) != null) f.SetValue(script, child.GetComponent(f.FieldType));
                else if (f.FieldType == typeof(Button)) f.SetValue(script, Button(script.gameObject, f.Name, null));
                else if (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract)
                {
                    var c = Obj(f.Name, script.gameObject).AddComponent(f.FieldType);
                    // New MonoBehaviours are filled in turn, so a whole tree of fields is built
                    // from one call.
                    if (c is MonoBehaviour) Fill(c);
                    f.SetValue(script, c);
                }
            }
        return script;
    }

    /// <summary>A UI button, with its Image and its child "Text", calling onClick.</summary>
    public static Button Button(GameObject parent, string name, UnityAction onClick, float x = 0, float y = 0)
    {
        // The button's child "Text" shows the button's own name until a caller changes it.
        var go = Obj(name, parent, x, y);
        go.AddComponent<Image>();
        var button = go.AddComponent<Button>();
        Obj("Text", go).AddComponent<Text>().text = name;
        if (onClick != null) button.onClick.AddListener(onClick);
        return button;
    }

    /// <summary>One button for each named public method of the script, as the scene wires them.</summary>
    static void Buttons(MonoBehaviour script, params string[] methods) { Buttons(script, script.gameObject, 0, methods); }

    /// <summary>
    /// Buttons go down a column at x, one unit apart from y 0: four names give y 0, -1, -2 and -3;
    /// CreateDelegate throws while building the scene when the script has no public void method of
    /// that name taking no arguments.
    /// </summary>
    static void Buttons(MonoBehaviour script, GameObject parent, float x, params string[] methods)
    {
        float y = 0;
        foreach (var m in methods)
            Button(parent, m, (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), script, m), x, y--);
    }

    static Toggle Toggle(GameObject parent, string name, Action<bool> onValueChanged)
    {
        var toggle = Obj(name, parent).AddComponent<Toggle>();
        // Wraps the plain Action<bool> into the UnityAction<bool> that onValueChanged expects.
        toggle.onValueChanged.AddListener(new UnityAction<bool>(onValueChanged));
        return toggle;
    }

    /// <summary>A panel with its animator and Tab navigation, and its input fields one under the other.</summary>
    static T Panel<T>(string name, float x, params string[] fields) where T : MonoBehaviour
    {
        // The panel sits at the root, shifted by x, with its fields going down from y 10; each
        // name must be a public instance field of T, since GetField is called without binding
        // flags.
        var panel = Obj(name, null, x);
        panel.AddComponent<Animator>();
        panel.AddComponent<InputNavigator>();
        var script = panel.AddComponent<T>();
        float y = 10;
        foreach (var f in fields) typeof(T).GetField(f).SetValue(script, Obj(f, panel, 0, y--).AddComponent<InputField>());
        return script;
    }

    static Sprite Blank(string name)
    {
        // Named so Show can print the sprite's name and its 4x4 size; the pivot is the sprite's
        // centre.
        var texture = new Texture2D(4, 4) { name = name };
        return Sprite.Create(texture, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
    }

    static Sprite[] Blanks(string prefix, int count)
    {
        // Numbered from 1: Blanks("hearts", 13) gives hearts1 to hearts13.
        return Enumerable.Range(1, count).Select(i => Blank(prefix + i)).ToArray();
    }

    static GameObject Prefab(GameObject go, string tag = "Untagged")
    {
        // The tag is set before the object is handed to StandIn.Prefab; the ListItem tag is what
        // Show uses to find lists.
        go.tag = tag;
        return StandIn.Prefab(go);
    }

    // ---- MenuScene ----

    static void Menu()
    {
        var menu = Make<MenuManagerScript>("menu");
        // Each button group is a child of the menu with its own Animator.
        GameObject Group(string name) { var g = Obj(name, menu.gameObject); g.AddComponent<Animator>(); return g; }
        menu.menuButtons = Group("menuButtons");
        menu.gameTypeButtons = Group("gameTypeButtons");
        menu.gameModeButtons = Group("gameModeButtons");
        menu.numberOfPlayersButtons = Group("numberOfPlayersButtons");
        menu.settingsModeButtons = Group("settingsModeButtons");
        Buttons(menu, menu.menuButtons, 0, "PlayButton", "SettingsButton", "RulesButton", "ChartsButton", "DordaNixGamesButton", "FacebookButton", "DordanixButton", "TwitterButton");
        Buttons(menu, menu.gameTypeButtons, 10, "ScopaClassicaButton", "ScopaAssoButton", "ScoponeScientificoButton", "GameTypeBackButton");
        Buttons(menu, menu.gameModeButtons, 20, "SinglePlayerButton", "MultiPlayerButton", "GameModeBackButton");
        var label = Obj("gameModeLabel", menu.gameModeButtons).AddComponent<LocalizedText>();
        label.localizedKey = "Text.SinglePlayer";
        Buttons(menu, menu.numberOfPlayersButtons, 30, "TwoPlayersButton", "FourPlayersButton", "NumberOfPlayersBackButton");
        Buttons(menu, menu.settingsModeButtons, 40, "SettingsBackButton");
        // The toggles call the menu's own handlers with the new value.
        menu.francesiToggle = Toggle(menu.settingsModeButtons, "francesiToggle", menu.FrancesiToggle);
        menu.napoletaneToggle = Toggle(menu.settingsModeButtons, "napoletaneToggle", menu.NapoletaneToggle);
        menu.soundsToggle = Toggle(menu.settingsModeButtons, "soundsToggle", menu.SoundsToggle);

        var user = Obj("userObject", menu.gameObject, 50);
        user.AddComponent<Animator>();
        var userScript = user.AddComponent<UserObjectScript>();
        menu.userObject = user;
        // Built by hand, not by Buttons, so its label can be changed from the button name to
        // "Login".
        userScript.loginLogoutButton = Button(user, "LoginLogoutButton", userScript.LoginLogoutButton);
        userScript.loginLogoutButton.GetComponentInChildren<Text>().text = "Login";
        Buttons(userScript, user, 0, "RegisterButton", "OpenCloseStatsButton", "SetAvatar");
        userScript.singleplayerToggle = Toggle(user, "singleplayerToggle", userScript.SingleplayerToggle);
        userScript.multiplayerToggle = Toggle(user, "multiplayerToggle", userScript.MultiplayerToggle);
        userScript.defaultUserImage = Resources.Load<Sprite>("user-default");
        // Runs after the hand wiring so those fields are kept; the two FindChild calls below rely
        // on Fill having made children named playerNameText and avatarImage.
        Fill(userScript);
        user.transform.FindChild("playerNameText").GetComponent<Text>().text = "Anonymous";
        user.transform.FindChild("avatarImage").GetComponent<Image>().sprite = userScript.defaultUserImage;

        // the login and register panels, off to the side so that Tab moves among their own fields
        var loginScript = Panel<LoginManagerScript>("loginPanel", 100, "loginUsernameField", "loginPasswordField");
        Buttons(loginScript, loginScript.gameObject, 0, "DordaNixLoginButton", "FacebookLoginButton", "OpenRegisterPanelButton", "CancelButton");
        // The wait panel is built before Fill, so Fill keeps it.
        loginScript.waitPanel = WaitPanel(loginScript.gameObject, loginScript.WaitPanelCancelButton);
        var registerScript = Panel<RegisterManagerScript>("registerPanel", 200, "emailField", "passwordField", "confirmPasswordField", "firstnameField", "lastnameField");
        Buttons(registerScript, registerScript.gameObject, 0, "RegisterButton", "SetAvatar", "CancelButton");
        registerScript.waitPanel = WaitPanel(registerScript.gameObject, registerScript.WaitPanelCancelButton);
        Fill(registerScript);
        GameObject login = loginScript.gameObject, register = registerScript.gameObject;

        // The cross references are set only once both panels exist.
        loginScript.registerPanel = register;
        userScript.loginPanel = login;
        userScript.registerPanel = register;
        // The login panel, the register panel and the user object all start hidden.
        login.SetActive(false);
        register.SetActive(false);
        user.SetActive(false);
    }

    static GameObject WaitPanel(GameObject panel, UnityAction cancel)
    {
        // The wait panel sits above its panel, at y 20, with a text showing the key
        // Text.Connecting and a cancel button wired to the panel's handler.
        var wait = Obj("waitPanel", panel, 0, 20);
        wait.AddComponent<DeactivateMe>();
        Obj("waitText", wait).AddComponent<Text>().text = "Text.Connecting";
        Button(wait, "WaitPanelCancelButton", cancel);
        return wait;
    }

    // ---- ChartScene, DordaNixGamesScene ----

    static void Chart()
    {
        var chart = Make<ChartManagerScript>("charts");
        // Both the chart item and the separator are tagged ListItem, so Show lists whatever is
        // built from them.
        chart.chartItem = Prefab(Fill(Obj("chartItem").AddComponent<ChartItemScript>()).gameObject, "ListItem");
        chart.listSeparator = Prefab(Obj("listSeparator"), "ListItem");
        Buttons(chart, "HomeButton", "ScopaClassicaButton", "ScopaAssoButton", "ScoponeScientificoButton");
        Fill(chart);
    }

    static void Games()
    {
        var games = Make<DordaNixGamesManagerScript>("games");
        games.currentGameName = "Scopa";
        var item = Obj("gameItem");
        // The Button sits on the item's own object, next to its script.
        item.AddComponent<Button>();
        games.gameItem = Prefab(Fill(item.AddComponent<DordaNixGameItemScript>()).gameObject, "ListItem");
        Fill(games);
        Buttons(games, "HomeButton");
    }

    // ---- GameScene ----

    static void Game()
    {
        var sprites = Make<SpriteManagerScript>("sprites");
        // Two jolly sprites, 13 for each French suit, 10 for each Italian suit and 6 for each
        // back.
        sprites.JollySprites = Blanks("jolly", 2);
        sprites.HeartsSprites = Blanks("hearts", 13);
        sprites.DiamondsSprites = Blanks("diamonds", 13);
        sprites.ClubsSprites = Blanks("clubs", 13);
        sprites.SpadesSprites = Blanks("spades", 13);
        sprites.CoppeSprites = Blanks("coppe", 10);
        sprites.DenariSprites = Blanks("denari", 10);
        sprites.BastoniSprites = Blanks("bastoni", 10);
        sprites.SpadeSprites = Blanks("spade", 10);
        sprites.RedBacksideSprites = Blanks("red back ", 6);
        sprites.BlueBacksideSprites = Blanks("blue back ", 6);
        sprites.BacksideSprites = Blanks("back ", 6);
        // Four avatar sprites, each a blank named after an entry of this list.
        sprites.avatars = new[] { "Marco", "Giulia", "Luca", "Sofia" }.Select(Blank).ToArray();

        var manager = Obj("game");
        var input = manager.AddComponent<CardsInputManagerScript>();
        // -1 sets every bit of the mask, so every layer counts.
        input.cardMask = -1;
        var game = manager.AddComponent<GameManagerScript>();
        // Napoletane and francesi cards are built from the same prefab.
        game.cardNapoletanaPrefab = CardPrefab("card");
        game.cardFrancesePrefab = CardPrefab("card");

        // The Deck helper shares this counter, so UniqueId follows call order: the hands get 1 to
        // 4, the table decks 5 to 24, the main deck 25, and so on up to the opponent's scope deck
        // at 30.
        int id = 1;
        DeckScript Deck(string name, string position, float x, float y, bool playable = false, float gap = 0.5f)
        {
            var deck = Obj(name, null, x, y).AddComponent<DeckScript>();
            // The counter objects are made before Fill so Fill keeps them, and they start hidden.
            deck.cardCounter = Obj("cardCounter", deck.gameObject);
            deck.cardCounterText = Obj("cardCounterText", deck.cardCounter).AddComponent<TextMesh>();
            deck.cardCounter.SetActive(false);
            Fill(deck);
            deck.UniqueId = id++;
            deck.TablePosition = position;
            deck.IsPlayable = playable;
            deck.cardsGap = gap;
            deck.playableSprites = Blanks("playable", 2);
            return deck;
        }
        // Only the south hand is playable, with wider gaps (1.6) between its cards.
        game.playerDecks = new[] { Deck("hand S", "S", 0, -8, true, 1.6f), Deck("hand E", "E", 9, 0), Deck("hand N", "N", 0, 9), Deck("hand W", "W", -9, 0) };
        // Table decks form a grid of five columns and four rows: i = 7 gives x = -4 + 2*2 = 0 and
        // y = 2 - 2*1 = 0.
        game.bankDecks = Enumerable.Range(0, 20).Select(i => Deck("table " + (i + 1), "BANK", -4 + 2 * (i % 5), 2 - 2 * (i / 5), true)).ToArray();
        game.mainDeck = Deck("main deck", "MAIN", -7, -5);
        game.takenBankDeck = Deck("taking", "TAKEN", 6, -3);
        game.playerTakenObject = Obj("playerTaken", null, 7, -7);
        game.playerTakenDeck = Deck("player taken", "TAKEN", 7, -7);
        game.playerScopaDeck = Deck("player scope", "SCOPA", 5, -7);
        game.opponentTakenObject = Obj("opponentTaken", null, 7, 7);
        // Made at the origin, then moved under opponentTakenObject at its zero position, so it
        // moves with that object.
        game.opponentTakenDeck = Deck("opponent taken", "TAKEN", 0, 0);
        game.opponentTakenDeck.transform.SetParent(game.opponentTakenObject.transform);
        game.opponentTakenDeck.transform.localPosition = Vector3.zero;
        game.opponentScopaDeck = Deck("opponent scope", "SCOPA", 5, 7);
        game.opponentTaken2Players = Obj("opponentTaken2Players", null, 7, 7).transform;
        game.opponentTaken4Players = Obj("opponentTaken4Players", null, 9, 5).transform;
        game.playerSittingObject = Obj("sittings");
        game.playerSittings = new[] { "S", "E", "N", "W" }.Select(p => Fill(Obj("sitting " + p, game.playerSittingObject).AddComponent<PlayerSittingScript>())).ToArray();

        var popup = Obj("scorePopup");
        popup.AddComponent<Animator>();
        var score = Fill(popup.AddComponent<ScorePopupScript>());
        score.firework = Prefab(Obj("firework"));
        // These two buttons sit on the popup but call the game manager's methods.
        Buttons(game, popup, 0, "ContinueGameButton", "ExitButton");
        game.scorePopup = popup;

        var panel = Obj("multiplayerPanel");
        game.multiplayerPanelAnimator = panel.AddComponent<Animator>();
        var players = panel.AddComponent<PlayersPanelScript>();
        // The cancel button calls the players panel's ExitButton.
        Button(panel, "cancelButton", players.ExitButton);
        Fill(players);
        game.playersPanel = players;
        game.playerItemPrefab = Prefab(Fill(Obj("playerItem").AddComponent<PlayerItemScript>()).gameObject);

        // Fill runs after all the hand wiring above, so only fields that are still empty get new
        // children.
        Fill(game);
        Buttons(game, manager, 0, "PauseButton");
        // The popup comes last, on its own canvas.
        Popup();
    }

    /// <summary>A card: its sprite, selection and shadow, turn animations that flip its face, a collider.</summary>
    static GameObject CardPrefab(string name)
    {
        var card = Obj(name);
        card.AddComponent<SpriteRenderer>();
        var script = card.AddComponent<CardScript>();
        script.selection = Obj("selection", card).AddComponent<SpriteRenderer>();
        script.selection.enabled = false;
        script.shadow = Obj("shadow", card).AddComponent<SpriteRenderer>();
        var animator = card.AddComponent<Animator>();
        animator.quiet = true;
        // Both turn states carry a ChangeOrientation event, at 0.15.
        animator.AddStateEvent("Base Layer.HorizontalTurn", 0.15f, "ChangeOrientation");
        animator.AddStateEvent("Base Layer.VerticalTurn", 0.15f, "ChangeOrientation");
        // The collider is centred on the card, so the tap at the card's position that Host.Card
        // makes lands on it.
        card.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1.4f);
        card.AddComponent<Rigidbody2D>();
        return Prefab(card);
    }

    /// <summary>The popup: its modal panel lies on the canvas before the other panels, until shown.</summary>
    static void Popup()
    {
        var canvas = Obj("canvas");
        var popup = Fill(Make<PopupScript>("popup"));
        // The modal panel joins the canvas before "panels" is created, so it comes first among the
        // canvas's children; swapping these two lines would put it after the panels.
        popup.modalPanelObject.transform.SetParent(canvas.transform);
        Obj("panels", canvas);
        popup.modalPanelObject.AddComponent<BringToFront>();
        // The buttons and texts are moved under the modal panel, so hiding the panel hides them as
        // well.
        foreach (var b in new Component[] { popup.leftButton, popup.centralButton, popup.rightButton, popup.titleText, popup.messageText })
            b.transform.SetParent(popup.modalPanelObject.transform);
        popup.modalPanelObject.SetActive(false);
    }

    // ---- TestScene ----

    static void Test()
    {
        var test = Make<TestManagerScript>("test");
        Buttons(test, "TestButton", "OrientationButton");
        var fbTest = Fill(Make<FBCrossTest>("fbTest"));
        Buttons(fbTest, fbTest.gameObject, 5, "TestButton");
        Popup();
        // The test scene has two sprite buttons along y -5, a plain one at x -3 and a check button
        // at x 3.
        SpriteButton("pushButton", false, -3);
        SpriteButton("checkButton", true, 3);
    }

    static void SpriteButton(string name, bool check, float x)
    {
        var go = Obj(name, null, x, -5);
        var button = go.AddComponent<ButtonScript>();
        button.imageRenderer = go.AddComponent<SpriteRenderer>();
        button.buttonText = Obj("label", go).AddComponent<TextMesh>();
        button.buttonText.text = name;
        // Two sprites, named for the released and the pressed look.
        button.sprites = new[] { Blank(name + " released"), Blank(name + " pressed") };
        button.buttonMask = -1;
        button.isCheckButton = check;
        go.AddComponent<BoxCollider2D>().size = new Vector2(2, 1);
        // Each click prints the button's name; a check button also prints whether it is now
        // pressed.
        button.ButtonClick += b => StandIn.Print("[button] " + b.name + " clicked" + (b.isCheckButton ? ", pressed " + b.IsPressed : ""));
    }
}
