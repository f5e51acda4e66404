/*
 * Drives the on-screen behaviour of one ship object: animator triggers, wake particle effects at
 * named dummy transforms, the flag, body effect particles, a switchable transparent look,
 * colliders, a quality highlight and a status icon. SetShipState is the central entry point; its
 * Idle and Dead branches combine ChangeTexture, PlayAnimation, SetFlagActive, the effect routines
 * and collider toggling. SetShipView must run before SpawnWaveFX or SetShipState, since both read
 * ShipView directly. AttachToChessboard must precede InitShipShapeCellControl, which otherwise
 * returns without doing anything. EnableTransparent and DisableTransparent share the material
 * backup dictionaries and must be used as a pair.
 */
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Base;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Game.UI.Utils;
using Telnenex.SailCraft.Structs;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
///////////////////////// 船（BattleShipModel）在Chessboard中生成/演示/交互类 /////////////////////////

namespace Telnenex.SailCraft.Game.Ships
{
    ///////////////////////// SailCraftShipObject的视觉交互类 /////////////////////////
    public class ShipComponent : MonoBehaviour
    {
        //已经在组件上显示了的换上去的特效队列
        private List<Transform> mWaveFXList = new List<Transform>();
        /// <summary>
        /// Holds each renderer's original shared material array while the transparent look is on;
        /// EnableTransparent fills it and DisableTransparent restores from it and then clears it.
        /// </summary>
        private Dictionary<Renderer, Material[]> mMaterialsBackup = new Dictionary<Renderer, Material[]>();
        /// <summary>
        /// Maps an original material to its transparent copy so the same copy is reused on later
        /// calls.
        /// </summary>
        private Dictionary<Material, Material> mTransparentMaterialBackup = new Dictionary<Material, Material>();
        /// <summary>
        /// Refreshed every frame by Update from animator layer 0.
        /// </summary>
        public string animatorStateName;
        public ShipView ShipView { get; private set; }
        /// <summary>
        /// Returns null until SetShipView has supplied a view.
        /// </summary>
        public Telnenex.SailCraft.Game.ShipModels.ShipModel ShipModel
        {
            get
            {
                if (ShipView == null) return null;
                return ShipView.ShipModel;
            }
        }
        /// <summary>
        /// Looks the component up on every access instead of caching it, so it reflects a control
        /// added later by InitShipShapeCellControl.
        /// </summary>
        public ShipShapeCellControl ShipShapeCellControl
        {
            get
            {
                return this.GetComponent<ShipShapeCellControl>();
            }
        }
        private Animator mAnimator;

        private Telnenex.SailCraft.Structs.ShipAppearance mShipAppearance;
        /// <summary>
        /// 碰撞器数组
        /// </summary>
        private Collider[] mColliders;
        /// <summary>
        /// 材质控制器
        /// </summary>
        private ShipMaterial mShipMaterial;
        /// <summary>
        /// Set by AttachToChessboard and cleared by DetachFromChessboard; InitShipShapeCellControl
        /// needs both this and mShipFormationItem.
        /// </summary>
        private Telnenex.SailCraft.Game.Logic.ChessBoard mBelongedToChessboard;
        private Telnenex.SailCraft.Game.Ships.ShipFormationItem mShipFormationItem;
        // 临时存储战斗阵型对象
        private Telnenex.SailCraft.Game.Logic.BattleFormation mInBattleFormation;

        //船的唯一的code

        public string ShipCode;
        /// <summary>
        /// 船的血量状态
        /// </summary>
        private Telnenex.SailCraft.Game.Base.BattleShipState mState;

        /// <summary>
        /// 获取生成在飘浮列表上的战船数据
        /// </summary>
        private FloatInfoTarget mFloatInfoTarget;
        /// <summary>
        /// 是否开启透明
        /// </summary>
        private bool mIsTransparent;

