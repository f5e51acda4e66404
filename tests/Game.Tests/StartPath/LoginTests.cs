using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Common;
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
    }
}
