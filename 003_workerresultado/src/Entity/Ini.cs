/*
 * Plain data holder with three string properties and no behavior.
 */
namespace worker_resultado.Entity;

public class Ini
{
    public string ini_ing_cod { get; set; }
    public string ini_cod { get; set; }
    public string ini_valor { get; set; }
}
