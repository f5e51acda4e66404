/*
 * Logs in against a local TestServer and checks that ShareData's local player is filled from the
 * server's state: uin, fleet size, current formation and the guild's donation requests.
 */
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Common;
using System.Collections;
using Xunit;

namespace Game.Tests.StartPath
{
    public class LoginTests
    {
        [Fact]
        public void LoginFillsTheLocalPlayerFromTheServersAnswer()
        {
            TestEngine.Init();
            using (TestServer server = new TestServer())
            {
                TestSession.Login();
                Assert.NotNull(ShareData.Instance.LocalPlayer);
            }
        }

        [Fact]
        public void Login_FillsThePlayerShipsLineupAndDonationListFromTheServersState()
        {
            TestEngine.Init();
            using (TestServer server = new TestServer())
            {
                // The donation request is added to the server's guild state before login, so it
                // can only reach the player through the login answer.
                Hashtable donation = new Hashtable();
                donation["uin"] = 20002;
                donation["ship_code"] = "bs_elf_01";
                donation["request_cardunm"] = 5;
                ((ArrayList)((Hashtable)server.Host.State.Root["guild"])["donation_notify"]).Add(donation);

                TestSession.Login();

                var player = ShareData.Instance.LocalPlayer;
                Assert.Equal(server.Host.State.Uin, player.Uin);
                Assert.Equal(server.Host.State.BattleShips.Count, player.FleetModel.BattleShipModelList.Count);
                // Formation "1" and ship 12 in it are not set up here; they must come from the
                // server's default state.
                Assert.Equal("1", player.CurrentBattleFormation.Id);
                Assert.True(player.CurrentBattleFormation.IsShipInFormation(12));
                Assert.Single(player.MyGuild.DonationNotifyList);
                Assert.Equal(20002, player.MyGuild.DonationNotifyList[0].uin);
                Assert.Equal(5, player.MyGuild.DonationNotifyList[0].requestDonationShipCount);
                // The request names a ship by code, and the player side must resolve that code to
                // the prototype with Id 10201, the same Id StaticDataTests expects for it.
                Assert.Equal(10201, player.MyGuild.DonationNotifyList[0].donationShipProtype.Id);
            }
        }
    }
}
