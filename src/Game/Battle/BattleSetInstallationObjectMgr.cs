/*
 * Keeps one shared registry, keyed by string, of the 3D objects placed on the board so a battle
 * can reuse them instead of building them again. Callers register an object once with
 * AddSetInstallationObject, test for it or fetch it by key, and toggle it with Show and Hide. Show
 * also sets collider state by whether the local player owns the object and can turn off its
 * transparency. Clear destroys every registered object and empties the registry, so references
 * fetched earlier then point at destroyed objects.
 */
using Telnenex.SailCraft.Game.SetInstallation;
using System.Collections.Generic;
using UnityEngine;

namespace Telnenex.SailCraft.Game.Battle
{
    public class BattleSetInstallationObjectMgr
    {
        /// <summary>
        /// Created on first access to Instance; the public constructor still allows separate
        /// instances that do not share this registry.
        /// </summary>
        private static BattleSetInstallationObjectMgr mInstance;

        private Dictionary<string, GameObject> mSetInstallationObjectsDict = new Dictionary<string, GameObject>();

        public BattleSetInstallationObjectMgr()
        {
        }

        public static BattleSetInstallationObjectMgr Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new BattleSetInstallationObjectMgr();
                }
                return mInstance;
            }
        }

        public void Clear()
        {
            // Null or already destroyed values are skipped; Unity carries out the Destroy calls at
            // the end of the frame, so the objects may still be visible until then.
            foreach (var item in mSetInstallationObjectsDict)
            {
                GameObject go = item.Value;
                if (go != null)
                {
                    GameObject.Destroy(go);
                }
            }

            mSetInstallationObjectsDict.Clear();
        }

        /// <summary>
        /// 添加一个设置物对象以便后面战斗采用
        /// </summary>
        /// <param name="setInstallationObjectKey"></param>
        /// <param name="setInstallationGameObject"></param>
        public void AddSetInstallationObject(string setInstallationObjectKey, GameObject setInstallationGameObject)
        {
            // A second add with an existing key is ignored: the first object stays registered, and
            // the new object is neither stored nor destroyed here.
            if (!mSetInstallationObjectsDict.ContainsKey(setInstallationObjectKey))
            {
                mSetInstallationObjectsDict.Add(setInstallationObjectKey, setInstallationGameObject);
            }
        }

        /// <summary>
        /// 该setInstllationObjectKey的三维体是否被创建过
        /// </summary>
        /// <param name="setInstllationObjectKey"></param>
        /// <returns></returns>
        public bool ContainsSetInstallationGameObject(string setInstllationObjectKey)
        {
            return mSetInstallationObjectsDict.ContainsKey(setInstllationObjectKey);
        }

        /// <summary>
        /// 返回对应于setInstallationObjectKey的设置物三维体
        /// </summary>
        /// <param name="setInstallationObjectKey"></param>
        /// <returns></returns>
        public GameObject GetSetInstallationGameObject(string setInstallationObjectKey)
        {
            // Returns null both for an unknown key and for a key whose object was registered as
            // null or has since been destroyed.
            if (mSetInstallationObjectsDict.ContainsKey(setInstallationObjectKey))
            {
                return mSetInstallationObjectsDict[setInstallationObjectKey];
            }
            return null;
        }

        /// <summary>
        /// showWhenObjectDead controls the transparency reset, and ownedByLocalPlayer controls the
        /// colliders. The object is reactivated first if it was hidden.
        /// </summary>
        public void ShowSetInstallationGameObject(string setInstallationObjectKey, bool showWhenObjectDead,
            bool ownedByLocalPlayer)
        {
            if (mSetInstallationObjectsDict.ContainsKey(setInstallationObjectKey))
            {
                GameObject go = mSetInstallationObjectsDict[setInstallationObjectKey];
                if (go != null)
                {
                    if (!go.activeSelf)
                    {
                        go.SetActive(true);
                    }
                }

                // A key registered with a null or destroyed object is skipped here.
                if (go == null)
                {
                    return;
                }
                SetInstallationComponent setInstallationComponent = go.GetComponent<SetInstallationComponent>();
                // Transparency is turned off only when the caller asks to show an object after its
                // death, and each such call logs a warning.
                if (setInstallationComponent != null && showWhenObjectDead)
                {
                    setInstallationComponent.DisableTransparent();
                    LoggerSingleton<AppLogger>.Warn("ShowSetInstallationGameObject DisableTransparent {0}", setInstallationComponent.name);
                }

                // Every collider on the object and its children is switched on for the local
                // player's own objects and off for all others, so physics queries find only
                // locally owned objects.
                foreach(Collider objCollider in go.GetComponentsInChildren<Collider>())
                {
                    if (ownedByLocalPlayer)
                    {
                        objCollider.enabled = true;
                    }
                    else
                    {
                        objCollider.enabled = false;
                    }
                }
            }
            else
            {
                // An unknown key is only logged; nothing is created or registered.
                LoggerSingleton<AppLogger>.Info("ShowSetInstallationGameObject not ContainsKey {0}", setInstallationObjectKey);
            }
        }

        /// <summary>
        /// 隐藏掉对应设置物对象
        /// </summary>
        /// <param name="setInstallationObjectKey"></param>
        public void HideSetInstallationGameObject(string setInstallationObjectKey)
        {
            if (mSetInstallationObjectsDict.ContainsKey(setInstallationObjectKey))
            {
                GameObject go = mSetInstallationObjectsDict[setInstallationObjectKey];
                // Hiding leaves the colliders as they were; the next Show sets them again.
                if (go != null && go.activeSelf)
                {
                    go.SetActive(false);
                }
            }
        }
    }
}
