namespace Telnenex.SailCraft.Game.Tuition
{
    /// <summary>
    /// Step numbers of the first-login report sent through
    /// TelnenexAnalysticsEventSender.SendTuitionStepReportEvent: the first game-server login, then
    /// the first ship list, lineup and donation list.
    /// </summary>
    public static class TuitionType
    {
        public const int Tuition35 = 35;
        public const int Tuition36 = 36;
        public const int Tuition37 = 37;
        public const int Tuition38 = 38;
    }
}
