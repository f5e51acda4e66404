using System;
using System.Collections;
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

            NetonProtocol sent = new NetonProtocol();
            sent.message = msg;
            int total;
            byte[] frame = sent.Pack(out total);

            NetonProtocol received = new NetonProtocol();
            Assert.True(received.UnpackHeader(frame));
            Assert.Equal(total - NetonProtocol.HEADER_BUFFER_SIZE, received.size);
            byte[] body = new byte[received.size];
            Array.Copy(frame, NetonProtocol.HEADER_BUFFER_SIZE, body, 0, received.size);
            received.UnpackBody(body);

            NetonMsgLogin back = Assert.IsType<NetonMsgLogin>(received.message);
            Assert.Equal("t-1", back.transaction);
            Hashtable backPayload = back.GetPayloadHashtable();
            Assert.Equal(1001, Convert.ToInt32(backPayload["uin"]));
            Assert.Equal("abc", backPayload["device_id"]);
        }
    }
}
