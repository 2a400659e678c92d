/// <summary>
/// Plain data holder for a room: id, name and game count.
/// </summary>
public class Stanza
{
    #region Contructors

    #endregion

    #region Properties
    public int Id { get; set; }
    public string Nome { get; set; }
    public int NumeroPartite { get; set; }
    #endregion
}
