/*
 * Summary of a game: non-nullable start date, player count, table id and state.
 */
using System;

public class PartitaInfo
{
    #region Contructors
    #endregion

    #region Properties
    public DateTime DataInizio { get; set; }
    public int NumeroGiocatori { get; set; }
    public string IdTavolo { get; set; }
    public string Stato { get; set; }

    #endregion
}
