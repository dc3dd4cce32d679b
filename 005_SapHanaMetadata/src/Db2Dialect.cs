using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>The SQL dialect of DB2: the base dialect with the provider's rebuild options.</summary>
	internal class Db2Dialect : Dialect
	{
		private readonly RebuildOptions options;

		public Db2Dialect(RebuildOptions options)
		{
			this.options = options;
		}

		public override RebuildOptions GetRebuildOptions()
		{
			return this.options ?? base.GetRebuildOptions();
		}
	}
}
