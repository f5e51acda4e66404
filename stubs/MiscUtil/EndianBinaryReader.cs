// Stand-in for MiscUtil (Jon Skeet): a binary reader of a chosen byte order, over System.Buffers.Binary.
using System;
using System.Buffers.Binary;
using System.IO;
using MiscUtil.Conversion;

namespace MiscUtil.IO
{
    /// <summary>
    /// Only ReadByte and ReadUInt16 are offered, of MiscUtil's many read methods; a stream that
    /// ends before the value is complete throws EndOfStreamException.
    /// </summary>
    public class EndianBinaryReader : IDisposable
    {
        private readonly EndianBitConverter mConverter;
        private readonly Stream mStream;
        private readonly byte[] mBuffer = new byte[2];

        public EndianBinaryReader(EndianBitConverter bitConverter, Stream stream)
        {
            mConverter = bitConverter;
            mStream = stream;
        }

        public byte ReadByte()
        {
            ReadExactly(1);
            return mBuffer[0];
        }

        public ushort ReadUInt16()
        {
            ReadExactly(2);
            return mConverter.IsBigEndian ? BinaryPrimitives.ReadUInt16BigEndian(mBuffer) : BinaryPrimitives.ReadUInt16LittleEndian(mBuffer);
        }

        private void ReadExactly(int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = mStream.Read(mBuffer, read, count - read);
                if (n <= 0)
                {
                    throw new EndOfStreamException();
                }
                read += n;
            }
        }

        public void Dispose()
        {
            mStream.Dispose();
        }
    }
}
