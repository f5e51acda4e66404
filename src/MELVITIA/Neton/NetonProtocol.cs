/*
 * Frames one message for the wire and reads it back. Pack writes a 5-byte prefix holding the
 * little-endian int code from NetonMsgTypes and a compressed flag, then the Bson form of the
 * message, optionally passed through zlib. It then backfills a 4-byte big-endian header made of a
 * 16-bit size, a version byte and a business-id byte. On receive the caller passes the 4 header
 * bytes to UnpackHeader, which leaves the body length in size, and then passes the body to
 * UnpackBody, which depends on that size.
 */
using System;
using System.IO;
using MELVITIA.Neton.CoreLibBson;
using MiscUtil.Conversion;
using MiscUtil.IO;
using zlib;

namespace MELVITIA.Neton
{
    public struct NetonProtocol
    {
        /// <summary>
        /// The header holds a ushort size, a byte version and a byte type, all big-endian, and the
        /// body starts right after it.
        /// </summary>
        public const int HEADER_BUFFER_SIZE = 4;
        /// <summary>
        /// On the wire this is the body length plus 2 for the version and type bytes; after
        /// UnpackHeader it holds the body length alone.
        /// </summary>
        public ushort size;
        public byte version;
        public byte type;

        /// <summary>
        /// The int form of the message code, written by BinaryWriter in little-endian order, unlike
        /// the header.
        /// </summary>
        public int dataType;
        public byte compressed;
        public object message;

        /// <summary>
        /// totalSize is the number of valid bytes in the returned array. MemoryStream.GetBuffer
        /// returns the whole internal buffer, which can be larger, so callers must send only the
        /// first totalSize bytes.
        /// </summary>
        public byte[] Pack(out int totalSize, bool compress = true)
        {
            if (message == null)
            {
                throw new Exception("Send a null message");
            }
            version = 1;
			type = (byte)NetonMsgTypes.GetBusinessId(message.GetType());
            compressed = compress ? (byte)1 : (byte)0;
            NetonMsgType value = NetonMsgTypes.GetCodeByType(message.GetType());

            if (value != null)
            {
                dataType = value.GetIntValue();
                using (MemoryStream stream = new MemoryStream())
                {
                    using (BinaryWriter bw = new BinaryWriter(stream))
                    {
                        // Reserves the header bytes, which are filled in at the end because the
                        // size is only known once the body is written.
                        bw.Seek(HEADER_BUFFER_SIZE, SeekOrigin.Begin);

                        bw.Write(this.dataType);
                        bw.Write(this.compressed);

                        try
                        {
                            if (compress)
                            {
                                //Compress the data after bson serialzied
                                byte[] bsonData;
                                using (MemoryStream bsonStream = new MemoryStream())
                                {
                                    using (BinaryWriter bsonWriter = new BinaryWriter(bsonStream))
                                    {
                                        bsonWriter.Seek(0, SeekOrigin.Begin);
                                        // The message is first serialized into its own buffer, so
                                        // the complete Bson image goes to zlib in a single write.
                                        Bson.Serialize(this.message, bsonWriter);
                                        bsonData = bsonStream.ToArray();
                                    }
                                }

                                {
                                    byte[] compressedData;
                                    using (MemoryStream outStream = new MemoryStream())
                                    {
                                        // Disposing the zlib stream finishes the compressed data
                                        // before ToArray reads the buffer; MemoryStream.ToArray
                                        // still works on a closed stream.
                                        using (ZOutputStream outZStream = new ZOutputStream(outStream, 0))
                                        {
                                            outZStream.Write(bsonData, 0, bsonData.Length);
                                        }
                                        compressedData = outStream.ToArray();
                                    }

                                    bw.Write(compressedData);
                                }
                            }
                            else
                            {
                                Bson.Serialize(this.message, bw);
                            }
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }

                        // The writer only moved forward after the initial seek, so this position
                        // equals the header plus the body length.
                        totalSize = (int)bw.Seek(0, SeekOrigin.Current);
                        using (EndianBinaryWriter ebw = new EndianBinaryWriter(EndianBitConverter.Big, stream))
                        {
                            ebw.Seek(0, SeekOrigin.Begin);
                            // For example, a 4-byte code, a 1-byte flag and a 20-byte payload give
                            // totalSize 29 and size 29 - 4 + 2 = 27. The 16-bit field holds at
                            // most 65535, so a body longer than 65533 bytes wraps under unchecked
                            // arithmetic.
                            this.size = (ushort)(totalSize - HEADER_BUFFER_SIZE + 2);
                            ebw.Write(this.size);
                            ebw.Write(this.version);
                            ebw.Write(this.type);
                        }

                        return stream.GetBuffer();
                    }
                }
            }

            // Reached when the runtime type has no registered code.
            throw new Exception("[NetonConnection] Unknown message type: " + message.GetType());
        }

