using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Worker_Monitor_Geralaudo.Entity
{
    /// <summary>
    /// The single [Key] here is overridden by the composite key configured in TemplateFenretixDb.
    /// </summary>
    [Table("TEMPLATE_FENRETIX")]
    public class TemplateFenretix
    {
        /// <summary>
        /// Only one part of the key; rows are unique by code, config and version together.
        /// </summary>
        [Key]
        [Column("TP_PIN_INT_COD")]
        public string TP_PIN_INT_COD { get; set; }

        [Column("TP_PIN_CONFIG")]
        public string TP_PIN_CONFIG { get; set; }

        [Column("TP_VERSAO")]
        public int TP_VERSAO { get; set; }

        [Column("TP_TEMPLATE")]
        public string TP_TEMPLATE { get; set; }

        [Column("TP_DTHR")]
        public DateTime TP_DTHR { get; set; }
    }
}
