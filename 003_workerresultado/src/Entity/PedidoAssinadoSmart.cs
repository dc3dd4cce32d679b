/*
 * Maps one signed-order row, tying a patient, service order and provider to a document identified
 * by its series and number.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace worker_resultado.Entity
{
    public class PedidoAssinadoSmart
    {
        [Column("pex_pac")]
        public int codPaciente { get; set; }

        /// <summary>
        /// tipoExame and codExame have no Column attribute, so by EF Core convention they bind to
        /// columns of the same names unless the context maps them differently.
        /// </summary>
        public string tipoExame { get; set; }

        public string codExame { get; set; }

        [Column("pex_dthr")]
        public DateTime dataDocumento { get; set; }

        [Column("pex_osm_serie")]
        public short? serie { get; set; }

        [Column("pex_osm_num")]
        public int? atendimento { get; set; }

        [Column("pex_med")]
        public int codPrestador { get; set; }

        [Column("cdg_titulo")]
        public string tipoDocumento { get; set; }

        [Column("cdg_del_logica")]
        public string status { get; set; }

        [Column("cdg_serie")]
        public int cdgSerie { get; set; }

        [Column("cdg_num")]
        public int cdgNum { get; set; }
    }

}
