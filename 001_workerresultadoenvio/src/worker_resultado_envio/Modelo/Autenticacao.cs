/*
 * Mutable data holder for string settings such as url, key and client values, plus the integer
 * tp_versao; it has no behaviour, so unset strings stay null and tp_versao stays 0.
 */
namespace worker_resultado_envio.Modelo
{
    public class Autenticacao
    {
        public string url { get; set; }
        public string key { get; set; }
        public string pin_config { get; set; }
        public string pin_valor { get; set; }
        public string product_id { get; set; }
        public string admin_user { get; set; }
        public string admin_password { get; set; }
        public string client_key { get; set; }
        public string client_secret { get; set; }
        public string oid { get; set; }
        public int tp_versao { get; set; }
    }
}
