// Stand-in for the game's servers: shop (sinf, bgod, bcht, bshp), gift packs (ugft, urgf), orders (uhco, pcqy) and CD keys (cdky).
using System.Collections;
using MELVITIA.Neton;
using Telnenex.SailCraft.Game.UI.Dialog;

namespace GameServerStandIn
{
    /// <summary>
    /// State: "shop" {chest, iap, gold, fresh_ship{left_time_to_fresh, ship_list}} in the client's shapes (each
    /// item with id and cost{gold, gem, real ...}); "gift_packs" {first_iap_info, on_sale_gift, super_iap_list} in the
    /// client's shapes (status 1, a super gift's 101, on sale; 2 arrived; 3 received);
    /// "orders" {order id: {product_id, paid}}; "cdkeys" {key: {gold, gem, ..., received once used}}. Orders are
    /// never paid by the server itself: only MarkOrderPaid (a test's call) pays one.
    /// </summary>
    public partial class Handlers
    {
        private static readonly Hashtable PlainChestResult = new Hashtable { { "gold", 0 }, { "cards", new ArrayList() }, { "ship_battle", new ArrayList() } };
        private static readonly string[] CardColors = { "orange", "violet", "blue" };
        private readonly System.Random mChestRandom = new System.Random(20261214);

        private void RegisterShop()
        {
            On<NetonMsgShop>(r => Ok((Hashtable)PlayerState.Copy(PlayerState.Table(mState.Root, "shop"))));
            On<NetonMsgShopBuyGold>(BuyGold);
            On<NetonMsgShopBuyChest>(BuyChest);
            On<NetonMsgShopBuyBattleShip>(BuyBattleShip);
            On<NetonMsgPullGiftPackage>(r => Ok((Hashtable)PlayerState.Copy(PlayerState.Table(mState.Root, "gift_packs"))));
            On<NetonMsgReceiveGiftPackage>(ReceiveGiftPackage);
            On<NetonMsgCreateOrder>(CreateOrder);
            On<NetonMsgQueryOrderInfo>(QueryOrder);
            On<NetonMsgCDKeyExchange>(ExchangeCDKey);
        }

        private Hashtable Shop { get { return PlayerState.Table(mState.Root, "shop"); } }

        /// <summary>
        /// bgod (id): the gold item's cost (gems) buys its count of gold.
        /// </summary>
        private Hashtable BuyGold(Request r)
        {
            Hashtable item = mState.FindById(PlayerState.List(Shop, "gold"), "id", r.Int("id"));
            if (item == null)
            {
                return Error(NetonServerStatusCode.FAILURE, "no such item");
            }
            if (!PayCost(PlayerState.Table(item, "cost")))
            {
                return Error(NetonServerStatusCode.GEM_NOT_ENOUGH, "not enough gems");
            }
            mState.Add("gold", PlayerState.ToInt(item["count"]));
            return OkChanged(new Hashtable());
        }

        /// <summary>
        /// bcht (id): the chest item's cost buys one chest (one of its left_buy_times when limited), opened at once.
        /// </summary>
        private Hashtable BuyChest(Request r)
        {
            Hashtable item = mState.FindById(PlayerState.List(Shop, "chest"), "id", r.Int("id"));
            if (item == null)
            {
                return Error(NetonServerStatusCode.FAILURE, "no such chest");
            }
            bool limited = PlayerState.ToInt(item["buy_limit"]) > 0;
            if (limited && PlayerState.ToInt(item["left_buy_times"]) <= 0)
            {
                return Error(NetonServerStatusCode.SPECIAL_CHEST_SOLD_OUT, "sold out");
            }
            if (!PayCost(PlayerState.Table(item, "cost")))
            {
                return Error(NetonServerStatusCode.GEM_NOT_ENOUGH, "not enough resources");
            }
            var data = Data("chest_result", OpenChest(item["chest_id"] as string, 0));
            if (limited)
            {
                item["left_buy_times"] = PlayerState.ToInt(item["left_buy_times"]) - 1;
                data["special_chest_info"] = PlayerState.Copy(item);
            }
            return OkChanged(data);
        }

