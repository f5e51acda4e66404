using System;
using System.Collections;
using Telnenex.SailCraft.Structs;

namespace Telnenex.SailCraft.Game.ConfigData
{
	/// <summary>
	/// One entry of a language table, which is a JSON object of text key to text.
	/// </summary>
	[Serializable]
	public class LanguageProtype : Protype
	{
		public string _key;
		public string _value;

		public LanguageProtype()
		{
		}

		/// <summary>
		/// Takes the entry the enumerator stands on; a null value gives an empty text.
		/// </summary>
		public override void Load(IDictionaryEnumerator enumerator)
		{
			_key = Convert.ToString(enumerator.Key);
			_value = enumerator.Value != null ? Convert.ToString(enumerator.Value) : string.Empty;
		}
	}
}
