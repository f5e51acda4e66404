/*
 * Describes one sound entry read from a config table and loads its AudioClip from Resources on
 * first use. The clip is cached until ClearClip drops the reference, and the next Clip access then
 * loads it again.
 */
using UnityEngine;
using System.Collections;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Structs
{
    [System.Serializable]
    public class SoundProtype : Protype
    {   
        public string _name;
        public string _path;
        
        protected AudioClip _clip;

        public int _priority = 128;
        public bool _unique = true; //不允许重复播放的

        public SoundProtype()
        {
        }

        public override void Load(Hashtable tb)
        {
            _name = Utils.Utils.LoadString(tb, "name");
            _path = Utils.Utils.LoadString(tb, "path");
            _priority = Utils.Utils.LoadInt(tb, "priority");
            // Only a stored value of exactly 1 gives true; 0 or any other number gives false. Load
            // also replaces the default priority of 128 with whatever LoadInt returns.
            _unique = (Utils.Utils.LoadInt(tb, "unique") == 1 ? true : false);
        }

        public bool HasLoaded
        {
            get
            {
                return (_clip != null);
            }
        }

        public void LoadClip()
        {
            _clip = Resources.Load(_path, typeof(AudioClip)) as AudioClip;
            // When nothing at _path loads as an AudioClip, _clip stays null. HasLoaded then stays
            // false, and each Clip access tries the load again and logs the warning again.
            if (_clip == null)
            {
                LoggerSingleton<AppLogger>.Warn("Can't load AudioClip  path:[" + _path + "]");
            }
        }

        public AudioClip Clip
        {
            get
            {
                if (_clip == null)
                {
                    LoadClip();
                }
                return _clip;
            }
        }

        public void ClearClip()
        {
            _clip = null;
        }

    }

}
