// Stand-in for outside engine code (EvdeFen.Sql): the warning a statement's reply carries, kept
// with its result set.
using System;

namespace EvdeFen.Sql
{
	internal class SQLWarning : Exception
	{
		public SQLWarning(string message) : base(message)
		{
		}
	}
}