        /// <summary>
        /// bshp (protype_id, buy_type 1 one card for cost, then cost rises by cost_increase; 2 all left cards for
        /// left_buy_cost, then the sum of the left cards' rising prices): the cards go to the owned ship of that
        /// prototype's ship code, or a new ship.
        /// </summary>
        private Hashtable BuyBattleShip(Request r)
        {
            Hashtable item = mState.FindById(PlayerState.List(PlayerState.Table(Shop, "fresh_ship"), "ship_list"), "protype_id", r.Int("protype_id"));
            if (item == null || PlayerState.ToInt(item["left_buy_times"]) <= 0)
            {
                return Error(NetonServerStatusCode.FRESH_SHIP_SOLD_OUT, "sold out");
            }
            bool all = r.Int("buy_type") == 2;
            int count = all ? PlayerState.ToInt(item["left_buy_times"]) : 1;
            if (!PayCost(PlayerState.Table(item, all ? "left_buy_cost" : "cost")))
            {
                return Error(NetonServerStatusCode.NEED_MORE_GOLD_UPPER_LIMIT, "not enough resources");
            }
            item["left_buy_times"] = PlayerState.ToInt(item["left_buy_times"]) - count;
            Hashtable cost = PlayerState.Table(item, "cost");
            cost["gold"] = PlayerState.ToInt(cost["gold"]) + PlayerState.ToInt(item["cost_increase"]) * count;
            int left = PlayerState.ToInt(item["left_buy_times"]);
            PlayerState.Table(item, "left_buy_cost")["gold"] = left * PlayerState.ToInt(cost["gold"])
                + PlayerState.ToInt(item["cost_increase"]) * left * (left - 1) / 2;
            Hashtable ship = AddCards(r.Int("protype_id"), count);
            if (ship == null)
            {
                return Error(NetonServerStatusCode.FAILURE, "unknown ship");
            }
            return OkChanged(Data("ship_battle", PlayerState.Copy(ship), "fresh_ship_changed", PlayerState.Copy(item)));
        }

        /// <summary>
        /// A chest of the TreasureChestProtype table opened with a seeded pseudo-random draw, scaled by the league's
        /// chest_output_factor (the player's league when leagueLevel is 0): gold between min_gold and max_gold; the
        /// guarantee's cards; then of total_card_count cards, total / the colour's card weight of each of orange, violet
        /// and blue (each of the whole total, as UITreasureChestInfo counts them), the rest white, each colour's on one
        /// level-1 ship of that colour (a lower colour where none is).
        /// The gold and cards are the player's; chest_result {gold, cards [{protype_id, card_number}], ship_battle}.
        /// </summary>
        private Hashtable OpenChest(string chestId, int leagueLevel)
        {
            Hashtable chest = mStatic.Row("TreasureChestProtype", "id", chestId);
            if (chest == null)
            {
                return (Hashtable)PlayerState.Copy(PlainChestResult);
            }
            if (leagueLevel <= 0)
            {
                leagueLevel = PlayerState.ToInt(PlayerState.Table(mState.Root, "leagueinfo")["current_league_level"]);
            }
            Hashtable league = mStatic.Row("LeagueData", "id", leagueLevel);
            double factor = league == null ? 1 : System.Convert.ToDouble(league["chest_output_factor"], System.Globalization.CultureInfo.InvariantCulture);
            int minGold = (int)System.Math.Floor(PlayerState.ToInt(chest["min_gold"]) * factor);
            int maxGold = (int)System.Math.Floor(PlayerState.ToInt(chest["max_gold"]) * factor);
            int total = (int)System.Math.Floor(PlayerState.ToInt(chest["total_card_count"]) * factor);
            int left = total;
            int gold = mChestRandom.Next(minGold, maxGold + 1);
            var counts = new System.Collections.Generic.Dictionary<int, int>();
            foreach (Hashtable guarantee in PlayerState.List(chest, "guarantee"))
            {
                Hashtable protype = mStatic.BattleShipByCode(guarantee["ship_code"] as string, 1);
                int number = PlayerState.ToInt(guarantee["number"]);
                if (protype != null && number > 0)
                {
                    int id = PlayerState.ToInt(protype["id"]);
                    counts[id] = (counts.ContainsKey(id) ? counts[id] : 0) + number;
                }
            }
            for (int c = 0; c <= CardColors.Length; c++)
            {
                int weight = c < CardColors.Length ? PlayerState.ToInt(chest[CardColors[c] + "_card_weight"]) : 1;
                int number = System.Math.Min(left, c < CardColors.Length ? (weight > 0 ? total / weight : 0) : left);
                Hashtable protype = number > 0 ? RandomShipOfColor(c) : null;
                if (protype != null)
                {
                    int id = PlayerState.ToInt(protype["id"]);
                    counts[id] = (counts.ContainsKey(id) ? counts[id] : 0) + number;
                    left -= number;
                }
            }
            mState.Add("gold", gold);
            var cards = new ArrayList();
            var ships = new ArrayList();
            foreach (var pair in counts)
            {
                cards.Add(Data("protype_id", pair.Key, "card_number", pair.Value));
                ships.Add(PlayerState.Copy(AddCards(pair.Key, pair.Value)));
            }
            return Data("gold", gold, "cards", cards, "ship_battle", ships);
        }

