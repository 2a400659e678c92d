/*
 * Data holder for a game session: start and last-move times, encoded state and card layout, table
 * id, players and counts, plus the current-turn player.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class Partita
{
    #region Contructors
    #endregion

    #region Properties
    public DateTime? DataInizio { get; set; }
    public DateTime? DataUltimaMossa { get; set; }
    //Codifica dello stato della partita
    public string Stato { get; set; }
    public int CreatoreId { get; set; }
    /// <summary>
    /// Codifica della disposizione delle carte
    /// </summary>
    public string PosizioneIniziale { get; set; }
    public string IdTavolo { get; set; }

    public IEnumerable<Giocatore> Giocatori { get; set; }
    public int NumeroGiocatori { get; set; }
    public int NumeroGiocatoriAttivi { get; set; }

    public Giocatore GiocatoreDiTurno
    {
        get
        {
            // Returns the first player flagged DiTurno, or null if none is flagged.
            return Giocatori.FirstOrDefault(g => g.DiTurno);
        }

    }

    #endregion
}
