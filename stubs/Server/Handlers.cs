// Stand-in for the game's servers: the game server's request table (one method per request code, grouped by job in Handlers*.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using MELVITIA.Neton;

namespace GameServerStandIn
{
    /// <summary>
    /// Answers are {ret, status, data} payloads: ret = status = 0 with the data the client's handler reads, or
    /// a negative ret (= status) from NetonServerStatusCode with msg where the state can't satisfy the request.
    /// </summary>
    public partial class Handlers
    {
        private readonly PlayerState mState;
        private readonly StaticData mStatic;
        private readonly Dictionary<Type, Func<Request, Hashtable>> mTable = new Dictionary<Type, Func<Request, Hashtable>>();
        private readonly HashSet<string> mSessionIds = new HashSet<string>();

        public Handlers(PlayerState state, StaticData staticData)
        {
            mState = state;
            mStatic = staticData;
            RegisterLogin();
            RegisterFleet();
            RegisterGuild();
            RegisterSocial();
            RegisterBattle();
            RegisterTasks();
            RegisterShop();
            RegisterMisc();
        }

        private void On<T>(Func<Request, Hashtable> handler) where T : NetonMsg
        {
            mTable[typeof(T)] = handler;
        }

        public Hashtable Handle(Request request)
        {
            Func<Request, Hashtable> handler;
            if (!mTable.TryGetValue(request.Message.GetType(), out handler))
            {
                return Error(NetonServerStatusCode.FAILURE, "no handler for " + request.Message.GetType().Name);
            }
            lock (mState)
            {
                bool opensSession = request.Message is NetonMsgLogin || request.Message is NetonMsgLoginByUSDK || request.Message is NetonMsgReconnect;
                if (!opensSession && !mSessionIds.Contains(request.Str("sessionid")))
                {
                    return Error(NetonServerStatusCode.SESSION_ID_INVALID, "session id invalid");
                }
                try
                {
                    return handler(request);
                }
                catch (Exception e)
                {
                    Console.WriteLine("[game] {0} failed: {1}", request.Message.GetType().Name, e);
                    return Error(NetonServerStatusCode.FAILURE, e.Message);
                }
            }
        }

        private string NewSession(Request request)
        {
            string id = Guid.NewGuid().ToString("N");
            mSessionIds.Add(id);
            request.Session.SessionId = id;
            return id;
        }

        private string StaticShipCode(int protypeId)
        {
            Hashtable protype = mStatic.BattleShip(protypeId);
            return protype == null ? string.Empty : protype["ship_code"] as string;
        }

        /// <summary>
        /// The answer also carries the server time (timestamp, outside data: where the client's battle
        /// handlers read the casting time).
        /// </summary>
        private static Hashtable Ok(Hashtable data)
        {
            var answer = new Hashtable();
            answer["ret"] = 0;
            answer["status"] = 0;
            answer["timestamp"] = PlayerState.Now();
            answer["data"] = data ?? new Hashtable();
            return answer;
        }

        /// <summary>
        /// ret 0 with data that also carries user_info_changed (the client applies it to the local player).
        /// </summary>
        private Hashtable OkChanged(Hashtable data)
        {
            data = data ?? new Hashtable();
            data["user_info_changed"] = mState.UserInfoChanged();
            return Ok(data);
        }

        private static Hashtable Error(NetonServerStatusCode code, string message)
        {
            var answer = new Hashtable();
            answer["ret"] = (int)code;
            answer["status"] = (int)code;
            answer["msg"] = message;
            return answer;
        }

        private static Hashtable Data(params object[] keysAndValues)
        {
            var data = new Hashtable();
            for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
            {
                data[(string)keysAndValues[i]] = keysAndValues[i + 1];
            }
            return data;
        }
    }
}
