/*
 * Gives any MonoBehaviour subclass that names itself as the type argument a lazily found or
 * created single instance. The first read of It searches the scene and, failing that, builds a new
 * GameObject named after the type. Either way, the object ends up carrying a GameNotDestory
 * component.
 */
using UnityEngine;

namespace Telnenex.SailCraft.Common
{
    /// <summary>
    ///   <para>继承AppObject的游戏对象都是不会被清理的，AppObject对象作为“楼层”作用，以便方便管理对象，AppObject对象只是一个GameObject的包装，其本身不含任何数据</para>
    ///   <para>闲置对象（不再被使用的游戏对象）将会非常消耗性能，而且造成内存泄漏，AppObject的目的在于为了方便对象的管理，只有得到AppObject对象才可以创建相关的游戏对象</para>
    ///   <para>每次创建对象的时候一定要指定明是为其指定哪个AppObject对象，不要随便的为创建的对象是AddComponent对象，那样难以维护代码</para>
    /// </summary>
    public class VO<T> : MonoBehaviour where T : VO<T>
    {
        private static T mInstance;

        public static T It
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = (T) FindObjectOfType(typeof (T));

                    if (mInstance == null)
                    {
                       
                        var newAppObj = new GameObject(typeof (T).Name);
                        mInstance = newAppObj.AddComponent<T>();
                        newAppObj.AddComponent<GameNotDestory>();
                        // A new object is parented under the VOBase instance only if one has
                        // already run Awake; otherwise it stays at the scene root.
                        if (VOBase.It != null) newAppObj.transform.parent = VOBase.It.transform;
                    }
                    else
                    {
                        GameNotDestory cGameNotDestory =
                            mInstance.gameObject.GetComponent<GameNotDestory>();
                        if (cGameNotDestory == null)
                        {
                            mInstance.gameObject.AddComponent<GameNotDestory>();
                        }
                    }
                }
                return mInstance;
            }
        }

        public void NewIt()
        {
        }

    
        public static void DestroyIt()
        {
            // mInstance is not cleared here. Once Unity has destroyed the object, its overloaded
            // null check lets the next read of It find or create a fresh instance.
            Destroy(mInstance.gameObject);
        }
    }
}
