/*
 * Joins several PDFs, given as base64 strings or byte arrays, into one PDF, copying their pages in
 * input order. MergeToBase64 decodes each string leniently and skips entries that are blank or not
 * base64. MergeBase64ToBase64 instead decodes strictly, cuts any bytes before the %PDF- header,
 * and hands the arrays to MergeToBytes, which makes the same cut again. Each merge path throws
 * InvalidOperationException when no page at all was copied.
 */
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using System;
using System.Collections.Generic;
using System.IO;

namespace worker_resultado.Services
{
    public static class Base64PdfMerger
    {
        /// <summary>
        /// Recebe N PDFs em Base64 (ordem desejada) e retorna 1 PDF em Base64.
        /// </summary>
        public static string MergeToBase64(IEnumerable<string> pdfsBase64)
        {
            using var outputDoc = new PdfDocument();

            int totalPages = 0;

            foreach (var b64 in pdfsBase64)
            {
                var bytes = TryGetPdfBytes(b64);
                if (bytes == null || bytes.Length == 0) continue;

                using var ms = new MemoryStream(bytes, writable: false);
                // Import mode is what lets PdfSharpCore copy pages from this document into another
                // one; bytes that decode but are not a readable PDF are not skipped here and reach
                // PdfReader.Open as they are.
                using var inputDoc = PdfReader.Open(ms, PdfDocumentOpenMode.Import);

                for (int i = 0; i < inputDoc.PageCount; i++)
                {
                    outputDoc.AddPage(inputDoc.Pages[i]); // copia a página pro documento final
                    totalPages++;
                }
            }

            // Reached with zero pages when the input is empty, when every entry was skipped, or
            // when the PDFs held no pages.
            if (totalPages == 0)
                throw new InvalidOperationException("Nenhum PDF válido encontrado para merge.");

            using var outMs = new MemoryStream();
            // Passing false leaves outMs open, so ToArray can still read it after saving.
            outputDoc.Save(outMs, false);
            return Convert.ToBase64String(outMs.ToArray());
        }

        /// <summary>
        /// Versão que grava o PDF final em arquivo.
        /// </summary>
        public static void MergeToFile(IEnumerable<string> pdfsBase64, string outputPath)
        {
            // Goes through base64 and back; File.WriteAllBytes replaces any existing file at
            // outputPath.
            var outB64 = MergeToBase64(pdfsBase64);
            File.WriteAllBytes(outputPath, Convert.FromBase64String(outB64));
        }

        /// <summary>
        /// Aceita:
        /// - Base64 puro: "JVBERi0xLjMK..."
        /// - DataURL: "data:application/pdf;base64,JVBERi0xLjMK..."
        /// </summary>
        private static byte[]? TryGetPdfBytes(string base64OrDataUri)
        {
            if (string.IsNullOrWhiteSpace(base64OrDataUri))
                return null;

            var s = base64OrDataUri.Trim();

            // Se vier como DataURL, remove o prefixo
            var idx = s.IndexOf("base64,", StringComparison.OrdinalIgnoreCase);
            // Base64 contains no comma, so plain base64 never matches. A data URL such as
            // data:application/pdf;base64,AAAA keeps only the text after the marker, here AAAA.
            if (idx >= 0)
                s = s[(idx + "base64,".Length)..];

            try
            {
                // Any decoding failure becomes null, which the caller treats like an empty entry
                // and skips.
                return Convert.FromBase64String(s);
            }
            catch
            {
                return null;
            }
        }

        public static byte[] Base64ToPdfBytesNormalized(string base64)
        {
            var s = (base64 ?? string.Empty).Trim();

            // aceita DataURL também (por segurança)
            var idx = s.IndexOf("base64,", StringComparison.OrdinalIgnoreCase);
            if (idx >= 0)
                s = s[(idx + "base64,".Length)..];

            // Unlike TryGetPdfBytes, a malformed string throws FormatException here, and a null
            // input becomes an empty string that decodes to zero bytes.
            var bytes = Convert.FromBase64String(s);
            return SliceFromPdfHeader(bytes);
        }

        public static byte[] MergeToBytes(IEnumerable<byte[]> pdfsBytes)
        {
            using var outputDoc = new PdfDocument();
            int totalPages = 0;

            foreach (var bytes in pdfsBytes)
            {
                if (bytes == null || bytes.Length == 0) continue;

                // Callers passing raw arrays directly get the same header cut that
                // MergeBase64ToBase64's inputs already had.
                var normalized = SliceFromPdfHeader(bytes); // blindagem extra

                using var ms = new MemoryStream(normalized, writable: false);
                using var inputDoc = PdfReader.Open(ms, PdfDocumentOpenMode.Import);

                for (int i = 0; i < inputDoc.PageCount; i++)
                {
                    outputDoc.AddPage(inputDoc.Pages[i]);
                    totalPages++;
                }
            }

            if (totalPages == 0)
                throw new InvalidOperationException("Nenhum PDF válido recebido para merge.");

            using var outMs = new MemoryStream();
            outputDoc.Save(outMs, false);
            return outMs.ToArray();
        }

        // Base64 -> Base64
        public static string MergeBase64ToBase64(IEnumerable<string> base64List)
        {
            var pdfBytesList = new List<byte[]>();

            foreach (var b64 in base64List)
            {
                if (string.IsNullOrWhiteSpace(b64)) continue;
                pdfBytesList.Add(Base64ToPdfBytesNormalized(b64));
            }

            var merged = MergeToBytes(pdfBytesList);
            return Convert.ToBase64String(merged);
        }

        // Remove lixo antes do %PDF-
        private static byte[] SliceFromPdfHeader(byte[] bytes)
        {
            var header = new byte[] { (byte)'%', (byte)'P', (byte)'D', (byte)'F', (byte)'-' };

            var idx = IndexOf(bytes, header);
            // Only a header found after index 0 causes a copy; with the header at 0 or absent, the
            // same array is returned unchanged. E.g. three junk bytes followed by %PDF- give idx 3
            // and a copy from byte 3 on.
            if (idx > 0)
                return bytes.AsSpan(idx).ToArray();

            return bytes;
        }

        private static int IndexOf(byte[] haystack, byte[] needle)
        {
            if (needle == null || needle.Length == 0) return 0;

            // The bound stops at the last start where the needle still fits; a haystack shorter
            // than five bytes skips the loop and yields -1.
            for (int i = 0; i <= haystack.Length - needle.Length; i++)
            {
                int j = 0;
                for (; j < needle.Length; j++)
                {
                    if (haystack[i + j] != needle[j]) break;
                }
                if (j == needle.Length) return i;
            }
            return -1;
        }

    }
}
