/*
 * Stored payload record; GerarNwa fills it with a counter-drawn id, a description and the content.
 */
using Microsoft.EntityFrameworkCore;

namespace worker_resultado_envio.Entity
{
    public class Nwa
    {
        public int NwaId { get; set; }
        public string? NwaDescricao { get; set; }
        public string NwaXml { get; set; } = null!;
    }
}