        //动画根节点
        private Animator mRootAnimator = null;
        /// <summary>
        /// Created lazily by ShowShipStatus and destroyed by HideShipStatus, which also sets it
        /// back to null.
        /// </summary>
        private UIShipStatusIcon mShipStatusIcon = null;
        //战船高亮特效
        private Transform mHighLight = null;

        /// <summary>
        /// 动画根节点
        /// </summary>
        public Animator RootAnimator
        {
            get
            {
                // Cached on the first access; this is the same Animator component that Awake
                // stores in mAnimator.
                if (mRootAnimator == null)
                    mRootAnimator = this.GetComponent<Animator>();
                return mRootAnimator;
            }
        }

        /// <summary>
        /// Collects the transforms body/hit00, body/hit01 and so on, stopping at the first missing
        /// index, so with hit00 and hit02 present but hit01 absent only hit00 is returned. The list
        /// is rebuilt on every access.
        /// </summary>
        private Transform[] HitDummyPoints
        {
            get
            {
                List<Transform> hitPoints = new List<Transform>();
                int count = 0;
                while (true)
                {
                    // D2 pads the index to two digits, so count 3 gives "body/hit03".
                    string pointName = string.Format("body/hit{0:D2}", count);
                    Transform pointTransform = transform.Find(pointName);
                    if (pointTransform == null)
                    {
                        break;
                    }
                    else
                    {
                        hitPoints.Add(pointTransform);
                        count++;
                    }
                }

                Transform[] arr = hitPoints.ToArray();
                return arr;
            }
        }

        private Collider[] Colliders
        {
            get
            {
                // Includes colliders on inactive children, and the query runs again whenever the
                // cached array is empty.
                if (mColliders == null || mColliders.Length == 0)
                {
                    mColliders = GetComponentsInChildren<Collider>(true);
                }
                return mColliders;
            }
        }

        public BattleShipState State
        {
            get { return mState; }
        }

        public FloatInfoTarget FloatInfoTarget
        {
            get { return mFloatInfoTarget; }
        }

        public ShipMaterial ShipMaterial
        {
            get
            {
                if (mShipMaterial == null)
                {
                    mShipMaterial = GetComponent<ShipMaterial>();
                }
                return mShipMaterial;
            }
        }

        public bool IsTransparent
        {
            get { return mIsTransparent; }
        }

        /// <summary>
        /// 属于的棋盘
        /// </summary>
        public ChessBoard BelongedToChessboard
        {
            get
            {
                return mBelongedToChessboard;
            }
        }

        /// <summary>
        /// 舰队分组的临时编队
        /// </summary>
        public ShipFormationItem ShipFormationItem
        {
            get
            {
                return mShipFormationItem;
            }
        }

        /// <summary>
        /// If a "name01" child exists, the floating title is anchored to it with a minimum scale of
        /// 0.1; otherwise the floating info target keeps its default anchor.
        /// </summary>
        void Awake()
        {
            mAnimator = GetComponent<Animator>();
            mFloatInfoTarget = FloatInfoTarget.Get(gameObject);
            Transform name01 = this.transform.Find("name01");
            if (name01 != null)
            {
                FloatInfoTarget.Target = name01;
                FloatInfoTarget.MinScale = 0.1f;
            }
        }

        void OnDisable()
        {
            // Hides the floating title, returns the highlight to the pool and destroys the status
            // icon, so none of them stays visible for a disabled ship.
            HideFloatInfoTarget();
            HideHighLight();
            HideShipStatus();
        }

        private void Update()
        {
            if (mAnimator != null)
            {
                // Only the four listed state names are recognised on layer 0; any other state is
                // reported as "unknow".
                AnimatorStateInfo animatorStateInfo = mAnimator.GetCurrentAnimatorStateInfo(0);
                if (animatorStateInfo.IsName("move"))
                {
                    animatorStateName = "move";
                }
                else if (animatorStateInfo.IsName("stop"))
                {
                    animatorStateName = "stop";
                }
                else if (animatorStateInfo.IsName("hit"))
                {
                    animatorStateName = "hit";
                }
                else if (animatorStateInfo.IsName("dead"))
                {
                    animatorStateName = "dead";
                }
                else
                {
                    animatorStateName = "unknow";
                }
            }

        }

