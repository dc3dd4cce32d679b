/*
 * Static entry point that runs a new SamlResponseFinder over an HTML reply on each call.
 */
namespace SapHana.Metadata
{
   class SamlExtractor
    {
        private SamlExtractor()
        {
        }

        public static string ExtractSamlResponse(string html)
        {
            return new SamlResponseFinder().Extract(html);
        }
    }
}
