/*
 * Battle HUD piece that shows a turn marker for whichever side is in turn, placed at
 * worldPosition. It shows each player's remaining turn seconds only once they fall to
 * SHOW_ROUND_TIME_LEFT or below. A turn change calls RefreshRoundTimeOnTurnChanged, which swaps
 * the markers and then refreshes both countdown labels. RefreshPlayersCurrentRoundTimeLeft can
 * also be called on its own to update just the numbers.
 */
using Telnenex.SailCraft.Game.GameState;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI.BattleHud
{
    /// <summary>
    /// 每回合倒计时组件
    /// </summary>
    public class BattleTimeCountDown : MonoBehaviour
    {
        /// <summary> 剩余时间不超过此值时显示回合剩余时间 </summary>
        public const int SHOW_ROUND_TIME_LEFT = 30;

        #region Components and Events
        public GameObject selfRound;
        public GameObject rivalRound;

        public UILabel labelSelfRoundRestTime;
        public UILabel labelRivalRoundRestTime;
        #endregion

        /// <summary> 指向目标头像的坐标 </summary>
        public Vector3 worldPosition = Vector3.zero;

        #region UI Functions
        void Awake()
        {
            // Both markers start hidden until the first turn change picks one.
            selfRound.SetActive(false);
            rivalRound.SetActive(false);
        }

        /// <summary> 在回合切换时刷新回合双方的回合时间显示 </summary>
        /// <param name="localPlayerInTurn"> 本地玩家正在回合中吗？ </param>
        public void RefreshRoundTimeOnTurnChanged(bool localPlayerInTurn)
        {
            #region Round State & Position
            // Exactly one marker is active after this block; the activeSelf checks only skip
            // redundant SetActive calls.
            if (localPlayerInTurn)
            {
                if (!selfRound.activeSelf)
                {
                    selfRound.gameObject.SetActive(true);
                }
                if (rivalRound.activeSelf)
                {
                    rivalRound.gameObject.SetActive(false);
                }
                // worldPosition is read at call time, so callers must set it before the turn
                // change for the marker to land on the intended target.
                selfRound.transform.position = worldPosition;
            }
            else
            {
                if (selfRound.activeSelf)
                {
                    selfRound.gameObject.SetActive(false);
                }
                if (!rivalRound.activeSelf)
                {
                    rivalRound.gameObject.SetActive(true);
                }
                rivalRound.transform.position = worldPosition;
            }
            #endregion

            // Labels are refreshed after the markers so both update together on every turn change.
            RefreshPlayersCurrentRoundTimeLeft(localPlayerInTurn);
        }

        /// <summary> 刷新双方玩家当前回合剩余的时间  </summary>
        /// <param name="localPlayerInTurn"></param>
        public void RefreshPlayersCurrentRoundTimeLeft(bool localPlayerInTurn)
        {
            // Only the time labels are hidden in this case; the turn markers are left as they are.
            if (GameStateMachine.Instance.InGuide || UIBattleHud.IsPlayBack)  //教学战斗和录像中不显示回合时间    
            {
                if (labelSelfRoundRestTime.gameObject.activeSelf)
                    labelSelfRoundRestTime.gameObject.SetActive(false);
                if (labelRivalRoundRestTime.gameObject.activeSelf)
                    labelRivalRoundRestTime.gameObject.SetActive(false);
            }
            else
            {
                //本地玩家回合剩余时间
                int playerSelfTimeLeft = Battle.BattleProcess.Instance.GetPlayerCurrentRoundTimeLeft(Battle.BattleProcess.Instance.LocalPlayer.Uin);
                // The text is written even while the label is hidden, so the number is already
                // current the moment it appears.
                labelSelfRoundRestTime.text = playerSelfTimeLeft.ToString();
                // Example: 31 seconds left keeps the label hidden, while 30 or fewer shows it.
                if (playerSelfTimeLeft <= SHOW_ROUND_TIME_LEFT)
                {
                    if (!labelSelfRoundRestTime.gameObject.activeSelf)
                        labelSelfRoundRestTime.gameObject.SetActive(true);
                }
                else
                {
                    if (labelSelfRoundRestTime.gameObject.activeSelf)
                        labelSelfRoundRestTime.gameObject.SetActive(false);
                }

                //远程玩家回合剩余时间
                int playerRivalTimeLeft = Battle.BattleProcess.Instance.GetPlayerCurrentRoundTimeLeft(Battle.BattleProcess.Instance.RivalPlayer.Uin);
                // The rival's label follows the same threshold rule, independently of whose turn
                // it is.
                labelRivalRoundRestTime.text = playerRivalTimeLeft.ToString();
                if (playerRivalTimeLeft <= SHOW_ROUND_TIME_LEFT)
                {
                    if (!labelRivalRoundRestTime.gameObject.activeSelf)
                        labelRivalRoundRestTime.gameObject.SetActive(true);
                }
                else
                {
                    if (labelRivalRoundRestTime.gameObject.activeSelf)
                        labelRivalRoundRestTime.gameObject.SetActive(false);
                }
            }
        }
        #endregion
    }
}
