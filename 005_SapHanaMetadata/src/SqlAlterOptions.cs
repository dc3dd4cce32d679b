namespace SapHana.Metadata
{
	/// <summary>What an ALTER TABLE action does.</summary>
	internal enum SqlAlterOptions
	{
		ADD_COLUMN,
		ALTER_COLUMN,
		DROP_COLUMN,
		RENAME_TABLE,
		RENAME_COLUMN
	}
}
