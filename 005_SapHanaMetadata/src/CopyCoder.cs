/*
 * Pass-through coder with method id 0, named Copy: it copies input stream 0 to output stream 0 in
 * 4096-byte chunks until a read returns zero or less.
 */
namespace SapHana.Metadata
{
    internal sealed class CopyCoder : Coder
    {
        public CopyCoder()
            : base(0)
        {
        }

        public override void Code()
        {
            IInputStream input = GetInStream(0);
            IOutputStream output = GetOutStream(0);
            byte[] array = new byte[4096];
            int num;
            while ((num = input.Read(array, 0, 4096)) > 0)
            {
                output.Write(array, 0, num);
            }
        }
    }
}
