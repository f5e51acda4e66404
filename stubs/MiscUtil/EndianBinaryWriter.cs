// Stand-in for MiscUtil (Jon Skeet): a binary writer of a chosen byte order, over System.Buffers.Binary.
using System;
using System.Buffers.Binary;
using System.IO;
using MiscUtil.Conversion;

namespace MiscUtil.IO
{
    /// <summary>
    /// Only Seek and the byte and ushort writes are offered, of MiscUtil's many overloads, and
    /// Dispose flushes the stream before closing it.
    /// </summary>
    public class EndianBinaryWriter : IDisposable
    {
        private readonly EndianBitConverter mConverter;
        private readonly Stream mStream;
        private readonly byte[] mBuffer = new byte[2];

        public EndianBinaryWriter(EndianBitConverter bitConverter, Stream stream)
        {
            mConverter = bitConverter;
            mStream = stream;
        }

        public long Seek(int offset, SeekOrigin origin)
        {
            return mStream.Seek(offset, origin);
        }

        public void Write(byte value)
        {
            mStream.WriteByte(value);
        }

        public void Write(ushort value)
        {
            if (mConverter.IsBigEndian)
            {
                BinaryPrimitives.WriteUInt16BigEndian(mBuffer, value);
            }
            else
            {
                BinaryPrimitives.WriteUInt16LittleEndian(mBuffer, value);
            }
            mStream.Write(mBuffer, 0, 2);
        }

        public void Dispose()
        {
            mStream.Flush();
            mStream.Dispose();
        }
    }
}
