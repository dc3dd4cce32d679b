namespace SapHana.Metadata
{
    /// <summary>One statement parameter: its name and its wire type code.</summary>
    internal sealed class ParameterInfo
    {
        public string parameterName;
        public int dataType;
    }
}
