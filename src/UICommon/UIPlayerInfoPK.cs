/*
 * Shows a side-by-side comparison of the local player and a rival: name, level and four fleet
 * figures from each one's current battle formation.
 */
using UnityEngine;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Game.ViewPlayer;

namespace Telnenex.SailCraft.UICommon {
    /// <summary>
    /// SetData must be called before Refresh, because Refresh reads both stored models without
    /// checking them.
    /// </summary>
    public class UIPlayerInfoPK : MonoBehaviour
{
    #region Ispector Variables

    //MyInfomation
    public UILabel labelMyName;
    public UILabel labelMyLevel;
    public UILabel labelMyBattleShipCount;
    public UILabel labelMyFleetHp;
    public UILabel labelMySeaArea;
    public UILabel labelMyLucky;
    //Rival
    public UILabel labelRivalName;
    public UILabel labelRivalLevel;
    public UILabel labelRivalBattleShipCount;
    public UILabel labelRivalFleetHp;
    public UILabel labelRivalSeaArea;
    public UILabel labelRivalLucky;

    #endregion

    #region None Inspector Variable

    private PlayerModel mLocalPlayer;
    private PlayerModel mRival;

    #endregion

    #region Mono Life Tiem

    /// <summary>
    /// Stores the two players and hides the panel; Refresh fills the labels, and this component
    /// never shows the panel on its own.
    /// </summary>
    public void SetData(PlayerModel localPlayer, PlayerModel rivalPlayer)
    {
        mLocalPlayer = localPlayer;
        mRival = rivalPlayer;
        gameObject.SetActive(false);
    }

    #endregion

    #region Ispector Event Handler
    public void Refresh()
    {
        // The local player's values come first, then the rival's, each read from
        // CurrentBattleFormation.
        labelMyName.text = mLocalPlayer.Name;
        labelMyLevel .text =mLocalPlayer .Level .ToString ();
        labelMyBattleShipCount.text = mLocalPlayer.CurrentBattleFormation.FleetBattleShipCount.ToString();
        labelMyFleetHp.text = mLocalPlayer.CurrentBattleFormation.FleetHP.ToString();
        labelMySeaArea.text = mLocalPlayer.CurrentBattleFormation.FleetArea.ToString();
        labelMyLucky.text = mLocalPlayer.CurrentBattleFormation.FleetLuckyValue.ToString();

        labelRivalName.text = mRival.Name;
        labelRivalLevel .text =mRival.Level .ToString ();
        labelRivalBattleShipCount.text = mRival.CurrentBattleFormation.FleetBattleShipCount.ToString();
        labelRivalFleetHp.text = mRival.CurrentBattleFormation.FleetHP.ToString();
        labelRivalSeaArea.text = mRival.CurrentBattleFormation.FleetArea.ToString();
        labelRivalLucky.text = mRival.CurrentBattleFormation.FleetLuckyValue.ToString();
        
        //need to compare them and set color and size
        Utils.Utils.SetLabelSizeAndColor(mLocalPlayer.CurrentBattleFormation.FleetBattleShipCount, mRival.CurrentBattleFormation.FleetBattleShipCount, labelMyBattleShipCount, labelRivalBattleShipCount);
        // Each figure is compared pair by pair, and SetLabelSizeAndColor styles both labels from
        // the two values. Levels and names are not compared.
        Utils.Utils.SetLabelSizeAndColor(mLocalPlayer.CurrentBattleFormation.FleetArea, mRival.CurrentBattleFormation.FleetArea, labelMySeaArea, labelRivalSeaArea);
        Utils.Utils.SetLabelSizeAndColor(mLocalPlayer.CurrentBattleFormation.FleetHP, mRival.CurrentBattleFormation.FleetHP, labelMyFleetHp, labelRivalFleetHp);
        Utils.Utils.SetLabelSizeAndColor(mLocalPlayer.CurrentBattleFormation.FleetLuckyValue, mRival.CurrentBattleFormation.FleetLuckyValue, labelMyLucky, labelRivalLucky);
       
    }

    /// <summary>
    /// Tapping the background only hides the panel; the stored players stay, so a later Refresh
    /// shows the same pair again.
    /// </summary>
    public void OnBackgroundClick()
    {
        gameObject.SetActive(false);
    }
        #endregion

};
}
