using System.Collections.Generic;

public class Mossa
{
    #region Contructors
    #endregion

    #region Properties
    /// <summary>
    /// Id del giocatore che ha effettuato la mossa
    /// </summary>
    public int GiocatoreId { get; set; }
    /// <summary>
    /// Sequenza gives the order of the moves within a match.
    /// </summary>
    public int Sequenza { get; set; }
    /// <summary>
    /// Each action is an untyped key/value map, so values must be cast by the reader.
    /// </summary>
    public Dictionary<string, object>[] Azioni { get; set; }
    public int GiocatoreDiTurnoId { get; set; }

    #endregion
}
