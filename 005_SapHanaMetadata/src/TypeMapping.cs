/*
 * Holds one row of TypeMappingTable: the HANA type name, its type code, alternate name and linked
 * type, plus flags for whether a length and a scale may be written.
 */
namespace SapHana.Metadata
{
    internal sealed class TypeMapping
    {
        public string TypeName;
        public string AlternateTypeName;
        public int TypeCode;
        /// <summary>
        /// Holds the row's linked-type value, not a column length. HanaDialect branches on it.
        /// </summary>
        public int Size;
        public bool HasSize;
        public bool HasScale;

        public TypeMapping(string typeName, int typeCode, string alternateTypeName, int size, bool hasSize, bool hasScale)
        {
            this.TypeName = typeName;
            this.TypeCode = typeCode;
            this.AlternateTypeName = alternateTypeName;
            this.Size = size;
            this.HasSize = hasSize;
            this.HasScale = hasScale;
        }
    }
}
