/*
 * Drives the game's online features end to end: account registration, login and logout, avatar
 * upload, Facebook login, charts, the list of other games, and multiplayer play. Each test hosts
 * the menu scene through Menu, scripts the UI with Fresh.Run commands and checks scene objects or
 * the backend's JSON answers. Player objects act as extra accounts that call the backend over HTTP
 * directly and share one static HttpClient. Some tests call private methods by reflection to
 * inject chart data, Facebook results or moves without waiting for the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using MiniJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The jobs that talk to the backend, the game-services site and Facebook, against the stand-in server.</summary>
public class OnlineTests
{
    static readonly HttpClient http = new HttpClient();

    /// <summary>Another player, who uses the backend directly.</summary>
    class Player
    {
        /// <summary>
        /// Email and Token are filled in by the constructor and used on later calls; Token stays
        /// null until the password grant succeeds.
        /// </summary>
        public string Email, Token;
        public int Id;

        /// <summary>
        /// The constructor makes a new account (for "Bruno" an address like "bruno" plus six hex
        /// characters), then fetches a bearer token with the password grant, then reads its player
        /// id from UserInfo. The order matters because each call needs the one before it.
        /// </summary>
        public Player(string name)
        {
            // Six characters of a new GUID keep addresses unique across runs, so registration does
            // not hit an existing account.
            Email = name.ToLower() + Guid.NewGuid().ToString("N").Substring(0, 6) + "@example.com";
            Post("api/account/register", ("Email", Email), ("Password", "pw12!x"), ("ConfirmPassword", "pw12!x"), ("Nome", name), ("Cognome", "Test"));
            Token = (string)((Dictionary<string, object>)Json.Deserialize(Post("token", ("grant_type", "password"), ("userName", Email), ("password", "pw12!x"))))["access_token"];
            // The id comes back as a JSON number, which MiniJSON parses as long, so Convert is
            // used instead of a cast.
            Id = Convert.ToInt32(((Dictionary<string, object>)Json.Deserialize(Get("api/account/UserInfo")))["giocatoreId"]);
        }

        /// <summary>
        /// Sends the pairs as a form-encoded body. The test fails unless the status is a success,
        /// and the path is named in the failure message.
        /// </summary>
        public string Post(string path, params (string key, string value)[] form)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, Fresh.Online() + "/" + path) { Content = new FormUrlEncodedContent(form.Select(f => new KeyValuePair<string, string>(f.key, f.value))) };
            // The first two posts in the constructor run before any token exists, so they go
            // without an Authorization header.
            if (Token != null) request.Headers.TryAddWithoutValidation("Authorization", "bearer " + Token);
            var response = http.Send(request);
            Assert.True(response.IsSuccessStatusCode, path);
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Unlike Post, it does not check the status code and returns whatever body came back.
        /// </summary>
        public string Get(string path)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, Fresh.Online() + "/" + path);
            request.Headers.TryAddWithoutValidation("Authorization", "bearer " + Token);
            return http.Send(request).Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Joins a room by its number and returns the table id from the answer, which is used for
        /// moves and polling.
        /// </summary>
        public string Join(int room) { return (string)((Dictionary<string, object>)Json.Deserialize(Post("api/partite", ("StanzaId", room.ToString()))))["idTavolo"]; }

        /// <summary>
        /// Every move is sent as a completed turn.
        /// </summary>
        public void Play(string table, string azione) { Post("api/partite/partita/mossa", ("IdTavolo", table), ("Azione", azione), ("TurnoCompletato", "true")); }
    }

    /// <summary>
    /// Looks a Text up by its GameObject name; First throws if no such Text is in the scene.
    /// </summary>
    static Text Label(string name) { return UnityEngine.Object.FindObjectsOfType<Text>().First(t => t.name == name); }

    /// <summary>
    /// Writes a blank size×size texture as a PNG to the temp folder and returns its path. The width
    /// is what the avatar tests later compare, and the same size reuses the same file.
    /// </summary>
    static string Picture(int size)
    {
        var file = Path.Combine(Path.GetTempPath(), "avatar" + size + ".png");
        File.WriteAllBytes(file, new Texture2D(size, size).EncodeToPNG());
        return file;
    }

    /// <summary>
    /// Starts a fresh run against the online server, hosts the menu scene with a 2.5-second wait,
    /// then runs the given commands.
    /// </summary>
    static void Menu(params string[] commands)
    {
        Fresh.Start();
        Fresh.Online();
        Fresh.Host("MenuScene", "wait 2.5");
        Fresh.Run(commands);
    }

    static void Login(string email, string password = "pw12!x")
    {
        // Opens the login panel, fills both fields and submits, then waits half a second for the
        // answer.
        Fresh.Run("press LoginLogoutButton", "type loginUsernameField " + email, "type loginPasswordField " + password, "press DordaNixLoginButton", "wait 0.5");
    }

    [Fact]
    public void RegisteringCreatesTheAccountUploadsTheAvatarAndLogsIn()
    {
        var email = "anna" + Guid.NewGuid().ToString("N").Substring(0, 6) + "@example.com";
        Menu("press UserObjectScript.RegisterButton", "type emailField " + email, "type passwordField abc12!", "type confirmPasswordField abc12!",
            "type firstnameField Anna", "type lastnameField Neri", "pick " + Picture(6), "press RegisterManagerScript.SetAvatar", "press RegisterManagerScript.RegisterButton", "wait 1");

        Assert.Equal("Anna Neri", Label("playerNameText").text);
        Assert.Equal("Logout", UnityEngine.Object.FindObjectOfType<UserObjectScript>().loginLogoutButton.GetComponentInChildren<Text>().text);
        var id = DordaNixUniversalServerScript.singleton.currentUser.Id;
        // The avatar is read back from the backend by user id; its width of 6 proves the picked
        // 6-pixel image was uploaded.
        Assert.Equal(6, new WWW("https://cardbackend.example/api/account/avatar/" + id).texture.width);
    }

    [Fact]
    public void RegisterFormChecksEachField()
    {
        // Submitting the empty form must raise every field's warning.
        Menu("press UserObjectScript.RegisterButton", "press RegisterManagerScript.RegisterButton");
        var form = UnityEngine.Object.FindObjectOfType<RegisterManagerScript>();
        Assert.True(form.emailWarning.activeSelf && form.passwordWarning.activeSelf && form.confirmPasswordWarning.activeSelf && form.firstnameWarning.activeSelf && form.lastnameWarning.activeSelf);

        // Only the email is bad here, so only its warning may stay on.
        Fresh.Run("type emailField not-an-email", "type passwordField abc12!", "type confirmPasswordField abc12!", "type firstnameField Anna", "type lastnameField Neri", "press RegisterManagerScript.RegisterButton");
        Assert.True(form.emailWarning.activeSelf);
        Assert.False(form.passwordWarning.activeSelf || form.lastnameWarning.activeSelf);

        // A password without the required mix must show both the password error text and the
        // warning.
        Fresh.Run("type emailField anna@example.com", "type passwordField abcdefg", "type confirmPasswordField abcdefg", "press RegisterManagerScript.RegisterButton");
        Assert.True(form.passwordErrorText.activeSelf && form.passwordWarning.activeSelf);
        Assert.False(form.emailWarning.activeSelf);

        // Passwords that differ by one character must flag only the confirmation, and after all
        // these attempts nobody is logged in.
        Fresh.Run("type passwordField abc12!", "type confirmPasswordField abc12?", "press RegisterManagerScript.RegisterButton");
        Assert.True(form.confirmPasswordWarning.activeSelf);
        Assert.False(form.passwordErrorText.activeSelf || form.passwordWarning.activeSelf);
        Assert.False(DordaNixUniversalServerScript.singleton.isLogged);
    }

    [Fact]
    public void LoginLogoutCancelAndAvatarChange()
    {
        var player = new Player("Bruno");
        Menu();
        var user = UnityEngine.Object.FindObjectOfType<UserObjectScript>();
        string Button() { return user.loginLogoutButton.GetComponentInChildren<Text>().text; }

        // A wrong password leaves the button on Login and closes the login panel.
        Login(player.Email, "wrong1!");
        Assert.Equal("Login", Button());
        Assert.True(Fresh.Saw("[animator] loginPanel: trigger exit"));

        // Cancelling on the wait panel after submitting must abort the login even though the
        // password is right.
        Fresh.Run("press LoginLogoutButton", "type loginUsernameField " + player.Email, "type loginPasswordField pw12!x", "press DordaNixLoginButton", "press WaitPanelCancelButton", "wait 0.5");
        Assert.True(Fresh.Saw("[log] OnLoginAborted"));
        Assert.False(DordaNixUniversalServerScript.singleton.isLogged);

        Login(player.Email);
        Assert.Equal("Logout", Button());
        Assert.Equal("Bruno Test", Label("playerNameText").text);
        Fresh.Run("pick " + Picture(9), "press UserObjectScript.SetAvatar", "wait 0.5");
        // The 9-pixel picture replaces the avatar next to the player's name.
        Assert.Equal(9, Label("playerNameText").transform.parent.FindChild("avatarImage").GetComponent<Image>().sprite.texture.width);

        Fresh.Run("press LoginLogoutButton", "wait 0.5");
        Assert.Equal("Login", Button());
        Assert.Equal("Anonymous", Label("playerNameText").text);
        Login(player.Email);
        // Logging in again shows the 9-pixel avatar, so the change was stored on the backend and
        // not only shown locally.
        Assert.Equal(9, DordaNixUniversalServerScript.singleton.currentUser.StandardAvatar.texture.width);
    }

    [Fact]
    public void FacebookLoginReachesTheBackendWithNameAndPicture()
    {
        Menu("wait 2", "press LoginLogoutButton", "press FacebookLoginButton", "wait 1");
        Assert.Equal("Mario Rossi", Label("playerNameText").text);
        Assert.Equal(TipoLogin.FACEBOOK, DordaNixUniversalServerScript.singleton.loginType);
        Assert.Equal(128, DordaNixUniversalServerScript.singleton.currentUser.StandardAvatar.texture.width);

        // A separate scene checks that its own Facebook call also gets the 128-pixel picture.
        Fresh.Run("scene TestScene", "press FBCrossTest.TestButton", "wait 1");
        Assert.Equal(128, UnityEngine.Object.FindObjectOfType<FBCrossTest>().img.sprite.texture.width);
    }

    [Fact]
    public void FacebookLoginStepsThatFailOfflineEndTheLoginWithAnError()
    {
        Menu("wait 2");
        var errors = new List<string>();
        FacebookHandler.singleton.OnLoginComplete += errors.Add;
        // Every step inside this block runs offline, and each is expected to fail with a non-empty
        // message on OnLoginComplete.
        Fresh.Against(Fresh.Offline, () =>
        {
            Fresh.Run("press LoginLogoutButton", "press FacebookLoginButton", "wait 1");
            Assert.True(Fresh.Saw("[animator] loginPanel: trigger exit"));
            Assert.False(UnityEngine.Object.FindObjectOfType<LoginManagerScript>().waitPanel.activeSelf);

            // Asks for the profile directly, without the login button.
            FacebookHandler.singleton.GetUserProfileInfo();
            Fresh.Run("wait 1");
            // the profile came, then the picture is asked for offline
            typeof(FacebookHandler).GetMethod("APICallback", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(FacebookHandler.singleton,
                new object[] { new Facebook.FBResult("{\"name\":\"Mario Rossi\",\"first_name\":\"Mario\",\"last_name\":\"Rossi\",\"email\":\"m@example.com\"}") });
            Fresh.Run("wait 1");
        });
        // Three offline steps give three errors: the login button, the profile request and the
        // picture request.
        Assert.Equal(3, errors.Count);
        Assert.All(errors, e => Assert.NotEmpty(e));
        Assert.False(DordaNixUniversalServerScript.singleton.isLogged);
    }

    [Fact]
    public void ChartsListEachVariantsPlayersInOrder()
    {
        var (winner, second, third) = (new Player("Winner"), new Player("Second"), new Player("Third"));
        // Winner plays one game against each of the other two, ending each with a finished-game
        // move that names Winner, which leaves Winner with two wins.
        foreach (var other in new[] { second, third })
        {
            var table = winner.Join(22);
            other.Join(22);
            winner.Play(table, "PartitaFinita|" + winner.Id + "|");
        }
        Menu();
        Login(winner.Email);
        Fresh.Run("press ChartsButton", "wait 3", "press ScopaAssoButton", "wait 0.5");

        var charts = UnityEngine.Object.FindObjectOfType<ChartManagerScript>();
        var rows = charts.chartPanel.transform;
        // Only rows holding a playerNameText are counted, so separator rows are left out.
        List<string> Names() { return Enumerable.Range(0, rows.childCount).Select(i => rows.GetChild(i)).Where(r => r.FindChild("playerNameText") != null)
            .Select(r => r.FindChild("playerNameText").GetComponent<Text>().text).ToList(); }
        Assert.Equal(new[] { "Winner Test", "Second Test", "Third Test" }, Names());
        Assert.Equal("Won: 2", rows.GetChild(0).FindChild("wonGamesText").GetComponent<Text>().text);
        // The tab being shown is not clickable.
        Assert.False(charts.scopaAssoButton.interactable);

        // a tab changed before the last one's answer came: only the new tab's rows
        charts.ScopaAssoButton();
        charts.ScopaClassicaButton();
        Fresh.Run("wait 0.5");
        Assert.DoesNotContain("Third Test", Names());
        Fresh.Run("press HomeButton", "wait 1.5");
        // The Home button must lead back to the menu scene.
        Assert.Equal("MenuScene", StandIn.CurrentScene);
    }

    [Fact]
    public void ChartsPutASeparatorAtAGapInPositions()
    {
        Menu();
        Login(new Player("Viewer").Email);
        Fresh.Run("press ChartsButton", "wait 3");
        var charts = UnityEngine.Object.FindObjectOfType<ChartManagerScript>();
        // The chart already loaded is cleared first so that only rows built from the injected
        // chart are counted.
        foreach (var o in GameObject.FindGameObjectsWithTag("ListItem")) UnityEngine.Object.Destroy(o);
        Fresh.Run("wait 0.1");
        var chart = new Classifica(1);
        // Positions 1, 2, 5, 6, 9 jump after 2 and after 6, so two separators are expected: item,
        // item, separator, item, item, separator, item.
        foreach (var position in new[] { 1, 2, 5, 6, 9 }) chart.Elementi.Add(new GiocatoreClassifica { Posizione = position, NomeGiocatore = "P" + position });

        typeof(ChartManagerScript).GetMethod("OnChartReceived", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(charts, new object[] { chart });

        // Instantiated rows carry a "(Clone)" suffix, which is stripped so names compare with the
        // prefab names.
        var rows = Enumerable.Range(0, charts.chartPanel.transform.childCount).Select(i => charts.chartPanel.transform.GetChild(i).name.Replace("(Clone)", "")).ToList();
        Assert.Equal(new[] { "chartItem", "chartItem", "listSeparator", "chartItem", "chartItem", "listSeparator", "chartItem" }, rows);
    }

    [Fact]
    public void OtherGamesListLeavesThisOneOutAndOpensTheTappedOne()
    {
        Menu("press DordaNixGamesButton", "wait 2");
        var items = UnityEngine.Object.FindObjectsOfType<DordaNixGameItemScript>();
        // The list expects only the two other games, so the running game is left out.
        Assert.Equal(new[] { "http://games.example/briscola", "http://games.example/tressette" }, items.Select(i => i.url));
        Assert.All(items, i => Assert.Equal(64, i.GetComponentInChildren<Image>().sprite.texture.width));
        Fresh.Run("press Tressette");
        // Tapping an item must print exactly one URL, the tapped game's.
        Assert.Equal(new[] { "[url] http://games.example/tressette" }, Fresh.Printed.Where(l => l.StartsWith("[url]")));
        Fresh.Run("press HomeButton", "wait 1.5");
        Assert.Equal("MenuScene", StandIn.CurrentScene);

        // Offline, no items appear and the progress ring is hidden, so the list does not keep
        // loading.
        Fresh.Against(Fresh.Offline, () => Fresh.Run("press DordaNixGamesButton", "wait 2"));
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<DordaNixGameItemScript>());
        Assert.False(UnityEngine.Object.FindObjectOfType<DordaNixGamesManagerScript>().progressRing.activeSelf);
    }

    /// <summary>
    /// Parses a JSON object into MiniJSON's dictionary form.
    /// </summary>
    static Dictionary<string, object> Object(string json) { return (Dictionary<string, object>)Json.Deserialize(json); }

    [Fact]
    public void TwoPlayersJoinATableAndPlayAHandInTurn()
    {
        var (anna, bruno) = (new Player("Anna"), new Player("Bruno"));
        // Bruno waits at the table first, so Anna's two-player search must land on the same table.
        var table = bruno.Join(12);
        Menu();
        Login(anna.Email);
        Fresh.Run("press PlayButton", "press ScopaClassicaButton", "press MultiPlayerButton", "press TwoPlayersButton", "wait 7");
        var game = GameManagerScript.singleton;
        Assert.Equal(table, DordaNixUniversalServerScript.singleton.TavoloCorrente);
        Assert.Equal(2, game.playersPanel.players.Count);
        Fresh.Run("wait 10");

        // Move 1 holds the starting deck. The last six cards are the two 3-card hands and the four
        // before them are the bank: 30 + 4 + 6 = 40.
        var azione = (List<object>)Json.Deserialize((string)Object(anna.Get("api/partite/partita/" + table + "/mossa/1"))["azione"]);
        var deck = ((List<object>)((Dictionary<string, object>)azione[0])["Valore"]).Select(Convert.ToInt32).ToList();
        Assert.Equal(deck.Skip(34).OrderBy(i => i), game.playerDecks[0].Cards.Concat(game.playerDecks[2].Cards).Select(c => c.Id).OrderBy(i => i));
        Assert.Equal(deck.Skip(30).Take(4).OrderBy(i => i), game.bankDecks.SelectMany(d => d.Cards).Select(c => c.Id).OrderBy(i => i));
        Assert.Equal("Bruno Test", game.playerSittings[2].playerNameText.text);

        GameScore.playerPreviousScore = 20;
        var popup = game.scorePopup.GetComponent<Animator>();
        int brunoMoves = 0;
        // Loops at most 600 times until the score popup is triggered. Each pass either lets the
        // helper tap Anna's move, plays Bruno's first card when the backend says it is his turn
        // and his seat is shown as selected, or just waits.
        for (int i = 0; i < 600 && !popup.history.Contains("trigger pauseEnter"); i++)
        {
            bool brunoToPlay = ((List<object>)Object(bruno.Get("api/partite/partita/" + table))["giocatori"]).Cast<Dictionary<string, object>>()
                .Any(g => Convert.ToInt32(g["id"]) == bruno.Id && (bool)g["diTurno"]);
            if (GameTests.Tap(game)) Fresh.Run("wait 1");
            else if (brunoToPlay && game.playerSittings[2].IsSelected && game.playerDecks[2].CardCount() > 0)
            {
                Fresh.Run("wait 3");
                var card = game.playerDecks[2].Cards[0];
                bruno.Play(table, "[{\"Comando\":\"CartaGiocata\",\"Valore\":" + card.Id + "}]");
                brunoMoves++;
                // Waits up to 40 × 0.5 seconds for the played card to leave Bruno's seat, so the
                // same card is not sent twice.
                for (int w = 0; w < 40 && card.parentDeck == game.playerDecks[2]; w++) Fresh.Run("wait 0.5");
            }
            else Fresh.Run("wait 0.5");
        }

        Assert.Contains("trigger pauseEnter", popup.history);
        Assert.Equal(1, GameScore.winnerId);
        Fresh.Run("wait 1");
        // 40 cards less the 4 on the bank leave 36 to be played, 18 by each player.
        Assert.Equal(18, brunoMoves);
        Assert.Equal(40, GameScore.playerCards + GameScore.opponentCards);
        // Moves 2 to 37 are the 36 plays after the starting deck, and half of them must be Anna's.
        var moves = Enumerable.Range(2, 36).Select(n => Object(bruno.Get("api/partite/partita/" + table + "/mossa/" + n))).ToList();
        Assert.Equal(18, moves.Count(m => Convert.ToInt32(m["giocatoreId"]) == anna.Id));
        var chart = ((List<object>)Json.Deserialize(anna.Get("api/classifiche/1/0"))).Cast<Dictionary<string, object>>();
        // MiniJSON gives numbers as long, so the win counts are compared with 1L and 0L.
        Assert.Equal(1L, chart.Single(r => Convert.ToInt32(r["giocatoreId"]) == anna.Id)["partiteVinte"]);
        Assert.Equal(0L, chart.Single(r => Convert.ToInt32(r["giocatoreId"]) == bruno.Id)["partiteVinte"]);
    }

    [Fact]
    public void ProcessingMoveSkipsOwnMovesAndAppliesTheOthers()
    {
        var anna = new Player("Anna");
        Menu();
        Login(anna.Email);
        Fresh.Run("press PlayButton", "press ScopaClassicaButton", "press MultiPlayerButton", "press TwoPlayersButton", "wait 5");
        var game = GameManagerScript.singleton;
        var server = DordaNixUniversalServerScript.singleton;
        Assert.NotNull(server.TavoloCorrente);
        // Polling is stopped so that only the moves injected below reach the game.
        server.StopPolling();
        void Process(int player, params (string command, object value)[] actions)
        {
            var mossa = new Mossa { GiocatoreId = player, Azioni = actions.Select(a => new Dictionary<string, object> { { "Comando", a.command }, { "Valore", a.value } }).ToArray() };
            typeof(GameManagerScript).GetMethod("ProcessingMove", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(game, new object[] { mossa });
            // Polling is stopped again after each injected move in case processing starts it,
            // keeping server moves out between steps.
            server.StopPolling();
            Fresh.Run("wait 4");
        }

        // The deck goes in as longs, the form MiniJSON would give, with cards 1 to 40 in order.
        Process(anna.Id, ("MazzoIniziale", Enumerable.Range(1, 40).Select(i => (object)(long)i).ToList()));
        Fresh.Run("wait 6");
        Assert.Equal(new[] { 40, 38, 36 }, game.playerDecks[0].Cards.Select(c => c.Id).OrderByDescending(i => i));
        Assert.Equal(4, game.bankDecks.Sum(d => d.CardCount()));
        // Seat 2 gets the id 77 so that moves sent as player 77 are shown as the opponent's.
        game.playerDecks[2].GiocatoreId = 77;
        int sequence = server.mossaCorrente;

        // Anna's own move must only raise the move counter and leave her hand at 3 cards.
        Process(anna.Id, ("CartaGiocata", 40L));
        Assert.Equal(sequence + 1, server.mossaCorrente);
        Assert.Equal(3, game.playerDecks[0].CardCount());

        // The opponent's card with nothing taken goes to the bank and its seat drops to 2 cards.
        Process(77, ("CartaGiocata", 39L));
        Assert.Contains(game.bankDecks.SelectMany(d => d.Cards), c => c.Id == 39);
        Assert.Equal(2, game.playerDecks[2].CardCount());

        var taken = game.bankDecks.SelectMany(d => d.Cards).First(c => c.Id != 39);
        // A card played together with a taken bank card must move both into the opponent's taken
        // or scopa pile.
        Process(77, ("CartaGiocata", 37L), ("CartePrese", new List<object> { (long)taken.Id }));
        Assert.Equal(new[] { 37, taken.Id }.OrderBy(i => i), game.opponentTakenDeck.Cards.Concat(game.opponentScopaDeck.Cards).Select(c => c.Id).OrderBy(i => i));

        // An Abbandono move shows a popup naming the player who left.
        Process(77, ("Abbandono", "Bruno Test"));
        Assert.True(PopupScript.Instance().modalPanelObject.activeSelf);
        Assert.Equal("Bruno Test has left the game.", PopupScript.Instance().messageText.text);
    }
}
