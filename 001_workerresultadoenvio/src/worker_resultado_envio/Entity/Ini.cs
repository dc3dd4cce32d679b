/*
 * Row read by f_busca_dupla_ini, matched on ini_ing_cod and ini_cod together.
 */
namespace worker_resultado_envio.Entity
{
    public class Ini
    {
        public string? ini_ing_cod { get; set; }

        public string? ini_cod { get; set; }

        public string? ini_valor { get; set; }
    }
}
