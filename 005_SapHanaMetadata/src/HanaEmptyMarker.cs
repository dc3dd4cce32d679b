namespace SapHana.Metadata
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Provides an empty marker object.
    /// </summary>
    [ComVisible(false)]
    internal class HanaEmptyMarker 
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HanaEmptyMarker"/> class.
        /// </summary>
        public HanaEmptyMarker()
        {
        }
    }
}
