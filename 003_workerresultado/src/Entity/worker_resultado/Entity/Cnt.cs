/*
 * Maps the CNT table, where a series and a three-character type together mark a row holding an
 * optional number.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace worker_resultado.Entity.worker_resultado.Entity
{
    [Table("CNT")]
    public class Cnt
    {
        [Key]
        [Column("CNT_SERIE")]
        public short Serie { get; set; }

        [Key]
        [Column("CNT_TIPO")]
        [StringLength(3)]
        public string Tipo { get; set; } = string.Empty;

        [Column("CNT_NUM")]
        public int? Numero { get; set; }
    }

}
