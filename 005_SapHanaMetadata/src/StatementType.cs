namespace SapHana.Metadata
{
	/// <summary>The kind of SQL statement a parser holds, read from the statement or its first keyword.</summary>
	internal enum StatementType
	{
		UNKNOWN,
		SELECT,
		SELECTINTO,
		INSERT,
		UPSERT,
		UPDATE,
		DELETE,
		GETDELETED
	}
}
