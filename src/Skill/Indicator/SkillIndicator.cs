/*
 * Drives the single skill indicator object, a pooled prefab with a main marker, a group of sub
 * cells and four arrows. NewInstance spawns and caches it. Each GetIndicator call then looks up a
 * named indicator prototype, stores the requested column and row counts in IndicatorParams, and
 * rebuilds the display in a fixed order. ParseMain recreates the main marker and puts the arrows
 * one unit around the origin; ParseSub recreates the sub cells in the layout chosen by the
 * prototype's scale and may move the arrows to that layout's edges; ParseMove then shows only the
 * arrows the prototype's moveable value allows.
 */
using System;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.Common;
using UnityEngine;
using Telnenex.SailCraft.Game.Logic;

namespace Telnenex.SailCraft.Skill.Indicator
{
    public class SkillIndicator : MonoBehaviour
    {
        /// <summary>
        /// Selects which arrows ParseMove shows: LeftRight shows the left and right arrows, UpDown
        /// shows top and bottom; GetMoveable defaults to All.
        /// </summary>
        public enum EnumMoveable
        {
            None = 0,
            UpDown = 1,
            LeftRight = 2,
            All = 3,
        } ;

        /// <summary>
        /// Selects the sub-cell layout in ParseSub. All is a centered grid, Right is a grid
        /// starting at the origin and extending right, LRTB is a plus-shaped cross, and X is two
        /// diagonals. None marks a cast-to-player indicator, and ParseSub positions no cells for
        /// it.
        /// </summary>
        public enum EnumScale
        {
            None = 0,
            Right = 1,
            LRTB = 2,
            X = 3,
            All = 4,
        } ;

        #region Members
        /// <summary>
        /// Set by NewInstance and cleared by DestroyInstance, so Instance is null before the first
        /// NewInstance and after DestroyInstance.
        /// </summary>
        private static SkillIndicator mInstance;
        /// <summary>
        /// Prototype from the most recent public GetIndicator call; CastToPlayer reads it.
        /// </summary>
        private SkillIndicatorProtype mSkillIndicatorProtype;
        /// <summary>
        /// The main marker that ParseMain instantiated, or null when the prototype has no usable
        /// main prefab.
        /// </summary>
        private Transform mMainIndicator;
        /// <summary>
        /// Carries the column and row counts from GetIndicator to ParseSub.
        /// </summary>
        private IndicatorParams mIndicatorParams = new IndicatorParams();

        /// <summary>
        /// Indexed 0 left, 1 right, 2 top, 3 bottom, as bound in Init; ParseMove and the layout
        /// code depend on this order.
        /// </summary>
        private GameObject[] mArrows;
        /// <summary>
        /// Parents of the main marker and the sub cells; each rebuild destroys and recreates their
        /// children.
        /// </summary>
        private GameObject mMain;
        private GameObject mSub;
        #endregion

        #region Public Methods
        /// <summary>
        /// Must run before Instance or GetIndicator is used, because Init binds the child objects.
        /// The spawned object starts inactive, and GetIndicator activates it.
        /// </summary>
        public static void NewInstance()
        {
            mInstance = VO<ChessboardSpawnPool>.It.SpawnSkillIndicator();
            mInstance.Init();
            mInstance.gameObject.SetActive(false);
        }

        /// <summary>
        /// Returns the object to the pool, and clears the static reference even when there was
        /// nothing to despawn.
        /// </summary>
        public static void DestroyInstance()
        {
            if (mInstance != null)
            {
                VO<ChessboardSpawnPool>.It.Despawn(mInstance.transform);
            }

            mInstance = null;
        }

        public static SkillIndicator Instance
        {
            get
            {
                return mInstance;
            }
        }

        public SkillIndicatorProtype SkillIndicatorProtype
        {
            get
            {
                return mSkillIndicatorProtype;
            }
        }

