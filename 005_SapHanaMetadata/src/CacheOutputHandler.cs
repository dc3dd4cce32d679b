/*
 * FlushOutput wraps the attribute item in a ResultNode, calls its v with true and hands it to the
 * sink. With a null sink it does nothing.
 */
namespace SapHana.Metadata {
    internal sealed class CacheOutputHandler : KeywordHandler {
        OutputSink sink;
        public CacheOutputHandler(OutputSink output) {
            sink = output;
        }

        public void FlushOutput(ExecutionContext context, AttributeItem ip) {
            if(sink is object) {
                var to = new ResultNode(ip);
                to.v(true);
                sink.Za(to);
            }
        }
    }
}
