/*
 * Plain data holder for a player's identity, names, avatar, language, subscription state and
 * position; Partita reads DiTurno to find whose turn it is.
 */
using UnityEngine;

public class Giocatore
{
    #region Propietà
    // Id del giocatore
    public int Id { get; set; }
    public string NomeUtente { get; set; }
    public string NomeCompleto { get; set; }
    public Sprite StandardAvatar { get; set; }
    public string LinguaId { get; set; }
    /// <summary>
    /// En|Scaduto|Permanente
    /// </summary>
    public string ScadenzaAbbonamento { get; set; }
    public string Posizione { get; set; }
    public bool DiTurno { get; set; }
    public bool Attivo { get; set; }
    #endregion
}