        /// <summary>
        /// True only for prototypes whose scale resolves to None, and false when no prototype is
        /// stored. A prototype with an empty scale counts as All, not None.
        /// </summary>
        public bool CastToPlayer
        {
            get
            {
                if (SkillIndicatorProtype != null)
                {
                    return GetScale(SkillIndicatorProtype) == EnumScale.None;
                }
                else
                {
                    return false;
                }
            }
        }

        public Transform MainIndicator
        {
            get
            {
                return mMainIndicator;
            }
        }

        public IndicatorParams IndicatorParams
        {
            get
            {
                return mIndicatorParams;
            }
        }

        public GameObject MainIndicatorParent
        {
            get
            {
                return mMain;
            }
        }

        public GameObject SubIndicatorParent
        {
            get
            {
                return mSub;
            }
        }
        #endregion

        #region Private Methods
        private void Awake()
        {
        }

        /// <summary>
        /// Requires children named left, right, top, bottom, main and sub, with an Animator
        /// somewhere under each arrow; if one is missing, Find or GetComponentInChildren returns
        /// null and the next access throws. Root motion is turned off so an arrow's animation
        /// cannot move its transform away from the positions the layout code assigns.
        /// </summary>
        private void Init()
        {
            base.gameObject.SetTag("SkillIndicator");

            mArrows = new GameObject[4];
            mArrows[0] = base.transform.Find("left").gameObject;
            mArrows[0].GetComponentInChildren<Animator>().applyRootMotion = false;
            mArrows[1] = base.transform.Find("right").gameObject;
            mArrows[1].GetComponentInChildren<Animator>().applyRootMotion = false;
            mArrows[2] = base.transform.Find("top").gameObject;
            mArrows[2].GetComponentInChildren<Animator>().applyRootMotion = false;
            mArrows[3] = base.transform.Find("bottom").gameObject;
            mArrows[3].GetComponentInChildren<Animator>().applyRootMotion = false;

            mMain = base.transform.Find("main").gameObject;
            mSub = base.transform.Find("sub").gameObject;

            mMainIndicator = null;
        }

        /// <summary>
        /// Changes only which arrows are active, never where they are. GetMoveable returns only
        /// defined values, so one of the four branches always runs.
        /// </summary>
        private void ParseMove(EnumMoveable eMove)
        {
            if (eMove == EnumMoveable.None)
            {
                mArrows[0].SetActive(false);
                mArrows[1].SetActive(false);
                mArrows[2].SetActive(false);
                mArrows[3].SetActive(false);
            }
            else if (eMove == EnumMoveable.LeftRight)
            {
                mArrows[0].SetActive(true);
                mArrows[1].SetActive(true);
                mArrows[2].SetActive(false);
                mArrows[3].SetActive(false);
            }
            else if (eMove == EnumMoveable.UpDown)
            {
                mArrows[0].SetActive(false);
                mArrows[1].SetActive(false);
                mArrows[2].SetActive(true);
                mArrows[3].SetActive(true);
            }
            else if (eMove == EnumMoveable.All)
            {
                mArrows[0].SetActive(true);
                mArrows[1].SetActive(true);
                mArrows[2].SetActive(true);
                mArrows[3].SetActive(true);
            }
        }