        public void SetShipView(ShipView shipView)
        {
            ShipView = shipView;
        }

        /// <summary>
        /// Clears and stops every particle system under each wake effect, including children,
        /// before returning it to the pool, so a reused effect starts without leftover particles;
        /// the list is emptied afterwards.
        /// </summary>
        public void DespawnWaveFX()
        {
            if (mWaveFXList != null)
            {
                foreach (Transform wave in mWaveFXList)
                {
                    if (wave != null)
                    {
                        ParticleSystem[] psList = wave.GetComponentsInChildren<ParticleSystem>(true);
                        if (psList != null)
                        {
                            foreach (ParticleSystem ps in psList)
                            {
                                ps.Clear(true);
                                ps.Stop(true);
                            }
                        }
                        FXSpawnPool.It.DespawnFX(wave);
                    }
                }
                mWaveFXList.Clear();
            }
        }

        /// <summary>
        /// Resets the scale and gives the effect the ship's world rotation. The effect must contain
        /// at least one Renderer, because the first one is indexed directly. Render queue 2999 is
        /// set on that renderer's shared material, so it applies to every object using that
        /// material.
        /// </summary>
        private void SetupWaveFX(Transform waveFX)
        {
            waveFX.transform.localScale = Vector3.one;
            waveFX.transform.eulerAngles = transform.eulerAngles;

            Renderer[] renders = waveFX.GetComponentsInChildren<Renderer>();
            renders[0].sharedMaterial.renderQueue = 2999;


            mWaveFXList.Add(waveFX);
        }


        // 船模移动时的波浪特效
        public void SpawnWaveFX()
        {
            // Reads the appearance through ShipView, so a view must already be set.
            ShipAppearance shipAppearance = DataBase.Instance.GetShipAppearance(ShipView.ShipBaseProtype.Appearance);
            string dummyPointPath = "wave";
            // The main wake dummy defaults to the "wave" child unless the appearance names a
            // different move dummy.
            if (!string.IsNullOrEmpty(shipAppearance._moveDummy))
            {
                dummyPointPath = shipAppearance._moveDummy;
            }
            Transform waveDummy = this.transform.Find(dummyPointPath);
            // A missing main dummy only skips the main wake; the extra wakes below are still
            // attempted.
            if (waveDummy)
            {
                Transform waveFX = FXSpawnPool.It.SpawnFXToPoint(shipAppearance._moveParticle, waveDummy, waveDummy);
                // A failed spawn returns from the whole method, so the wave01 and wave02 wakes are
                // also skipped.
                if (waveFX==null)
                {
                    //加载失败
                    return;
                }
                SetupWaveFX(waveFX);
            }

            // At quality level 1 or higher, extra wakes using the same particle are added at the
            // optional "wave01" and "wave02" children.
            if ((int)GraphicQualityManager.GetInstance().currentQuality >= 1)
            {
                string wave01Path = "wave01";
                Transform wave01Dummy = this.transform.Find(wave01Path);
                if (wave01Dummy)
                {
                    Transform waveFX = FXSpawnPool.It.SpawnFXToPoint(shipAppearance._moveParticle, wave01Dummy, wave01Dummy);

                    // A failure here returns early as well, so wave02 is not spawned.
                    if (waveFX == null)
                    {
                        //加载失败
                        return;
                    }
                    SetupWaveFX(waveFX);
                }

                string wave02Path = "wave02";
                Transform wave02Dummy = this.transform.Find(wave02Path);
                if (wave02Dummy)
                {
                    Transform waveFX = FXSpawnPool.It.SpawnFXToPoint(shipAppearance._moveParticle, wave02Dummy, wave02Dummy);

                    if (waveFX == null)
                    {
                        //加载失败
                        return;
                    }
                    SetupWaveFX(waveFX);
                }
            }
        }

