/*
 * Loads the guild symbol configuration from the JSON text resource "Conf/guild_symbol_conf" and
 * exposes its background, shading and pattern arrays as string lists. The lazily created singleton
 * does all loading in its constructor, so the resource is read on the first access to Instance.
 * The list properties are only assigned there, because their setters are private.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.UI;
using UnityEngine;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Sound;

namespace Telnenex.SailCraft.Game.Common {
    public class GuildSymbolMgr {
        private static GuildSymbolMgr sInstance;
        public GuildSymbolMgr() {
            // Resources.Load looks up the path relative to a Resources folder, without the file
            // extension.
            TextAsset textAsset = Resources.Load("Conf/guild_symbol_conf") as TextAsset;
            String confContent = System.Text.Encoding.UTF8.GetString(textAsset.bytes);
            Hashtable data = UtilsJson.JsonDecode(confContent) as Hashtable;
            BackgroundSpriteNameList = new List<string>();
            ArrayList background = Telnenex.SailCraft.Utils.Utils.LoadArrayList(data, "background");
            // The foreach casts each JSON entry to string, so the "background" array must hold
            // only strings, or the cast throws.
            foreach(string name in background) {
                BackgroundSpriteNameList.Add(name);
            }
            // The shading and pattern arrays are copied the same way, each into its own list.
            ArrayList shading = Telnenex.SailCraft.Utils.Utils.LoadArrayList(data, "shading");
            ShadeSpriteNameList = new List<string>();
            foreach(string name in shading) {
                ShadeSpriteNameList.Add(name);
            }
            ArrayList pattern = Telnenex.SailCraft.Utils.Utils.LoadArrayList(data, "pattern");
            PatternSpriteNameList = new List<string>();
            foreach(string name in pattern) {
                PatternSpriteNameList.Add(name);
            }
        }
        public static GuildSymbolMgr Instance {
            get {
                // Only the first access builds the instance. The field is never cleared, so the
                // configuration is parsed once and shared by every later caller.
                if(sInstance==null) {
                    sInstance = new GuildSymbolMgr();
                }
                return sInstance;
            }
        }

        public List<string> BackgroundSpriteNameList {
            get;
            private set;
        }

        public List<string> ShadeSpriteNameList {
            get;
            private set;
        }

        public List<string> PatternSpriteNameList {
            get;
            private set;
        }
    }
}
