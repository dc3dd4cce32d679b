/*
 * Maps one signed-prescription row with the same shape as the report and order rows, except that
 * the exam code is a short.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace worker_resultado.Entity
{
    public class PrescricaoAssinadaSmart
    {
        [Column("apm_pac")]
        public int codPaciente { get; set; }

        public string tipoExame { get; set; }

        [Column("psc_num")]
        public short codExame { get; set; }

        [Column("apm_dthr")]
        public DateTime dataDocumento { get; set; }

        /// <summary>
        /// Like tipoExame, these have no Column attribute and bind by EF Core convention to columns
        /// named after the properties.
        /// </summary>
        public short? serie { get; set; }

        public int? atendimento { get; set; }

        [Column("apm_med")]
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
