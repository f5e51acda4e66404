/*
 * Sets a type sprite and a count label, then tints the count by the sprite name. The rare, epic
 * and legendary sprite names each get their own colour, and any other name leaves the label's
 * current colour unchanged.
 */
using UnityEngine;
using Telnenex.SailCraft.Game;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.UI;

public class UIBattleShipTypeAndNumCtrl : MonoBehaviour
{
	public UISprite spriteBattleType;
	public UILabel labelNum;

	public void SetData(string typeName, int num)
	{
		spriteBattleType.spriteName = typeName;
		labelNum.text = num.ToString();
		SetCountColor();
	}

	private void SetCountColor()
	{
		if (spriteBattleType.spriteName == "img_ship_rare")
		{
			labelNum.color = new Color32(80, 208, 255, 255);
		}
		else if (spriteBattleType.spriteName == "img_ship_epic")
		{
			labelNum.color = new Color32(198, 108, 247, 255);
		}
		else if (spriteBattleType.spriteName == "img_ship_legendary")
		{
			labelNum.color = new Color32(255, 162, 80, 255);
		}
	}
}
