namespace SapHana.Metadata
{
	/// <summary>
	/// The AMQP connection component that records and events belong to. It decides whether message
	/// values are shown as simple JSON (plain values, the default) or typed JSON.
	/// </summary>
	internal abstract class AmqpConnection : ConnectionContext
	{
		protected bool simpleJson = true;

		protected AmqpConnection(object owner) : base(owner)
		{
		}

		public bool UsesSimpleJson()
		{
			return simpleJson;
		}
	}
}