        /// <summary>
        /// 播放动画
        /// </summary>
        /// <param name="animatorState"></param>
        /// <param name="force"></param>
        public void PlayAnimation(ShipAnimatorState animatorState, bool force = false)
        {
            // Only ships whose model type is BattleShip are animated; this also enables the
            // animator in case it was disabled.
            if (RootAnimator != null)
            {
                if (ShipModel != null && ShipModel.ShipType == Telnenex.SailCraft.Structs.EnumShipType.BattleShip)
                {
                    RootAnimator.enabled = true;
                    string curState = SailCraftShipObject.GetAnimatorStateName(animatorState);
                    // The forced path clears the idle, move, hit and dead triggers so that none
                    // left pending fires later, then sets only the trigger for the requested
                    // state.
                    if (force)
                    {
                        RootAnimator.ResetTrigger("idle");
                        RootAnimator.ResetTrigger("move");
                        RootAnimator.ResetTrigger("hit");
                        RootAnimator.ResetTrigger("dead");
                        RootAnimator.SetTrigger(SailCraftShipObject.GetAnimatorTriggerForState(animatorState));
                    }
                    else
                    {
                        // Without force, the trigger is skipped only when layer 0 is already
                        // settled in the requested state. A Move request while in "move" with no
                        // transition does nothing, but a request during a transition sets the
                        // trigger again.
                        if (!(RootAnimator.GetCurrentAnimatorStateInfo(0).IsName(curState) && !RootAnimator.IsInTransition(0)))
                        {
                            RootAnimator.SetTrigger(SailCraftShipObject.GetAnimatorTriggerForState(animatorState));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Measures distance on the horizontal plane only: a hit point at (3, 10, 4) is 5 away from
        /// (0, 0, 0). Returns null when the ship has no hit points; on a tie the first point found
        /// wins.
        /// </summary>
        public Transform GetNearestHitDummyPoint(Vector3 worldPosition)
        {
            if (HitDummyPoints == null || HitDummyPoints.Length == 0)
            {
                return null;
            }

            Transform result = null;
            float minDistance = float.PositiveInfinity;

            foreach (Transform pt in HitDummyPoints)
            {
                Vector3 delta = pt.position - worldPosition;
                float d = Vector3.ProjectOnPlane(delta, Vector3.up).magnitude;
                if (d < minDistance)
                {
                    minDistance = d;
                    result = pt;
                }
            }
            return result;
        }

        /// <summary>
        /// Delegates to ShipMaterial and does nothing when the ship has no such component.
        /// </summary>
        public void EnableShading(bool shading)
        {
            if (ShipMaterial == null) return;
            if (shading)
            {
                ShipMaterial.AnimationShade();
            }
            else
            {
                ShipMaterial.ResetShade();
            }
        }

        /// <summary>
        /// Repeated calls do nothing while the ship is already transparent.
        /// </summary>
        public void EnableTransparent()
        {
            if (mIsTransparent)
            {
                return;
            }

            mIsTransparent = true;
            // Every renderer, including inactive ones, gets a copy of each material switched to an
            // additive particle shader with a faint tinted colour.
            Shader transparentShader = Shader.Find("Particles/Additive");
            Color transparentColor = new Color(1.0f, 0.33f, 0.11f, 0.08f);
            // The backup is emptied before filling, so it only ever holds the originals from the
            // current transparent session.
            mMaterialsBackup.Clear();
            Renderer[] renders = GetComponentsInChildren<Renderer>(true);
            foreach (Renderer renderer in renders)
            {
                if (!mMaterialsBackup.ContainsKey(renderer))
                {
                    Material[] materials = new Material[renderer.sharedMaterials.Length];

                    for (int i = 0; i < renderer.sharedMaterials.Length; i++)
                    {
                        Material mat = renderer.sharedMaterials[i];
                        if (mat != null)
                        {
                            // Transparent copies are cached per original material and kept across
                            // toggles, so enabling again reuses the same copies instead of
                            // creating new ones.
                            if (mTransparentMaterialBackup.ContainsKey(mat))
                            {
                                materials[i] = mTransparentMaterialBackup[mat];
                            }
                            else
                            {
                                materials[i] = Instantiate(mat) as Material;
                                materials[i].shader = transparentShader;
                                materials[i].SetColor("_TintColor", transparentColor);
                                mTransparentMaterialBackup.Add(mat, materials[i]);
                            }
                        }
                        else
                        {
                            // Empty material slots stay empty, so the replacement array lines up
                            // slot for slot with the original.
                            materials[i] = null;
                        }
                    }

                    // The originals must be stored before the assignment below replaces them,
                    // because DisableTransparent restores from this entry.
                    mMaterialsBackup.Add(renderer, renderer.sharedMaterials);
                    renderer.sharedMaterials = materials;
                }
            }
        }

        /// <summary>
        /// Does nothing unless transparency is on.
        /// </summary>
        public void DisableTransparent()
        {
            if (!mIsTransparent)
            {
                return;
            }

            mIsTransparent = false;

            foreach (KeyValuePair<Renderer, Material[]> matBackup in mMaterialsBackup)
            {
                // Skips renderers that were destroyed while the ship was transparent.
                if (matBackup.Key != null)
                {
                    matBackup.Key.sharedMaterials = matBackup.Value;
                }
            }
            mMaterialsBackup.Clear();
        }

        /// <summary>
        /// Does nothing when the ship has no ShipMaterial; otherwise it switches between the broken
        /// and normal looks.
        /// </summary>
        public void ChangeTexture(bool dead, ShipBaseProtype shipProtype)
        {
            if (ShipMaterial == null)
            {
                return;
            }

            if (dead)
            {
                ShipMaterial.SetBroken(shipProtype);
            }
            else
            {
                ShipMaterial.SetNormal(shipProtype); //正常显示当当前
            }
        }

        /// <summary>
        /// Needs ShipView for the Idle and Dead branches. Idle restores the normal texture, forces
        /// the idle animation, respawns the flag, turns colliders back on and starts the effect
        /// routine.
        /// </summary>
        public void SetShipState(BattleShipState state)
        {
            LoggerSingleton<AppLogger>.Info(string.Format("Ship: {0} SetShipState: {1}", gameObject.name, state));
            switch (state)
            {
                case BattleShipState.Idle:
                    ChangeTexture(false, ShipView.ShipBaseProtype);
                    PlayAnimation(ShipAnimatorState.Idle, true);
                    SetFlagActive(true);
                    // StartCoroutine can only run on an active object, so the effect routine is
                    // skipped while the ship is inactive.
                    if(gameObject.activeSelf)
                        StartCoroutine(this.EnableEffect());
                    EnableCollider(true);
                    break;
                case BattleShipState.Dead:
                    // Transparency is removed first so the renderers hold their original materials
                    // again before the broken texture is applied.
                    DisableTransparent();
                    ChangeTexture(true, ShipView.ShipBaseProtype);
                    // The forced Idle clears any pending triggers; the unforced Dead request then
                    // sets the dead trigger unless layer 0 is already settled in the dead state.
                    // Colliders are left as they are in this branch.
                    PlayAnimation(ShipAnimatorState.Idle, true);
                    PlayAnimation(ShipAnimatorState.Dead, false);

                    DespawnWaveFX();
                    SetFlagActive(false);
                    DisableEffect();
                    break;
                // Any other state only starts the effect routine, and only while the object is
                // active.
                default:
                    if (gameObject.activeSelf)
                        StartCoroutine(this.EnableEffect());
                    break;
            }
            // The stored state is updated after the visual changes in every branch.
            mState = state;
        }

        // 船的生命非0时显示船上的旗帜，为0时隐藏
        public void SetFlagActive(bool active)
        {
            // The ship code is refreshed from battle ship models. Other models keep whatever
            // ShipCode already holds, and an empty code makes the method do nothing.
            if (ShipModel is Telnenex.SailCraft.Game.ShipModels.BattleShipModel)
            {
                ShipCode = (ShipModel as Telnenex.SailCraft.Game.ShipModels.BattleShipModel).Protype.ShipCode;
            }

            if (!string.IsNullOrEmpty(ShipCode))
            {
                Transform flagDummy = transform.Find("body/flag");
                if (flagDummy != null)
                {
                    if (active)
                    {
                        // An existing flag is removed from ShipMaterial's tracking and returned to
                        // the pool before a new one is spawned, so the dummy holds at most one
                        // flag.
                        if(flagDummy.childCount >0)
                        {
                            ShipMaterial.RemoveShipNormalRendererSharedMaterialsDict(flagDummy);
                            Telnenex.SailCraft.Common.VO<ChessboardSpawnPool>.It.Despawn(flagDummy.GetChild(0));
                        }
                        Transform flag = ChessboardSpawnPool.It.SpawnShipFlag(flagDummy, ShipCode);
                        flag.localScale = Vector3.one;
                        flag.localPosition = Vector3.zero;
                        flag.localEulerAngles = Vector3.back; 
                        // The flag is put on layer 0 and registered with ShipMaterial, so later
                        // material changes apply to it.
                        NGUITools.SetChildLayer(flagDummy, 0);
                        ShipMaterial.AddShipNormalRendererSharedMaterialsDict(flagDummy);
                    }
                    else
                    {
                        if (flagDummy.childCount > 0)
                        {
                            // The flag's normal material is restored before it is removed from
                            // tracking and returned to the pool.
                            ShipMaterial.SetFlagNormal();
                            ShipMaterial.RemoveShipNormalRendererSharedMaterialsDict(flagDummy);
                            Telnenex.SailCraft.Common.VO<ChessboardSpawnPool>.It.Despawn(flagDummy.GetChild(0));
                        }
                    }
                    flagDummy.gameObject.SetActive(active);
                }
            }
        }

        /// <summary>
        /// 设置船的特效
        /// </summary>
        public IEnumerator EnableEffect()
        {
            // Runs only at quality level 1 or higher and only when a "body" child exists.
            Transform body = this.transform.Find("body");
            if (body != null)
            {
                if ((int)GraphicQualityManager.GetInstance().currentQuality >= 1)
                {
                    if (ShipModel is Telnenex.SailCraft.Game.ShipModels.BattleShipModel)
                    {
                        ShipCode = (ShipModel as Telnenex.SailCraft.Game.ShipModels.BattleShipModel).Protype.ShipCode;
                    }
                    if (!string.IsNullOrEmpty(ShipCode))
                    {
                        List<Transform> effectDummyList = new List<Transform>();
                        for (int i = 0; i < body.childCount; i++)
                        {
                            // Effect dummies are the direct children of body whose names contain
                            // "effect" in any letter case; only empty dummies get a new effect, so
                            // repeated calls do not stack effects.
                            if (body.GetChild(i).name.ToLower().Contains("effect"))
                            {
                                effectDummyList.Add(body.GetChild(i));
                            }
                        }

                        for (int i = 0; i < effectDummyList.Count; i++)
                        {
                            if (effectDummyList[i].childCount == 0)
                            {
                                FXSpawnPool.It.SpwanBattleShipFX(effectDummyList[i], ShipCode);
                            }
                        }
                    }
                    // Collects only the active particle systems under body, including any that
                    // existed before this call.
                    ParticleSystem[] particleSystems = body.GetComponentsInChildren<ParticleSystem>();
                    if (particleSystems != null)
                    {
                        //等待所有粒子特效初始化完成
                        yield return new WaitForEndOfFrame();
                        foreach (ParticleSystem ps in particleSystems)
                        {
                            ps.Play(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 禁用特效
        /// </summary>
        public void DisableEffect()
        {
            // Unlike EnableEffect, this runs at every quality level.
            Transform body = this.transform.Find("body");
            if (body != null)
            {
                if (ShipModel is Telnenex.SailCraft.Game.ShipModels.BattleShipModel)
                {
                    for (int i = 0; i < body.childCount; i++)
                    {
                        if (body.GetChild(i).name.ToLower().Contains("effect") && body.GetChild(i).childCount > 0)
                        {
                            // For battle ships, only the first child of each effect dummy is
                            // returned to the pool.
                            FXSpawnPool.It.DespawnFX(body.GetChild(i).GetChild(0));
                        }
                    }
                }
                ParticleSystem[] particleSystems = body.GetComponentsInChildren<ParticleSystem>();
                if (particleSystems != null)
                {
                    foreach (ParticleSystem ps in particleSystems)
                    {
                        // Stops every active particle system under body; systems that remain are
                        // only stopped, not removed.
                        ps.Stop(false);
                    }
                }
            }

        }

        /// <summary>
        /// 改变碰撞
        /// </summary>
        /// <param name="enabled"></param>
        public void EnableCollider(bool enabled)
        {
            // Uses the cached list, so colliders on inactive children are switched as well.
            Collider[] colliders = Colliders;
            if (colliders != null)
            {
                for (int i = 0; i < colliders.Length; i++)
                {
                    Collider col = colliders[i];
                    if (col != null)
                    {
                        col.enabled = enabled;
                    }
                }
            }
        }

        /// <summary>
        /// 恢复所有动画
        /// </summary>
        public void RestoreAllAnimation()
        {
            // Only re-enables the animator; no state or trigger is changed.
            if (RootAnimator != null)
            {
                RootAnimator.enabled = true;
            }
        }

        public void RestoreStatusInHomeTown()
        {
            // The old wakes are removed before new ones are spawned so they do not pile up; the
            // move animation is then forced and the floating title hidden.
            DespawnWaveFX();
            SpawnWaveFX();
            RestoreAllAnimation();
            PlayAnimation(ShipAnimatorState.Move, true);
            HideFloatInfoTarget();
        }

        /// <summary>
        /// 场景内的战船依附到相应的战斗阵型格子
        /// </summary>
        /// <param name="belongedToChessboard"></param>
        /// <param name="shipFormation"></param>
        public void AttachToChessboard(ChessBoard belongedToChessboard, ShipFormationItem shipFormation)
        {
            // Only stores the references; nothing is positioned or moved here.
            mBelongedToChessboard = belongedToChessboard;
            mShipFormationItem = shipFormation;
        }

        /// <summary>
        /// 场景的战船离开相应的战斗阵型格子
        /// </summary>
        public void DetachFromChessboard()
        {
            mBelongedToChessboard = null;
            mShipFormationItem = null;
        }

        public void InitShipShapeCellControl(ShipShapeCellControl.LineUpMode lineUpMode, BattleFormation inBattleFormation)
        {
            // Returns without changes unless a view, a chessboard, a formation item and a battle
            // formation are all present.
            if (this.ShipView == null || this.mBelongedToChessboard == null || this.mShipFormationItem == null || inBattleFormation == null)
                return;

            mInBattleFormation = inBattleFormation;

            // Adds the shape control if it is missing, enables it and initialises it against the
            // chessboard's root transform.
            ShipShapeCellControl shipShapeCellControl = NGUITools.AddMissingComponent<ShipShapeCellControl>(gameObject);
            shipShapeCellControl.enabled = true;
            shipShapeCellControl.Init(ShipView, mShipFormationItem, mBelongedToChessboard, mBelongedToChessboard.RootTransform, lineUpMode);

            // Only the UIFleet mode reports shape changes back into the battle formation. Other
            // modes clear the callback so that a binding from an earlier UIFleet setup does not
            // remain.
            if (lineUpMode == ShipShapeCellControl.LineUpMode.UIFleet)
            {
                shipShapeCellControl.OnShipShapeChanged = new ShipShapeCellControl.OnShipShapeChangeDelegate(UpdateBattleShipFormationItem);
            }
            else
            {
                shipShapeCellControl.OnShipShapeChanged = null;
            }
        }

        /// 当用户在UIFleet移动战船，更新BattleFormation的ShipFormationItems,更新UIFleet的战船附加信息
        private void UpdateBattleShipFormationItem(ShipFormationItem shipFormationItem)
        {
            // Does nothing if no battle formation has been stored by InitShipShapeCellControl.
            if (mInBattleFormation != null)
            {
                mInBattleFormation.UpdateShipFormationItem(shipFormationItem);
            }

        }

        public void ShowFloatInfoTarget()
        {
            // Both title methods do nothing if Awake found no floating info target.
            if (mFloatInfoTarget != null)
            {
                mFloatInfoTarget.ShowFloatTitle();
            }
        }

        public void HideFloatInfoTarget()
        {
            if (mFloatInfoTarget != null)
            {
                mFloatInfoTarget.HideFloatTitle();
            }
        }

        /// <summary>
        /// The icon is created once, under the "name01" child, and reused; later calls only change
        /// the displayed status.
        /// </summary>
        public void ShowShipStatus(UIShipStatusIcon.EnumShipStatus status)
        {
            if (mShipStatusIcon == null)
            {
                Transform name01 = this.transform.Find("name01");
                mShipStatusIcon = UIShipStatusIcon.CreateShipStatusIcon(name01, this);
            }
            mShipStatusIcon.ShipStatus = status;
        }
        public void HideShipStatus()
        {
            if (mShipStatusIcon != null)
            {
                // Destroys the icon object and drops the reference, so the next ShowShipStatus
                // creates a fresh one.
                GameObject.Destroy(mShipStatusIcon.gameObject);
                mShipStatusIcon = null;
            }
        }

        public void ShowHighLight(EnumShipQuality shipQuality)
        {
            string effectName = string.Empty;
            // Common quality has no effect name; Rare, Epic and Legendary each map to a coloured
            // effect, so Epic gives "eff_color_rare_violet".
            switch (shipQuality)
            {
                case EnumShipQuality.Common:
                    break;
                case EnumShipQuality.Rare:
                    effectName = "eff_color_rare_blue";
                    break;
                case EnumShipQuality.Epic:
                    effectName = "eff_color_rare_violet";
                    break;
                case EnumShipQuality.Legendary:
                    effectName = "eff_color_rare_orange";
                    break;
            }

            // Common quality shows nothing and leaves any existing highlight in place.
            if (shipQuality != EnumShipQuality.Common)
            {
                ShowEffect(shipQuality, effectName);
            }

        }

        private void ShowEffect(EnumShipQuality shipQuality, string effecName)
        {
            // A highlight is only spawned when none exists, so a later call with another quality
            // reuses the existing effect; the name only matters after HideHighLight has run.
            if (mHighLight == null)
            {
                mHighLight = FXSpawnPool.It.SpawnFX(effecName, true);
            }
            // Parents the highlight under the "selection01" child, centres it there and copies
            // that parent's layer.
            mHighLight.parent = this.gameObject.transform.Find("selection01");
            mHighLight.localPosition = Vector3.zero;
            NGUITools.SetLayer(mHighLight.gameObject, mHighLight.transform.parent.gameObject.layer);
            // Switching the object off and on again restarts the effect from its beginning.
            mHighLight.gameObject.SetActive(false);
            mHighLight.gameObject.SetActive(true);
        }

        public void HideHighLight()
        {
            if (mHighLight != null)
            {
                // Returns the highlight to the pool and clears the reference, so the next
                // ShowHighLight spawns a new effect.
                FXSpawnPool.It.DespawnFX(mHighLight);
                mHighLight = null;
            }
        }
    }
}
