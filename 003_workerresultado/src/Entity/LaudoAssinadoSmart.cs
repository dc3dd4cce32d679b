/*
 * Maps one signed-report row, linking a patient, exam, service order and provider to a document
 * identified by its series and number.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace worker_resultado.Entity
{
    public class LaudoAssinadoSmart
    {
        [Column("rcl_pac")]
        public int codPaciente { get; set; }

        [Column("rcl_tpcod")]
        public string tipoExame { get; set; }

        [Column("rcl_cod")]
        public string codExame { get; set; }

        [Column("rcl_dthr")]
        public DateTime dataDocumento { get; set; }

        /// <summary>
        /// serie and atendimento are nullable, so a document without a service order still loads.
        /// </summary>
        [Column("rcl_osm_serie")]
        public short? serie { get; set; }

        [Column("rcl_osm")]
        public int? atendimento { get; set; }

        [Column("rcl_med")]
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
