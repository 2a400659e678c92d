// The host: it plays the engine's part. It builds each scene (Scenes), runs frames on the engine
// stand-in and takes one typed command a line; `help` lists them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Host
{
    /// <summary>
    /// The verbs Run understands; the default case prints this line for any verb it does not know.
    /// </summary>
    const string Help = "commands: scene NAME | press [SCRIPT.]METHOD | toggle NAME on|off | type FIELD TEXT | card ID | tap X Y | key [SHIFTKEY+]KEYCODE | gui LABEL | pick PATH | wait SECONDS | show | quit";

    /// <summary>
    /// Starts on the scene named by the first argument, or SplashScene when there is none, then
    /// reads one command a line until input ends.
    /// </summary>
    public static void Main(string[] args)
    {
        // float.Parse uses the current culture, so fixing it here makes "tap 1.5 -2" and "wait
        // 0.5" read the same on every machine.
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        Start(args.Length > 0 ? args[0] : "SplashScene");
        string line;
        // QuitRequested is checked before each read, so once it is set the host stops without
        // waiting for another line; a null line, meaning end of input, also ends the loop.
        while (!StandIn.QuitRequested && (line = Console.ReadLine()) != null)
            Command(line);
    }

    public static void Start(string scene)
    {
        // SceneBuilder must be set before the first LoadScene, since Scenes.Build is what creates
        // a scene's objects; the frame after it lets the new scene's scripts start before the
        // first command.
        StandIn.SceneBuilder = Scenes.Build;
        // The ads banner is never shown; each switch prints an "[ads]" line instead.
        WIN_Handler.EnableAdsDelegate = on => StandIn.Print("[ads] banner " + (on ? "on" : "off"));
        StandIn.LoadScene(scene);
        StandIn.RunFrame();
    }

    /// <summary>Carries out one command line, then lets a frame run. A script's exception is logged, as the engine does.</summary>
    public static void Command(string line)
    {
        // A bad argument fails here too: a word that float.Parse or Enum.Parse cannot read, or
        // "tap 3" with one number, throws, is logged, and the loop goes on.
        try { Run(line); }
        catch (Exception e) { Debug.LogException(e); }
    }

    static void Run(string line)
    {
        // Splits only at the first space, so rest keeps its spaces: "type emailField a b" gives
        // the verb "type" and the rest "emailField a b".
        var parts = line.Trim().Split(new[] { ' ' }, 2);
        string verb = parts[0], rest = parts.Length > 1 ? parts[1].Trim() : "";
        // Verbs that break share the single RunFrame at the end; those that return either run
        // frames themselves (card, tap, wait) or run none (blank, pick, show, quit, unknown).
        switch (verb)
        {
            case "": return;
            case "scene": StandIn.LoadScene(rest); break;
            case "press": Press(rest); break;
            case "toggle":
                var t = rest.Split(' ');
                var toggle = Find<Toggle>(x => x.name == t[0]);
                // Anything but "on" as the second word, or no second word at all, turns the toggle
                // off.
                if (toggle != null) toggle.isOn = t.Length > 1 && t[1] == "on";
                break;
            case "type": Type(rest); break;
            case "card": Card(rest); return;
            case "tap":
                var xy = rest.Split(' ').Select(float.Parse).ToArray();
                Tap(new Vector3(xy[0], xy[1], 0));
                return;
            case "key":
                // The last name is the key pressed and the ones before it are held with it, case
                // ignored: "key leftshift+tab" presses Tab with LeftShift.
                var keys = rest.Split('+').Select(k => Enum.Parse<KeyCode>(k, true)).ToArray();
                Input.PressKey(keys.Last(), keys.Take(keys.Length - 1).ToArray());
                break;
            case "gui": GUI.Click(rest); break;
            // Only stores the path for the next file pick and prints it; no frame runs.
            case "pick": Reign.StreamManager.PickedFile = rest; StandIn.Print("[host] next file: " + rest); return;
            case "wait": StandIn.Run(float.Parse(rest)); return;
            case "show": Show(); return;
            case "quit": Application.Quit(); return;
            default: StandIn.Print("[host] " + Help); return;
        }
        StandIn.RunFrame();
    }

    /// <summary>
    /// Returns the first match in the order FindObjectsOfType gives, or null after printing a note,
    /// so callers only need a null check.
    /// </summary>
    static T Find<T>(Func<T, bool> match) where T : Component
    {
        var found = UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(match);
        if (found == null) StandIn.Print("[host] no " + typeof(T).Name.ToLower() + " like that on screen");
        return found;
    }

    /// <summary>The interactable button wired to METHOD (or SCRIPT.METHOD), or named so, or whose label starts so.</summary>
    static void Press(string what)
    {
        // "UserObjectScript.LoginLogoutButton" gives the method LoginLogoutButton plus the type
        // its listener's target must have; a bare name accepts a listener on any target.
        var target = what.Split('.');
        // Disabled buttons never match, and the first match wins; with a prefix match "press Log"
        // would pick a button whose label reads "Login".
        var button = Find<Button>(b => b.interactable && (b.name == what || b.onClick.Listeners.Any(l =>
            l.Method.Name == target.Last() && (target.Length == 1 || l.Target?.GetType().Name == target[0]))
            || (b.GetComponentInChildren<Text>()?.text ?? "").StartsWith(what)));
        if (button == null) return;
        StandIn.Print("[host] press " + button.name);
        button.onClick.Invoke();
    }

    /// <summary>Types into the InputField that a script holds under the field name.</summary>
    static void Type(string rest)
    {
        // The first word names the field and the rest, possibly empty, is the text.
        var parts = rest.Split(new[] { ' ' }, 2);
        // Reads a field of that name, public or not, from every MonoBehaviour and keeps the first
        // InputField that is active in the hierarchy, so of two panels with the same field name
        // only the shown one is typed into.
        var field = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>()
            .Select(s => s.GetType().GetField(parts[0], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(s) as InputField)
            .FirstOrDefault(f => f != null && f.gameObject.activeInHierarchy);
        if (field == null) { StandIn.Print("[host] no field " + parts[0]); return; }
        // The click comes before the text, as a user's tap comes before typing.
        field.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
        field.text = parts.Length > 1 ? parts[1] : "";
    }

    /// <summary>Taps the card with that id where it lies.</summary>
    static void Card(string id)
    {
        // Ids are compared as text, so "card 07" does not find card 7.
        var card = Find<CardScript>(c => c.Id.ToString() == id);
        if (card != null) Tap(card.transform.position);
    }

    /// <summary>
    /// Mouse down and up each get their own frame, then 0.25 seconds more run before the next
    /// command.
    /// </summary>
    static void Tap(Vector3 point)
    {
        Input.Mouse(point, true);
        StandIn.RunFrame();
        Input.Mouse(point, false);
        StandIn.RunFrame();
        StandIn.Run(0.25f);
    }

    /// <summary>
    /// Builds the path from the root down: a Text under userObject under menu prints as
    /// "menu/userObject/playerNameText".
    /// </summary>
    static string Path(Component c)
    {
        var names = new List<string>();
        for (var t = c.transform; t != null; t = t.parent) names.Insert(0, t.gameObject.name);
        return string.Join("/", names);
    }

    /// <summary>Prints the screen as text.</summary>
    public static void Show()
    {
        var lines = new List<string> { "== " + StandIn.CurrentScene + " ==" };
        // Text whose direct parent holds a Button is left out here, since the button's own line
        // shows its label.
        foreach (var t in UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.enabled && !string.IsNullOrEmpty(t.text) && t.GetComponentInParentButton() == null))
            lines.Add("text " + Path(t) + ": " + t.text.Replace("\n", " / "));
        foreach (var t in UnityEngine.Object.FindObjectsOfType<TextMesh>().Where(t => !string.IsNullOrEmpty(t.text)))
            lines.Add("text " + Path(t) + ": " + t.text.Replace("\n", " / "));
        foreach (var f in UnityEngine.Object.FindObjectsOfType<InputField>())
            lines.Add("field " + f.name + ": \"" + f.text + "\"" + (f.isFocused ? " (focused)" : ""));
        foreach (var t in UnityEngine.Object.FindObjectsOfType<Toggle>())
            lines.Add("toggle " + t.name + ": " + (t.isOn ? "on" : "off"));
        foreach (var b in UnityEngine.Object.FindObjectsOfType<Button>())
            lines.Add("button " + Path(b) + (b.GetComponentInChildren<Text>() is Text label && label.text != b.name ? " [" + label.text + "]" : "") + (b.interactable ? "" : " (disabled)"));
        foreach (var i in UnityEngine.Object.FindObjectsOfType<Image>().Where(i => i.sprite != null))
            lines.Add("image " + Path(i) + ": " + i.sprite.name + " " + i.sprite.texture?.width + "x" + i.sprite.texture?.height);
        foreach (var s in UnityEngine.Object.FindObjectsOfType<PlayerSittingScript>())
            lines.Add("seat " + s.name + ": avatar " + (s.avatarSprite.sprite?.name ?? "none") + (s.IsSelected ? " (to play)" : ""));
        foreach (var b in UnityEngine.Object.FindObjectsOfType<ButtonScript>())
            lines.Add("sprite button " + b.name + ": " + b.imageRenderer.sprite?.name);
        foreach (var g in UnityEngine.Object.FindObjectsOfType<GUITexture>().Where(g => g.texture != null))
            lines.Add("gui texture " + g.name + ": " + g.texture.width + "x" + g.texture.height);
        foreach (var d in UnityEngine.Object.FindObjectsOfType<DeckScript>().Where(d => d.Cards.Count > 0))
            lines.Add("deck " + d.name + ": " + string.Join(" ", d.Cards.Select(c =>
                c.Id + ":" + c.Value + " " + c.Suit.ToString().Split('_').Last() + (c.CurrentOrientation == Orientation.FRONSIDE ? " up" : " down") + (c.IsHighlighted ? " raised" : "") + (c.isVibrating ? " choose" : "") + (c.State != CardState.IDLE ? " moving" : ""))));
        // Each parent of ListItem-tagged objects is printed once, listing its children in order
        // with "(Clone)" cut from their names.
        foreach (var list in GameObject.FindGameObjectsWithTag("ListItem").Select(g => g.transform.parent).Where(p => p != null).Distinct())
            lines.Add("list " + Path(list) + ": " + string.Join(", ", Enumerable.Range(0, list.childCount).Select(i => list.GetChild(i).gameObject.name.Replace("(Clone)", ""))));
        foreach (var g in GUI.LastFrame) lines.Add("gui " + g.Replace("\n", " / "));
        foreach (var l in lines) StandIn.Print(l);
    }

    /// <summary>
    /// Looks only at the direct parent, not further up.
    /// </summary>
    static Button GetComponentInParentButton(this Text t) { return t.transform.parent?.GetComponent<Button>(); }
}