        /// <summary>A level-1 battleship of CardColors[color] (white past the end), or of the next lower colour.</summary>
        private Hashtable RandomShipOfColor(int color)
        {
            for (; color <= CardColors.Length; color++)
            {
                string name = color < CardColors.Length ? CardColors[color] : "white";
                var pool = new ArrayList();
                foreach (Hashtable ship in mStatic.Table("BattleShipProtype") as ArrayList ?? new ArrayList())
                {
                    if (PlayerState.ToInt(ship["level"]) == 1 && (ship["color"] as string) == name)
                    {
                        pool.Add(ship);
                    }
                }
                if (pool.Count > 0)
                {
                    return (Hashtable)pool[mChestRandom.Next(pool.Count)];
                }
            }
            return null;
        }

        /// <summary>
        /// Adds cards to the owned ship with the prototype's ship code, or makes a new ship of that prototype.
        /// </summary>
        private Hashtable AddCards(int protypeId, int count)
        {
            Hashtable protype = mStatic.BattleShip(protypeId);
            foreach (Hashtable owned in mState.BattleShips)
            {
                Hashtable ownedProtype = mStatic.BattleShip(PlayerState.ToInt(owned["protype_id"]));
                if (PlayerState.ToInt(owned["protype_id"]) == protypeId
                    || (protype != null && ownedProtype != null && (ownedProtype["ship_code"] as string) == (protype["ship_code"] as string)))
                {
                    owned["card_number"] = PlayerState.ToInt(owned["card_number"]) + count;
                    return owned;
                }
            }
            return protype == null ? null : NewBattleShip(protype, count);
        }

