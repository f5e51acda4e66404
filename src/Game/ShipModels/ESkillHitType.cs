/*
 * Twenty hit kinds numbered 0 to 19 in declaration order; inserting or reordering members changes
 * the numbers of all members after that point.
 */
namespace Telnenex.SailCraft.Game.ShipModels
{
    public enum ESkillHitType
    {
        eNormalBomb,
        eFragmentBomb,
        eAdvFragmentBomb,
        eMortar,
        eBomber,
        eSalvo,
        eMissile,
        eFlare,
        eFireBomb,
        eCritBomb,
        eSunderArmor,
        eTorpedo,
        ePenetrateTorpedo,
        eVisual,
        eFeeling,
        eExclude,
        ePerception,
        ePrediction,
        eSuperPrediction,
        eFocusMark
    }
}
