/*
 * Drives NetonClient's heartbeat and request-timeout logic through a ScriptedGateway, pumping
 * ScriptedGateway.Run until a condition holds or the given seconds pass. The client compares
 * wall-clock times, so each test ages one private timestamp with MoveBack instead of sleeping. It
 * then checks how many heartbeat messages the gateway received, the client's retry flag and any
 * recorded disconnect reason. TestEngine.Init runs first in every test, before the gateway is
 * created.
 */
using System;
using System.Collections;
using System.Reflection;
using MELVITIA.Neton;
using Xunit;

namespace Game.Tests.Neton
{
    /// <summary>
    /// NetonClient.CheckTimeouts: heartbeats and request timeouts. The client measures them on the wall clock
    /// (DateTime.Now); instead of waiting 6 s the tests move the client's last beat times back.
    /// </summary>
    public class HeartbeatTests
    {
        /// <summary>
        /// Reads the named private DateTime field of the NetonClient singleton through reflection
        /// and writes it back earlier by the given seconds. A 6.5 s move therefore makes the client
        /// see its 6 s interval as already elapsed. A wrong field name makes GetField return null,
        /// and the call throws.
        /// </summary>
        static void MoveBack(string field, double seconds)
        {
            FieldInfo f = typeof(NetonClient).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance);
            f.SetValue(NetonClient.Instance, ((DateTime)f.GetValue(NetonClient.Instance)).AddSeconds(-seconds));
        }

        [Fact]
        public void Heartbeat_FirstAtConnectThenSixSecondsAfterTheLastReply()
        {
            TestEngine.Init();
            using (var gateway = new ScriptedGateway())
            {
                gateway.Connect();
                // Connecting alone triggers the first beat; the 5 s is only an upper bound for the
                // pump loop.
                Assert.True(ScriptedGateway.Run(() => gateway.Count<NetonMsgHeartBeat>() == 1, 5), "first beat at connect");
                // The reply arrives; within 6 s of it no beat follows.
                ScriptedGateway.Run(() => false, 0.5);
                // After half a second, with the reply in, the count must still be one.
                Assert.Equal(1, gateway.Count<NetonMsgHeartBeat>());

                // Ageing the last reply time, not the send time, is what schedules the regular
                // next beat.
                MoveBack("lastHeartbeatMsgRecvTime", 6.5);
                Assert.True(ScriptedGateway.Run(() => gateway.Count<NetonMsgHeartBeat>() == 2, 5), "next beat 6 s after the reply");
                // An answered beat keeps the client out of retry mode.
                Assert.False(NetonClient.Instance.IsRetryingHeartbeat);
                Assert.Empty(gateway.Disconnects);
            }
        }

        [Fact]
        public void Heartbeat_AMissRetriesAndASecondMissDisconnectsWithTimeout()
        {
            TestEngine.Init();
            using (var gateway = new ScriptedGateway())
            {
                // With AnswerBeats off the gateway never replies, so only the send time can age
                // into a miss.
                gateway.AnswerBeats = false;
                gateway.Connect();
                Assert.True(ScriptedGateway.Run(() => gateway.Count<NetonMsgHeartBeat>() == 1, 5));

                // First miss: the client sends a retry beat but stays connected.
                MoveBack("lastHeartbeatSentTime", 6.5);
                Assert.True(ScriptedGateway.Run(() => gateway.Count<NetonMsgHeartBeat>() == 2, 5), "retry beat");
                Assert.True(NetonClient.Instance.IsRetryingHeartbeat);
                Assert.True(NetonClient.Instance.IsConnected);

                // A second miss while retrying ends the link with DisconnectReason.Timeout, and no
                // third beat is sent, hence the count of 2.
                MoveBack("lastHeartbeatSentTime", 6.5);
                Assert.True(ScriptedGateway.Run(() => gateway.Disconnects.Count > 0, 5), "disconnected");
                Assert.Equal(NetonConfig.DisconnectReason.Timeout, gateway.Disconnects[0]);
                Assert.False(NetonClient.Instance.IsConnected);
                Assert.Equal(2, gateway.Count<NetonMsgHeartBeat>());
            }
        }

        [Fact]
        public void RequestWithoutAnswer_GetsTheLocalTimeoutReply()
        {
            TestEngine.Init();
            using (var gateway = new ScriptedGateway())
            {
                gateway.Connect();
                NetonTalk timedOut = null;
                bool answered = false;
                // The last two arguments are the 0.3 s timeout and the callback that receives the
                // timed-out talk; the answer callback must never run.
                NetonUtils.SendNetonMsg(new NetonMsgLogin(new Hashtable()), t => answered = true, 0.3f, t => timedOut = t);

                Assert.True(ScriptedGateway.Run(() => timedOut != null, 5), "timed out");
                Assert.False(answered);
                Assert.Equal(1, gateway.Count<NetonMsgLogin>());
                // The timeout reply is built locally: Timedout() holds, the payload carries
                // error_type 75 and status -1, and the talk counts as failed.
                NetonMsg reply = timedOut.GetResponseMsg();
                Assert.True(reply.Timedout());
                Assert.Equal(75, Convert.ToInt32(reply.GetPayloadHashtable()["error_type"]));
                Assert.Equal(-1, Convert.ToInt32(reply.GetPayloadHashtable()["status"]));
                Assert.True(timedOut.IsRequestFailed());
                // A request timeout sends a retry beat at once.
                Assert.True(ScriptedGateway.Run(() => gateway.Count<NetonMsgHeartBeat>() >= 2, 2));
            }
        }
    }
}
