/*
 * Loads the game's static configuration tables from the "staticdata.assetbundle" asset bundle and
 * keeps them in memory for lookup by id, level, name or code. A lazily created singleton owns one
 * dictionary or list per table. Each loader coroutine clears its store, reads a TextAsset, decodes
 * it through ProtypeList<T> or UtilsJson, fills the store and then calls its onFinish callback.
 * LoadAllStaticData runs nineteen loaders one after another and counts their callbacks, and one of
 * them, LoadFunctionShipProtype, starts six ship loaders side by side. Getters read the stores
 * without loading anything, so most return null or 0 until the matching loader has run, and Clear
 * empties most stores for a later reload.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Game.ConfigData;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Localization;
using System.Collections.Generic;
using System.Collections;
using System;

namespace Telnenex.SailCraft.Game.Db{
	/// <summary>
	/// One shared instance is reached through Instance, and the private constructor keeps other
	/// code from creating more.
	/// </summary>
	public class DataBase {
		private static DataBase _instance;

		public static DataBase Instance {
			get {
				// Created on first access, so the instance starts with empty stores until one of
				// the Load methods is run on it.
				if (_instance == null) {
					_instance = new DataBase();
				}

				return _instance;
			}
		}

		private DataBase(){
		}

		/// <summary>
		/// Main quest with the largest Number, chosen while LoadMainQuest fills mMainQuestDict. It
		/// is null before that load and also when the asset holds no entry that parses.
		/// </summary>
		private Structs.MainQuestItemProtype mLastMainQuestItemProtype = null;
		public Structs.MainQuestItemProtype LastMainQuestItemProtype {
			get {
				return mLastMainQuestItemProtype;
			}
		}

		/// <summary>
		/// Set by LoadResourceGemExchangeConfig. It is null before that runs and null again when
		/// the asset could not be loaded.
		/// </summary>
		private Game.ConfigData.ResourceGemExchangeConfig mResourceGemExchangeConfig;
		public Game.ConfigData.ResourceGemExchangeConfig ResourceGemExchangeConfig {
			get {
				return mResourceGemExchangeConfig;
			}
		}

		/// <summary>
		/// These three stores are keyed by skillId, condition Id and quest Id, and are filled by
		/// LoadSkillEffectConfig, LoadMainQuestCondition and LoadMainQuest.
		/// </summary>
		private Dictionary<int, SkillEffectInfo> mSkillEffectDict = new Dictionary<int, SkillEffectInfo>();
		private Dictionary<int, MainQuestConditionProtype> mMainQuestConditionDict = new Dictionary<int, MainQuestConditionProtype>();
		private Dictionary<int, MainQuestItemProtype> mMainQuestDict = new Dictionary<int, MainQuestItemProtype>();

		/// <summary>
		/// Runs each table loader in turn. Yielding on the started coroutine holds this method
		/// until that loader's coroutine ends, so the next loader starts only afterwards. Every
		/// loader's callback adds one to progress, and there are nineteen loaders.
		/// </summary>
		public IEnumerator LoadAllStaticData() {

			int progress = 0;

			yield return CoroutineUtil.StartMonoCoroutine(
                this.LoadLeagueDataList(()=>
				{
					progress++;
				}));

			yield return CoroutineUtil.StartMonoCoroutine(this.LoadShipAppearanceList(() =>
			{
				progress++;
			}));

			yield return CoroutineUtil.StartMonoCoroutine(this.LoadSkillProtypeList(() =>
            {
                progress++;
            }));

			yield return CoroutineUtil.StartMonoCoroutine(this.LoadSkillIndicatorProtypeList(() =>
			{
				progress++;
			}));

			yield return CoroutineUtil.StartMonoCoroutine(this.LoadSoundClipList(() =>
			{
				progress++;
			}));

			yield return CoroutineUtil.StartMonoCoroutine(this.LoadAchieveProtypeList(() =>
			{
				progress++;
			}));

			yield return CoroutineUtil.StartMonoCoroutine(this.LoadLevelExpProtype(() =>
			{
				progress++;
			}));

			yield return CoroutineUtil.StartMonoCoroutine(this.LoadTierProtype(() =>
			{
				progress++;
			}));

			yield return CoroutineUtil.StartMonoCoroutine(this.LoadLanguageProtypeList(() =>
            {
                progress++;
            }));

			yield return CoroutineUtil.StartMonoCoroutine(this.LoadMissionProtypeList(() =>
			{
				progress++;
			}));

			yield return CoroutineUtil.StartMonoCoroutine(LoadChestProtype(() =>
            {
                progress++;
            }));

			yield return CoroutineUtil.StartMonoCoroutine(this.LoadShipShapeProtypeList(() =>
			{
				progress++;
			}));

			yield return CoroutineUtil.StartMonoCoroutine(this.LoadResourceGemExchangeConfig(() =>
			{
				progress++;
			}));

			yield return CoroutineUtil.StartMonoCoroutine(this.LoadFunctionShipProtype(() =>
            {
                progress++;
            }));

			yield return CoroutineUtil.StartMonoCoroutine(
				this.LoadBattleShipProtypeList(() =>
			{
				progress++;
			}));

			yield return CoroutineUtil.StartMonoCoroutine(
                this.LoadBattleShipUpgradInfo(()=>
                {
                    progress++;
                }
            ));

			yield return CoroutineUtil.StartMonoCoroutine(
				this.LoadSkillEffectConfig(() =>
			{
				progress++;
			}));

			yield return CoroutineUtil.StartMonoCoroutine(
				this.LoadMainQuestCondition(() =>
			{
				progress++;
			}));

			yield return CoroutineUtil.StartMonoCoroutine(
				this.LoadMainQuest(() =>
			{
				progress++;
			}));

			// The loop ends only once all nineteen callbacks have run, so 19 must match the number
			// of loaders above. A loader that ends without calling its callback, for example when
			// it finds no bundle, leaves this coroutine waiting here.
			while (progress < 19) {
				yield return null;
			}
		}

        /// <summary>
        /// Empties the stores so a later load can refill them. DictBattleShipProtype is
        /// null-checked because LoadBattleShipProtypeList is the only place that creates it; the
        /// other dictionaries here are created with the instance.
        /// </summary>
        public void Clear()
        {
            _dictShipAppearance.Clear();

			_dictSkillProtype.Clear();
			_dictSkillIndicatorProtype.Clear();

			_dictSoundClip.Clear();

			_dictLeagueData.Clear();

			_dictAchieveProtype.Clear();

			_dictLevelExpProtype.Clear();

			_dictShipShapeProtype.Clear();

			_dictTier.Clear();

			_dictLanguageProtype.Clear();

			_dictMissionProtype.Clear();

			_shipUnlockingProtypeList.Clear();

			_shipUpgradeGainExpListDict.Clear();

			_resourcePriceProtypeDict.Clear();

			ClearBattleShipUpgradInfoDics();

			ClearFunctionShipProtypeDics();

			if (DictBattleShipProtype != null)
				DictBattleShipProtype.Clear();

			mSkillEffectDict.Clear();
			mMainQuestConditionDict.Clear();
			mMainQuestDict.Clear();
        }

        /// <summary>
        /// Shared loader for tables parsed by ProtypeList&lt;T&gt;. It waits for the bundle through
        /// the asynchronous bundle request, loads the TextAsset called name, decodes its bytes as
        /// UTF-8 and passes the parsed list to onFinish. onFinish runs only when the bundle was
        /// obtained and DataList is not null; with no bundle the coroutine ends without logging or
        /// calling back.
        /// </summary>
        private IEnumerator LoadProtypeListFromStaticData<T>(string name, System.Action<List<T>> onFinish) where T : Protype,new()
		{
			UnityEngine.AssetBundle bundle = null;
            yield return CoroutineUtil.StartMonoCoroutine(AssetBundleMgr.Instance.GetAssetBundleAsync("staticdata.assetbundle", (UnityEngine.AssetBundle callBackBundle) =>
			{
				bundle = callBackBundle;
			}));
			// bundle is assigned by the callback above, and Unity's object-to-bool conversion
			// treats a null or destroyed bundle as false.
			if (bundle)
			{
				AssetBundleRequest req = bundle.LoadAssetAsync(name, typeof(TextAsset));
				while (!req.isDone)
				{
					yield return null;
				}

				TextAsset text = req.asset as TextAsset;
                ProtypeList<T> t = new ProtypeList<T>();
                // A missing asset is logged and parsing is skipped, so the DataList check below
                // decides whether onFinish still runs.
                if (text != null)
                {
                    t.Load(Encoding.UTF8.GetString(text.bytes));
                }
                else
                {
					AppLogger.Error("LoadProtypeListFromStaticData Error!");
                }
                if (t.DataList != null)
				{
                    onFinish(t.DataList);
				}
                else
                {
					AppLogger.Error("LoadProtypeListFromStaticData Error!");
                }
			}
		}

		/// <summary>
		/// Upgrade rows per ship quality, each sorted by Level ascending. "white", "blue", "violet"
		/// and "orange" are the JSON keys for Common, Rare, Epic and Legendary.
		/// </summary>
		private List<BattleShipUpgradeProtype> _listWhiteBattleShipUpgradeProtype = new List<BattleShipUpgradeProtype>();
		private List<BattleShipUpgradeProtype> _listBlueBattleShipUpgradeProtype = new List<BattleShipUpgradeProtype>();
		private List<BattleShipUpgradeProtype> _listVioletBattleShipUpgradeProtype = new List<BattleShipUpgradeProtype>();
		private List<BattleShipUpgradeProtype> _listOrangeBattleShipUpgradeProtype = new List<BattleShipUpgradeProtype>();

		/// <summary>
		/// Reads the "BattleShipUpgrade" JSON object, whose keys are the quality names from
		/// EnumShipQualityToString and whose values are arrays of upgrade rows. Unlike
		/// LoadProtypeListFromStaticData, it gets the bundle with the synchronous GetAssetBundle
		/// call, and onFinish runs only when that bundle is available.
		/// </summary>
		private IEnumerator LoadBattleShipUpgradInfo(System.Action onFinish){
			_listWhiteBattleShipUpgradeProtype.Clear ();
			_listBlueBattleShipUpgradeProtype.Clear ();
			_listVioletBattleShipUpgradeProtype.Clear ();
			_listOrangeBattleShipUpgradeProtype.Clear ();
			UnityEngine.AssetBundle bundle = AssetBundleMgr.Instance.GetAssetBundle("staticdata.assetbundle");
			if(bundle){
				AssetBundleRequest req = bundle.LoadAssetAsync("BattleShipUpgrade", typeof(TextAsset));
				while(!req.isDone){
					yield return null;
				}

				TextAsset text = req.asset as TextAsset;
				Hashtable infos = UtilsJson.JsonDecode(Encoding.UTF8.GetString(text.bytes)) as Hashtable;
				// Each list is replaced by a new one. A quality key that is absent from the JSON
				// gives null here and writes an error to the log.
				_listWhiteBattleShipUpgradeProtype = LoadBattleShipUpgradeProtypeByQuality(infos,EnumShipQuality.Common);
				_listBlueBattleShipUpgradeProtype = LoadBattleShipUpgradeProtypeByQuality(infos,EnumShipQuality.Rare);
				_listVioletBattleShipUpgradeProtype = LoadBattleShipUpgradeProtypeByQuality(infos,EnumShipQuality.Epic);
				_listOrangeBattleShipUpgradeProtype = LoadBattleShipUpgradeProtypeByQuality(infos,EnumShipQuality.Legendary);
				onFinish();
			}
		}

		/// <summary>
		/// Maps a quality to its key in the BattleShipUpgrade JSON. Any value other than the four
		/// listed falls back to the Common key "white".
		/// </summary>
		private string EnumShipQualityToString(EnumShipQuality quality){
			switch(quality){
			case EnumShipQuality.Common:
				return "white";
			case EnumShipQuality.Rare:
				return "blue";
			case EnumShipQuality.Epic:
				return "violet";
			case EnumShipQuality.Legendary:
				return "orange";
			default:
				return "white";
			}
		}

		/// <summary>
		/// Builds the list for one quality: each row is loaded with that quality, and the list is
		/// sorted by Level so that position can stand for level in GetBattleShipUpgradeProtype. It
		/// returns null after logging when the key is missing. Every array element must be a
		/// Hashtable, or the foreach cast throws InvalidCastException.
		/// </summary>
		private List<BattleShipUpgradeProtype> LoadBattleShipUpgradeProtypeByQuality(Hashtable hashtable,EnumShipQuality quality){
			List<BattleShipUpgradeProtype> listBattleShipUpgradeProtype = new List<BattleShipUpgradeProtype> ();
			ArrayList array=Utils.Utils.LoadArrayList(hashtable,EnumShipQualityToString(quality));
			if (array != null) {
				foreach(Hashtable hashtableBattleShipProtype in array){
					BattleShipUpgradeProtype battleShipUpgradeProtype=new BattleShipUpgradeProtype();
					battleShipUpgradeProtype.Load(hashtableBattleShipProtype,quality);
					listBattleShipUpgradeProtype.Add(battleShipUpgradeProtype);
				}

				// Sorts by Level ascending. List.Sort is not stable, so rows with equal Level may
				// end up in either order.
				listBattleShipUpgradeProtype.Sort( (BattleShipUpgradeProtype x,BattleShipUpgradeProtype y) => {

					return x.Level.CompareTo(y.Level);
				});

				return listBattleShipUpgradeProtype;
			}

			AppLogger.Error("LoadBattleShipUpgradeProtypeFromHashtable Error!");
			return null;
		}

		public void ClearBattleShipUpgradInfoDics(){
			_listWhiteBattleShipUpgradeProtype.Clear();
			_listBlueBattleShipUpgradeProtype.Clear();
			_listVioletBattleShipUpgradeProtype.Clear();
			_listOrangeBattleShipUpgradeProtype.Clear();
		}

		/// <summary>
		/// Looks up by list position, not by the Level field: level 3 returns element 2, which is
		/// the Level 3 row only while the sorted levels run 1, 2, 3 with no gaps. A level below 1,
		/// a level past the end of the list, or a quality other than the four returns null.
		/// </summary>
		public BattleShipUpgradeProtype GetBattleShipUpgradeProtype(EnumShipQuality shipQuality,int level){
			if (shipQuality == EnumShipQuality.Common) {
				if (level >= 1 && _listWhiteBattleShipUpgradeProtype.Count >= level) {
					return _listWhiteBattleShipUpgradeProtype [level - 1];
				}
			} else if (shipQuality == EnumShipQuality.Rare) {
				if (level >= 1 && _listBlueBattleShipUpgradeProtype.Count >= level) {
					return _listBlueBattleShipUpgradeProtype [level - 1];
				}
			} else if (shipQuality == EnumShipQuality.Legendary) {
				if (level >= 1 && _listOrangeBattleShipUpgradeProtype.Count >= level) {
					return _listOrangeBattleShipUpgradeProtype [level - 1];
				}
			} else if (shipQuality == EnumShipQuality.Epic) {
				if (level >= 1 && _listVioletBattleShipUpgradeProtype.Count >= level) {
					return _listVioletBattleShipUpgradeProtype [level - 1];
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the Level of the last row, which is the highest after sorting; rows at levels 1
		/// to 10 give 10. Last() throws InvalidOperationException when the list is empty, as it is
		/// after Clear, and unlisted qualities return 0.
		/// </summary>
		public int GetBattleShipUpgradeLevelLimit(EnumShipQuality shipQuality)
		{
			switch (shipQuality) {
			case EnumShipQuality.Common:
				return _listWhiteBattleShipUpgradeProtype.Last ().Level;
			case EnumShipQuality.Rare:
				return _listBlueBattleShipUpgradeProtype.Last ().Level;
			case EnumShipQuality.Legendary:
				return _listOrangeBattleShipUpgradeProtype.Last ().Level;
			case EnumShipQuality.Epic:
				return _listVioletBattleShipUpgradeProtype.Last ().Level;
			default:
				return 0;
			}
		}

		/// <summary>
		/// Decoded "FunctionShipProtype" JSON object shared by the function-ship loaders, where
		/// each enum-name key holds that ship type's rows. It is decoded only while null, and Clear
		/// does not reset it, so a later reload reuses the table already decoded.
		/// </summary>
		private Hashtable _functionShipProtypeHashTable;

		/// <summary>
		/// Builds a dictionary of T keyed by level from the array stored under
		/// functionShipType.ToString(); MotherShip, for example, reads the "MotherShip" key. A key
		/// with no array logs an error and skips onFinish, and two rows with the same Level make
		/// Dictionary.Add throw ArgumentException.
		/// </summary>
		IEnumerator LoadFunctionShipProtypeDic<T>(EnumShipType functionShipType, System.Action<Dictionary<int, T>> onFinish) where T : FunctionShipBaseProtype,new(){
			// Loaders started in the same frame can each find the table still null and each decode
			// it, and the last assignment is the one kept.
			if (_functionShipProtypeHashTable == null) {
				UnityEngine.AssetBundle bundle = AssetBundleMgr.Instance.GetAssetBundle ("staticdata.assetbundle");
				if (bundle) {
					AssetBundleRequest req = bundle.LoadAssetAsync ("FunctionShipProtype", typeof(TextAsset));

					while (!req.isDone) {
						yield return null;
					}

					TextAsset text = req.asset as TextAsset;
					_functionShipProtypeHashTable = UtilsJson.JsonDecode (Encoding.UTF8.GetString (text.bytes)) as Hashtable;
				}
			}
			Dictionary<int, T> returnDic = new Dictionary<int, T>();
			ArrayList list = Utils.Utils.LoadArrayList (_functionShipProtypeHashTable, functionShipType.ToString ());
			if (list == null) {
				AppLogger.Error("LoadFunctionShipProtypeDic error!the EnumShipType is not right");
			} else {
				foreach (Hashtable item in list) {
					T tempFunctionProtype = new T ();
					tempFunctionProtype.Load (item);
					returnDic.Add (tempFunctionProtype.Level, tempFunctionProtype);
				}
				onFinish (returnDic);
			}
		}

		public Dictionary<int, MotherShipProtype> DictMotherShipProtype{ get; private set;}

		public IEnumerator LoadMotherShipProtypeList(System.Action onFinish){
			// An empty dictionary is set before loading, so GetFunctionShipProtype finds no entry
			// rather than a null dictionary while the load is pending. The callback then replaces
			// it with the loaded one; the four loaders below follow the same pattern.
			DictMotherShipProtype = new Dictionary<int, MotherShipProtype>();
			yield return CoroutineUtil.StartMonoCoroutine(
				this.LoadFunctionShipProtypeDic<MotherShipProtype>(Structs.EnumShipType.MotherShip, (dic) => {
					DictMotherShipProtype = dic;
					onFinish();
				}
				));
		}

		public Dictionary<int, MerchantShipProtype> DictMerchantShipProtype{ get; private set;}

		public IEnumerator LoadMerchantShipProtypeList(System.Action onFinish){
			DictMerchantShipProtype = new Dictionary<int, MerchantShipProtype>();
			yield return CoroutineUtil.StartMonoCoroutine(
				this.LoadFunctionShipProtypeDic<MerchantShipProtype>(Structs.EnumShipType.MerchantShip, (dic) => {
					DictMerchantShipProtype = dic;
					onFinish();
				}
				));
		}

		public Dictionary<int, GuildShipProtype> DictGuildShipProtype{ get; private set;}

		public IEnumerator LoadGuildShipProtypeList(System.Action onFinish){
			DictGuildShipProtype = new Dictionary<int, GuildShipProtype>();
			yield return CoroutineUtil.StartMonoCoroutine(
				this.LoadFunctionShipProtypeDic<GuildShipProtype>(Structs.EnumShipType.GuildShip, (dic) => {
					DictGuildShipProtype = dic;
					onFinish();
				}
				));
		}

		public Dictionary<int, LabShipProtype> DictLabShipProtype{ get; private set;}

		public IEnumerator LoadLabShipProtypeList(System.Action onFinish){
			DictLabShipProtype = new Dictionary<int, LabShipProtype>();
			yield return CoroutineUtil.StartMonoCoroutine(
				this.LoadFunctionShipProtypeDic<LabShipProtype>(Structs.EnumShipType.LabShip, (dic) => {
					DictLabShipProtype = dic;
					onFinish();
				}
				));
		}

		public Dictionary<int, EnergyShipProtype> DictEnergyShipProtype{ get; private set;}

		public IEnumerator LoadEnergyShipProtypeList(System.Action onFinish){
			DictEnergyShipProtype = new Dictionary<int, EnergyShipProtype>();
			yield return CoroutineUtil.StartMonoCoroutine(
				this.LoadFunctionShipProtypeDic<EnergyShipProtype>(Structs.EnumShipType.EnergyShip, (dic) => {
					DictEnergyShipProtype = dic;
					onFinish();
				}
				));
		}

		public Dictionary<int, ExplorationShipProtype> DictExplorationShipProtype{ get; private set;}

		/// <summary>
		/// Unlike the other five function-ship tables, exploration ships come from their own
		/// "ExplorationShipProtype" asset through ProtypeList and are keyed by Id rather than
		/// Level.
		/// </summary>
		public IEnumerator LoadExplorationShipProtypeList(System.Action onFinish){
			DictExplorationShipProtype = new Dictionary<int, ExplorationShipProtype>();
			yield return CoroutineUtil.StartMonoCoroutine(
				this.LoadProtypeListFromStaticData<ExplorationShipProtype>(
					"ExplorationShipProtype",(list)=>{
						// Cleared before filling, and a repeated Id makes Add throw
						// ArgumentException before onFinish runs.
						DictExplorationShipProtype.Clear();
						for(int i=0;i<list.Count;i++){
							DictExplorationShipProtype.Add(list[i].Id,list[i]);
						}
						onFinish();
				}));
		}

		public ExplorationShipProtype GetExplorationShipProtype(int id){
			if (DictExplorationShipProtype.ContainsKey (id))
				return DictExplorationShipProtype [id];
			return null;
		}
			
		/// <summary>
		/// Starts all six function-ship loaders without yielding on them, so they run side by side.
		/// Each callback increments progress, and onFinish runs once all six have reported.
		/// </summary>
		public IEnumerator LoadFunctionShipProtype(System.Action onFinish){
			int progress = 0;
			CoroutineUtil.StartMonoCoroutine(LoadMotherShipProtypeList(() => {
				progress ++;
			}));
			CoroutineUtil.StartMonoCoroutine(LoadMerchantShipProtypeList(() => {
				progress ++;
			}));
			CoroutineUtil.StartMonoCoroutine(LoadGuildShipProtypeList(() => {
				progress ++;
			}));
			CoroutineUtil.StartMonoCoroutine(LoadEnergyShipProtypeList(() => {
				progress ++;
			}));
			CoroutineUtil.StartMonoCoroutine(LoadLabShipProtypeList(() => {
				progress ++;
			}));
            CoroutineUtil.StartMonoCoroutine(LoadExplorationShipProtypeList(() => {
                progress++;
            }));

			while (progress<6) {
				yield return null;
			} 
			onFinish ();
		}

		/// <summary>
		/// The null checks cover dictionaries whose loaders have not yet run. The cached
		/// FunctionShipProtype table is left as it is.
		/// </summary>
		public void ClearFunctionShipProtypeDics(){
			if(DictMotherShipProtype!=null)
				DictMotherShipProtype.Clear();
			if(DictMerchantShipProtype!=null)
				DictMerchantShipProtype.Clear();
			if(DictGuildShipProtype!=null)
				DictGuildShipProtype.Clear();
			if(DictEnergyShipProtype!=null)
				DictEnergyShipProtype.Clear();
			if(DictLabShipProtype!=null)
				DictLabShipProtype.Clear();
            if (DictExplorationShipProtype != null)
                DictExplorationShipProtype.Clear();
		}

		/// <summary>
		/// Chooses the dictionary by the simple type name of T, so the case labels must match the
		/// class names exactly, and any other T returns null. For ExplorationShipProtype the level
		/// argument is looked up as an Id, because that dictionary is keyed by Id. Before the
		/// matching loader runs, the dictionary is null and ContainsKey throws
		/// NullReferenceException.
		/// </summary>
		public T GetFunctionShipProtype<T>(int level) where T : FunctionShipBaseProtype{
			switch(typeof(T).Name)
			{
			case "MotherShipProtype":
				if(DictMotherShipProtype.ContainsKey(level))
					return DictMotherShipProtype[level] as T;
                break;
			case "MerchantShipProtype":
				if(DictMerchantShipProtype.ContainsKey(level))
					return DictMerchantShipProtype[level] as T;
                break;
			case "GuildShipProtype":
				if(DictGuildShipProtype.ContainsKey(level))
					return DictGuildShipProtype[level] as T;
                break;
			case "LabShipProtype":
				if(DictLabShipProtype.ContainsKey(level))
					return DictLabShipProtype[level] as T;
                break;
			case "EnergyShipProtype":
				if(DictEnergyShipProtype.ContainsKey(level))
					return DictEnergyShipProtype[level] as T;
                break;
            case "ExplorationShipProtype":
                return GetExplorationShipProtype(level) as T;
            default:
                break;
			}
			return null;
		}

		/// <summary>
		/// Keyed by Id. Rows sharing a ShipCode differ by Level; GetNextLevelBattleShipProtype
		/// follows UpgradeId, while GetPreLevelBattleShipProtype searches by ShipCode and Level -
		/// 1.
		/// </summary>
		public Dictionary<int, BattleShipProtype> DictBattleShipProtype { get; private set;}

		public IEnumerator LoadBattleShipProtypeList(System.Action onFinish){
			// A new dictionary is created on each load, and a duplicate Id in the list makes Add
			// throw ArgumentException.
			DictBattleShipProtype = new Dictionary<int, BattleShipProtype>();
			yield return CoroutineUtil.StartMonoCoroutine(
				this.LoadProtypeListFromStaticData<BattleShipProtype>("BattleShipProtype",(list)=>{
						foreach(var item in list){
							DictBattleShipProtype.Add(item.Id,item);
						}
						onFinish();}));
		}

		public BattleShipProtype GetBattleShipProtype(int battleShipProtypeId){
			if(DictBattleShipProtype.ContainsKey(battleShipProtypeId))
				return DictBattleShipProtype[battleShipProtypeId];
			return null;
		}

		/// <summary>
		/// Scans a copy of all values for the row with this ship code and Level 1, and returns null
		/// if there is none. The copy and the scan are repeated on every call.
		/// </summary>
		public BattleShipProtype GetBattleShipProtypeByShipCode(string shipCode){
			List<BattleShipProtype> allBattleShipProtypes = new List<BattleShipProtype>(DictBattleShipProtype.Values);
			for (int i = 0; i < allBattleShipProtypes.Count; i++) {
				BattleShipProtype tempBattleShipProtype = allBattleShipProtypes [i];
				if (string.Equals (shipCode, tempBattleShipProtype.ShipCode) && tempBattleShipProtype.Level == 1) {
					return tempBattleShipProtype;
				}
			}
			return null;
		}

		/// <summary>
		/// An UpgradeId of 0 or below means there is no next level and gives null. Any other value
		/// is looked up by Id like a normal request.
		/// </summary>
		public BattleShipProtype GetNextLevelBattleShipProtype(BattleShipProtype protype){
			int upgradeId = protype.UpgradeId;
			if (upgradeId > 0) {
				return GetBattleShipProtype (upgradeId);
			}
			return null;
		}

		/// <summary>
		/// Searches by ship code for the Level one lower, so a Level 4 row returns the Level 3 row
		/// with the same ShipCode. A Level 1 row looks for Level 0 and gets null unless such a row
		/// exists.
		/// </summary>
		public BattleShipProtype GetPreLevelBattleShipProtype(BattleShipProtype protype){
			string tempShipCode = protype.ShipCode;
			int tempLevel = protype.Level - 1;
			List<BattleShipProtype> allBattleShipProtypes = new List<BattleShipProtype>(DictBattleShipProtype.Values);
			for (int i = 0; i < allBattleShipProtypes.Count; i++) {
				BattleShipProtype tempBattleShipProtype = allBattleShipProtypes [i];
				if (string.Equals (tempShipCode, tempBattleShipProtype.ShipCode) && tempBattleShipProtype.Level == tempLevel) {
					return tempBattleShipProtype;
				}
			}
			return null;
		}

		private Dictionary<string, ShipAppearance> _dictShipAppearance = new Dictionary<string, ShipAppearance>();
		/// <summary>
		/// Fills the appearance table keyed by the string _id. Like the other per-table loaders
		/// below, it clears the store first, and a repeated key makes Dictionary.Add throw
		/// ArgumentException before onFinish is called.
		/// </summary>
		public IEnumerator LoadShipAppearanceList(System.Action onFinish)
		{
			_dictShipAppearance.Clear();
			yield return CoroutineUtil.StartMonoCoroutine(
				this.LoadProtypeListFromStaticData<ShipAppearance>("ShipAppearance",
					(list)=>{
						foreach(var item in list) {
							_dictShipAppearance.Add(item._id, item);
						}
						onFinish();
					}
				)
				);
		}
		public ShipAppearance GetShipAppearance(string id){
			if(_dictShipAppearance.ContainsKey(id))
				return _dictShipAppearance[id];
			return null;
		}

		private Dictionary<int, SkillProtype> _dictSkillProtype = new Dictionary<int, SkillProtype>();
		public IEnumerator LoadSkillProtypeList(System.Action onFinish)
		{
			_dictSkillProtype.Clear();
			yield return CoroutineUtil.StartMonoCoroutine(
				this.LoadProtypeListFromStaticData<SkillProtype>("SkillProtype",
					(list)=>{
						foreach(var item in list) {
							_dictSkillProtype.Add(item._id, item);
						}
						onFinish();
					}
				)
				);
		}
		public SkillProtype GetSkillProtype(int id){
			if(_dictSkillProtype.ContainsKey(id))
				return _dictSkillProtype[id];
			return null;
		}

		private Dictionary<int, SkillIndicatorProtype> _dictSkillIndicatorProtype = new Dictionary<int, SkillIndicatorProtype>();
		/// <summary>
		/// The asset is named "SkillIndicator" rather than after the type. Entries are keyed by id
		/// and can also be found by name.
		/// </summary>
		public IEnumerator LoadSkillIndicatorProtypeList(System.Action onFinish)
		{
			_dictSkillIndicatorProtype.Clear();
			yield return CoroutineUtil.StartMonoCoroutine(
				this.LoadProtypeListFromStaticData<SkillIndicatorProtype>("SkillIndicator",
					(list)=>{
						foreach(var item in list) {
							_dictSkillIndicatorProtype.Add(item.id, item);
						}
						onFinish();
					}
				)
				);
		}
		public SkillIndicatorProtype GetSkillIndicatorProtype(int id){
			if(_dictSkillIndicatorProtype.ContainsKey(id))
				return _dictSkillIndicatorProtype[id];
			return null;

		}
		/// <summary>
		/// Linear search that returns the first entry whose name matches, in the dictionary's
		/// enumeration order, or null when none match. Names are not checked for uniqueness here.
		/// </summary>
		public SkillIndicatorProtype GetSkillIndicatorProtype(string name){
			foreach (var item in _dictSkillIndicatorProtype) {
				if (item.Value.name == name)
					return item.Value;
			}
			return null;
		}

		private Dictionary<string, SoundProtype> _dictSoundClip = new Dictionary<string,SoundProtype>();
		public IEnumerator LoadSoundClipList(System.Action onFinish)
		{
			_dictSoundClip.Clear();
			yield return CoroutineUtil.StartMonoCoroutine(
				this.LoadProtypeListFromStaticData<SoundProtype>("SoundProtype",
					(list)=>{
						foreach(var item in list) {
							// LoadClip is run on every sound entry as it is read, before the entry
							// is stored under its _name.
							item.LoadClip();
							_dictSoundClip.Add(item._name, item);
						}
						onFinish();
					}
				)
				);
		}
		public SoundProtype GetSoundClip(string name){
			if(_dictSoundClip.ContainsKey(name))
				return _dictSoundClip[name];
			return null;
		}

		private Dictionary<int, MissionProtype> _dictMissionProtype = new Dictionary<int,MissionProtype>();
		public IEnumerator LoadMissionProtypeList(System.Action onFinish)
		{
			_dictMissionProtype.Clear();
			yield return CoroutineUtil.StartMonoCoroutine(
				this.LoadProtypeListFromStaticData<MissionProtype>("Mission",
					(list)=>{
						foreach(var item in list) {
							_dictMissionProtype.Add(item._id, item);
						}
						onFinish();
					}
				)
				);
		}
		public MissionProtype GetMissionProtype(int id){
			if(_dictMissionProtype.ContainsKey(id))
				return _dictMissionProtype[id];
			return null;
		}

		private bool isReadLeagueDataFinish;
		private Dictionary<int,LeagueData> _dictLeagueData = new Dictionary<int, LeagueData>();
		public IEnumerator LoadLeagueDataList(System.Action onFinish)
		{
			_dictLeagueData.Clear();

			yield return CoroutineUtil.StartMonoCoroutine(this.LoadProtypeListFromStaticData<LeagueData>("LeagueData",(list) => {
				foreach (LeagueData I in list) {
					_dictLeagueData.Add(I.Id, I);
				}
				onFinish();
			}));
		}
		/// <summary>
		/// Returns the stored dictionary itself, not a copy, so changes made by a caller alter the
		/// league data held here.
		/// </summary>
		public Dictionary<int,LeagueData> GetLeagueDataDict()
		{
			if (_dictLeagueData != null)
				return _dictLeagueData;
			return null;
		}
		public LeagueData GetLeagueData(int id){

			if(_dictLeagueData.ContainsKey(id))
				return _dictLeagueData[id];
			return null;
		}

		private Dictionary<string, string> _dictLanguageProtype = new Dictionary<string, string>();
		/// <summary>
		/// Loads the string table whose asset name is the current MyLocalization.Language, so the
		/// language must be set before this runs. The JSON object maps keys to text, and the
		/// two-character sequence backslash-n in each value becomes a real newline. Unlike most
		/// loaders, onFinish runs whenever the bundle exists, even if the language asset is
		/// missing, but LocalizationBundleLoaded is set only when the asset was found.
		/// </summary>
		public IEnumerator LoadLanguageProtypeList(System.Action onFinish)
		{
			_dictLanguageProtype.Clear();
			UnityEngine.AssetBundle bundle = AssetBundleMgr.Instance.GetAssetBundle("staticdata.assetbundle");
			if(bundle){
				AssetBundleRequest req = bundle.LoadAssetAsync(MyLocalization.Language, typeof(TextAsset));
				while (!req.isDone) {
					yield return null;
				}
				TextAsset text = req.asset as TextAsset;
				if(text!=null){
					Hashtable infos = UtilsJson.JsonDecode(Encoding.UTF8.GetString(text.bytes)) as Hashtable;
					IDictionaryEnumerator itor=infos.GetEnumerator();
					while(itor.MoveNext()){
						LanguageProtype languageProtype=new LanguageProtype();
						languageProtype.Load(itor);
						_dictLanguageProtype.Add(languageProtype._key,languageProtype._value.Replace("\\n","\n"));
					}
					MyLocalization.LocalizationBundleLoaded=true;
				}
				onFinish();
			}

		}

		/// <summary>
		/// Returns true with the translated text when the key exists. Otherwise it returns false
		/// and gives back the key itself, or an empty string when fallbackWithKey is false, so a
		/// missing "title" yields "title" by default.
		/// </summary>
		public bool GetLanguageValue(string key,out string value,bool fallbackWithKey=true){
			if (_dictLanguageProtype.ContainsKey (key)) {
				value = _dictLanguageProtype [key];
				return true;
			}

			if (fallbackWithKey)
				value = key;
			else
				value = string.Empty;

			return false;
		}

		private Dictionary<int, AchieveProtype> _dictAchieveProtype = new Dictionary<int, AchieveProtype>();
		public IEnumerator LoadAchieveProtypeList(System.Action onFinish)
		{
			_dictAchieveProtype.Clear();
			yield return CoroutineUtil.StartMonoCoroutine(
				this.LoadProtypeListFromStaticData<AchieveProtype>("Achievement",
					(list)=>{
						foreach(var item in list) {
							// Achievements are keyed by _type_id rather than by an id field.
							_dictAchieveProtype.Add(item._type_id, item);
						}
						onFinish();
					}
				)
				);
		}
		public AchieveProtype GetAchieveProtype(int id){
			if(_dictAchieveProtype.ContainsKey(id))
				return _dictAchieveProtype[id];
			return null;
		}

		Dictionary<string,ChestProtype> _dictChestProtype = new Dictionary<string, ChestProtype>();
		IEnumerator LoadChestProtype(System.Action onFinish)
		{
            _dictChestProtype.Clear();

            // Treasure chest definitions come from "TreasureChestProtype" and are keyed by their
            // string Id.
            yield return CoroutineUtil.StartMonoCoroutine(this.LoadProtypeListFromStaticData<ChestProtype> ("TreasureChestProtype", (list) => {
                foreach (ChestProtype chest in list) {
                    _dictChestProtype.Add(chest.Id, chest);
                }
                onFinish();
            }));
		}
		public Dictionary<string,ChestProtype> GetChestProtypeDict()
		{
			if (_dictChestProtype != null)
				return _dictChestProtype;
			return null;
		}
		public ChestProtype GetChestProtype(string chestId){
            // The null-or-empty check comes first because Dictionary.ContainsKey throws
            // ArgumentNullException for a null key.
            if (!string.IsNullOrEmpty(chestId) && _dictChestProtype.ContainsKey(chestId))
				return _dictChestProtype[chestId];
			return null;
		}

		Dictionary<int, ResourcePriceProtype> _resourcePriceProtypeDict = new Dictionary<int, ResourcePriceProtype>();
		/// <summary>
		/// Fills prices keyed by mother ship level from "resources_price". It takes no callback, so
		/// completion is known only when the coroutine ends.
		/// </summary>
		IEnumerator LoadResourcePriceProtype()
		{
            _resourcePriceProtypeDict.Clear();
            yield return CoroutineUtil.StartMonoCoroutine(LoadProtypeListFromStaticData<ResourcePriceProtype>("resources_price", delegate(List<ResourcePriceProtype> list) {
                foreach (ResourcePriceProtype resourcePriceProtype in list) {
                    _resourcePriceProtypeDict.Add(resourcePriceProtype._mothership_level, resourcePriceProtype);
                }
            }));
		}
		/// <summary>
		/// Returns the price row for exactly this mother ship level, or null; it does not fall back
		/// to a nearest level.
		/// </summary>
		public ResourcePriceProtype GetResourcePriceProtypeAtMotherShipLevel(int motherShipLevel)
		{
			if (_resourcePriceProtypeDict.ContainsKey(motherShipLevel)) {
				return _resourcePriceProtypeDict[motherShipLevel];
			}
			return null;
		}

        Dictionary<int, ShipShapeProtype> _dictShipShapeProtype = new Dictionary<int, ShipShapeProtype>();
        public ShipShapeProtype GetShipShapeProtype(int shipShapeId)
        {
            if (_dictShipShapeProtype.ContainsKey(shipShapeId))
                return _dictShipShapeProtype[shipShapeId];
            return null;
        }

        /// <summary>
        /// Ship shapes are read from the "ShipShape" asset and keyed by id.
        /// </summary>
        IEnumerator LoadShipShapeProtypeList(System.Action onFinish)
        {
            _dictShipShapeProtype.Clear();
            yield return CoroutineUtil.StartMonoCoroutine(
                this.LoadProtypeListFromStaticData<ShipShapeProtype>("ShipShape",
                    (list) => {
                        foreach (var item in list) {
                            _dictShipShapeProtype.Add(item.id, item);
                        }
                        onFinish();
                    }
                ));
        }

        Dictionary<string, SceneLightmapInfo> _dictSceneLightmapInfo = new Dictionary<string, SceneLightmapInfo>();
        /// <summary>
        /// Reads "LightMapData" as a JSON array of objects, each parsed by SceneLightmapInfo.Parse
        /// and keyed by sceneName. Nothing is stored when the asset is missing, and a repeated
        /// scene name makes Add throw.
        /// </summary>
        IEnumerator LoadLightMapData()
        {
            _dictSceneLightmapInfo.Clear();
            yield return CoroutineUtil.StartMonoCoroutine(AssetBundleUtils.LoadAsync<TextAsset>("staticdata.assetbundle", "LightMapData", false, (textAsset) => {
                if (textAsset != null) {
                    var str = textAsset.text;
					var arraylist = UtilsJson.JsonDecode(str) as ArrayList;
					foreach(var item in arraylist){
						var lightmapData = SceneLightmapInfo.Parse(item as Hashtable);
						_dictSceneLightmapInfo.Add(lightmapData.sceneName, lightmapData);
					}
                }
            }));
        }
        public SceneLightmapInfo GetSceneLightMapInfo(string sceneName)
        {
            if (_dictSceneLightmapInfo.ContainsKey(sceneName))
            {
                return _dictSceneLightmapInfo[sceneName];
            }
            return null;
        }

        /// <summary>
        /// (等级,经验和)
        /// </summary>
        private Dictionary<int, LevelExpProtype> _dictLevelExpProtype = new Dictionary<int, LevelExpProtype>();
		/// <summary>
		/// Fills the level table and records the largest _level seen in _highestLevel as it goes.
		/// </summary>
		IEnumerator LoadLevelExpProtype(System.Action onFinish)
		{
			_dictLevelExpProtype.Clear();
			yield return CoroutineUtil.StartMonoCoroutine(
				this.LoadProtypeListFromStaticData<LevelExpProtype>("Level_Exp",
					(list)=>{
						foreach(var item in list) {
							_dictLevelExpProtype.Add(item._level, item);
							if(item._level>_highestLevel){
								_highestLevel = item._level;
							}
						}
						onFinish();
					}
				)
				);
		}
		public LevelExpProtype GetLevelExpProtype(int level){
			if(_dictLevelExpProtype.ContainsKey(level))
				return _dictLevelExpProtype[level];
			return null;
		}
		/// <summary>
		/// Returns the cumulative experience stored for the level, or 0 when the level is not in
		/// the table.
		/// </summary>
		public int GetExpSumAtLevel(int level){
			LevelExpProtype protype = GetLevelExpProtype(level);
			if(protype!=null) return protype._sum;
			else return 0;
		}

		/// <summary>
		/// Gets the experience between two levels as the difference of their cumulative sums: sums
		/// of 400 at level 3 and 1000 at level 5 give 600. A level absent from the table counts as
		/// 0, which can make the result negative.
		/// </summary>
		public int GetExpDelta(int lowlevel,int highlevel){
			int expLow = GetExpSumAtLevel(lowlevel);
			int expHigh = GetExpSumAtLevel(highlevel);
			int delta = expHigh - expLow;
			return delta;
		}

		/// <summary>
		/// -1 means the level table has not been loaded.
		/// </summary>
		private int _highestLevel = -1;
		public int GetHighestLevel(){
			return _highestLevel;
		}


	    /// <summary>
	    /// The outer key is each record's "tier" string. The inner dictionary maps the integer keys
	    /// of that record's "price" objects to their string values.
	    /// </summary>
	    private Dictionary<string,Dictionary<int,string>> _dictTier = new Dictionary<string, Dictionary<int, string>>();
		/// <summary>
		/// Reads "IAPTier" as a JSON array. Keys inside a record's "price" objects are converted
		/// with Convert.ToInt32 and must be distinct within that record, and tier strings must be
		/// distinct across records, or Add throws ArgumentException.
		/// </summary>
		IEnumerator LoadTierProtype(System.Action onFinish)
		{
			_dictTier.Clear();
			UnityEngine.AssetBundle bundle = AssetBundleMgr.Instance.GetAssetBundle("staticdata.assetbundle");
			if(bundle!=null){
				AssetBundleRequest req = bundle.LoadAssetAsync("IAPTier", typeof(TextAsset));
				while (!req.isDone) {
					yield return null;
				}
				TextAsset text = req.asset as TextAsset;
				ArrayList priceAndTierDataArrayList=UtilsJson.JsonDecode (Encoding.UTF8.GetString (text.bytes)) as ArrayList;
				foreach(Hashtable priceAndTierData in priceAndTierDataArrayList){

					string tier=priceAndTierData["tier"].ToString();
					Dictionary<int,string> dict=new Dictionary<int, string>();
					ArrayList priceArray=priceAndTierData["price"] as ArrayList;

					foreach(Hashtable indeptAndPrice in priceArray){
						foreach(DictionaryEntry item in indeptAndPrice){
							dict.Add(Convert.ToInt32(item.Key),Convert.ToString(item.Value));
						}
					}
					_dictTier.Add(tier,dict);
				}

				onFinish();
			}

		}
		/// <summary>
		/// Indexes directly without checks. The first argument must equal a loaded "tier" string
		/// and the second must be one of its integer price keys, or KeyNotFoundException is thrown.
		/// </summary>
		public string GetCurrencyStringByTier(string localization,int tier){
			return _dictTier[localization][tier];
		}

		List<ShipUnlockingProtype> _shipUnlockingProtypeList = new List<ShipUnlockingProtype>(); 
		/// <summary>
		/// Takes no callback. The loaded list replaces the field outright, so list order is the
		/// order in the asset, which GetShipUnlockingProtype relies on.
		/// </summary>
		public IEnumerator LoadShipUnlockingProtypeList()
		{
			_shipUnlockingProtypeList.Clear();
			yield return CoroutineUtil.StartMonoCoroutine(
				this.LoadProtypeListFromStaticData<ShipUnlockingProtype>("ShipUnlocking",
					(list)=>{
						_shipUnlockingProtypeList = list;
					}
				)
				);
		}

		/// <summary>
		/// labShipLevel maps to index labShipLevel - 1. Levels below 1 return null, and so does
		/// anything past the list.
		/// </summary>
		public ShipUnlockingProtype GetShipUnlockingProtype(int labShipLevel){
			int i = labShipLevel - 1;
			if(i>=0 && i < _shipUnlockingProtypeList.Count){
				return _shipUnlockingProtypeList[i];
			}
			return null;
		}

        /// <summary>
        /// For each function-ship type, holds the experience gained from upgrades, filled from the
        /// "Exp_Reward_For_Event" table.
        /// </summary>
        Dictionary<EnumShipType,ShipUpgradeGainExpList> _shipUpgradeGainExpListDict = new Dictionary<EnumShipType,ShipUpgradeGainExpList>();
        /// <summary>
        /// Each event row is mapped to a ship type, and rows whose event type has no mapping come
        /// back as EnumShipType.Ship and are skipped. The first row for a type creates its
        /// ShipUpgradeGainExpList, and later rows are appended with their eventTypeValue and
        /// expAward.
        /// </summary>
        public IEnumerator LoadShipUpgradeGainExpList()
        {
            _shipUpgradeGainExpListDict.Clear();
            yield return CoroutineUtil.StartMonoCoroutine(this.LoadProtypeListFromStaticData<ExpRewardForEventProtype>("Exp_Reward_For_Event", (list) => {
                foreach (ExpRewardForEventProtype I in list) {
                    ExpRewardForEventProtype.EventType type = (ExpRewardForEventProtype.EventType)(I.eventType);
                    EnumShipType shipType = ConvertEventTypeToShipType(type);
                    if (shipType == EnumShipType.Ship)
                    {
                        continue;
                    }
                    if (!_shipUpgradeGainExpListDict.ContainsKey(shipType))
                    {
                        var tempShipUpgradeGainExpList = new ShipUpgradeGainExpList(shipType);
                        tempShipUpgradeGainExpList.AddItem(I.eventTypeValue, I.expAward);
                        _shipUpgradeGainExpListDict.Add(shipType, tempShipUpgradeGainExpList);
                    } else {
                        _shipUpgradeGainExpListDict[shipType].AddItem(I.eventTypeValue, I.expAward);
                    }
                }

            }));
        }

        /// <summary>
        /// Reads by position in the type's data list: level 1 is data[0] and level 2 is data[1].
        /// Out-of-range levels and types with no list give 0.
        /// </summary>
        public int GetShipUpgradeGainExp(EnumShipType shipType, int level)
        {
            if (_shipUpgradeGainExpListDict.ContainsKey(shipType) && level > 0 && level <= _shipUpgradeGainExpListDict[shipType].data.Count)
            {
                return _shipUpgradeGainExpListDict[shipType].data[level - 1].exp;
            }
            return 0;
        }

        /// <summary>
        /// Maps each upgrade event to the ship type it upgrades. EnumShipType.Ship is returned for
        /// every other event type and marks rows that the loader skips.
        /// </summary>
        EnumShipType ConvertEventTypeToShipType(ExpRewardForEventProtype.EventType eventType)
        {
            switch (eventType)
            {
                case ExpRewardForEventProtype.EventType.UpgradeMotherShip:
                    return EnumShipType.MotherShip;
                case ExpRewardForEventProtype.EventType.UpgradeEnergyShip:
                    return EnumShipType.EnergyShip;
                case ExpRewardForEventProtype.EventType.UpgradeGuildShip:
                    return EnumShipType.GuildShip;
                case ExpRewardForEventProtype.EventType.UpgradeLabShip:
                    return EnumShipType.LabShip;
                case ExpRewardForEventProtype.EventType.UpgradeMerchantShip:
                    return EnumShipType.MerchantShip;
                case ExpRewardForEventProtype.EventType.UpgradeMineralShip:
                    return EnumShipType.MineralShip;
                case ExpRewardForEventProtype.EventType.UpgradeSupplyShip:
                    return EnumShipType.SupplyShip;
                default: 
                    return EnumShipType.Ship;
            }
        }

        /// <summary>
        /// Parses the config from the asset's text, and sets it to null when the asset is missing.
        /// onFinish runs in both cases, so LoadAllStaticData moves on either way.
        /// </summary>
        private IEnumerator LoadResourceGemExchangeConfig(System.Action onFinish)
        {
            yield return CoroutineUtil.StartMonoCoroutine(AssetBundleUtils.LoadAsync<TextAsset>("staticdata.assetbundle", "ResourceGemExchangeConfig", false, (resourceGemExchangeConfigTextAsset) => {
                if (resourceGemExchangeConfigTextAsset != null) {
                    Hashtable hashTable = UtilsJson.JsonDecode(resourceGemExchangeConfigTextAsset.text) as Hashtable;
                    mResourceGemExchangeConfig = Game.ConfigData.ResourceGemExchangeConfig.Parse(hashTable);
                } else {
                    mResourceGemExchangeConfig = null;
                }
                onFinish();
            }));
        }

        private IEnumerator LoadSkillEffectConfig(System.Action onFinish)
        {
            yield return CoroutineUtil.StartMonoCoroutine(AssetBundleUtils.LoadAsync<TextAsset>("staticdata.assetbundle", "SkillEffectConfig", false, (skillEffectConfigTextAsset) => {
                // The dictionary is cleared inside the callback, after the asset has arrived.
                // Entries that Parse returns as null are dropped, and onFinish runs even when the
                // asset is missing or is not a JSON array.
                mSkillEffectDict.Clear();
                if (skillEffectConfigTextAsset != null)
                {
					var arrayList = UtilsJson.JsonDecode(Encoding.UTF8.GetString(skillEffectConfigTextAsset.bytes)) as ArrayList;
                    if (arrayList != null)
                    {
						foreach (Hashtable itemHashTable in arrayList)
                        {
                            SkillEffectInfo skillEffectInfo = SkillEffectInfo.Parse(itemHashTable);
                            if (skillEffectInfo != null)
                            {
                                mSkillEffectDict.Add(skillEffectInfo.skillId, skillEffectInfo);
                            }
                        }
                    }
                }
                onFinish();
            }));
        }

        public SkillEffectInfo GetSkillEffect(int skillId)
        {
            if (mSkillEffectDict.ContainsKey(skillId))
            {
                return mSkillEffectDict[skillId];
            }
            return null;
        }

        private IEnumerator LoadMainQuestCondition(System.Action onFinish)
        {
            // Works like LoadSkillEffectConfig, but reads "MainMissionCondition" into conditions
            // keyed by Id.
            yield return CoroutineUtil.StartMonoCoroutine(AssetBundleUtils.LoadAsync<TextAsset>("staticdata.assetbundle", "MainMissionCondition", false, (mainQuestConditionTextAsset) => {
                mMainQuestConditionDict.Clear();
                if (mainQuestConditionTextAsset != null)
                {
					var arrayList = UtilsJson.JsonDecode(Encoding.UTF8.GetString(mainQuestConditionTextAsset.bytes)) as ArrayList;
                    if (arrayList != null)
                    {
						foreach (Hashtable itemHashTable in arrayList)
                        {
                            MainQuestConditionProtype mainQuestCondition = MainQuestConditionProtype.Parse(itemHashTable);
                            if (mainQuestCondition != null)
                            {
                                mMainQuestConditionDict.Add(mainQuestCondition.Id, mainQuestCondition);
                            }
                        }
                    }
                }
                onFinish();
            }));
        }

        public MainQuestConditionProtype GetMainQuestConditionProtype(int conditionId)
        {
            if (mMainQuestConditionDict.ContainsKey(conditionId))
                return mMainQuestConditionDict[conditionId];
            return null;
        }

        private IEnumerator LoadMainQuest(System.Action onFinish)
        {
            yield return CoroutineUtil.StartMonoCoroutine(AssetBundleUtils.LoadAsync<TextAsset>("staticdata.assetbundle", "MainMission", false, (mainQuestTextAsset) => {
                mMainQuestDict.Clear();
                // The last quest is reset together with the dictionary, so it always reflects only
                // the quests read in this load.
                mLastMainQuestItemProtype = null;
                if (mainQuestTextAsset != null)
                {
					var arrayList = UtilsJson.JsonDecode(Encoding.UTF8.GetString(mainQuestTextAsset.bytes)) as ArrayList;
                    if (arrayList != null)
                    {
						foreach (Hashtable itemHashTable in arrayList)
                        {
                            MainQuestItemProtype mainQuestCondition = MainQuestItemProtype.Parse(itemHashTable);
                            if (mainQuestCondition != null)
                            {
                                mMainQuestDict.Add(mainQuestCondition.Id, mainQuestCondition);

                                // A strict greater-than keeps the first of equal Numbers: numbers
                                // 3, 7 and 7 leave the first 7 as the last quest.
                                if (mLastMainQuestItemProtype == null || mainQuestCondition.Number > mLastMainQuestItemProtype.Number)
                                    mLastMainQuestItemProtype = mainQuestCondition;
                            }
                        }
                    }
                }
                onFinish();
            }));
        }

        public MainQuestItemProtype GetMainQuestItemProtype(int questId)
        {
            if (mMainQuestDict.ContainsKey(questId))
                return mMainQuestDict[questId];
            return null;
        }
	}
}
