using System.Collections;
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.Game;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Localization;
using ThirdParty;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
    public class J25_SettingsTests
    {
        [Fact]
        public void RequestBindThirdParty_ServerKeepsTheBinding_LocalPlayerCountsAsBound()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                Assert.False(ShareData.Instance.LocalPlayer.HasBindFacebook);
                EnumBindThirdPartyResult? result = null;
                ThirdPartyData.Instance.RequestBindThirdParty("facebook", "fb1", "Cap", r => result = r);
                Assert.True(TestEngine.RunUntil(() => result != null), "tabd answered");

                Assert.Equal(EnumBindThirdPartyResult.Success, result);
                Hashtable bound = (Hashtable)Assert.Single((ArrayList)server.Host.State.Root["bindinfo"]);
                Assert.Equal("fb1", bound["id"]);
                Assert.True(ShareData.Instance.LocalPlayer.HasBindFacebook);
                Assert.Equal("Cap", ShareData.Instance.LocalPlayer.bindedThirdPartyDict["facebook"].bindName);
            }
        }

        [Fact]
        public void BindFacebook_FailsThroughTheSignInStandIn_AndSendsNoBinding()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                bool failed = false;
                SDKBridge.Instance.BindFacebook(() => Assert.Fail("bound without a Facebook login"), () => failed = true);
                Assert.True(TestEngine.RunUntil(() => failed), "Facebook login refused");
                TestEngine.RunUntil(() => false, 0.5);
                Assert.Empty((ArrayList)server.Host.State.Root["bindinfo"]);
                Assert.False(ShareData.Instance.LocalPlayer.HasBindFacebook);
            }
        }

        [Fact]
        public void SettingsSetters_SkipUnchangedValues_PersistChanges_VolumeClamped_MutedMusicReadsOff()
        {
            TestEngine.Init();
            SettingsData settings = SettingsData.Instance;
            settings.LoadCommonSetting();
            Assert.True(settings.EnableSound);

            settings.EnableSound = true;
            settings.MusicVolume = 1.0f;
            Assert.False(PlayerPrefs.HasKey("Sound_Enable"));
            Assert.False(PlayerPrefs.HasKey("Music_Volume"));

            settings.EnableSound = false;
            settings.MusicVolume = 1.5f;
            Assert.Equal(0, PlayerPrefs.GetInt("Sound_Enable", -1));
            Assert.Equal(1.0f, PlayerPrefs.GetFloat("Music_Volume", -1f));

            settings.MusicVolume = 0f;
            Assert.False(settings.EnableMusic);
            Assert.False(PlayerPrefs.HasKey("Music_Enable"));

            settings.LoadCommonSetting();
            Assert.False(settings.EnableSound);
            Assert.Equal(0f, settings.MusicVolume);
        }

        [Fact]
        public void MyLocalizationLanguage_DefaultsToTheSystemLanguage_KeptInPlayerPrefsLanguage()
        {
            TestEngine.Init();
            SettingsData.Instance.LoadCommonSetting();
            Assert.Equal("en", MyLocalization.Language);
            Assert.False(PlayerPrefs.HasKey("language"));

            MyLocalization.Language = "fr";
            Assert.Equal("fr", PlayerPrefs.GetString("language"));
            SettingsData.Instance.LoadCommonSetting();
            Assert.Equal("fr", MyLocalization.Language);
        }
    }
}