        /// <summary>
        /// Needs at least the 4 header bytes. Returns false only when the announced size is exactly
        /// 2, which means an empty body.
        /// </summary>
        public bool UnpackHeader(byte[] header)
        {
            using (MemoryStream stream = new MemoryStream(header, false))
            {
                using (EndianBinaryReader r = new EndianBinaryReader(EndianBitConverter.Big, stream))
                {
                    this.size = r.ReadUInt16();
                    this.version = r.ReadByte();
                    this.type = r.ReadByte();
                    // The values just read are dropped, so both fields are 0 after this call.
                    this.version = 0;
                    this.type = 0;
                    // Removes the 2 bytes counted for version and type, leaving the body length:
                    // 27 becomes 25.
                    this.size -= 2;
                }
            }
            if (size <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Needs size from UnpackHeader. The body must hold at least size bytes, or the
        /// MemoryStream constructor throws.
        /// </summary>
        public void UnpackBody(byte[] body)
        {
            using (MemoryStream stream = new MemoryStream(body, 0, this.size, false))
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    this.dataType = reader.ReadInt32();
                    this.compressed = reader.ReadByte();


                    // Rebuilds the key from the int so it can be looked up in the table filled by
                    // NetonMsgTypes.
                    NetonMsgType msgType = new NetonMsgType(this.dataType);
                    Type type = NetonMsgTypes.GetTypeByCode(msgType);
                    if (type != null)
                    {
                        if (compressed != 0)
                        {
                            //Decompress first then Bson deserialize
                            using (MemoryStream compressedMs = new MemoryStream(body, (int)reader.BaseStream.Position, this.size - (int)reader.BaseStream.Position))
                            {
                                // The compressed data runs from after the 5-byte prefix up to
                                // size. It is inflated one byte at a time into this 4096-byte
                                // buffer, which is flushed when full and once more for any
                                // remainder.
                                byte[] buf = new byte[4096];
                                using (MemoryStream destMs = new MemoryStream())
                                {
                                    using (ZInputStream z = new ZInputStream(compressedMs))
                                    {
                                        int ch;
                                        int k = 0;
                                        while ((ch = z.Read()) != -1)
                                        {
                                            buf[k] = (byte)ch;
                                            k++;
                                            if (k == buf.Length)
                                            {
                                                destMs.Write(buf, 0, k);
                                                k = 0;
                                            }
                                        }
                                        if (k > 0)
                                        {
                                            destMs.Write(buf, 0, k);
                                        }
                                    }
                                    // Rewinds so Bson reads the inflated bytes from the start.
                                    destMs.Position = 0;
                                    using (BinaryReader r = new BinaryReader(destMs))
                                    {
                                        this.message = Bson.Deserialize(type, r);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Uncompressed Bson is read straight from the body, right after the
                            // 5-byte prefix.
                            this.message = Bson.Deserialize(type, reader);
                        }
                    }
                    else
                    {
                        // For unknown codes message is not assigned and keeps whatever value it
                        // held before.
                        LoggerSingleton<NetonLogger>.Warn("[NetonConnection] Received unknown message type: " + this.dataType, new object[0]);
                    }
                }
            }
        }
    }
}
