/*
 * Holds one exam-order result with its professionals and exams, and turns it into a JSON envelope
 * for sending. A caller fills an OsResultadoDTO and then calls ToEnvelopeJson. That method
 * rebuilds idAtendimentoSistemaOrigem from series and number, copies each non-null, non-blank
 * public property into a dictionary, and drops the numeric and PDF fields. It then wraps what is
 * left as the envelope body, together with the callback settings. The nested executor, requester
 * and exam objects are serialized as they stand inside their lists.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Encodings.Web;

namespace worker_resultado.DTOs
{
    /// <summary>
    /// Serves only as the outer scope for the nested classes below and has no members of its own.
    /// </summary>
    public class OsResultadosDTO
    {
        public sealed class OsResultadoDTO
        {
            public string? oidSistemaOrigem { get; set; }
            public string? cnesExecutor { get; set; }
            public short? osmSerie { get; set; }
            public int osmNum { get; set; }
            public int pac_reg { get; set; }
            public string? statusLaudo { get; set; }
            public string? codCategoria { get; set; }
            public string? descricaoCategoria { get; set; }
            public string? listasExamesAbreviados { get; set; }
            public string? cpfPaciente { get; set; }
            public DateTime? dataHoraResultado { get; set; }
            public DateTime? dataSolicitacao { get; set; }
            public string? uuid1 { get; set; }
            public string? uuid2 { get; set; }
            public string? uuid3 { get; set; }
            public string? conteudoPdfBase64 { get; set; }

            /// <summary>
            /// These lists start empty, so unless a caller sets one to null it is always written to
            /// the body, as [] when nothing was added.
            /// </summary>
            public List<ExecutantesDTO> profissionaisExecutantes { get; set; } = new();
            public List<SolicitanteDTO> profissionaisSolicitantes { get; set; } = new();
            public List<ExameDTO> exames { get; set; } = new();
            public int? rsp_num { get; set; }

            public string? tipo_envio { get; set; }
            public string? linkPDF { get; set; }
            public string tipoArquivo { get; set; }

            public string? idAtendimentoSistemaOrigem { get; set; }
            public string? statusSolicitacao { get; set; }
            public string? categoriaSolicitacao { get; set; }

            /// <summary>
            /// Calling this changes the object, because idAtendimentoSistemaOrigem is overwritten
            /// on every call and any value set earlier is lost. The default callbackUrl of "" is
            /// written as an empty string, since only null values are ignored.
            /// </summary>
            public string ToEnvelopeJson(bool sendToCallbackUrl = false, string callbackUrl = "", bool indented = true)
            {
                var dict = new Dictionary<string, object?>();

                // The digits are joined without a separator: series 1 and number 2345 give
                // "12345". A null series adds nothing, giving "2345". The result is never blank,
                // so it always reaches the body.
                idAtendimentoSistemaOrigem = osmSerie.ToString() + osmNum.ToString() ;

                // Reflection reads every public instance property, including the three lists, and
                // uses each property's own name as its dictionary key.
                foreach (PropertyInfo prop in GetType().GetProperties())
                {
                    var value = prop.GetValue(this);
                    if (value is string s)
                    {
                        // Blank strings are left out. For example, " " is omitted entirely and
                        // " ABC " is sent as "ABC". Strings inside the nested lists are not trimmed.
                        if (!string.IsNullOrWhiteSpace(s)) dict[prop.Name] = s.Trim();
                    }
                    else if (value != null)
                    {
                        dict[prop.Name] = value;
                    }
                }

                // Remover campos já padronizados
                dict.Remove(nameof(osmSerie));
                // Value-typed fields such as osmNum and pac_reg are never null, so they always
                // enter the dictionary and have to be taken out here to stay out of the body.
                dict.Remove(nameof(osmNum));
                dict.Remove(nameof(pac_reg));
                dict.Remove(nameof(rsp_num));
                dict.Remove(nameof(tipo_envio));
                dict.Remove(nameof(conteudoPdfBase64)); 


                // envelope
                var envelope = new
                {
                    Body = dict,
                    SendToCallbackUrl = sendToCallbackUrl,
                    CallbackUrl = callbackUrl
                };

                // The camel-case policy renames the envelope members to body, sendToCallbackUrl
                // and callbackUrl. Dictionary keys keep the exact property names, because renaming
                // keys would need DictionaryKeyPolicy.
                var options = new JsonSerializerOptions
                {
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
                    WriteIndented = indented,

                    // *** IMPORTANTE: não escapar acentos/unicode ***
                    Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
                };

                return JsonSerializer.Serialize(envelope, options);
            }

     
        }

        public sealed class ExecutantesDTO
        {
            public int? idProfissionalExecutante { get; set; }
            public int? crmProfissionalExecutante { get; set; }
            public string? nomeProfissionalExecutante { get; set; }
        }

        public sealed class SolicitanteDTO
        {
            public int? idProfissionalSolicitante { get; set; }
            public int? crmProfissionalSolicitante { get; set; }
            public string? nomeProfissionalSolicitante { get; set; }
        }

        public sealed class ExameDTO
        {
            public string? codigoTuss { get; set; }
            public string? descricaoProcedimento { get; set; }
            public string? cnesExecutor { get; set; }
            public string? codigoInterno { get; set; }
        }
    }
}
