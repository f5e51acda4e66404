/*
 * Loads the static data bundle in each test and checks DataBase lookups the start path relies on:
 * ship prototypes by code, experience deltas, language strings, and upgrade prototypes per
 * quality.
 */
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Structs;
using Xunit;

namespace Game.Tests.StartPath
{
    /// <summary>
    /// DataBase after Boot.PrepareData's loading of the staticdata bundle: the lookups the start path uses.
    /// </summary>
    public class StaticDataTests
    {
        [Fact]
        public void LoadAllStaticData_FillsTheTablesTheStartPathReads()
        {
            TestEngine.Init();
            TestStaticData.Load();
            Assert.Equal(10201, DataBase.Instance.GetBattleShipProtypeByShipCode("bs_elf_01").Id);
            // An unknown ship code yields null rather than throwing.
            Assert.Null(DataBase.Instance.GetBattleShipProtypeByShipCode("no_such_ship"));
            // The two deltas toward level 3 differ by 100, so the result depends on the starting
            // level and not only on the target.
            Assert.Equal(300, DataBase.Instance.GetExpDelta(1, 3));
            Assert.Equal(200, DataBase.Instance.GetExpDelta(2, 3));
            string text;
            Assert.True(DataBase.Instance.GetLanguageValue("text_loading_assets", out text));
            Assert.Equal("Loading game data...", text);
        }

        [Fact]
        public void GetBattleShipUpgradeProtype_IsOneBasedUpToTheLevelLimit()
        {
            TestEngine.Init();
            TestStaticData.Load();
            Assert.Equal(1, DataBase.Instance.GetBattleShipUpgradeProtype(EnumShipQuality.Rare, 1).Level);
            Assert.Equal(2, DataBase.Instance.GetBattleShipUpgradeProtype(EnumShipQuality.Rare, 2).Level);
            // Levels are one-based: 0 and anything past the limit of 2 give null instead of an
            // out-of-range error.
            Assert.Null(DataBase.Instance.GetBattleShipUpgradeProtype(EnumShipQuality.Rare, 0));
            Assert.Null(DataBase.Instance.GetBattleShipUpgradeProtype(EnumShipQuality.Rare, 3));
            Assert.Equal(2, DataBase.Instance.GetBattleShipUpgradeLevelLimit(EnumShipQuality.Rare));
        }

        [Fact]
        public void GetLanguageValue_MissGivesTheKeyOrEmpty()
        {
            TestEngine.Init();
            TestStaticData.Load();
            string text;
            // On a miss the default fills text with the key itself, while passing false leaves it
            // empty; both calls return false.
            Assert.False(DataBase.Instance.GetLanguageValue("text_no_such_key", out text));
            Assert.Equal("text_no_such_key", text);
            Assert.False(DataBase.Instance.GetLanguageValue("text_no_such_key", out text, false));
            Assert.Equal(string.Empty, text);
        }
    }
}
