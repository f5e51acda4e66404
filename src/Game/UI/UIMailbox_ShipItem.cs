/*
 * Shows one ship of a battle log as an icon tile and opens the ship info dialog when it is
 * clicked. UIMailbox_Item creates these tiles under its fleet grids, reaches each one through
 * Instance and calls SetData with the ship's model.
 */
using UnityEngine;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Game.UI.Dialog;
namespace Telnenex.SailCraft.Game.UI
{
    public class UIMailbox_ShipItem : MonoBehaviour
    {
        /// <summary>
        /// Returns the reference stored in Awake, which is this same component; it stays null until
        /// Awake has run.
        /// </summary>
        public UIMailbox_ShipItem Instance
        {
            get
            {
                return mInstace;
            }
        }
        private UIMailbox_ShipItem mInstace;
        public UISprite shipTexture;
        public UILabel shipLV;
        public UISprite GradeBackground;
        public UISprite shipQuailtyBorder;
        public UILabel shipHP;

        private BattleShipModel mBattleShipModel;

        private void Awake()
        {
            mInstace = this;
        }

        public void SetData(BattleShipModel battleShipModel)
        {
            mBattleShipModel = battleShipModel;
            // The atlas is fetched from the ship icon bundle on every call, and the sprite inside
            // it is named by the prototype's Appearance; the HP label also comes from the
            // prototype.
            shipTexture.atlas = LoadUIBundle().LoadAsset<GameObject>("ShipIconAtlas").GetComponent<UIAtlas>();
            shipTexture.spriteName = battleShipModel.Protype.Appearance;
            shipLV.text = string.Format(MyLocalization.GetString("text_level_format"), battleShipModel.Level.ToString());
            shipHP.text = (battleShipModel.Protype.Hp).ToString();
            GradeBackground.spriteName = ShipUtils.GetBattleShipQuailtySpriteName(battleShipModel.Protype);
            shipQuailtyBorder.spriteName = ShipUtils.GetBatttleShipQuailtyFrameSpriteName(battleShipModel.Protype);
        }

        /// <summary>
        /// NGUI's click message; it opens nothing until SetData has stored a model.
        /// </summary>
        void OnClick()
        {
            LoggerSingleton<AppLogger>.Error("ShowInfo");
            if (mBattleShipModel != null)
            {
                UIDialogManager.Instance.OpenDialog("UIBattleShipInfo", true, null, mBattleShipModel,null,false);
            }
        }

        private UnityEngine.AssetBundle LoadUIBundle()
        {
            return AssetBundleMgr.Instance.GetAssetBundle("shipicons.assetbundle");
        }

        private void UnLoadUIBundle()
        {
        }
    }
}
