using System.Reflection;
using System.Runtime.ExceptionServices;

namespace SapHana.Metadata
{
	/// <summary>Calls data-access methods for a proxy; the base calls each once, subclasses retry.</summary>
	internal class DataAccessInvoker
	{
		public DataAccessInvoker()
		{
		}

		/// <summary>Calls the method; an error of the method is rethrown as it was raised.</summary>
		public virtual object InvokeWithRetry(System.Delegate method, object[] args)
		{
			try
			{
				return method.DynamicInvoke(args);
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}
	}
}
