// Stand-in for DOTween: the delegates and enums the game names (eases are the ones it uses)
namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear,
        InSine, OutSine, InOutSine,
        InQuad, OutQuad, InOutQuad,
        InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart,
        InExpo, OutExpo,
        InCirc, OutCirc,
        OutBack,
        InOutFlash
    }

    /// <summary>Restart is what SetLoops(n) without a type means.</summary>
    public enum LoopType { Restart, Yoyo }

    public enum RotateMode { LocalAxisAdd }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}
