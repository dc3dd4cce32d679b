using System.ComponentModel.DataAnnotations.Schema;

namespace worker_resultado_envio.Entity
{
    /// <summary>
    /// One file attached to a result, keyed by the rsp_pac/rsp_num pair of ResFenretix.
    /// </summary>
    public class ArquivoFenretix
    {
        [Column("ap_rsp_pac")]
        public int ap_rsp_pac { get; set; }

        [Column("ap_rsp_num")]
        public int ap_rsp_num { get; set; }

        [Column("ap_tipo")]
        public string ap_tipo { get; set; }

        [Column("ap_arquivo")]
        public string ap_arquivo { get; set; }
    }
}
