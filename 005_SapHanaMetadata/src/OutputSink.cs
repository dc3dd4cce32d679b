namespace SapHana.Metadata
{
    /// <summary>
    /// Receives what a running command produces: fM a signal, fS a request, fc an error (code and
    /// message), Ep output data, Ew extended (error stream) data, Za a result node. A sink takes
    /// the events it handles; those it does not implement are ignored.
    /// </summary>
    internal interface OutputSink
    {
        void fM(int code, string message)
        {
        }

        void fS(int code, string message)
        {
        }

        void fc(int code, string message)
        {
        }

        void Ep(byte[] data)
        {
        }

        void Ew(byte[] data)
        {
        }

        void Za(ResultNode node)
        {
        }
    }
}
