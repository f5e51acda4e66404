/*
 * Declares a UI node type that adds nothing to UINode.
 */
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
public class UIWaitting : UINode {

}

}