        /// <summary>
        /// urgf (first_iap_info | on_sale_gift | super_iap_info, each with the pack's gift_config_info.id): a pack
        /// that arrived (status 2, the on-sale gift's in content.status) is received (status 3), as the client shows the
        /// claim button at 2 only; its package_contents are the player's: gold, gems, the chest opened
        /// (chest_result) and a super gift's ships (ship_battle).
        /// </summary>
        private Hashtable ReceiveGiftPackage(Request r)
        {
            Hashtable packs = PlayerState.Table(mState.Root, "gift_packs");
            Hashtable gift = null;
            Hashtable status = null;
            if (r.Payload.ContainsKey("super_iap_info"))
            {
                int id = PlayerState.ToInt((r.Payload["super_iap_info"] as Hashtable ?? new Hashtable())["id"]);
                foreach (Hashtable super in PlayerState.List(packs, "super_iap_list"))
                {
                    if (PlayerState.ToInt(PlayerState.Table(super, "gift_config_info")["id"]) == id)
                    {
                        gift = status = super;
                    }
                }
            }
            else if (r.Payload.ContainsKey("on_sale_gift"))
            {
                gift = PlayerState.Table(packs, "on_sale_gift");
                status = PlayerState.Table(gift, "content");
            }
            else if (r.Payload.ContainsKey("first_iap_info"))
            {
                gift = status = PlayerState.Table(packs, "first_iap_info");
            }
            if (gift == null || PlayerState.ToInt(status["status"]) != 2)
            {
                return Error(NetonServerStatusCode.FAILURE, "gift not arrived");
            }
            status["status"] = 3;
            Hashtable contents = PlayerState.Table(PlayerState.Table(gift, "gift_config_info"), "package_contents");
            mState.Add("gold", PlayerState.ToInt((contents["gold"] as Hashtable ?? new Hashtable())["count"]));
            mState.Add("gem", PlayerState.ToInt((contents["gem"] as Hashtable ?? new Hashtable())["count"]));
            Hashtable chest = contents["chest"] as Hashtable;
            Hashtable chestResult = chest == null ? (Hashtable)PlayerState.Copy(PlainChestResult) : OpenChest(chest["chest_id"] as string, PlayerState.ToInt(chest["league_level"]));
            var ships = new ArrayList();
            foreach (Hashtable ship in PlayerState.List(contents, "ships"))
            {
                ships.Add(PlayerState.Copy(AddCards(PlayerState.ToInt(ship["protype_id"]), PlayerState.ToInt(ship["count"]))));
            }
            return OkChanged(Data("chest_result", chestResult, "ship_battle", ships));
        }

        /// <summary>
        /// uhco (product_id): a new unpaid order; data.product_order_id.
        /// </summary>
        private Hashtable CreateOrder(Request r)
        {
            string orderId = "order" + mState.NextId();
            PlayerState.Table(mState.Root, "orders")[orderId] = Data("product_id", r.Str("product_id"), "paid", false, "credited", false);
            return Ok(Data("product_order_id", orderId));
        }

        /// <summary>
        /// pcqy (trans_id): result -1 (unpaid) unless a test marked the order paid; then result 1 and, once,
        /// the iap item's num of gems.
        /// </summary>
        private Hashtable QueryOrder(Request r)
        {
            Hashtable orders = PlayerState.Table(mState.Root, "orders");
            Hashtable order = (orders[r.Str("order_id")] ?? orders[r.Str("trans_id")]) as Hashtable;
            if (order == null || !(order["paid"] is bool) || !(bool)order["paid"])
            {
                return Ok(Data("result", -1));
            }
            if (!(order["credited"] is bool && (bool)order["credited"]))
            {
                order["credited"] = true;
                Hashtable item = mState.FindById(PlayerState.List(Shop, "iap"), "iapid", order["product_id"]);
                mState.Add("gem", item == null ? 0 : PlayerState.ToInt(item["num"]));
            }
            return OkChanged(Data("result", 1));
        }

        public void MarkOrderPaid(string orderId)
        {
            lock (mState)
            {
                Hashtable order = PlayerState.Table(mState.Root, "orders")[orderId] as Hashtable;
                if (order != null)
                {
                    order["paid"] = true;
                }
            }
        }

        /// <summary>
        /// cdky (cdkey): a key of the state's cdkeys pays its resources once (data.packet_content {gem:{count}, gold:{count}});
        /// an unknown key answers EnumCDKeyErrorType.NotExist, a key already received HasReceived.
        /// </summary>
        private Hashtable ExchangeCDKey(Request r)
        {
            Hashtable keys = PlayerState.Table(mState.Root, "cdkeys");
            Hashtable reward = keys[r.Str("cdkey")] as Hashtable;
            if (reward == null || reward["received"] is bool)
            {
                return Error((NetonServerStatusCode)(reward == null ? EnumCDKeyErrorType.NotExist : EnumCDKeyErrorType.HasReceived), "invalid cd key");
            }
            reward["received"] = true;
            var content = new Hashtable();
            foreach (string key in new[] { "gold", "gem", "mineral", "honor" })
            {
                mState.Add(key, PlayerState.ToInt(reward[key]));
                content[key] = Data("count", PlayerState.ToInt(reward[key]));
            }
            return OkChanged(Data("packet_content", content, "chest_result", PlayerState.Copy(PlainChestResult)));
        }
    }
}
