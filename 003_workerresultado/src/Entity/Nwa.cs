namespace worker_resultado.Entity;
/// <summary>
/// No column attributes are shown, so the mapping relies on names configured elsewhere.
/// </summary>
public class Nwa
{
    // PK
    public int NwaId { get; set; }       // NWA_ID

    // campos
    public string? NwaDescricao { get; set; }  // NWA_DESCRICAO
    /// <summary>
    /// Holds the stored payload text and may be null.
    /// </summary>
    public string? NwaXml { get; set; }        // NWA_XML
}
