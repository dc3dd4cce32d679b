/*
 * Holds authentication settings as plain mutable strings: an endpoint, keys, pin values, admin and
 * client credentials and an oid, with no behavior.
 */
namespace worker_resultado.Modelo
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
    }
}
