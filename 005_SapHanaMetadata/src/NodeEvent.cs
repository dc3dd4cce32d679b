namespace SapHana.Metadata
{
	/// <summary>
	/// The transaction schemas loaded into an EDI component, in load order (e). Components that
	/// work together share one (the translator hands its own to its writer).
	/// </summary>
	internal class NodeEvent
	{
		private readonly ObjectList schemas = new ObjectList();

		public ObjectList e()
		{
			return schemas;
		}

		/// <summary>The most recently loaded schema with this transaction set id, or null.</summary>
		internal ElementNode Find(string id)
		{
			for (int index = schemas.Count - 1; index >= 0; index--)
			{
				ElementNode schema = (ElementNode)schemas[index];
				if (EdiUtil.i(schema.i(), id))
				{
					return schema;
				}
			}
			return null;
		}

		internal void Add(ElementNode schema)
		{
			schemas.Add(schema);
		}
	}
}
