/*
 * Holds no members, and the private constructor prevents instances from being created outside the
 * class.
 */
namespace SapHana.Metadata
{
    internal class SsoHelper
    {
        private SsoHelper()
        {
        }
    }
}
