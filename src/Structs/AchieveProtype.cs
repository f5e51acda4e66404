/*
 * Holds one achievement entry loaded from a hashtable: its id, name, type and an ordered list of
 * sections, each with its own id, name, amount and gem values. Sections can be read by list
 * position or looked up by id through GetSection.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Structs
{

    [Serializable]
    public class AchieveProtype : Protype
    {

        [Serializable]
        public class Section
        {
            public int _id;
            public String _name;
            public int _amount;
            public int _gem;

            /// <summary>
            /// Zero-based position of the section in the loaded list, set by the owner's Load
            /// rather than by Section.Load.
            /// </summary>
            public int sectionIndex;

            public Section()
            {
            }

            public void Load(Hashtable tb)
            {
                _id = Utils.Utils.LoadInt(tb, "id");
                _name = Utils.Utils.LoadString(tb, "name");
                _amount = Utils.Utils.LoadInt(tb, "amount");
                _gem = Utils.Utils.LoadInt(tb, "gem");
            }
        }

        public int _type_id;
        public String _name;
        public int _type;
        public List<Section> _listSections = new List<Section>();
        private Dictionary<int, Section> mSectionDict = new Dictionary<int, Section>();

        public AchieveProtype()
        {
        }

        public override void Load(Hashtable tb)
        {
            _type_id = Utils.Utils.LoadInt(tb, "id");
            _name = Utils.Utils.LoadString(tb, "name");
            _type = Utils.Utils.LoadInt(tb, "type");

            ArrayList list = tb["sections"] as ArrayList;
            int index = 0;
            foreach (Hashtable item in list)
            {
                Section section = new Section();
                section.Load(item);
                section.sectionIndex = index;

                _listSections.Add(section);
                index++;
            }
        }

        /// <summary>
        /// The id dictionary is built from _listSections on the first lookup and reused afterward,
        /// so sections added later are not found; Dictionary.Add throws if two sections share an
        /// id. An unknown id returns null.
        /// </summary>
        public Section GetSection(int sectionId)
        {
            if (mSectionDict.Count == 0 && _listSections.Count > 0)
            {
                foreach (var section in _listSections)
                {
                    mSectionDict.Add(section._id, section);
                }
            }

            Section section1 = null;
            mSectionDict.TryGetValue(sectionId, out section1);

            return section1;
        }
    }
}
