using System;
using System.Data.Common;
using System.Reflection;

namespace SapHana.Metadata
{
	/// <summary>
	/// An ADO.NET provider loaded by assembly name: the first DbProviderFactory in the assembly,
	/// through its static Instance field, creates the connections. The assembly is loaded on first
	/// use, so a missing provider fails only when a connection is made.
	/// </summary>
	internal class ProviderAssembly
	{
		private readonly string assemblyName;
		private DbProviderFactory factory;

		protected ProviderAssembly(string assemblyName)
		{
			this.assemblyName = assemblyName;
		}

		public static ProviderAssembly W(string assemblyName)
		{
			return new ProviderAssembly(assemblyName);
		}

		/// <summary>The provider whose assembly is named like its namespace, e.g. Microsoft.Data.Sqlite.</summary>
		public static ProviderAssembly FromNamespace(string providerNamespace)
		{
			return new ProviderAssembly(providerNamespace);
		}

		public DbConnection CreateConnection()
		{
			if (factory == null)
			{
				Assembly assembly = Assembly.Load(new AssemblyName(assemblyName));
				foreach (Type type in assembly.GetExportedTypes())
				{
					if (typeof(DbProviderFactory).IsAssignableFrom(type) && !type.IsAbstract)
					{
						FieldInfo instance = type.GetField("Instance", BindingFlags.Public | BindingFlags.Static);
						if (instance != null)
						{
							factory = (DbProviderFactory)instance.GetValue(null);
							break;
						}
					}
				}
				if (factory == null)
				{
					throw new MetaException("No ADO.NET provider factory was found in " + assemblyName + ".");
				}
			}
			return factory.CreateConnection();
		}
	}
}
