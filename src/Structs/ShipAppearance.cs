/*
 * Holds a ship's visual setup read from a table row: body names per level, bundle, movement dummy
 * and particle, camera pose, four named avatar sets and per-level shelf placements. Each avatar
 * set is a list whose position gives the level, and each level maps dummy names to model names as
 * strings. GetBody and GetShelf pick an entry by level with the same clamping rule, while
 * Avatar.GetDummyAndModel matches levels by their zero-based position.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

namespace Telnenex.SailCraft.Structs
{
    [System.Serializable]
    public class ShipAppearance:Protype
    {
        [System.Serializable]
        public class LevelAvatar
	    {
            public int _level;
            public List<StringKVPair> _dummyModelList = new List<StringKVPair> ();

            /// <summary>
            /// Every key and value is converted to text with ToString, so tb must not hold null
            /// values. Pair order follows the Hashtable's enumeration order.
            /// </summary>
            public LevelAvatar(int level, Hashtable tb){
                _level=level;
                foreach(DictionaryEntry entry in tb)
                {
                    StringKVPair kvPair = new StringKVPair(entry.Key.ToString(), entry.Value.ToString());
			
                    _dummyModelList.Add(kvPair);
                }
            }
	    }
	    [System.Serializable]

        public class StringKVPair
	    {
            public string _key;
            public string _value;

            public StringKVPair(string key, string value){
                _key=key;
                _value=value;
            }
	    }
	    [System.Serializable]

	    public class Avatar
	    {
		    public string _name;
		    public List<LevelAvatar> _levelList;
		
		    public Avatar(Hashtable avatarsTable, string avatarName)
		    {
			    _name=avatarName;

                _levelList = new List<LevelAvatar>();

			    // The avatar name must be a key in avatarsTable whose value is an ArrayList. Its
			    // index i becomes the level, so the first entry is level 0.
			    ArrayList levelAvatarArray = avatarsTable[avatarName] as ArrayList;
			
			    for(int i=0; i<levelAvatarArray.Count; i++)
			    {
				    Hashtable levelAvatarTable = levelAvatarArray[i] as Hashtable;
				
				    LevelAvatar avatar = new LevelAvatar(i,levelAvatarTable);
				
				    _levelList.Add(avatar);
			    }
		    }

		    /// <summary>
		    /// Copies the pairs of the first LevelAvatar with this level into a new Hashtable, or
		    /// returns null when no level matches.
		    /// </summary>
		    public Hashtable GetDummyAndModel(int level)
		    {
			    Hashtable dummyModelDict = null;
			    foreach(LevelAvatar levelAvatar in _levelList)
			    {
				    if(levelAvatar._level==level)
				    {
                        dummyModelDict = new Hashtable();
                        foreach (StringKVPair elem in levelAvatar._dummyModelList)
					    {
                            dummyModelDict[elem._key]=elem._value;
					    }
					    break;
				    }
			    }
			
			    return dummyModelDict;
		    }
	    }
	    [System.Serializable]

        public class Shelf{
            public string _prefab;
            public Vector3 _pos;
            public Vector3 _scale;
            public string _dummy;

            public Shelf()
            {
            }

            /// <summary>
            /// The "offset" list must hold at least six numbers. Entries 0 to 2 are the position
            /// and 3 to 5 the scale, so [0, 1.5, 0, 2, 2, 2] places the shelf at (0, 1.5, 0) with
            /// scale 2.
            /// </summary>
            public void Load(Hashtable tb){
                _prefab = Utils.Utils.LoadString(tb, "prefab");

                _dummy = Utils.Utils.LoadString(tb, "dummy");

                ArrayList offset=Utils.Utils.LoadArrayList(tb, "offset");

                _pos.x=(float)Convert.ToDouble(offset[0]);
                _pos.y=(float)Convert.ToDouble(offset[1]);
                _pos.z=(float)Convert.ToDouble(offset[2]);
                _scale.x=(float)Convert.ToDouble(offset[3]);
                _scale.y=(float)Convert.ToDouble(offset[4]);
                _scale.z=(float)Convert.ToDouble(offset[5]);
            }
        }

        public string _id;
        public string _bundle;
        public string[] _main;
        public string _moveDummy;
        public string _moveParticle;
        public Vector3 _camera_pos = Vector3.zero;
        public Vector3 _camera_rot = Vector3.zero;
        public Avatar _seaarea;
        public Avatar _duration;
        public Avatar _energy;
        public Avatar _other;

        public List<Shelf> _listShelf;

        public override void Load (Hashtable tb)
        {
            // "id" and "bundle" are read directly through the indexer, so both must be present.
            _id = tb["id"].ToString();

            _main = Utils.Utils.ConvertArrayListToStringArray(Utils.Utils.LoadArrayList(tb, "main"));
            _bundle = tb["bundle"].ToString();
            _moveDummy = Utils.Utils.LoadString(tb, "move_dummy");
            _moveParticle = Utils.Utils.LoadString(tb, "move_particle");

            //x y z rx ry rz
            float[] camera = Utils.Utils.ConvertArrayListToFloatArray(Utils.Utils.LoadArrayList(tb, "camera"));
            // When "camera" is absent, both vectors keep their Vector3.zero defaults. When it is
            // present, it needs at least six values.
            if (camera != null)
            {
                _camera_pos.Set(camera[0], camera[1], camera[2]);
                _camera_rot.Set(camera[3], camera[4], camera[5]);
            }

            //load avatars
            Hashtable avatarTable=tb["avatars"] as Hashtable;
            
            if(avatarTable!=null)
		    {
                // Each of "seaarea", "duration", "energy" and "other" holds the name of an entry
                // in "avatars". A key that is left out leaves the matching field unset.
                if (tb.ContainsKey("seaarea"))
			    {
                    _seaarea = new Avatar(avatarTable, tb["seaarea"].ToString());
			    }
                if (tb.ContainsKey("duration"))
			    {
                    _duration = new Avatar(avatarTable, tb["duration"].ToString());
			    }
                if (tb.ContainsKey("energy"))
			    {
                    _energy = new Avatar(avatarTable, tb["energy"].ToString());
			    }
                if (tb.ContainsKey("other"))
			    {
                    _other = new Avatar(avatarTable, tb["other"].ToString());
			    }
		    }

            //get shelf
            if (tb.ContainsKey("shelf"))
            {
                _listShelf = new List<Shelf>();

                // "shelf" must be an ArrayList of tables, one per level, in the order GetShelf
                // indexes them.
                ArrayList arrayList = tb["shelf"] as ArrayList;

                for (int i = 0; i < arrayList.Count; i++)
                {
                    Hashtable temp = arrayList[i] as Hashtable;
                    Shelf shelf = new Shelf();
                    shelf.Load(temp);
                    _listShelf.Add(shelf);
                }
            }

        }

        /// <summary>
        /// Levels count from 1. With three bodies, level 2 gives _main[1], level 3 or higher gives
        /// the last body, and level 0 or below gives the first. A null or empty _main returns a
        /// message string instead of a body name.
        /// </summary>
        public string GetBody(int level)
        {
            if(_main==null)
            {
                return "_main null";
            }
            if(_main.Length==0)
            {
                return "_main empty";
            }

            if (level >= _main.Length)
            {
                return _main[_main.Length - 1];
            }
            else if(level>0 && level <_main.Length)
            {
                return _main[level - 1];
            }
            else
            {
                return _main[0];
            }
        }

        /// <summary>
        /// Uses the same level rule as GetBody and returns null when there are no shelves.
        /// </summary>
        public Shelf GetShelf(int level)
        {
            if (_listShelf == null || _listShelf.Count == 0)
            {
                return null;
            }
            if (level >= _listShelf.Count)
            {
                return _listShelf[_listShelf.Count - 1];
            }
            else if (level > 0 && level < _listShelf.Count)
            {
                return _listShelf[level - 1];
            }
            else
            {
                return _listShelf[0];
            }
        }
    }
}