        /// <summary>
        /// The sizes come from IndicatorParams, so GetIndicator must write them first. Children of
        /// mSub are rebuilt only when the prototype names a sub prefab; otherwise mSub is hidden.
        /// </summary>
        private void ParseSub(SkillIndicatorProtype skillIndicatorProtype, EnumScale subIndicatorScaleType)
        {
            int colSize = IndicatorParams.colSize;
            int rowSize = IndicatorParams.rowSize;

            UnityEngine.AssetBundle defaultBattleAssetBundle = AssetBundleMgr.Instance.GetAssetBundle("battledefault.assetbundle");

            if (skillIndicatorProtype != null)
            {
                if (!string.IsNullOrEmpty(skillIndicatorProtype.sub))
                {
                    // Unity destroys objects only at the end of the frame, so each child is
                    // detached first. That makes child 0 a different object on each pass, and the
                    // loop empties mSub at once in childCount passes.
                    for (int n = mSub.transform.childCount; n > 0; n--)
                    {
                        Transform trans = mSub.transform.GetChild(0);
                        trans.gameObject.SetActive(false);
                        trans.parent = null;
                        GameObject.Destroy(trans.gameObject);
                    }
                    // Cell count per layout: All and Right use the full colSize by rowSize grid,
                    // and None uses four. LRTB and X round each size up to odd so a middle row and
                    // column exist, then count the shared middle cell once. Example: LRTB at 4 by
                    // 2 becomes 5 by 3, giving 5 + 3 - 1 = 7 cells.
                    int iSum = colSize * rowSize;
                    if (subIndicatorScaleType == EnumScale.None)
                    {
                        iSum = 4;
                    }
                    else if (subIndicatorScaleType == EnumScale.LRTB || subIndicatorScaleType == EnumScale.X)
                    {
                        if (colSize % 2 == 0)
                        {
                            colSize += 1;
                        }
                        if (rowSize % 2 == 0)
                        {
                            rowSize += 1;
                        }
                        iSum = colSize + rowSize - 1;
                    }

                    // A count of zero, for example a zero size under All or Right, hides mSub
                    // instead of creating cells.
                    if (iSum != 0)
                    {
                        // Makes one prefab copy per cell; local rotation is zeroed here, and local
                        // position is set per layout below.
                        GameObject preSub = (defaultBattleAssetBundle.LoadAsset(skillIndicatorProtype.sub, typeof(GameObject)) as GameObject);
                        for (int i = 0; i < iSum; i++)
                        {
                            GameObject subGo = GameObject.Instantiate(preSub) as GameObject;
                            subGo.transform.parent = mSub.transform;
                            subGo.transform.localEulerAngles = Vector3.zero;
                            subGo.SetTag("SkillIndicator");
                        }

                        // 根据技能不同位置，创建不同的指示器
                        float y = 0f;
                        // Edge coordinates for the arrows; each layout places them one unit beyond
                        // its outermost cell centers.
                        float l = 0f;
                        float r = 0f;
                        float t = 0f;
                        float b = 0f;
                        if (subIndicatorScaleType == EnumScale.All)
                        {
                            // Centers the grid on the origin: colSize 3 gives x = -1, 0, 1, and
                            // colSize 4 gives x = -1.5 to 1.5 in steps of 1. Children are filled
                            // row by row starting from the lowest z, so child index = row *
                            // colSize + col.
                            float left = colSize / -2f + 0.5f;
                            float bottom = rowSize / -2f + 0.5f;
                            int count = 0;
                            for (int row = 0; row < rowSize; row++)
                            {
                                float z = bottom + row * 1f;
                                for (int col = 0; col < colSize; col++)
                                {
                                    float x = left + col * 1f;
                                    Transform child = mSub.transform.GetChild(count);
                                    child.name = count.ToString();
                                    child.localPosition = new Vector3(x, y, z);
                                    child.gameObject.SetActive(true);
                                    count++;
                                }
                            }

                            l = left - 1f;
                            r = left + colSize;
                            b = bottom - 1f;
                            t = bottom + rowSize;

                            // The left and right arrows sit at the grid's vertical middle and top
                            // and bottom at its horizontal middle; for 3 by 3 that is (-2, 0), (2,
                            // 0), (0, 2) and (0, -2) in x, z.
                            mArrows[0].transform.localPosition = new Vector3(l, y, (b + t) / 2);
                            mArrows[1].transform.localPosition = new Vector3(r, y, (b + t) / 2);
                            mArrows[2].transform.localPosition = new Vector3((l + r) / 2, y, t);
                            mArrows[3].transform.localPosition = new Vector3((l + r) / 2, y, b);
                        }
                        else if (subIndicatorScaleType == EnumScale.Right)
                        {
                            // Same order as All, but columns start at x = 0 and grow to the right
                            // while rows stay centered; colSize 3 gives x = 0, 1, 2 and side
                            // arrows at x = -1 and x = 3.
                            float left = 0;
                            float bottom = rowSize / -2f + 0.5f;
                            int count = 0;
                            for (int row = 0; row < rowSize; row++)
                            {
                                float z = bottom + row * 1f;
                                for (int col = 0; col < colSize; col++)
                                {
                                    float x = left + col * 1f;
                                    Transform child = mSub.transform.GetChild(count);
                                    child.name = count.ToString();
                                    child.localPosition = new Vector3(x, y, z);
                                    child.gameObject.SetActive(true);
                                    count++;
                                }
                            }
                            l = left - 1f;
                            r = left + colSize;
                            b = bottom - 1f;
                            t = bottom + rowSize;

                            mArrows[0].transform.localPosition = new Vector3(l, y, (b + t) / 2);
                            mArrows[1].transform.localPosition = new Vector3(r, y, (b + t) / 2);
                            // The top and bottom arrows stay over the x = 0 column rather than the
                            // grid's horizontal middle.
                            mArrows[2].transform.localPosition = new Vector3(0, y, t);
                            mArrows[3].transform.localPosition = new Vector3(0, y, b);
                        }
                        else if (subIndicatorScaleType == EnumScale.LRTB)
                        {
                            // The sizes are odd here, so centerCol and centerRow are exact middle
                            // indices; 5 columns give centerCol 2 and x = -2 to 2.
                            int centerCol = colSize / 2;
                            int centerRow = rowSize / 2;

                            float vx = centerCol * (-1f);
                            float vz = centerRow * (-1f);

                            int count = 0;
                            // The horizontal arm at z = 0 takes the first colSize children, so
                            // child centerCol is the cell at the origin.
                            for (int col = 0; col < colSize; col++)
                            {
                                float x = vx + col * 1f;
                                float z = 0;
                                Transform child = mSub.transform.GetChild(count);
                                child.name = count.ToString();
                                child.localPosition = new Vector3(x, y, z);
                                child.gameObject.SetActive(true);
                                count++;
                            }

                            for (int row = 0; row < rowSize; row++)
                            {
                                // Skipped because the horizontal arm already placed the origin
                                // cell, which is why iSum counts that cell once.
                                if (row == centerRow)
                                    continue;

                                float x = 0;
                                float z = vz + row * 1f;
                                Transform child = mSub.transform.GetChild(count);
                                child.name = count.ToString();
                                child.localPosition = new Vector3(x, y, z);
                                child.gameObject.SetActive(true);
                                count++;
                            }
                            // Arrows sit one unit past each arm end; with 5 by 3 that is x = -3
                            // and 3, z = -2 and 2.
                            l = (centerCol + 1) * -1;
                            r = (centerCol + 1) * 1;
                            b = (centerRow + 1) * -1;
                            t = (centerRow + 1) * 1;

                            mArrows[0].transform.localPosition = new Vector3(l, y, (b + t) / 2);
                            mArrows[1].transform.localPosition = new Vector3(r, y, (b + t) / 2);
                            mArrows[2].transform.localPosition = new Vector3(0, y, t);
                            mArrows[3].transform.localPosition = new Vector3(0, y, b);
                        }
                        else if (subIndicatorScaleType == EnumScale.X)
                        {
                            // Both indices advance together, so each diagonal runs min(colSize,
                            // rowSize) steps.
                            int centerCol = colSize / 2;
                            int centerRow = rowSize / 2;

                            float vx = centerCol * (-1f);
                            float vz = centerRow * (-1f);

                            int count = 0;
                            // The first diagonal starts at (-centerCol, -centerRow) and rises to
                            // the right; when the sizes are equal, its middle step, child
                            // centerCol, lands on the origin.
                            for (int col = 0, row = 0; col < colSize && row < rowSize; col++, row++)
                            {
                                float x = vx + col * 1f;
                                float z = vz + row * 1f;
                                Transform child = mSub.transform.GetChild(count);
                                child.name = count.ToString();
                                child.localPosition = new Vector3(x, y, z);
                                child.gameObject.SetActive(true);
                                count++;
                            }

                            // The second diagonal starts at (-centerCol, +centerRow) and descends,
                            // skipping the step whose row equals centerRow. Example at 5 by 5:
                            // (-2, 2), (-1, 1), (1, -1), (2, -2), leaving the origin to the first
                            // diagonal.
                            vz = centerRow * 1f;

                            for (int col = 0, row = 0; col < colSize && row < rowSize; col++, row++)
                            {
                                if (row == centerRow)
                                    continue;

                                float x = vx + col * 1f;
                                float z = vz - row * 1f;
                                Transform child = mSub.transform.GetChild(count);
                                child.name = count.ToString();
                                child.localPosition = new Vector3(x, y, z);
                                child.gameObject.SetActive(true);
                                count++;
                            }

                            l = (centerCol + 1) * -1;
                            r = (centerCol + 1) * 1;
                            b = (centerRow + 1) * -1;
                            t = (centerRow + 1) * 1;

                            mArrows[0].transform.localPosition = new Vector3(l, y, (b + t) / 2);
                            mArrows[1].transform.localPosition = new Vector3(r, y, (b + t) / 2);
                            mArrows[2].transform.localPosition = new Vector3(0, y, t);
                            mArrows[3].transform.localPosition = new Vector3(0, y, b);
                        }
                        else if (subIndicatorScaleType == EnumScale.None)
                        {

                        }
                    }
                    else
                    {
                        mSub.SetActive(false);
                    }
                }
                else
                {
                    mSub.SetActive(false);
                }
            }

            // Hides the sub cell at the origin when both prefabs are set, the grid is square with
            // an odd size, and the scale is not None. For LRTB and X the sizes checked are the
            // rounded ones, so a requested 4 by 4 still qualifies as 5 by 5.
            if (string.IsNullOrEmpty(skillIndicatorProtype.sub) == false && string.IsNullOrEmpty(skillIndicatorProtype.main) == false && colSize % 2 == 1 && colSize == rowSize && subIndicatorScaleType != EnumScale.None)
            {
                // Index of the origin cell in each layout. All uses the middle of the row-major
                // grid (3 by 3 gives 4). LRTB and X use centerCol from their first arm. Right uses
                // the first cell of the middle row, because its x starts at 0 (3 by 3 gives 3).
                int index = ((colSize * rowSize) - 1) / 2;
                if (subIndicatorScaleType == EnumScale.LRTB || subIndicatorScaleType == EnumScale.X)
                {
                    index = colSize / 2;
                }
                else if (subIndicatorScaleType == EnumScale.Right)
                {
                    index = (rowSize / 2) * colSize;
                }
                Transform centerTrans = mSub.transform.GetChild(index);
                centerTrans.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Resets mMainIndicator before rebuilding, so it is null whenever no main prefab was
        /// instantiated; children are removed with the same detach-then-destroy loop as in
        /// ParseSub.
        /// </summary>
        private void ParseMain(SkillIndicatorProtype skillIndicatorProtype)
        {
            mMainIndicator = null;

            UnityEngine.AssetBundle defaultBattleAssetBundle = AssetBundleMgr.Instance.GetAssetBundle("battledefault.assetbundle");

            if (skillIndicatorProtype != null)
            {
                if (mMain != null)
                {
                    for (int n = mMain.transform.childCount; n > 0; n--)
                    {
                        Transform trans = mMain.transform.GetChild(0);
                        trans.gameObject.SetActive(false);
                        trans.parent = null;
                        GameObject.Destroy(trans.gameObject);
                    }
                }

                if (!string.IsNullOrEmpty(skillIndicatorProtype.main))
                {
                    // A missing asset or an empty main name hides mMain instead of leaving an
                    // empty parent active.
                    GameObject preMain = (defaultBattleAssetBundle.LoadAsset(skillIndicatorProtype.main, typeof(GameObject)) as GameObject);
                    if (preMain != null)
                    {
                        GameObject mainGo = GameObject.Instantiate(preMain) as GameObject;
                        mainGo.transform.parent = mMain.transform;
                        mainGo.transform.localPosition = Vector3.zero;
                        mainGo.SetTag("SkillIndicator");
                        mMainIndicator = mainGo.transform;
                    }
                    else
                    {
                        mMain.SetActive(false);
                    }
                }
                else
                {
                    mMain.SetActive(false);
                }
            }

            // Puts the arrows one unit around the origin. These positions remain only when
            // ParseSub lays out no cells, for example with scale None, no sub prefab or a zero
            // size.
            float y = 0;
            float l = 0;
            float r = 0;
            float t = 0;
            float b = 0;
            l = -1;
            r = 1;
            b = -1;
            t = 1;

            mArrows[0].transform.localPosition = new Vector3(l, y, (b + t) / 2);
            mArrows[1].transform.localPosition = new Vector3(r, y, (b + t) / 2);
            mArrows[2].transform.localPosition = new Vector3(0, y, t);
            mArrows[3].transform.localPosition = new Vector3(0, y, b);
        }

        /// <summary>
        /// Turns the object, mMain and mSub back on before the Parse steps, because an earlier
        /// rebuild may have hidden them; the Parse methods can hide mMain or mSub again.
        /// </summary>
        private GameObject GetIndicator(SkillIndicatorProtype skillIndicatorProtype, int colSize, int rowSize)
        {
            base.gameObject.SetActive(true);

            mMain.SetActive(true);
            mSub.SetActive(true);

            IndicatorParams.colSize = colSize;
            IndicatorParams.rowSize = rowSize;

            #region 解析图标策略
            // 中心点图形
            ParseMain(skillIndicatorProtype);
            // 周围
            ParseSub(skillIndicatorProtype, GetScale(skillIndicatorProtype));
            // 目标光标
            ParseMove(GetMoveable(skillIndicatorProtype));
            #endregion 解析图标策略

            return base.gameObject;
        }

        /// <summary>
        /// When the name has no prototype, returns null and leaves the display untouched, but still
        /// overwrites the stored prototype with null, which makes CastToPlayer false.
        /// </summary>
        public GameObject GetIndicator(String indicatorName, int colSize, int rowSize)
        {
            SkillIndicatorProtype skillIndicatorProtype = DataBase.Instance.GetSkillIndicatorProtype(indicatorName);
            mSkillIndicatorProtype = skillIndicatorProtype;

            if (skillIndicatorProtype != null)
            {
                return GetIndicator(skillIndicatorProtype, colSize, rowSize);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// An empty scale means All. Enum.Parse ignores case and also accepts numbers: a number
        /// outside the enum, such as "9", parses but fails IsDefined and falls back to All, while
        /// an unknown name throws ArgumentException.
        /// </summary>
        private EnumScale GetScale(SkillIndicatorProtype skillIndicatorProtype)
        {
            EnumScale eScale = EnumScale.All;
            if (string.IsNullOrEmpty(skillIndicatorProtype.scale) == false)
            {
                EnumScale tempScale = (EnumScale)Enum.Parse(typeof(EnumScale), skillIndicatorProtype.scale, true);
                if (Enum.IsDefined(typeof(EnumScale), tempScale))
                {
                    eScale = tempScale;
                }
            }

            return eScale;
        }

        /// <summary>
        /// Follows the same parsing rules as GetScale, with All as the default, so an empty
        /// moveable shows all four arrows.
        /// </summary>
        private EnumMoveable GetMoveable(SkillIndicatorProtype skillIndicatorProtype)
        {
            EnumMoveable eMoveable = EnumMoveable.All;
            if (string.IsNullOrEmpty(skillIndicatorProtype.moveable) == false)
            {
                EnumMoveable tempMoveable = (EnumMoveable)Enum.Parse(typeof(EnumMoveable), skillIndicatorProtype.moveable, true);
                if (Enum.IsDefined(typeof(EnumMoveable), tempMoveable))
                {
                    eMoveable = tempMoveable;
                }
            }

            return eMoveable;
        }

        #endregion
    }
}
