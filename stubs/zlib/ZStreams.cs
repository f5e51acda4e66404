// Stand-in for zlib.net (ComponentAce): zlib streams handed on to System.IO.Compression.ZLibStream.
using System.IO;
using System.IO.Compression;

namespace zlib
{
    /// <summary>
    /// Writes a zlib stream (header, deflate data, Adler-32) into the stream it wraps.
    /// Level 0 stores the data uncompressed; any other level compresses.
    /// </summary>
    public class ZOutputStream : Stream
    {
        private ZLibStream mZStream;

        public ZOutputStream(Stream output, int level)
        {
            // Levels 1 to 9 all become Optimal here, unlike zlib.net, which passes the level on to
            // deflate so each level gives its own trade-off.
            mZStream = new ZLibStream(output, level == 0 ? CompressionLevel.NoCompression : CompressionLevel.Optimal, true);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            mZStream.Write(buffer, offset, count);
        }

        public override void Flush()
        {
            mZStream.Flush();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && mZStream != null)
            {
                mZStream.Dispose();
                mZStream = null;
            }
            base.Dispose(disposing);
        }

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { throw new System.NotSupportedException(); } }
        public override long Position { get { throw new System.NotSupportedException(); } set { throw new System.NotSupportedException(); } }
        public override int Read(byte[] buffer, int offset, int count) { throw new System.NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new System.NotSupportedException(); }
        public override void SetLength(long value) { throw new System.NotSupportedException(); }
    }

    /// <summary>
    /// Reads the inflated bytes of the zlib stream it wraps; Read() gives one byte, or -1 at the end.
    /// </summary>
    public class ZInputStream : Stream
    {
        private ZLibStream mZStream;

        public ZInputStream(Stream input)
        {
            mZStream = new ZLibStream(input, CompressionMode.Decompress, true);
        }

        public int Read()
        {
            return mZStream.ReadByte();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return mZStream.Read(buffer, offset, count);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && mZStream != null)
            {
                mZStream.Dispose();
                mZStream = null;
            }
            base.Dispose(disposing);
        }

        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return false; } }
        public override long Length { get { throw new System.NotSupportedException(); } }
        public override long Position { get { throw new System.NotSupportedException(); } set { throw new System.NotSupportedException(); } }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) { throw new System.NotSupportedException(); }
        public override void SetLength(long value) { throw new System.NotSupportedException(); }
        public override void Write(byte[] buffer, int offset, int count) { throw new System.NotSupportedException(); }
    }
}
