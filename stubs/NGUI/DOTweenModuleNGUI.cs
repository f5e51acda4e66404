// Stand-in for DOTween's NGUI module: killing and completing the tweens that target a UIPanel
namespace DG.Tweening
{
    public static class DOTweenModuleNGUI
    {
        public static void DOKill(this UIPanel target, bool complete = false)
        {
            DOTween.Kill(target, complete);
        }

        public static void DOComplete(this UIPanel target)
        {
            DOTween.Complete(target);
        }
    }
}
