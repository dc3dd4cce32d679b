using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>The function context of one FunctionFormula, bound to its connection and operands.</summary>
	internal sealed class FunctionContext : FunctionEvaluationContext
	{
		private readonly ConnectionWrapper connection;
		private readonly ItemList3<IFormula> operands;

		public FunctionContext(ConnectionWrapper connection, ItemList3<IFormula> operands)
		{
			this.connection = connection;
			this.operands = operands;
		}

		public ConnectionWrapper GetConnection()
		{
			return this.connection;
		}

		public ItemList3<IFormula> GetOperands()
		{
			return this.operands;
		}
	}
}
