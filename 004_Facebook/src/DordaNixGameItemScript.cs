using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A single entry in the games list; the manager reads url when the entry is tapped.
/// </summary>
public class DordaNixGameItemScript : MonoBehaviour
{

    //# VARIABILI PUBBLICI
    [HideInInspector]
    public string url; // url che contiene il link alla versione mobile del gioco

    //# VARIABILI PRIVATI
    [SerializeField]
    private Image logoImage; // immagine contenente il logo del gioco
    [SerializeField]
    private Text descriptionText; // testo della descrizione del gioco

    /// <summary>
    /// Metodo che si occupa di impostare gli oggetti del singolo item grafico
    /// </summary>
    /// <param name="logo">immagine del logo del gioco</param>
    /// <param name="description">descrizione del gioco</param>
    public void SetItem(Sprite logo, string description)
    {
        descriptionText.text = description;
        logoImage.sprite = logo;
    }
}
