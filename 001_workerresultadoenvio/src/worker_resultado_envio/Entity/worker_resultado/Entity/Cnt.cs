/*
 * Counter row keyed by type and series. GerarProximoId reads Numero, writes Numero + 1 and returns
 * that value, treating a null Numero as 0.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace worker_resultado_envio.Entity.worker_resultado.Entity
{
    [Table("CNT")]
    public class Cnt
    {
        [Key]
        [Column("CNT_SERIE")]
        public short Serie { get; set; }

        [Column("CNT_NUM")]
        public int? Numero { get; set; }

        [Key]
        [Column("CNT_TIPO")]
        [StringLength(3)]
        public string Tipo { get; set; } = string.Empty;

    }
}
