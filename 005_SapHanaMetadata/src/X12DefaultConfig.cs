/*
 * SchemaBag subclass that only fixes its base arguments, naming X12 and edi.dat.
 */
namespace SapHana.Metadata
{
	internal sealed class X12DefaultConfig : SchemaBag
	{
		public X12DefaultConfig() : base("", "X12", "edi.dat")
		{
		}
	}
}
