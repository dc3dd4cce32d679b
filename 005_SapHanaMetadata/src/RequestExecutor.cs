using System;

namespace SapHana.Metadata
{
	/// <summary>
	/// Runs a script request (aag) and keeps, instead of throwing it, the error it ended with (q);
	/// the error is also written to the connection's log.
	/// </summary>
	internal sealed class RequestExecutor
	{
		private readonly DataConnection connection;
		private readonly ResponseSink sink;
		private readonly ObjectList2<ResponseException> errors = new ObjectList2<ResponseException>();

		public RequestExecutor(DataConnection connection, ResponseSink sink)
		{
			this.connection = connection;
			this.sink = sink;
		}

		public void aag()
		{
			try
			{
				sink.Run();
			}
			catch (Exception e)
			{
				if (connection != null)
				{
					connection.jo(e, 1);
				}
				errors.Add(new ResponseException(e));
			}
		}

		public ObjectList2<ResponseException> q()
		{
			return errors;
		}
	}
}
