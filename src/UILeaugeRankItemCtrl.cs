/*
 * Declares a MonoBehaviour whose Start and Update hooks have empty bodies.
 */
using UnityEngine;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Rank;

public class UILeaugeRankItemCtrl : MonoBehaviour {

	void Start () {
	
	}
	
	void Update () {
	
	}
}
