/*
 * Buffers one reply packet while it arrives: Write appends bytes under the lock and wakes waiting
 * readers, and each read first calls WaitFor until enough bytes past the position have arrived,
 * then copies them.
 */
using System;
using System.IO;
using System.Threading;

namespace SapHana.Metadata
{
	/// <summary>
	/// Reader over one reply packet of a known size whose bytes arrive from the connection while
	/// it is read: Write appends what arrived, and a read waits until its bytes are there, for at
	/// most DefaultTimeout milliseconds (0 or less waits without limit).
	/// </summary>
	internal sealed class ReplyStream : BinaryReaderBase
	{
		public static int DefaultTimeout = 10000;

		private readonly object gate = new object();
		private byte[] data;
		private int received;
		private int position;
		private int mark = -1;

		public ReplyStream(int size)
		{
			data = new byte[Math.Max(size, 0)];
		}

		public bool Write(byte[] buffer, int offset, int count)
		{
			lock (gate)
			{
				// Writing past the declared size grows the array to exactly the bytes written:
				// size 40, 40 received, 8 more gives 48.
				if (received + count > data.Length)
				{
					byte[] grown = new byte[received + count];
					Buffer.BlockCopy(data, 0, grown, 0, received);
					data = grown;
				}
				Buffer.BlockCopy(buffer, offset, data, received, count);
				received += count;
				// Wakes every reader blocked in WaitFor so each rechecks its own byte count.
				Monitor.PulseAll(gate);
				return true;
			}
		}

		public int GetPosition()
		{
			return position;
		}

		public override void Mark()
		{
			mark = position;
		}

		public override void Restore()
		{
			if (mark > -1)
			{
				position = mark;
			}
			// Clearing the mark makes a second Restore without a new Mark do nothing.
			mark = -1;
		}

		public override void Seek(int position)
		{
			this.position = position;
		}

		public override int Remaining()
		{
			lock (gate)
			{
				// Counts against the full packet size, so bytes not yet received are included.
				return data.Length - position;
			}
		}

		public override bool HasRemaining()
		{
			return Remaining() > 0;
		}

		public override void Skip(int count)
		{
			WaitFor(count);
			position += count;
		}

		public override int ReadByte()
		{
			WaitFor(1);
			return data[position++] & 0xFF;
		}

		public override int ReadInto(byte[] buffer, int offset, int count)
		{
			WaitFor(count);
			lock (gate)
			{
				Buffer.BlockCopy(data, position, buffer, offset, count);
			}
			position += count;
			return count;
		}

		private void WaitFor(int count)
		{
			lock (gate)
			{
				int timeout = DefaultTimeout;
				// The deadline is fixed once, so the timeout bounds the whole wait, not each
				// wakeup.
				long deadline = Environment.TickCount64 + timeout;
				while (received < position + count)
				{
					if (timeout <= 0)
					{
						Monitor.Wait(gate);
						continue;
					}
					long left = deadline - Environment.TickCount64;
					if (left <= 0)
					{
						throw new IOException(ErrorMessages.Format("Failed to parse the reply packet, {0}", "Timeout"));
					}
					Monitor.Wait(gate, (int)left);
				}
			}
		}
	}
}
