using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Class which handles the games list screen and implements its UI methods.
/// </summary>
public class DordaNixGamesManagerScript : MonoBehaviour {

    // PUBBLICHE
    public GameObject gamesPanel; // referenza al pannello che conterrà la lista dei giochi
    public GameObject gameItem; // referenza all'oggetto di tipo "gioco" all'interno della lista dei giochi
    public string currentGameName; // nome del gioco corrente
    public GameObject progressRing; // oggetto rotellina di caricamento
    public GameObject scrollbar; // oggetto della scrollbar

    #region Mono Methods

    /// <summary>
    /// Metodo di Mono al Load
    /// </summary>
    private void Start()
    {
        // Nasconde scrollbar
        scrollbar.SetActive(false);

        // Esegue fade-in
        CameraFade.StartAlphaFade(Common.fadeColor, true, 1, 0.5f);

        // avvia coroutine ed esegue il callback sul caricamento dei giochi
        StartCoroutine(DordaNixServicesManagerScript.singleton.GetGames(ShowGames));
    }

    private void Update()
    {
        CheckBackButton();
    }

    #endregion

    #region UI Events
    /// <summary>
    /// Metodo di che si occupa di effettuare la chiamata a funzioni di servizio
    /// che riportano alla scena dell'home menu
    /// </summary>
    public void HomeButton()
    {
        SoundsManagerScript.singleton.PlaySound("click", 0);

        // The scene loads only once the fade-out completes, in its callback.
        CameraFade.StartAlphaFade(Common.fadeColor, false, 1f, 0f, () =>
        {
            Application.LoadLevel("MenuScene");
        });
    }

    /// <summary>
    /// Metodo di callback che si occupa di effettuare la visualizzazione della lista dei giochi
    /// </summary>
    /// <param name="fbGames">lista dei giochi</param>
    private void ShowGames(List<FBGame> fbGames)
    {
        // Items from an earlier load are found by the "ListItem" tag, so the gameItem prefab must
        // carry that tag or entries would pile up.
        ClearGames();

        // visualizzazione lista giochi
        foreach (FBGame game in fbGames)
        {
            // The game currently running is left out of its own list by matching on name.
            if (game.name == currentGameName)
            {
                continue;
            }
            
            // nuova istanza di un record di "Gioco"
            GameObject itemObject = Instantiate(gameItem) as GameObject;
            DordaNixGameItemScript item = itemObject.GetComponent<DordaNixGameItemScript>();

            // impostazione url per web deploy
            item.url = game.url;

            // The lambda captures this iteration's item, so each button opens its own url.
            itemObject.GetComponent<Button>().onClick.AddListener(() =>
            {
                GameSelected(item);
            });
            // The whole texture becomes a sprite with a centred pivot; game.image must be
            // non-null.
            Sprite image = Sprite.Create(game.image,
                                    new Rect(0, 0, game.image.width, game.image.height),
                                    new Vector2(0.5f, 0.5f));

            // settaggio dati secondari item (immagine e titolo)
            item.SetItem(image, game.description);

            // inserimento nel pannello dei giochi
            itemObject.transform.SetParent(this.gamesPanel.transform);
            itemObject.transform.localScale = Vector3.one;
        }

        // The progress ring is hidden only after the list is built; if the callback never runs, it
        // keeps spinning.
        progressRing.SetActive(false);
    }

    /// <summary>
    /// Metodo di callback attivato al click su un gioco
    /// </summary>
    /// <param name="game">gioco</param>
    private void GameSelected(DordaNixGameItemScript game)
    {
        SoundsManagerScript.singleton.PlaySound("click", 0);
        Application.OpenURL(game.url);
    }

    /// <summary>
    /// Metodo di clear del pannello dei giochi
    /// </summary>
    private void ClearGames()
    {
        GameObject[] cards = GameObject.FindGameObjectsWithTag("ListItem");
        foreach (GameObject cardObject in cards)
        {
            Destroy(cardObject);
        }
    }

    #endregion

    #region Android Methods

    /// <summary>
    /// Metodo se viene premuto il tasto back su android
    /// </summary>
    private void CheckBackButton()
    {
        // On Android the hardware back key is reported as Escape, so it goes through the same path
        // as the home button.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            HomeButton();
        }
    }

    #endregion
}
