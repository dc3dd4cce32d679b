/*
 * Adds nothing to DataTypeExtensionBase; HanaDriverConfig registers its type as
 * DataTypeExtensionClass.
 */
namespace SapHana.Metadata {
    internal sealed class HanaDataTypeExtensions : DataTypeExtensionBase {
    }
}
