using System;
using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>
	/// Queues MQTT client events raised off the dispatching thread (i/q with event arguments) and
	/// delivers them, in order, through the client when that thread calls i(). q() tells whether
	/// nothing is waiting (an event leaves the queue once delivered).
	/// </summary>
	internal sealed class DeferredDispatcher
	{
		private readonly MqttClient owner;
		private readonly Queue<Action> pending = new Queue<Action>();

		public DeferredDispatcher(MqttClient owner)
		{
			this.owner = owner;
		}

		private void Enqueue(Action action)
		{
			lock (pending) pending.Enqueue(action);
		}

		public void i(int id, string topic, int qos, byte[] payload, bool duplicate, bool retained)
		{
			Enqueue(() => owner.DispatchPublish(id, topic, qos, payload, duplicate, retained));
		}

		public void q(int id, string topic, int qos, byte[] payload, bool duplicate, bool retained)
		{
			Enqueue(() => owner.DispatchMessage(id, topic, qos, payload, duplicate, retained));
		}

		public void i(string topic, int qos, int reasonCode)
		{
			Enqueue(() => owner.NotifySubscribed(topic, qos, reasonCode));
		}

		public void i(string topic, int reasonCode)
		{
			Enqueue(() => owner.NotifyUnsubscribed(topic, reasonCode));
		}

		public void i(int id, int type, int packetIndex, int reasonCode)
		{
			Enqueue(() => owner.DispatchPacketAck(id, type, packetIndex, reasonCode));
		}

		public bool q()
		{
			lock (pending) return pending.Count == 0;
		}

		/// <summary>Delivers every queued event.</summary>
		public void i()
		{
			while (true)
			{
				Action next;
				lock (pending)
				{
					if (pending.Count == 0) return;
					next = pending.Peek();
				}
				try
				{
					next();
				}
				finally
				{
					lock (pending) pending.Dequeue();
				}
			}
		}
	}
}
