/*
 * Drives the waiting-room panel shown while a match is being joined. It applies the supported
 * system language, shows a localized status line, keeps the list of player entries placed in the
 * grid, and starts the elapsed-time ring. numberOfPlayers is set from outside, and together with
 * the list's count it gives the number of players still awaited. The exit button reports the
 * abandoned match to the server, stops polling and returns to the menu scene after a short delay.
 */
using CardGames;
using SmartLocalization;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PlayersPanelScript : MonoBehaviour {

    [SerializeField]
    GameObject playersGridPanel;

    [SerializeField]
    Text statusText;

    [SerializeField]
    ProgressRingScript progressRing;

    [SerializeField]
    Button cancelButton;

    [HideInInspector]
    public int numberOfPlayers;

    [HideInInspector]
    public List<PlayerItemScript> players;

    LanguageManager languageManager;


    // Use this for initialization
    void Start() {

        languageManager = LanguageManager.Instance;
        SmartCultureInfo systemLanguage = languageManager.GetSupportedSystemLanguage();

        if (systemLanguage != null) {
            languageManager.ChangeLanguage(systemLanguage);
        }

        players = new List<PlayerItemScript>();
    }

    public void SetStatus(PlayerPanelStatus status) {
        switch (status) {
            case PlayerPanelStatus.NewGame:
                cancelButton.interactable = true;
                statusText.text = languageManager.GetTextValue("Text.Connecting");
                break;
            case PlayerPanelStatus.WaitingPlayers:
                cancelButton.interactable = true;
                // The placeholder gets the count still missing: numberOfPlayers 4 with 1 entry
                // listed shows 3.
                statusText.text = string.Format(languageManager.GetTextValue("Text.WaitingPlayers"), numberOfPlayers - players.Count);
                break;
            case PlayerPanelStatus.StartingGame:
                cancelButton.interactable = false;
                statusText.text = languageManager.GetTextValue("Text.StartingGame");
                break;
        }
    }

    public void StartTimeCounter() {
        progressRing.StartTimeCounter();
    }

    public void AddPlayer(PlayerItemScript playerItem) {
        players.Add(playerItem);
        // SetParent keeps the world scale by default, which can change the local scale, so the
        // next line resets it to one to make the entry size follow the grid.
        playerItem.gameObject.transform.SetParent(playersGridPanel.transform);
        playerItem.gameObject.transform.localScale = Vector3.one;
    }

    public void RemovePlayer(int giocatoreId) {
        // Matches by id. An unknown id removes nothing, but the status text is still refreshed
        // with the current count.
        PlayerItemScript playerItem = players.FirstOrDefault(p => p.GiocatoreId == giocatoreId);
        if (playerItem != null) {
            players.Remove(playerItem);
            Destroy(playerItem.gameObject);
        }

        SetStatus(PlayerPanelStatus.WaitingPlayers);

    }

    public void ResetPlayers() {

        numberOfPlayers = 0;

        // Each entry's object is destroyed before the list is cleared, because clearing the list
        // alone would leave the entries visible in the grid.
        foreach(var player in players) {
            Destroy(player.gameObject);
        }

        players.Clear();

    }

    public void ExitButton() {

        SoundsManagerScript.singleton.PlaySound("click");

        // Disabled at once, so a second tap cannot post the abandon request again before the scene
        // changes.
        cancelButton.interactable = false;

        UnitySingletonPersistent<DordaNixUniversalServerScript>.singleton.PostAbbandonaPartita();

        UnitySingletonPersistent<DordaNixUniversalServerScript>.singleton.StopPolling();

        // BackToMainMenu is called by name, so renaming it breaks this call without a compile
        // error. The half-second wait comes before the fade starts.
        Invoke("BackToMainMenu", 0.5f);
    }

    

    void BackToMainMenu() {
        CameraFade.StartAlphaFade(Common.fadeColor, false, 1, 0, () => { Application.LoadLevel("MenuScene"); });
    }
}
