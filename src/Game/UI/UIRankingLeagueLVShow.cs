/*
 * Holds references to a league level display: a background sprite, three grade labels and a
 * needed-medal label, with no logic of its own.
 */
namespace Telnenex.SailCraft.Game.UI
{
    using Telnenex.SailCraft.Game.Rank;
    using UnityEngine;

    public class UIRankingLeagueLVShow : MonoBehaviour
    {
        public UISprite LeagueNowBG;
        public UILabel GradeOne;
        public UILabel GradeTwo;
        public UILabel GradeThree;
        public UILabel NeedMedalNum;

        void Start()
        {
        }

        void Update()
        {

        }
    }
}
