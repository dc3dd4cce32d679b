/*
 * Holds one settable static path value shared across the whole process.
 */
namespace Worker_Monitor_Geralaudo.Modelo
{
    public static class Constantes
    {
        public static string PATHGERALAUDO { get; set; }
    }
}
