namespace SapHana.Metadata
{
    using System.Data.CData.SAPHANA;
    
    /// <summary>
    /// Provides an abstraction of a schema definition object.
    ///
    /// Description:
    ///     It allows a connection to retrieve information about schemas.
    /// </summary>
    internal class HanaSchemaProvider : SchemaProviderBase
    {
        /// <summary>
        /// The schema definition.
        /// </summary>
		private ISchemaDefinition schemaDefinition; 

        /// <summary>
        /// Initializes a new instance of the <see cref="HanaSchemaProvider"/> class.
        /// </summary>
        /// <param name="obj">
        /// The schema definition.
        /// </param>
        public HanaSchemaProvider(ISchemaDefinition obj)
        {
            // A null definition is accepted; the methods then return an empty list or null.
            this.schemaDefinition = obj;
        }

        /// <summary>
        /// Returns the names of all the available schemas.
        /// </summary>
        /// <returns>
        /// All the available schema names.
        /// </returns>
        public ItemList3<string> ListSchemaNames()
        {
            if (schemaDefinition == null)
            {
                // A new list on every call, so callers may modify it.
                return new ItemList3<string>();
            }

            return schemaDefinition.ListSchemas();
        }

        /// <summary>
        /// Returns the definition of the given schema.
        /// </summary>
        /// <param name="name">
        /// The name of the schema.
        /// </param>
        /// <returns>
        /// The definition of the schema.
        /// </returns>
        public string GetSchemaName(string name)
        {
            if (schemaDefinition == null)
            {
                // Null both when no definition is set and when the definition returns null.
                return null;
            }

            return schemaDefinition.GetSchema(name);
        }
    }
}
