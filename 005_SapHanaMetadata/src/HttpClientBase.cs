/*
 * Runs an HTTP request through subclass hooks and returns the buffered response body as a string.
 * Execute calls ConfigureRequest, sends with the given method, calls FinalizeRequest, then Finish.
 * Get, Post and Send are shortcuts that pass a null encoding. Response data reaches Content
 * through WriteChunk, and a buffering failure is kept in Error until Finish rethrows it. The
 * Report methods and OnHeader do nothing here.
 */
namespace SapHana.Metadata
{
    internal abstract class HttpClientBase
    {
        protected internal ContentBuffer Content = new ContentBuffer();
        /// <summary>
        /// Holds the first exception raised while buffering. Once it is set, WriteChunk drops later
        /// chunks and Finish throws it instead of returning content.
        /// </summary>
        protected internal EvaluationException Error;

        public HttpClientBase()
        {
        }

        public string Complete()
        {
            return this.Finish(null);
        }

        public string Post(HttpRequest request)
        {
            return this.Execute(request, "POST", null);
        }

        public void ReportHeaders(string name, string value, string expires, string domain, string path, bool secure)
        {
        }

        protected internal abstract void ConfigureRequest(HttpRequest request);
        protected internal abstract void FinalizeRequest(HttpRequest request);

        /// <summary>
        /// Each subclass hook must run in this order around SendRequest. Finish is the last step,
        /// so any error stored during sending surfaces here as a throw.
        /// </summary>
        public string Execute(HttpRequest request, string method, string encoding)
        {
            this.ConfigureRequest(request);
            request.SendRequest(method);
            this.FinalizeRequest(request);
            return this.Finish(encoding);
        }

        public void ReportNamedValue(string name, int code, string value)
        {
        }

        public void ReportEntry(string name, int code, string value)
        {
        }

        public string Finish(string encoding)
        {
            if (this.Error != null)
            {
                throw this.Error;
            }
            // When aYV holds for the encoding (as it does for the null passed by Get, Post and
            // Send), the content comes from u. Otherwise i receives the encoding before W builds
            // the string.
            if (StringUtil.aYV(encoding))
            {
                return this.Content.u();
            }
            this.Content.i(encoding);
            return this.Content.W();
        }

        public void ReportName(string name)
        {
        }

        public string Send(HttpRequest request, string method)
        {
            return this.Execute(request, method, null);
        }

        public void ReportFlags(string name, bool[] flags)
        {
        }

        public void ReportDetails(int code, string name, string value)
        {
        }

        public void ReportPayload(byte[] data, string name, string type, string value, bool[] flags)
        {
        }

        public void ReportCount(int count)
        {
        }

        public void ReportIndex(int index)
        {
        }

        public virtual void WriteChunk(int channel, byte[] buffer, int offset, int count)
        {
            // Only channel 1 is buffered. A stored error stops all further appends, so it is never
            // overwritten by a later failure.
            if ((channel == 1) && (this.Error == null))
            {
                try
                {
                    this.Content.q(buffer, offset, count);
                }
                catch (EvaluationException exception)
                {
                    this.Error = exception;
                }
            }
        }

        public void ReportStatus(int code, string description)
        {
        }

        public virtual void OnHeader(string field, string value)
        {
        }

        public void ReportCode(int code, string description)
        {
        }

        public void ReportLabel(int code, string label)
        {
        }

        public string Get(HttpRequest request)
        {
            return this.Execute(request, "GET", null);
        }
    }
}
