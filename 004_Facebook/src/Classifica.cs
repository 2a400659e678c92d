/*
 * Holds a ranking for one game: its id and a list of player entries, each with name, points,
 * position and counts of games played and won.
 */
using UnityEngine;
using System.Collections.Generic;

public class Classifica {
    /// <summary>
    /// Metodo di inizializzazione
    /// </summary>
    /// <param name="giocoId">GiocoId</param>
    public Classifica(int giocoId)
    {
        GiocoId = giocoId;
        // Starts empty, so entries can be added right after construction without a null check.
        Elementi = new List<GiocatoreClassifica>();
    }
    public int GiocoId { get; set; }
    public List<GiocatoreClassifica> Elementi { get; set; }
}

public class GiocatoreClassifica
{
    public int GiocatoreId { get; set; }
    public string NomeGiocatore { get; set; }
    public long Punti { get; set; }
    public int Posizione { get; set; }
    public long PartiteGiocate { get; set; }
    public long PartiteVinte { get; set; }
}
