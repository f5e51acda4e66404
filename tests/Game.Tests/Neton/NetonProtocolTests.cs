/*
 * Checks the Neton wire format end to end. NetonProtocol.Pack builds a frame from a fixed-size
 * header plus a body, and UnpackHeader reads the body size back from that frame. UnpackBody then
 * rebuilds the message from its four-character type code through the NetonMsgTypes table. Separate
 * tests pin the individual header bytes, the code packing in both directions, the unknown-code
 * path, and the reflection-based Bson serializer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using MELVITIA.Neton.CoreLibBson;
using MELVITIA.Neton;
using Xunit;

namespace Game.Tests.Neton
{
    public class NetonProtocolTests
    {
        [Fact]
        public void PackedMessageUnpacksToItsTypeTransactionAndPayload()
        {
            TestEngine.Init();
            Hashtable payload = new Hashtable();
            payload["uin"] = 1001;
            payload["device_id"] = "abc";
            NetonMsgLogin msg = new NetonMsgLogin(payload);
            msg.transaction = "t-1";

            // Pack returns the whole frame and, through total, its length; the header takes
            // HEADER_BUFFER_SIZE bytes of it, so the size read back must equal the rest.
            NetonProtocol sent = new NetonProtocol();
            sent.message = msg;
            int total;
            byte[] frame = sent.Pack(out total);

            NetonProtocol received = new NetonProtocol();
            Assert.True(received.UnpackHeader(frame));
            Assert.Equal(total - NetonProtocol.HEADER_BUFFER_SIZE, received.size);
            // The body is sliced off after the header exactly as a receiver would, so UnpackBody
            // never sees header bytes.
            byte[] body = new byte[received.size];
            Array.Copy(frame, NetonProtocol.HEADER_BUFFER_SIZE, body, 0, received.size);
            received.UnpackBody(body);

            // The type code in the body picks NetonMsgLogin again, and both the transaction and
            // the payload survive the round trip.
            NetonMsgLogin back = Assert.IsType<NetonMsgLogin>(received.message);
            Assert.Equal("t-1", back.transaction);
            Hashtable backPayload = back.GetPayloadHashtable();
            // Convert.ToInt32 is used because the decoded number may come back boxed as another
            // integer type.
            Assert.Equal(1001, Convert.ToInt32(backPayload["uin"]));
            Assert.Equal("abc", backPayload["device_id"]);
        }

        [Fact]
        public void NetonMsgType_PacksFourAsciiCharsAndTheTableMapsCodesToTypes()
        {
            TestEngine.Init();
            // The expected constant fixes the byte order GetIntValue uses for "beat"; building a
            // type from the int and reading its string back must give the same four letters.
            Assert.Equal(0x62656174, new NetonMsgType("beat").GetIntValue());
            Assert.Equal("lgin", new NetonMsgType(new NetonMsgType("lgin").GetIntValue()).GetStringValue());

            Assert.Equal(typeof(NetonMsgLogin), NetonMsgTypes.GetTypeByCode(new NetonMsgType("lgin")));
            Assert.Equal("bslt", NetonMsgTypes.GetCodeByType(typeof(NetonMsgBattleShipList)).GetStringValue());
            // Codes and types missing from the table give null in both directions rather than
            // throwing.
            Assert.Null(NetonMsgTypes.GetTypeByCode(new NetonMsgType("zzzz")));
            // Defined but not registered.
            Assert.Null(NetonMsgTypes.GetCodeByType(typeof(NetonMsgPlayerStatus)));
        }

        [Fact]
        public void Pack_HeaderGivesBodyPlusTwoVersionOneAndTypeZeroOnlyForHeartbeats()
        {
            TestEngine.Init();
            NetonProtocol beat = new NetonProtocol();
            beat.message = new NetonMsgHeartBeat(new Hashtable());
            int total;
            byte[] frame = beat.Pack(out total);
            // The first two header bytes are a big-endian length equal to the body size plus 2,
            // i.e. total minus the header plus 2. Byte 2 is version 1, and byte 3 is the type
            // byte, 0 for a heartbeat.
            Assert.Equal(total - NetonProtocol.HEADER_BUFFER_SIZE + 2, (frame[0] << 8) | frame[1]);
            Assert.Equal(1, frame[2]);
            Assert.Equal(0, frame[3]);
            // Code little-endian on the wire, compressed flag 1.
            Assert.Equal("taeb", System.Text.Encoding.ASCII.GetString(frame, 4, 4));
            Assert.Equal(1, frame[8]);

            NetonProtocol login = new NetonProtocol();
            login.message = new NetonMsgLogin(new Hashtable());
            byte[] loginFrame = login.Pack(out total);
            // Any other message, a login here, puts 1 in byte 3.
            Assert.Equal(1, loginFrame[3]);
        }

        [Fact]
        public void UnpackBody_UnknownCodeLeavesTheMessageUnset()
        {
            TestEngine.Init();
            // A five-byte body holding the four type-code bytes in BitConverter's machine byte
            // order plus one zero byte; size is set by hand because no header was unpacked.
            byte[] body = new byte[5];
            BitConverter.GetBytes(new NetonMsgType("zzzz").GetIntValue()).CopyTo(body, 0);
            NetonProtocol received = new NetonProtocol();
            received.size = (ushort)body.Length;
            received.UnpackBody(body);
            // An unregistered code leaves message null instead of throwing.
            Assert.Null(received.message);
        }

        public enum Colour { Red, Green }

        /// <summary>
        /// One property per value kind the Bson serializer is expected to round-trip; Missing is
        /// never set, to show that a null property comes back null.
        /// </summary>
        public class Sample
        {
            public int Int { get; set; }
            public long Long { get; set; }
            public double Double { get; set; }
            public float Float { get; set; }
            public bool Bool { get; set; }
            public string Text { get; set; }
            public string Missing { get; set; }
            public Colour Colour { get; set; }
            public byte[] Bytes { get; set; }
            public DateTime When { get; set; }
            public List<int> List { get; set; }
            public string[] Array { get; set; }
            public Dictionary<string, object> Map { get; set; }
            public Sample Child { get; set; }
        }

        [Fact]
        public void Bson_RoundTripsTheValueTypesItSupports()
        {
            var map = new Dictionary<string, object>();
            map["a"] = 1;
            map["b"] = "x";
            var sample = new Sample
            {
                Int = -7, Long = 1L << 40, Double = 2.5, Float = 1.25f, Bool = true, Text = "h\u00e9llo",
                Colour = Colour.Green, Bytes = new byte[] { 1, 2, 255 }, When = new DateTime(2020, 5, 6, 7, 8, 9, 123, DateTimeKind.Utc),
                List = new List<int> { 3, 4 }, Array = new[] { "p", "q" }, Map = map, Child = new Sample { Int = 9, Text = "c" },
            };
            var stream = new MemoryStream();
            // Serialize writes through the BinaryWriter. Position must go back to 0 before
            // reading, or Deserialize would start at the end of the stream.
            Bson.Serialize(sample, new BinaryWriter(stream));
            stream.Position = 0;
            Sample back = (Sample)Bson.Deserialize(typeof(Sample), new BinaryReader(stream));

            Assert.Equal(-7, back.Int);
            Assert.Equal(1L << 40, back.Long);
            Assert.Equal(2.5, back.Double);
            Assert.Equal(1.25f, back.Float);
            Assert.True(back.Bool);
            Assert.Equal("h\u00e9llo", back.Text);
            Assert.Null(back.Missing);
            Assert.Equal(Colour.Green, back.Colour);
            Assert.Equal(new byte[] { 1, 2, 255 }, back.Bytes);
            // The DateTime is compared after ToUniversalTime, since its kind may change on the way
            // back; the milliseconds must survive.
            Assert.Equal(sample.When, back.When.ToUniversalTime());
            Assert.Equal(new List<int> { 3, 4 }, back.List);
            Assert.Equal(new[] { "p", "q" }, back.Array);
            // Values in the Dictionary<string, object> come back typed, so the int 1 compares
            // equal as an int and "x" as a string.
            Assert.Equal(1, back.Map["a"]);
            Assert.Equal("x", back.Map["b"]);
            Assert.Equal(9, back.Child.Int);
            Assert.Equal("c", back.Child.Text);
        }
    }
}
