using System.Collections;
using System.Linq;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Skill;
using Xunit;
using static Game.Tests.TestData;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// Spell skills (esul upgrade) and the skill item rules. Static data: chain 5101 -> 5102, chain
    /// 5201 -> 5202. The stand-in's player has skill 1 (5101, in use) and skill 2 (5201, locked).
    /// </summary>
    public class SpellSkillsTests
    {
        [Fact]
        public void RequestSpellSkillUpgrade_SendsEsulAndLoadsTheUpgradedList()
        {
            TestEngine.Init();
            using (TestServer server = new TestServer())
            {
                TestSession.Login();
                SpellSkillData skills = ShareData.Instance.LocalPlayer.SpellSkill;
                SpellSkillItem first = skills.SpellSkillList.Single(s => s.id == 1);
                int gold = ShareData.Instance.LocalPlayer.Gold;

                // The reply's spell_skill is applied by UIUtils.CheckResponseSucc; the success hint after it
                // needs the scene's UIBlackBoard, which the test session has not, so the callback is not awaited.
                skills.RequestSpellSkillUpgrade(first, null, null);
                Assert.True(TestEngine.RunUntil(() => ShareData.Instance.LocalPlayer.SpellSkill.SpellSkillList.Single(s => s.id == 1).level == 2), "esul answered");

                SpellSkillItem upgraded = ShareData.Instance.LocalPlayer.SpellSkill.SpellSkillList.Single(s => s.id == 1);
                Assert.Equal(5102, upgraded.skillProtypeId);
                Assert.Equal(2, upgraded.level);
                Assert.Equal(1, ShareData.Instance.LocalPlayer.SpellSkill.ActiveSkill.id);
                // The next level's row (5102) is charged, as the client shows it: 200 gold.
                Assert.Equal(gold - 200, ShareData.Instance.LocalPlayer.Gold);
            }
        }

        [Fact]
        public void SkillItems_NullLoadKeepsTheItem_UsingMarksTheActive_NextLevelFollowsTheChain()
        {
            TestEngine.Init();
            TestStaticData.Load();
            SpellSkillItem item = new SpellSkillItem();
            item.LoadInfo(Table("id", 2, "skill_protype_id", 5201, "level", 1, "using", false, "islock", true));
            item.LoadInfo(null);
            Assert.Equal(2, item.id);
            Assert.Equal(5201, item.skillProtypeId);
            Assert.True(item.isLocked);
            Assert.Equal(5202, item.GetNextLevelSkillProtype()._id);

            SpellSkillData data = new SpellSkillData();
            data.LoadInfo(new ArrayList
            {
                Table("id", 1, "skill_protype_id", 5101, "level", 1, "using", false),
                Table("id", 2, "skill_protype_id", 5201, "level", 1, "using", true)
            });
            Assert.Equal(2, data.SpellSkillList.Count);
            Assert.Equal(2, Assert.Single(data.ActivedSpellSkillList).id);
        }
    }
}
