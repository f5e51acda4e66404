/*
 * Gives a spawned effect object a timed end. AttachToFXObject adds the component to the object, or
 * reuses one already there, and stores the effect info. It then starts a coroutine that waits the
 * info's lifetime in seconds and hands the transform back to the BattleFXSpawnPool instance's
 * DespawnFX.
 */
using System.Collections;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Structs;
using UnityEngine;

/// <summary>
/// 为特效增加生命周期的控制器
/// </summary>
public class BattleFXLifetimeCtrl : MonoBehaviour {
    private SkillFXInfo mSkillFXInfo;

    public SkillFXInfo FXInfo {
        get {
            return mSkillFXInfo;
        }
    }

    /// <summary>
    /// Each call starts another coroutine and stops none, so two calls on one object schedule two
    /// despawns.
    /// </summary>
    public void ListenForDespawn(SkillFXInfo skillFXInfo) {
        mSkillFXInfo = skillFXInfo;
        StartCoroutine(ListenForDespawnCoroutine());
    }

    IEnumerator ListenForDespawnCoroutine() {
        // With null info the coroutine ends at once, and this component never despawns the object.
        if (mSkillFXInfo != null) {
            yield return new WaitForSeconds(mSkillFXInfo.lifetime);
            VO<BattleFXSpawnPool>.It.DespawnFX(transform);
        }
    }

    public static void AttachToFXObject(GameObject fxGameObject, SkillFXInfo skillFXInfo) {
        BattleFXLifetimeCtrl ctrl = NGUITools.AddMissingComponent<BattleFXLifetimeCtrl>(fxGameObject);
        ctrl.ListenForDespawn(skillFXInfo);
    }
}
