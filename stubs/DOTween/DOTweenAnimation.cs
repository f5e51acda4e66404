// Stand-in for DOTween Pro: the animation component set up in the editor (here it holds nothing to animate)
using UnityEngine;

namespace DG.Tweening
{
    public class DOTweenAnimation : MonoBehaviour
    {
        public void DOPlay()
        {
        }

        public void DOPause()
        {
        }

        public void DORewind()
        {
        }

        public void DORestart(bool fromHere = false)
        {
        }
    }
}
