/*
 * Plays one of three seabird sound effects, picked at random, each time the object becomes visible
 * to a camera.
 */
using UnityEngine;

namespace Telnenex.SailCraft.Sound
{
    public class GullSound : MonoBehaviour
    {
        void Start()
        {

        }

        void Update()
        {

        }

        void OnBecameVisible()
        {
            string[] soundList = { "sfx_seebird_once", "sfx_seebird01_once", "sfx_seebird02_once" };
            // The integer Range excludes its upper bound, giving 0, 1 or 2.
            int randomIndex = UnityEngine.Random.Range(0, 3);
            SoundManager.Instance.PlaySoundEffect(soundList[randomIndex]);
        }
    }
}
