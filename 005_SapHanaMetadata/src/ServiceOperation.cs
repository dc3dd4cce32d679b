namespace SapHana.Metadata
{
	/// <summary>
	/// Base of the operations a script runs (file commands, OAuth requests). Run carries out an
	/// operation given with parameters (RequestContext.IS); an operation that takes none refuses.
	/// </summary>
	internal abstract class ServiceOperation
	{
		protected internal virtual void Run(RequestContext context, OperationParams parameters)
		{
			throw new EvaluationException(GetType().Name, "The operation " + GetType().Name + " does not run with parameters.");
		}
	}
}
