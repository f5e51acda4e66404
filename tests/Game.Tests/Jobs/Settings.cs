/*
 * Tests the settings-screen logic: binding a third-party account through tabd, the Facebook path
 * failing before any binding is sent, CD key exchange through cdky, the sound and music setters
 * stored in PlayerPrefs, the stored language, and the back key closing the topmost screen. The
 * network tests log in against TestServer. The others work directly on SettingsData,
 * MyLocalization and the UI singletons.
 */
using System.Collections;
using MELVITIA.Neton;
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.Game;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Localization;
using ThirdParty;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
    public class SettingsTests
    {
        [Fact]
        public void RequestBindThirdParty_ServerKeepsTheBinding_LocalPlayerCountsAsBound()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                // The player starts unbound, so HasBindFacebook turning true can only come from
                // this request.
                Assert.False(ShareData.Instance.LocalPlayer.HasBindFacebook);
                EnumBindThirdPartyResult? result = null;
                // result is nullable so the wait can tell "no answer yet" apart from every enum
                // value.
                ThirdPartyData.Instance.RequestBindThirdParty("facebook", "fb1", "Cap", r => result = r);
                Assert.True(TestEngine.RunUntil(() => result != null), "tabd answered");

                Assert.Equal(EnumBindThirdPartyResult.Success, result);
                // The server keeps exactly one binding entry, and its id is fb1.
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
                // The success callback fails the test if it is ever called: no binding may happen
                // when the Facebook login is refused.
                SDKBridge.Instance.BindFacebook(() => Assert.Fail("bound without a Facebook login"), () => failed = true);
                Assert.True(TestEngine.RunUntil(() => failed), "Facebook login refused");
                // Half a second more passes after the failure so that any bind request would reach
                // the server before bindinfo is checked empty.
                TestEngine.RunUntil(() => false, 0.5);
                Assert.Empty((ArrayList)server.Host.State.Root["bindinfo"]);
                Assert.False(ShareData.Instance.LocalPlayer.HasBindFacebook);
            }
        }

        /// <summary>
        /// cdky with a key; the answer's ret (0, or an EnumCDKeyErrorType code).
        /// </summary>
        static int ExchangeCDKey(string cdkey)
        {
            // The payload starts from CreatePayloadWithCommonParams and adds only the cdkey field.
            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            payload["cdkey"] = cdkey;
            int? ret = null;
            NetonUtils.SendNetonMsg(new NetonMsgCDKeyExchange(payload),
                talk => ret = Telnenex.SailCraft.Utils.Utils.LoadInt(talk.GetResponseMsg().GetPayloadHashtable(), "ret"));
            Assert.True(TestEngine.RunUntil(() => ret != null), "cdky answered");
            return ret.Value;
        }

        [Fact]
        public void CDKeyExchange_PaysOnce_ThenHasReceived_UnknownKeyNotExist()
        {
            TestEngine.Init();
            using (var server = new TestServer())
            {
                TestSession.Login();
                // The gem count is read from the server first, so the payout is checked as a
                // difference: one key pays 50 once, a repeat answers HasReceived, an unknown key
                // answers NotExist, and neither changes the gems.
                int gem = server.Host.State.Get("gem");
                Assert.Equal(0, ExchangeCDKey("STANDIN-GEMS"));
                Assert.Equal(gem + 50, server.Host.State.Get("gem"));
                Assert.Equal((int)EnumCDKeyErrorType.HasReceived, ExchangeCDKey("STANDIN-GEMS"));
                Assert.Equal((int)EnumCDKeyErrorType.NotExist, ExchangeCDKey("NO-SUCH-KEY"));
                Assert.Equal(gem + 50, server.Host.State.Get("gem"));
            }
        }

        [Fact]
        public void SettingsSetters_SkipUnchangedValues_PersistChanges_VolumeClamped_MutedMusicReadsOff()
        {
            TestEngine.Init();
            SettingsData settings = SettingsData.Instance;
            settings.LoadCommonSetting();
            Assert.True(settings.EnableSound);

            // Both values match the freshly loaded ones, and an unchanged value writes nothing, so
            // neither key exists afterwards.
            settings.EnableSound = true;
            settings.MusicVolume = 1.0f;
            Assert.False(PlayerPrefs.HasKey("Sound_Enable"));
            Assert.False(PlayerPrefs.HasKey("Music_Volume"));

            settings.EnableSound = false;
            // Sound_Enable is stored as 0, and 1.5 is stored as 1.0, the top of the volume range.
            settings.MusicVolume = 1.5f;
            Assert.Equal(0, PlayerPrefs.GetInt("Sound_Enable", -1));
            Assert.Equal(1.0f, PlayerPrefs.GetFloat("Music_Volume", -1f));

            // Volume 0 makes EnableMusic read false without writing Music_Enable, so the muted
            // state follows from the volume.
            settings.MusicVolume = 0f;
            Assert.False(settings.EnableMusic);
            Assert.False(PlayerPrefs.HasKey("Music_Enable"));

            // Reloading reads back the stored values: sound off and volume 0.
            settings.LoadCommonSetting();
            Assert.False(settings.EnableSound);
            Assert.Equal(0f, settings.MusicVolume);
        }

        [Fact]
        public void MyLocalizationLanguage_DefaultsToTheSystemLanguage_KeptInPlayerPrefsLanguage()
        {
            TestEngine.Init();
            SettingsData.Instance.LoadCommonSetting();
            // With no language key stored, the language comes from the system language, which is
            // English in the test engine.
            Assert.Equal("en", MyLocalization.Language);
            Assert.False(PlayerPrefs.HasKey("language"));

            // Setting the language writes the "language" key at once, and LoadCommonSetting reads
            // it back.
            MyLocalization.Language = "fr";
            Assert.Equal("fr", PlayerPrefs.GetString("language"));
            SettingsData.Instance.LoadCommonSetting();
            Assert.Equal("fr", MyLocalization.Language);
        }

        [Fact]
        public void BackKey_TheTopmostOpenScreenTakesIt_TheExitPromptOverAMessageBoxCloses()
        {
            TestEngine.Init();
            Game.Tests.StartPath.BootScene.UIRoot();
            // The exit prompt (on the Exit layer, above the UI's) and a message box that pops up after it.
            UIExit exit = UIExit.Instance;
            exit.Show();
            UIMessageBox box = UIMessageBox.Instance;
            box.ShowOnlyOK("Alert", "Open", "OK");
            Assert.True(TestEngine.RunUntil(() => exit.cycle == UICycle.Openned && box.cycle == UICycle.Openned), "both opened");
            // The device's back key, down for one frame.
            Input.keyDown = KeyCode.Escape;
            // The key stays down for exactly one frame and is cleared afterwards, so later frames
            // don't see a second press.
            EngineLoop.Frame();
            Input.keyDown = null;
            Assert.True(TestEngine.RunUntil(() => !exit.gameObject.activeSelf), "the back key closed the prompt");
            // The prompt closed while the box stayed open, although the box opened after the
            // prompt.
            Assert.True(box.gameObject.activeSelf);
        }
    }
}
