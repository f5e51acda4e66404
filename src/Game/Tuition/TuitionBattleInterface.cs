using Telnenex.SailCraft.Game.Logic;

namespace Telnenex.SailCraft.Game.Tuition
{
    /// <summary>
    /// What the battle HUD and the guide state ask of a tutorial that plays a battle.
    /// </summary>
    public interface TuitionBattleInterface
    {
        bool IsInTuitionStage();

        void StartTuition();

        void ReplayTuitionStep();

        bool MoveToNextAfterTurnChange();

        void MoveToNextStep();

        /// <summary>
        /// Cells whose state effects the HUD stops before the tutorial goes on.
        /// </summary>
        ChessboardCell[] StateEffectCellsToStop();
    }
}
