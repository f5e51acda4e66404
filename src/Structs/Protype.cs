/*
 * Provides an empty base for data prototypes and a generic loader that turns a JSON array into a
 * list of them. ProtypeList creates one T per array element and fills it through the
 * single-hashtable Load overload, which subclasses override.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using Telnenex.SailCraft.Utils;
using UnityEngine;
using System.Resources;

namespace Telnenex.SailCraft.Structs
{
    [Serializable]
    public class Protype
    {
        public Protype()
        {

        }

        /// <summary>
        /// The default overloads do nothing, so a subclass that does not override Load(Hashtable)
        /// yields an object with default fields.
        /// </summary>
        public virtual void Load(Hashtable tb)
        {
        }
        public virtual void Load(Hashtable tb, EnumShipQuality type)
        {
        }

        public virtual void Load(IDictionaryEnumerator enumerator)
        {

        }
    }

    public class ProtypeList<T> where T : Protype, new()
    {
        public List<T> DataList = new List<T>();

        public ProtypeList()
        {
        }

        public List<T> Load(string jsonText)
        {
            LoggerSingleton<AppLogger>.Info("Loading Protype:" + typeof(T).ToString());

            // DataList is replaced on every call; when the JSON is not an array the method logs an
            // error and returns null while DataList stays empty.
            DataList = new List<T>();

            ArrayList jsonList = UtilsJson.JsonDecode(jsonText) as ArrayList;
            if (jsonList != null)
            {
                foreach (Hashtable tb in jsonList)
                {
                    T data = new T();
                    data.Load(tb);

                    DataList.Add(data);
                }

                return DataList;
            }
            else
            {
                LoggerSingleton<AppLogger>.Error("ProtypeList Load Error!");
                return null;
            }
        }
    }
}
