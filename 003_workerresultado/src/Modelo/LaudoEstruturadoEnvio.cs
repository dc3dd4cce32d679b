/*
 * Carries one structured report for sending: patient, class, service, category, visit, provider
 * and document identifiers, the document status, its content as a base64 string and a list of
 * coded result entries. Both classes are plain holders. Their constructors copy each argument into
 * a public settable property one to one, with no checks or conversion, so any value, null
 * included, is stored as given.
 */
using System;
using System.Collections.Generic;

namespace worker_resultado.Modelo
{
    public class LaudoEstruturadoEnvio
    {
        public Int32 pacienteCodigo { get; set; }
        public string? pacienteNome { get; set; }

        public string? classeTipo { get; set; }
        public string? classeCodigo { get; set; }
        public string? classeNome { get; set; }

        public string? servicoCodigo { get; set; }
        public string? servicoNome { get; set; }

        public Int32? categoriaCodigo { get; set; }
        public string? categoriaNome { get; set; }
        public Int16? atendimentoSerie { get; set; }
        public Int32? atendimentoNumero { get; set; }
        public DateTime? atendimentoData { get; set; }

        public Int32 prestadorCodigo { get; set; }
        public string? prestadorNome { get; set; }

        public DateTime documentoData { get; set; }
        public Int32 documentoSerie { get; set; }
        public Int32 documentoNumero { get; set; }
        public string documentoStatus { get; set; }
        
        /// <summary>
        /// Holds the content exactly as passed; nothing here checks that it is valid base64.
        /// </summary>
        public string base64 { get; set; }

        /// <summary>
        /// Not null right after construction, because the constructor replaces a null argument with
        /// an empty list; the public setter can still assign null later.
        /// </summary>
        public List<ResultadoLaudoEstruturado> resultado { get; set; }
        /// <summary>
        /// Parameter names differ from the properties only by a capital first letter. The trailing
        /// list is optional, so a caller with no result entries can omit it.
        /// </summary>
        public LaudoEstruturadoEnvio(
            Int32 PacienteCodigo,
            string PacienteNome,
            string ClasseTipo,
            string ClasseCodigo,
            string ClasseNome,
            string ServicoCodigo,
            string ServicoNome,
            Int32? CategoriaCodigo,
            string CategoriaNome,
            Int16? AtendimentoSerie,
            Int32? AtendimentoNumero,
            DateTime? AtendimentoData,
            Int32 PrestadorCodigo,
            string PrestadorNome,
            DateTime DocumentoData,
            Int32 DocumentoSerie,
            Int32 DocumentoNumero,
            string DocumentoStatus,
            string Base64,
            List<ResultadoLaudoEstruturado>? Resultados = null)
        {
            pacienteCodigo = PacienteCodigo;
            pacienteNome = PacienteNome;
            classeTipo = ClasseTipo;
            classeCodigo = ClasseCodigo;
            classeNome = ClasseNome;
            servicoCodigo = ServicoCodigo;
            servicoNome = ServicoNome;
            categoriaCodigo = CategoriaCodigo;
            categoriaNome = CategoriaNome;
            atendimentoSerie = AtendimentoSerie;
            atendimentoNumero = AtendimentoNumero;
            atendimentoData = AtendimentoData;
            prestadorCodigo = PrestadorCodigo;
            prestadorNome = PrestadorNome;
            documentoData = DocumentoData;
            documentoSerie = DocumentoSerie;
            documentoNumero = DocumentoNumero;
            documentoStatus = DocumentoStatus;
            base64 = Base64;
            resultado = Resultados ?? new List<ResultadoLaudoEstruturado>();
        }
    }

    /// <summary>
    /// One result line of the report, holding a code, an attribute and a value as three strings
    /// stored exactly as passed.
    /// </summary>
    public class ResultadoLaudoEstruturado
    {
        public string codigo { get; set; }
        public string atributo { get; set; }
        public string valor { get; set; }
        public ResultadoLaudoEstruturado(string Codigo, string Atributo, string Valor)
        {
            codigo = Codigo;
            atributo = Atributo;
            valor = Valor;
        }
    }
}
