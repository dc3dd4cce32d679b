using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SapHana.Metadata
{
	/// <summary>
	/// Reader, socket, table and monitor helpers of the protocol clients: L opens a text reader over
	/// a stream (or gives a socket's remote port), e its remote address; A/Put store and F reads a
	/// table entry; C/CurrentThread give the running thread; Wait/m wait on a monitor for a time,
	/// Notify/NotifyAll wake its waiters, and so does v, which the dispatchers call inside their lock.
	/// </summary>
	internal static class ReaderFactory
	{
		public static TextReader L(ContentStream input, object encoding) { return ArrayUtil.xT(input, encoding); }
		public static int L(Socket socket) { return ((IPEndPoint)socket.RemoteEndPoint).Port; }
		public static string e(Socket socket) { return ((IPEndPoint)socket.RemoteEndPoint).Address.ToString(); }

		public static void A(Hashtable table, object key, object value) { table[key] = value; }
		public static void Put(Hashtable table, object key, object value) { table[key] = value; }
		public static object F(Hashtable table, object key) { return key == null ? null : table[key]; }

		public static Thread C() { return Thread.CurrentThread; }
		public static Thread CurrentThread() { return Thread.CurrentThread; }

		public static void Wait(object monitor, int milliseconds) { lock (monitor) Monitor.Wait(monitor, milliseconds); }
		public static void m(object monitor, int milliseconds) { Wait(monitor, milliseconds); }
		public static void Notify(object monitor) { lock (monitor) Monitor.Pulse(monitor); }
		public static void NotifyAll(object monitor) { lock (monitor) Monitor.PulseAll(monitor); }

		public static void v(object monitor) { NotifyAll(monitor); }
	}
}
