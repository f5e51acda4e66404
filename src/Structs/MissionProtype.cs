/*
 * Holds a mission definition loaded from one table row: id, type, text keys, target amounts and a
 * navigation target. _name and _desc keep the text keys, not translated text. Parse returns null
 * for a null table.
 */
using System;
using System.Collections;
using UnityEngine;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Structs
{
	[Serializable]
	public class MissionProtype:Protype
	{
		public int 		_id;
		public string 	_name;
		public string 	_desc;
		public int 		_type_id;
		public int[]	_amount;
		public int 		_award;
		public ArrayList _award_type;
		public int _ui_goto;  //一级界面类型

		public MissionProtype()
		{
		
		}

		public override void Load(System.Collections.Hashtable tb) {
			_id 			= Utils.Utils.LoadInt(tb, "id" );
			_type_id 		= Utils.Utils.LoadInt(tb, "type" );
			_name 			= Utils.Utils.LoadString(tb,"name_text_key");
			_desc 			= Utils.Utils.LoadString(tb,"description_text_key");
			// The "target_amount" list is converted into an int array.
			_amount 		= Utils.Utils.ConvertArrayListToIntArray(Utils.Utils.LoadArrayList(tb, "target_amount" ));
			// _award and _award_type are not read from the table; Load resets them to 0 and an
			// empty list.
			_award 			= 0;
			_award_type 	= new ArrayList();
			_ui_goto		= Utils.Utils.LoadInt(tb, "ui_goto" );
		}

		public static MissionProtype Parse(Hashtable hashtable)
		{
			if (hashtable == null)
				return null;

			MissionProtype massMission = new MissionProtype();

			massMission.Load(hashtable);

			return massMission;
		}
	}
}
