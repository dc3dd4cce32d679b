/*
 * Holds the fields of one result to be sent to a remote template API and turns them into the JSON
 * envelope that API takes. The constructor copies its arguments and trims the requesting and
 * executing professional names, codigoInterno and descricaoExames when they are not null. It also
 * gives uuid1, uuid2 and uuid3 a fresh GUID each. ToEnvelopeJson reads every public property by
 * reflection, keeps only non-null and non-blank values, and trims strings. It then drops osmSerie,
 * osmNum and pac_reg and wraps what is left under variables, beside the two callback settings.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace worker_resultado.Modelo
{
    public class ResultadoFenretixEnvio
    {
        /// <summary>
        /// No constructor parameter sets this, so it stays null, and is left out of the envelope,
        /// unless a caller assigns it afterwards.
        /// </summary>
        public string oidSistemaOrigem { get; set; }
        public string cnesExecutor { get; set; }

        /// <summary>
        /// osmSerie and osmNum, like pac_reg, stay on the object but are removed from the envelope;
        /// ExecutaTemplate takes series, number and patient register as separate arguments.
        /// </summary>
        public short? osmSerie { get; set; }
        public int? osmNum { get; set; }
        public string statusLaudo { get; set; }

        public string codCategoria { get; set; }

        public string ListasExamesAbreviados { get; set; }
        public string cpfPaciente { get; set; }

        public DateTime? dataHoraResultado { get; set; }

        public int? crmSolicitante { get; set; }
        public string nomeSolicitantenome { get; set; }

        public int? crmSolicitante2 { get; set; }
        public string nomeSolicitantenome2 { get; set; }

        public int? crmSolicitante3 { get; set; }
        public string nomeSolicitantenome3 { get; set; }

        public int? crmProfissionalExecutante { get; set; }
        public string nomeProfissionalExecutante { get; set; }

        public string linkPDF { get; set; }
        public string tipoArquivo { get; set; }

        public string idAtendimentoSistemaOrigem { get; set; }

        public string statusSolicitacao { get; set; }
        public string categoriaSolicitacao { get; set; }

        public string descricaoExamesAbreviados { get; set; }
        public string codigoTuss { get; set; }
        public string codigoInterno { get; set; }
        public string descricaoExames { get; set; }

        public DateTime? dataSolicitacao { get; set; }

        public int? pac_reg { get; set; }

        // UUIDs dinâmicos por instância
        public string uuid1 { get; set; }
        public string uuid2 { get; set; }
        public string uuid3 { get; set; }

        /// <summary>
        /// Serializa no formato do envelope esperado pela API Fenretix:
        /// { variables, sendToCallbackUrl, callbackUrl }
        /// Remove campos nulos e os que não devem ser enviados.
        /// </summary>
        public string ToEnvelopeJson(bool sendToCallbackUrl = false, string callbackUrl = "", bool indented = true)
        {
            // captura dinâmica das propriedades da classe
            var dict = new Dictionary<string, object>();
            // Every public property is read, so a property added to this class goes into variables
            // automatically unless it is null, blank or removed below. uuid1 to uuid3 are included
            // because they are non-blank strings.
            var props = this.GetType().GetProperties();
            foreach (var prop in props)
            {
                var val = prop.GetValue(this);
                if (val is string s)
                {
                    // Blank or whitespace strings are left out and everything else is trimmed, e.g.
                    // "  123 " goes out as "123".
                    if (!string.IsNullOrWhiteSpace(s)) dict[prop.Name] = s.Trim();
                }
                else if (val != null)
                {
                    // Dates and numbers pass through untouched; nulls are left out of the
                    // dictionary.
                    dict[prop.Name] = val;
                }
            }

            // remover campos que não devem ir
            dict.Remove("osmSerie");
            // Remove does nothing for an absent key, which is the case when the value was null;
            // e.g. a null osmNum never enters the dictionary and this call changes nothing.
            dict.Remove("osmNum");
            dict.Remove("pac_reg");

            // montar envelope final
            var envelope = new
            {
                variables = dict,
                sendToCallbackUrl,
                callbackUrl
            };

            // CamelCase only renames the envelope keys (variables, sendToCallbackUrl,
            // callbackUrl); dictionary keys keep the property names. WhenWritingNull does not
            // reach dictionary entries, so nulls are left out when the dictionary is built.
            var options = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
                WriteIndented = indented
            };

            // Dictionary keys keep their exact property names, so ListasExamesAbreviados is
            // written with its capital L. DateTime values come out in ISO 8601 form. callbackUrl
            // defaults to an empty string rather than null, so it is still written, as an empty
            // string.
            return JsonSerializer.Serialize(envelope, options);
        }

        /// <summary>
        /// Takes every property except oidSistemaOrigem and the three GUIDs. Strings other than the
        /// six trimmed ones are stored as given, and any stray spaces on them are trimmed only
        /// later, in ToEnvelopeJson.
        /// </summary>
        public ResultadoFenretixEnvio(
            string cnesExecutor,
            short? osmSerie,
            int? osmNum,
            string statusLaudo,
            string codCategoria,

            string ListasExamesAbreviados,
            string cpfPaciente,
            DateTime? dataHoraResultado,

            int? crmSolicitante,
            string nomeSolicitantenome,
            int? crmSolicitante2,
            string nomeSolicitantenome2,
            int? crmSolicitante3,
            string nomeSolicitantenome3,

            int? crmProfissionalExecutante,
            string nomeProfissionalExecutante,
            string linkPDF,
            string tipoArquivo,
            string idAtendimentoSistemaOrigem,

            string statusSolicitacao,
            string categoriaSolicitacao,

            string descricaoExamesAbreviados,
            string codigoTuss,
            string codigoInterno,
            string descricaoExames,

            DateTime? dataSolicitacao,
            int? pac_reg)
        {
            this.cnesExecutor = cnesExecutor;
            this.osmSerie = osmSerie;
            this.osmNum = osmNum;
            this.statusLaudo = statusLaudo;
            this.codCategoria = codCategoria;

            this.ListasExamesAbreviados = ListasExamesAbreviados;
            this.cpfPaciente = cpfPaciente;
            this.dataHoraResultado = dataHoraResultado;

            this.crmSolicitante = crmSolicitante;
            // The ?. keeps a null name null instead of throwing, and a name of only spaces becomes
            // an empty string, which ToEnvelopeJson then leaves out.
            this.nomeSolicitantenome = nomeSolicitantenome?.Trim();
            this.crmSolicitante2 = crmSolicitante2;
            this.nomeSolicitantenome2 = nomeSolicitantenome2?.Trim();
            this.crmSolicitante3 = crmSolicitante3;
            this.nomeSolicitantenome3 = nomeSolicitantenome3?.Trim();

            this.crmProfissionalExecutante = crmProfissionalExecutante;
            this.nomeProfissionalExecutante = nomeProfissionalExecutante?.Trim();
            this.linkPDF = linkPDF;
            this.tipoArquivo = tipoArquivo;
            this.idAtendimentoSistemaOrigem = idAtendimentoSistemaOrigem;

            this.statusSolicitacao = statusSolicitacao;
            this.categoriaSolicitacao = categoriaSolicitacao;

            this.descricaoExamesAbreviados = descricaoExamesAbreviados;
            this.codigoTuss = codigoTuss;
            this.codigoInterno = codigoInterno?.Trim();
            this.descricaoExames = descricaoExames?.Trim();

            this.dataSolicitacao = dataSolicitacao;
            this.pac_reg = pac_reg;
            // A new GUID per instance, so two objects built from the same arguments still produce
            // different envelopes.
            this.uuid1 = Guid.NewGuid().ToString();
            this.uuid2 = Guid.NewGuid().ToString();
            this.uuid3 = Guid.NewGuid().ToString();
        }
    }
}
