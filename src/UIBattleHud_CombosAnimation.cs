/*
 * Shows a combo hit counter that counts up one hit at a time toward the latest total. SetHits
 * picks the local or rival style, shows or hides the counter and resets or rewinds the cached
 * count. It also shows the rank sprites for the local player only and restarts the PlayAnimation
 * coroutine, which steps SetHitCount every minInterval seconds. Each step updates the rank sprite
 * at fixed thresholds and drives the animator through its combos value and changed trigger.
 */
using Telnenex.SailCraft.Game.Battle;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 连击计数器展示动画
/// </summary>
public class UIBattleHud_CombosAnimation : MonoBehaviour
{
    public Sprite spriteGood;
    public Sprite spriteGreat;
    public Sprite spriteAmazing;
    public Sprite spritePerfect;
    public Sprite spriteAwesome;

    [Space(10)]
    public Animator animator;

    [Space(10)]
    public SpriteRenderer spriteLight;
    public SpriteRenderer spriteLevel;
    public SpriteRenderer spriteLevelSemiTransparent;

    [Space(10)]
    public GameObject counter;
    public UISprite spriteHitsAni;
    public UILabel labelHitsCount;
    public UILabel labelHitsCountSemiTransparent;

    public UIFont fontSelfCombos;
    public UIFont fontRivalCombos;
    public int SingleWordWidth;

    #region Private Variables
    /// <summary>
    /// Owner of the cached count; a different uin in SetHits restarts counting from 0.
    /// </summary>
    private int mPlayerUin;
    /// <summary>
    /// Last count shown; it is cleared on disable, while mPlayerUin is kept.
    /// </summary>
    [SerializeField]
    private int mHitsCount;
    private int mTargetCount;

    const string SELF_COMBOS_HITS = "img_combo_hit";
    const string RIVAL_COMBOS_HITS = "img_enemy_combo_hit";

    public float minInterval = 0.2f;

    /// <summary>
    /// Only one count-up runs at a time; SetHits stops the previous one before starting another.
    /// </summary>
    private Coroutine mAnimationCoroutine;
    #endregion

    private void OnEnable()
    {
        // The counter stays hidden on enable until SetHits receives a non-zero total.
        counter.SetActive(false);
    }

    private void OnDisable()
    {
        mHitsCount = 0;
    }

    /// <summary> 刷新连击数字 </summary>
    private void RefreshCounterLabel()
    {
        string s = mHitsCount.ToString();
        // Moves the label along x by half a glyph width per added digit. Example: going from 9 to
        // 10 adds one digit and shifts x by SingleWordWidth * 0.5, and losing a digit shifts it
        // back.
        int deltaLength = s.Length - labelHitsCount.text.Length;
        Vector3 pos = labelHitsCount.transform.localPosition;
        pos.x += SingleWordWidth * 0.5f * deltaLength;
        labelHitsCount.transform.localPosition = pos;
        labelHitsCountSemiTransparent.transform.localPosition = pos;

        this.labelHitsCount.text = mHitsCount.ToString();
        labelHitsCountSemiTransparent.text = mHitsCount.ToString();
    }

    /// <summary> 设置连击的数字 </summary>
    /// <param name="playerUin"></param>
    /// <param name="hitsCount"></param>
    public void SetHits(int playerUin, int hitsCount)
    {      
        //更新样式渲染
        if (BattleProcess.Instance.LocalPlayer.Uin != playerUin)//敌方玩家的连击特效渲染
        {
            RefreshCombosAnimation(false);
        }
        else//本地玩家的连击特效渲染
        {
            RefreshCombosAnimation(true);
        }

        // A zero total hides the counter but still runs the cache and coroutine logic below.
        if (hitsCount == 0)
        {
            counter.SetActive(false);
        }
        else
        {
            counter.SetActive(true);
        }

        //如果玩家与本地缓存的不一致则重置玩家缓存为当前的
        if (playerUin != mPlayerUin)
        {
            mPlayerUin = playerUin;
            mHitsCount = 0;
        }
        else if (mHitsCount > hitsCount)
        {
            // A lower total from the same player rewinds to one below it so the coroutine plays a
            // single step. Example: cached 8 with a new total of 3 sets 2, then counts once to 3.
            mHitsCount = hitsCount - 1;
        }

        // 本地玩家才显示连击段位图片
        if (playerUin == BattleProcess.Instance.LocalPlayerUin)
        {
            spriteLight.gameObject.SetActive(true);
            spriteLevel.gameObject.SetActive(true);
            spriteLevelSemiTransparent.gameObject.SetActive(true);
        }
        else
        {
            spriteLight.gameObject.SetActive(false);
            spriteLevel.gameObject.SetActive(false);
            spriteLevelSemiTransparent.gameObject.SetActive(false);
        }
        // If the cached count already equals the target, the coroutine ends without a step.
        mTargetCount = hitsCount;
        if (mAnimationCoroutine != null)
        {
            StopCoroutine(mAnimationCoroutine);
        }
        mAnimationCoroutine = StartCoroutine(PlayAnimation());
    }

    private void RefreshCombosAnimation(bool IsMySelfRound)
    {
        if (IsMySelfRound)
        {
            spriteHitsAni.spriteName = SELF_COMBOS_HITS;
            this.labelHitsCount.bitmapFont = fontSelfCombos;
            this.labelHitsCountSemiTransparent.bitmapFont = fontSelfCombos;
        }
        else
        {
            spriteHitsAni.spriteName = RIVAL_COMBOS_HITS;
            this.labelHitsCount.bitmapFont = fontRivalCombos;
            this.labelHitsCountSemiTransparent.bitmapFont = fontRivalCombos;
        }
    }

    /// <summary> 播放连击动画 </summary>
    /// <returns> 协程 </returns>
    private IEnumerator PlayAnimation()
    {
        while (mHitsCount < mTargetCount)
        {
            SetHitCount(mHitsCount + 1);
            // Abs keeps the wait non-negative even if minInterval is set below zero.
            yield return new WaitForSeconds(Mathf.Abs(minInterval));
        }
    }

    /// <summary> 设置连击个数 </summary>
    /// <param name="hitCount"> 连击个数 </param>
    private void SetHitCount(int hitCount)
    {
        mHitsCount = hitCount;
        this.RefreshLevel();//刷新段位显示
        // The count is set on the animator before the trigger fires, so the triggered transition
        // sees the updated value.
        animator.SetInteger("combos", mHitsCount);
        animator.SetTrigger("changed");
    }

    /// <summary> 刷新段位显示 </summary>
    private void RefreshLevel()
    {
        //显示战斗的连击段位显示
        switch (mHitsCount)
        {
            // Only the exact counts 3, 7, 10, 15 and 20 swap the sprite; every other count keeps
            // whatever sprite was last set.
            case 3:
                spriteLevel.sprite = spriteGood;
                spriteLevelSemiTransparent.sprite = spriteGood;
                break;
            case 7:
                spriteLevel.sprite = spriteGreat;
                spriteLevelSemiTransparent.sprite = spriteGreat;
                break;
            case 10:
                spriteLevel.sprite = spritePerfect;
                spriteLevelSemiTransparent.sprite = spritePerfect;
                break;
            case 15:
                spriteLevel.sprite = spriteAmazing;
                spriteLevelSemiTransparent.sprite = spriteAmazing;
                break;
            case 20:
                spriteLevel.sprite = spriteAwesome;
                spriteLevelSemiTransparent.sprite = spriteAwesome;
                break;
            default:
                break;
        }
    }
}
