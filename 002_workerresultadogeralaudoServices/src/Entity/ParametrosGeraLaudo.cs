namespace worker_resultado_geralaudo.Entity
{
    /// <summary>
    /// One report print request: the service order, the result number and the result's date.
    /// </summary>
    public class ParametrosGeraLaudo
    {
        public int Osmnum { get; set; }
        public short? Osmserie { get; set; }
        public int Rspnum { get; set; }
        public DateTime RclDthr { get; set; }
    }
}
