/*
 * Checks guild membership logic in GuildUtils and the Guild model. Server-backed tests log in,
 * call GuildUtils or send a NetonMsgGuild, and wait with TestEngine.RunUntil for the gild reply.
 * They then reload the guild with op 5, so the assertions read MyGuild as the server now describes
 * it. CanPromoteAndDemote, CanSetGuildInfo and AcceptMemberJoin look only at the Guild and member
 * passed in, so they run without a server. CanKick takes the player, so it runs after login. The
 * last tests feed tables straight into LoadBaseInfo, Guild.Parse and GuildSymbol.Parse.
 */
using System.Collections;
using MELVITIA.Neton;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.ShipModels;
using Xunit;

namespace Game.Tests.Jobs
{
    public class GuildMembershipTests
    {
        /// <summary>
        /// Wraps a member's fields in the {info: {...}} shape that LoadBaseInfo reads from each
        /// entry of a members list.
        /// </summary>
        static Hashtable Member(int uin, int medal, int level, int memberType)
        {
            var info = new Hashtable { { "uin", uin }, { "medal", medal }, { "level", level }, { "member_type", memberType } };
            return new Hashtable { { "info", info } };
        }

        /// <summary>
        /// A member with only its position type set, which is enough for the permission checks.
        /// </summary>
        static GuildMemberData MemberOfType(int memberType)
        {
            return new GuildMemberData { guildMembersType = memberType };
        }

        [Fact]
        public void RequesetGuildInfo_LoadsTheOwnGuildWithMembersRankedByMedal()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                PlayerModel player = ShareData.Instance.LocalPlayer;
                bool done = false;
                GuildUtils.RequesetGuildInfo("g1", () => done = true);
                Assert.True(TestEngine.RunUntil(() => done), "gild op 5 answered");

