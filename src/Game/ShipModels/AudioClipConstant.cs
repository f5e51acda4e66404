/*
 * Holds clip names as compile-time string constants. The compiler copies each value into every
 * place that uses it, so after changing a value the users must be rebuilt too. Each value must
 * match its clip name exactly, character for character.
 */
namespace Telnenex.SailCraft.Game.ShipModels
{
    /// <summary>
    /// Names of sound clips, as SoundManager plays them by name (the "name" of a SoundProtype row).
    /// </summary>
    public static class AudioClipConstant
    {
        public const string SfxBattleEndWinTrophyLoop = "sfx_battle_end_win_trophy_loop";
        /// <summary>
        /// The three star names write battleend without an underscore, unlike battle_end in the
        /// others; each must stay as written.
        /// </summary>
        public const string SfxBattleendStar01Once = "sfx_battleend_star01_once";
        public const string SfxBattleendStar02Once = "sfx_battleend_star02_once";
        public const string SfxBattleendStar03Once = "sfx_battleend_star03_once";
        public const string SfxBattleEndLoseTrophyLoop = "sfx_battle_end_lose_trophy_loop";
        public const string SfxLeagueDemoteOnce = "sfx_league_demote_once";
        public const string SfxLeaguePromoteOnce = "sfx_league_promote_once";
        public const string SfxBattleEndLeagueLevelDownOnce = "sfx_battle_end_league_level_down_once";
        public const string SfxBattleEndLeagueLevelUpOnce = "sfx_battle_end_league_level_up_once";
        public const string SfxWinnerEffectOnce = "sfx_winner_effect_once";
        public const string SfxBattleEndLeagueIconOnce = "sfx_battle_end_league_icon_once";
        public const string SfxBattleEndSeastoneOnce = "sfx_battle_end_seastone_once";
        public const string SfxMenuCollectcoin02Once = "sfx_menu_collectcoin02_once";
        public const string SfxSeasonEndFireworksOnce = "sfx_season_end_fireworks_once";
        public const string SfxBoxDropOnce = "sfx_box_drop_once";
    }
}