                Guild guild = player.MyGuild;
                Assert.Equal("g1", guild.guildId);
                Assert.Equal("Sea Wolves", guild.guildName);
                Assert.Equal((int)GuildMemberType.BOSS, guild.guildPositionType);
                Assert.True(guild.HasLoadGuildDetails);
                // Members are ranked by medal, so the order is 10001, 20002, 20007. Ranks start at
                // 1, so the second member has rankInGuild 2.
                Assert.Equal(new[] { 10001, 20002, 20007 }, guild.GuildMembersList.ConvertAll(m => m.uin).ToArray());
                Assert.Equal(2, guild.GuildMembersList[1].rankInGuild);
                Assert.Equal((int)GuildMemberType.SENIOR_MENBER, GuildUtils.GetGuildMembersPosition(guild, 20002));
                // A uin with no member entry gives position 0.
                Assert.Equal(0, GuildUtils.GetGuildMembersPosition(guild, 99999));
                // The player is boss and 20002 is a senior member below it, so promotion and
                // demotion are allowed.
                Assert.True(GuildUtils.CanPromoteAndDemote(guild, guild.GuildMembersList[1]));
            }
        }

        [Fact]
        public void AnApprovedApplicantAndAPlayerJoiningByInvitation_AreMembers()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                PlayerModel player = ShareData.Instance.LocalPlayer;
                bool approved = false;
                // Approves applicant 30003 for g1 through op 13. The op 5 reload that follows is
                // what makes the new member visible in MyGuild's list.
                GuildUtils.AgreeEnterGuildToSever(30003, "g1", null, () => approved = true);
                Assert.True(TestEngine.RunUntil(() => approved), "gild op 13 answered");
                bool done = false;
                GuildUtils.RequesetGuildInfo("g1", () => done = true);
                Assert.True(TestEngine.RunUntil(() => done), "gild op 5 answered");
                Assert.Equal((int)GuildMemberType.MEMBER, GuildUtils.GetGuildMembersPosition(player.MyGuild, 30003));

                // In no guild, Corsair's invitation (g2) accepted: the player joins as a member.
                server.Host.State.Root["guild"] = new Hashtable { { "guild_info", new Hashtable() } };
                Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
                payload.Add("op", (int)OperationGuilds.OP_GUILD_GET_INVITE);
                // opuin names the inviter whose invitation is taken. Only the reply's arrival is
                // awaited; its content is not read.
                payload.Add("opuin", 40004);
                bool joined = false;
                NetonUtils.SendNetonMsg(new NetonMsgGuild(payload), talk => joined = true);
                Assert.True(TestEngine.RunUntil(() => joined), "gild op 8 answered");
                done = false;
                GuildUtils.RequesetGuildInfo("g2", () => done = true);
                Assert.True(TestEngine.RunUntil(() => done), "gild op 5 answered");
                // After joining by invitation, both the player's own position and the member entry
                // for 10001 are MEMBER.
                Assert.Equal((int)GuildMemberType.MEMBER, player.MyGuild.guildPositionType);
                Assert.Equal((int)GuildMemberType.MEMBER, GuildUtils.GetGuildMembersPosition(player.MyGuild, 10001));
            }
        }

        [Fact]
        public void RequestGuild_SearchByIdFindsAGuild_AnIdNoGuildHasGivesNoGuild()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                Guild found = null;
                bool answered = false;
                // RequestGuild looks the id up through op 4 and hands the found guild to the
                // callback.
                GuildUtils.RequestGuild("g2", g => { found = g; answered = true; });
                Assert.True(TestEngine.RunUntil(() => answered), "gild op 4 answered");
                Assert.Equal("Storm Riders", found.guildName);

                // GUILD_ID_INVALID (-618): the search's callback gets null, and UISearchGuild shows no result.
                answered = false;
                // answered was reset just before, so RunUntil waits for this second reply. found
                // still holds the earlier guild until the callback overwrites it with null.
                GuildUtils.RequestGuild("g404", g => { found = g; answered = true; });
                Assert.True(TestEngine.RunUntil(() => answered), "gild op 4 answered for an unknown id");
                Assert.Null(found);
            }
        }

        [Fact]
        public void CanPromoteAndDemote_NeedsBossOrViceAndAStrictlyLowerTarget_CanKickOnlyPlainMembers()
        {
            var vice = new Guild { guildPositionType = (int)GuildMemberType.VICE_BOSS };
            var senior = new Guild { guildPositionType = (int)GuildMemberType.SENIOR_MENBER };
            // A vice boss may act on a senior member but not on another vice boss, and a senior
            // member may not act even on a plain member. The actor must be boss or vice and
            // strictly above the target.
            Assert.True(GuildUtils.CanPromoteAndDemote(vice, MemberOfType((int)GuildMemberType.SENIOR_MENBER)));
            Assert.False(GuildUtils.CanPromoteAndDemote(vice, MemberOfType((int)GuildMemberType.VICE_BOSS)));
            Assert.False(GuildUtils.CanPromoteAndDemote(senior, MemberOfType((int)GuildMemberType.MEMBER)));

            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                PlayerModel player = ShareData.Instance.LocalPlayer;
                // CanKick reads the position from the player's MyGuild, so the test sets it on the
                // logged-in player. A senior member can kick a plain member, but a boss cannot
                // kick a senior member and a plain member cannot kick an equal.
                player.MyGuild.guildPositionType = (int)GuildMemberType.SENIOR_MENBER;
                Assert.True(GuildUtils.CanKick(player, null, MemberOfType((int)GuildMemberType.MEMBER)));
                player.MyGuild.guildPositionType = (int)GuildMemberType.BOSS;
                Assert.False(GuildUtils.CanKick(player, null, MemberOfType((int)GuildMemberType.SENIOR_MENBER)));
                player.MyGuild.guildPositionType = (int)GuildMemberType.MEMBER;
                Assert.False(GuildUtils.CanKick(player, null, MemberOfType((int)GuildMemberType.MEMBER)));
            }
        }

        [Fact]
        public void CanSetGuildInfo_RefusesOnlySeniorAndMember_AcceptMemberJoinOnlyAutoAndApply()
        {
            Assert.True(GuildUtils.CanSetGuildInfo(new Guild { guildPositionType = (int)GuildMemberType.VICE_BOSS }));
            // Position 0, which is none of the member types, is accepted too: only senior member
            // and member are refused.
            Assert.True(GuildUtils.CanSetGuildInfo(new Guild { guildPositionType = 0 }));
            Assert.False(GuildUtils.CanSetGuildInfo(new Guild { guildPositionType = (int)GuildMemberType.SENIOR_MENBER }));
            Assert.False(GuildUtils.CanSetGuildInfo(new Guild { guildPositionType = (int)GuildMemberType.MEMBER }));

            // AUTO and APPLY guilds accept joins; a DISABLE guild does not.
            Assert.True(GuildUtils.AcceptMemberJoin(new Guild { guildType = (int)GuildEntranceType.AUTO }));
            Assert.True(GuildUtils.AcceptMemberJoin(new Guild { guildType = (int)GuildEntranceType.APPLY }));
            Assert.False(GuildUtils.AcceptMemberJoin(new Guild { guildType = (int)GuildEntranceType.DISABLE }));
        }

        [Fact]
        public void LoadBaseInfo_SortsMembersByMedalThenLevel_PartialInfoKeepsFields_ParseWithoutIdIsNull()
        {
            TestEngine.Init();
            var guild = new Guild();
            // Medals are 100, 300 and 100, with levels 1, 1 and 7. Sorting by medal puts uin 2
            // first, and the tie at 100 goes to the higher level, so uin 3 comes before uin 1.
            var members = new ArrayList { Member(1, 100, 1, 4), Member(2, 300, 1, 4), Member(3, 100, 7, 4) };
            guild.LoadBaseInfo(new Hashtable
            {
                { "guild_info", new Hashtable { { "guild_id", "g9" }, { "guild_name", "Nine" }, { "guild_reputation", 70 } } },
                { "members", members },
            });
            Assert.Equal(new[] { 2, 3, 1 }, guild.GuildMembersList.ConvertAll(m => m.uin).ToArray());
            // rankInGuild follows the sorted position, counting from 1.
            Assert.Equal(new[] { 1, 2, 3 }, guild.GuildMembersList.ConvertAll(m => m.rankInGuild).ToArray());

            // A table without "members" or "guild_name": the earlier values stay, the details count as not loaded.
            guild.LoadBaseInfo(new Hashtable { { "guild_reputation", 90 } });
            Assert.Equal("Nine", guild.guildName);
            Assert.Equal("g9", guild.guildId);
            // guild_reputation feeds guildMedalNum, so 90 replaces the earlier 70.
            Assert.Equal(90, guild.guildMedalNum);
            Assert.False(guild.HasLoadGuildDetails);

            // Parse returns null when guild_info carries no guild_id.
            Assert.Null(Guild.Parse(new Hashtable { { "guild_info", new Hashtable { { "guild_name", "NoId" } } } }));
        }

        [Fact]
        public void GuildSymbolParse_BadJsonGivesTheSharedDefault_ToJsonStringRoundTrips()
        {
            // Unparseable input returns the shared DefaultSymbol instance itself, not a copy,
            // which is why Assert.Same holds.
            Assert.Same(GuildSymbol.DefaultSymbol, GuildSymbol.Parse("{not json"));
            Assert.Same(GuildSymbol.DefaultSymbol, GuildSymbol.Parse(""));

            var symbol = new GuildSymbol("background03", "shading02", "pattern07");
            // ToJsonString output parses back into a new object with the same background, shade
            // and pattern. NotSame shows that a good string does not yield the default.
            GuildSymbol parsed = GuildSymbol.Parse(symbol.ToJsonString());
            Assert.NotSame(GuildSymbol.DefaultSymbol, parsed);
            Assert.Equal("background03", parsed.background);
            Assert.Equal("shading02", parsed.shade);
            Assert.Equal("pattern07", parsed.pattern);
        }
    }
}
