/*
 * Builds and tracks one view component per ship of a fleet model: the five function ships (mother,
 * guild, energy, merchant, lab), a list of exploration ships and a dictionary of battle ships
 * keyed by model id. Init must run first, since every other member reads FleetModel. ReInit later
 * pushes refreshed models into the existing views and creates views for models that have none. The
 * coroutines preload each view's asset bundle one after another and report progress as a fraction
 * from 0 to 1. The Spawn and Despawn methods then show or hide the ship game objects, and battle
 * ship views can also be created lazily through GetBattleShipView.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Structs;

using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.Db;

namespace Telnenex.SailCraft.Game.Ships
{
	/// <summary>
	/// Each ship view is a component on its own child GameObject of this object, made in
	/// CreateShipView.
	/// </summary>
	public class FleetView : MonoBehaviour
	{
		public ShipView MotherShipView;
		public MerchantShipView MerchantShipView;
		public ShipView EnergyShipView;
		public ShipView LabShipView;
		public GuildShipView GuildShipView;
		/// <summary>
		/// Order follows FleetModel.ExplorationShipModelList at creation time; lookups by id scan
		/// it linearly.
		/// </summary>
		public List<ExplorationShipView> ExplorationShipViewList = new List<ExplorationShipView> ();
		/// <summary>
		/// Keyed by BattleShipModel.Id and filled by InitBattleShipViews, UpdateBattleShipViews and
		/// GetBattleShipView, each of which checks or clears first, so a key is never added twice.
		/// </summary>
		public Dictionary<int, ShipView> BattleShipViewDict = new Dictionary<int, ShipView> ();

		public FleetModel FleetModel {
			get;
			private set;
		}

		/// <summary>
		/// Builds and sorts a fresh list on every access, so loops that read it in both condition
		/// and body rebuild it each time. With a current formation it follows the formation's ship
		/// ids in formation order before sorting; without one it takes every battle ship model.
		/// </summary>
		public List<ShipView> InFormationBattleShipViewList {  
			get {
				List<ShipView> battleShipViewList = new List<ShipView> ();
				if (FleetModel.Player.CurrentBattleFormation != null) {
					for (int i = 0; i < FleetModel.Player.CurrentBattleFormation.ShipFormationList.Count; i++) {
						ShipFormationItem item = FleetModel.Player.CurrentBattleFormation.ShipFormationList [i];
						// GetBattleShipView creates a view when none exists, and returns null when
						// the model is unknown; such ids are skipped.
						ShipView view = GetBattleShipView (item.shipId);
						if (view != null)
							battleShipViewList.Add (view);
					}
				} else {
					for (int i = 0; i < FleetModel.BattleShipModelList.Count; i++) {
						BattleShipModel model = FleetModel.BattleShipModelList [i];
						ShipView view = GetBattleShipView (model.Id);
						battleShipViewList.Add (view);
					}
				}
				// Ordered by BattleShipViewSortByShape, so formation order is not kept.
				battleShipViewList.Sort (BattleShipViewSortByShape);
				return battleShipViewList;
			}
		}

		/// <summary>
		/// Every later member reads FleetModel, so this must run first. A null model leaves that
		/// field null, yet the preload, Spawn and Despawn methods call all five function ship views
		/// without null checks, so they expect all five models present.
		/// </summary>
		public void Init (FleetModel fleetModel)
		{
			FleetModel = fleetModel;

			// 创建主船视图
			CreateShipView<ShipView> (ref MotherShipView, FleetModel.MotherShipModel);

			// 创建公会船视图
			CreateShipView<GuildShipView> (ref GuildShipView, FleetModel.GuildShipModel);

			// 创建能源船视图
			CreateShipView<ShipView> (ref EnergyShipView, FleetModel.EnergyShipModel);

			// 创建商园船视图
			CreateShipView<MerchantShipView> (ref MerchantShipView, FleetModel.MerchantShipModel);

			// 创建实验船视图
			CreateShipView<ShipView> (ref LabShipView, FleetModel.LabShipModel);

			// 初始化探险船视图
			InitExplorationShipViews ();
		}

		private void InitExplorationShipViews ()
		{
			// A null or empty list returns with ExplorationShipViewList left as it is.
			if (FleetModel.ExplorationShipModelList == null || FleetModel.ExplorationShipModelList.Count == 0)
				return;
			
			for (int i = 0; i < FleetModel.ExplorationShipModelList.Count; i++) {
				ExplorationShipModel model = FleetModel.ExplorationShipModelList [i];
				ExplorationShipView view = null;
				CreateShipView<ExplorationShipView> (ref view, model);
				if (view != null) {
					ExplorationShipViewList.Add (view);
				}
			}
		}

		/// <summary>
		/// Rebuilds the battle ship views from scratch: destroys the old GameObjects, clears the
		/// dictionary and creates one view per model. Init does not call it, so battle views
		/// otherwise come from this, ReInit or GetBattleShipView.
		/// </summary>
		public void InitBattleShipViews ()
		{
			// Returns before anything is destroyed, so with no battle models the existing views
			// stay.
			if (FleetModel.BattleShipModelList == null || FleetModel.BattleShipModelList.Count == 0)
				return;
			// 先销毁旧的视图
			foreach (KeyValuePair<int, ShipView> valuePair in BattleShipViewDict) {
				if (valuePair.Value != null)
					Destroy (valuePair.Value.gameObject);
			}
			// Cleared after the destroy loop so no entry points at a destroyed view.
			BattleShipViewDict.Clear ();

			for (int i = 0; i < FleetModel.BattleShipModelList.Count; i++) {
				BattleShipModel model = FleetModel.BattleShipModelList [i];
				ShipView view = null;
				CreateShipView<ShipView> (ref view, model);
				if (view != null) {
					BattleShipViewDict.Add (model.Id, view);
				}
			}
		}

		/// <summary>
		/// Creates a new GameObject named after the model's Guid, adds a T component to it, parents
		/// it under this fleet and hands it the model. A null model leaves the ref unchanged, so
		/// callers that start from null get null back and check for it.
		/// </summary>
		private void CreateShipView<T> (ref T view, ShipModel shipModel) where T : ShipView
		{
			if (shipModel == null)
				return;
			view = NGUITools.AddMissingComponent<T> (new GameObject (shipModel.Guid));
			view.transform.parent = transform;
			view.SetShipModel (shipModel);
		}

		#region 船模型更新时调用，调用前模型必须更新

		/// <summary>
		/// Existing views keep their GameObjects and only receive the new model through
		/// SetShipModel. A view whose model is now null is left in place rather than removed.
		/// </summary>
		public void ReInit (FleetModel fleetModel)
		{
			if (fleetModel == null)
				return;

			FleetModel = fleetModel;

			// 创建主船视图
			if (FleetModel.MotherShipModel != null) {
				if (MotherShipView != null) {
					// 已经有视图了更新即可
					UpdateShipView (MotherShipView, FleetModel.MotherShipModel);
				} else {
					// 创新视图
					CreateShipView (ref MotherShipView, FleetModel.MotherShipModel);
				}
			}

			// 创建公会船视图
			if (FleetModel.GuildShipModel != null) {
				if (GuildShipView != null) {
					// 已经有视图了更新即可
					UpdateShipView (GuildShipView, FleetModel.GuildShipModel);
				} else {
					// 创新视图
					CreateShipView (ref GuildShipView, FleetModel.GuildShipModel);
				}
			}

			// 创建能源船视图
			if (FleetModel.EnergyShipModel != null) {
				if (EnergyShipView != null) {
					// 已经有视图了更新即可
					UpdateShipView (EnergyShipView, FleetModel.EnergyShipModel);
				} else {
					// 创新视图
					CreateShipView (ref EnergyShipView, FleetModel.EnergyShipModel);
				}
			}

			// 创建商园船视图
			if (FleetModel.MerchantShipModel != null) {
				if (MerchantShipView != null) {
					// 已经有视图了更新即可
					UpdateShipView (MerchantShipView, FleetModel.MerchantShipModel);
				} else {
					// 创新视图
					CreateShipView (ref MerchantShipView, FleetModel.MerchantShipModel);
				}
			}

			// 创建实验船视图
			if (FleetModel.LabShipModel != null) {
				if (LabShipView != null) {
					// 已经有视图了更新即可
					UpdateShipView (LabShipView, FleetModel.LabShipModel);
				} else {
					// 创新视图
					CreateShipView<ShipView> (ref LabShipView, FleetModel.LabShipModel);
				}
			}

			// 更新探险船视图
			UpdateExplorationShipViews ();
			// Battle views are matched by model id; views whose ids are no longer in the list are
			// kept.
			UpdateBattleShipViews ();
		}

		// 更新所有战斗船
		private void UpdateBattleShipViews ()
		{
			// 出战船为空返回
			if (FleetModel.BattleShipModelList == null || FleetModel.BattleShipModelList.Count == 0)
				return;
			for (int i = 0; i < FleetModel.BattleShipModelList.Count; i++) {
				BattleShipModel model = FleetModel.BattleShipModelList [i];
				if (BattleShipViewDict.ContainsKey (model.Id)) {
					ShipView shipView = BattleShipViewDict [model.Id];
					UpdateShipView (shipView, model);
				} else {
					// 如果没有这个战斗船模型,应该新增
					ShipView shipView = null;
					CreateShipView (ref shipView, model);
					if (shipView != null) {
						BattleShipViewDict.Add (model.Id, shipView);
					}

				}
			}
		}

		private void UpdateExplorationShipViews ()
		{
			// 探险船为空返回
			if (FleetModel.ExplorationShipModelList == null || FleetModel.ExplorationShipModelList.Count == 0)
				return;
			// Exploration views are matched to models by Id through GetExplorationShipView; views
			// without a matching model are kept.
			for (int i = 0; i < FleetModel.ExplorationShipModelList.Count; i++) {
				ExplorationShipModel model = FleetModel.ExplorationShipModelList [i];
				ExplorationShipView shipView = GetExplorationShipView (model.Id);
				// 更新探险船模型
				if (shipView != null) {
					UpdateShipView (shipView, model);
				} else {
					// 船资源为空创建一个
					ExplorationShipView view = null;
					CreateShipView (ref view, model);
					if (view != null) {
						ExplorationShipViewList.Add (view);
					}
				}
			}
		}

		/// <summary>
		/// A null view or model does nothing; otherwise the view just takes the model through
		/// SetShipModel.
		/// </summary>
		private void UpdateShipView (ShipView shipView, ShipModel shipModel)
		{
			if (shipModel == null || shipView == null)
				return;

			shipView.SetShipModel (shipModel);
		}

		#endregion

		#region 异步加载

		/// <summary>
		/// Preloads the five function ships in fixed order, then the exploration ships, reporting
		/// progress after each. Function ships step by 0.15 up to 0.75, and exploration ships share
		/// the last 0.25: with 2 ships they report 0.875 and then 1.0. The elapsed milliseconds are
		/// logged, and the complete callback runs last.
		/// </summary>
		public IEnumerator AsyncGenerateFleetFunctionShips (VoidDelegate generateCompleteCallback, VoidDelegateFloat generateProgressCallback = null)
		{
			long asyncGeneratePlayerShipsStartTimeStamp = TimeUtils.GetTimeStampInMilliseconds ();
			// 加载主船
			yield return StartCoroutine (MotherShipView.PreLoadShipAssetBundleAsync ());
			
			// 回调进度
			if (generateProgressCallback != null)
				generateProgressCallback (0.15f);
			
			// 加载能源船
			yield return StartCoroutine (EnergyShipView.PreLoadShipAssetBundleAsync ());
			
			// 回调进度
			if (generateProgressCallback != null)
				generateProgressCallback (0.3f);
			
			// 加载商园船
			yield return StartCoroutine (MerchantShipView.PreLoadShipAssetBundleAsync ());
			
			// 回调进度
			if (generateProgressCallback != null)
				generateProgressCallback (0.45f);
			
			// 加载实验船
			yield return StartCoroutine (LabShipView.PreLoadShipAssetBundleAsync ());
			
			// 回调进度
			if (generateProgressCallback != null)
				generateProgressCallback (0.6f);

			// 加载公会船
			yield return StartCoroutine (GuildShipView.PreLoadShipAssetBundleAsync ());

			// 回调进度
			if (generateProgressCallback != null)
				generateProgressCallback (0.75f);
			
			if (ExplorationShipViewList != null && ExplorationShipViewList.Count > 0) {
				for (int i = 0; i < ExplorationShipViewList.Count; i++) {
					ExplorationShipView explorationShipView = ExplorationShipViewList [i];
					yield return StartCoroutine (explorationShipView.PreLoadShipAssetBundleAsync ());
					if (generateProgressCallback != null)
						generateProgressCallback (0.75f + 0.25f / ExplorationShipViewList.Count * (i + 1));
				}
			}
			
			// Sent even with no exploration ships, so a listener always sees 1 before completion.
			if (generateProgressCallback != null)
				generateProgressCallback (1f);
			
			// The elapsed time spans every preload yielded on above.
			long asyncGeneratePlayerShipsFinishedTimeStamp = TimeUtils.GetTimeStampInMilliseconds ();
			long asyncGeneratePlayerShipsCostTimeInMilliseconds = asyncGeneratePlayerShipsFinishedTimeStamp - asyncGeneratePlayerShipsStartTimeStamp;
			AppLogger.Info ("AsyncGeneratePlayerFunctionShips cost time in milliseconds {0}", asyncGeneratePlayerShipsCostTimeInMilliseconds);
			
			// 回调
			if (generateCompleteCallback != null)
				generateCompleteCallback ();
		}

		/// <summary>
		/// Preloads each in-formation battle ship in turn with progress (i+1)/count: 4 ships report
		/// 0.25, 0.5, 0.75 and 1.0, then 1 once more. With no ships only the final 1 and the
		/// callback happen.
		/// </summary>
		public IEnumerator AsyncGenerateInFormationBattleShips (VoidDelegate generateCompleteCallback, VoidDelegateFloat generateProgressCallback = null)
		{
			// Each read of the property rebuilds and re-sorts the list, here in the condition and
			// again in the body.
			for (int i = 0; i < InFormationBattleShipViewList.Count; i++) {
				ShipView inFormationBattleShipView = InFormationBattleShipViewList [i];
				yield return StartCoroutine (inFormationBattleShipView.PreLoadShipAssetBundleAsync ());
				if (generateProgressCallback != null) {
					generateProgressCallback ((float)(i + 1) / (float)InFormationBattleShipViewList.Count);
				}
			}
			if (generateProgressCallback != null) {
				generateProgressCallback (1f);
			}
			if (generateCompleteCallback != null)
				generateCompleteCallback ();
		}

		/// <summary>
		/// Preloads every home-town ship against one shared total. With 2 exploration and 3
		/// in-formation ships the total is 10: the function ships report 0.1 to 0.5, exploration
		/// ships 0.6 and 0.7, battle ships 0.8 to 1.0. Unlike the other two loaders it sends no
		/// extra final 1.
		/// </summary>
		public IEnumerator AsyncGenerateAllShipsInHomeTownSeaSurface (VoidDelegate generateCompleteCallback, VoidDelegateFloat generateProgressCallback = null)
		{
			// The 5 counts the five function ships preloaded below.
			int totalShipsCount = 5 + ExplorationShipViewList.Count + InFormationBattleShipViewList.Count;
			// 加载主船
			yield return StartCoroutine (MotherShipView.PreLoadShipAssetBundleAsync ());

			// 回调进度
			if (generateProgressCallback != null)
				generateProgressCallback (1f / totalShipsCount);

			// 加载能源船
			yield return StartCoroutine (EnergyShipView.PreLoadShipAssetBundleAsync ());

			// 回调进度
			if (generateProgressCallback != null)
				generateProgressCallback (2f / totalShipsCount);

			// 加载商园船
			yield return StartCoroutine (MerchantShipView.PreLoadShipAssetBundleAsync ());

			// 回调进度
			if (generateProgressCallback != null)
				generateProgressCallback (3f / totalShipsCount);

			// 加载实验船
			yield return StartCoroutine (LabShipView.PreLoadShipAssetBundleAsync ());

			// 回调进度
			if (generateProgressCallback != null)
				generateProgressCallback (4f / totalShipsCount);

			// 加载公会船
			yield return StartCoroutine (GuildShipView.PreLoadShipAssetBundleAsync ());

			// 回调进度
			if (generateProgressCallback != null)
				generateProgressCallback (5f / totalShipsCount);

			// 加载船
			for (int i = 0; i < ExplorationShipViewList.Count; i++) {
				ExplorationShipView explorationShipView = ExplorationShipViewList [i];
				yield return StartCoroutine (explorationShipView.PreLoadShipAssetBundleAsync ());
				if (generateProgressCallback != null)
					generateProgressCallback ((5 + i + 1) / (float)totalShipsCount);
			}
			// 加载船
			for (int i = 0; i < InFormationBattleShipViewList.Count; i++) {
				ShipView inFormationBattleShipView = InFormationBattleShipViewList [i];
				yield return StartCoroutine (inFormationBattleShipView.PreLoadShipAssetBundleAsync ());
				if (generateProgressCallback != null) {
					// Offset by all function and exploration ships, so the last battle ship
					// reports exactly (5+E+B)/total = 1.
					generateProgressCallback ((float)(5 + ExplorationShipViewList.Count + i + 1) / (float)totalShipsCount);
				}
			}


			// 回调
			if (generateCompleteCallback != null)
				generateCompleteCallback ();
		}

		#endregion

		#region 展示船舶
		/// <summary>
		/// Shows every function ship and exploration ship; battle ships have their own spawn
		/// methods.
		/// </summary>
		public void SpawnFunctionShips ()
		{
			MotherShipView.SpawnShipGameObject ();
			MerchantShipView.SpawnShipGameObject ();
			EnergyShipView.SpawnShipGameObject ();
			LabShipView.SpawnShipGameObject ();
			GuildShipView.SpawnShipGameObject ();
			for (int i = 0; i < ExplorationShipViewList.Count; i++)
				ExplorationShipViewList [i].SpawnShipGameObject ();
		}

		/// <summary>
		/// Hides the same ships as SpawnFunctionShips, in the same order.
		/// </summary>
		public void DespawnFunctionShips ()
		{
			MotherShipView.DespawnShipGameObject ();
			MerchantShipView.DespawnShipGameObject ();
			EnergyShipView.DespawnShipGameObject ();
			LabShipView.DespawnShipGameObject ();
			GuildShipView.DespawnShipGameObject ();
			for (int i = 0; i < ExplorationShipViewList.Count; i++)
				ExplorationShipViewList [i].DespawnShipGameObject ();
		}
		#endregion

		#region 战斗船
		/// <summary>
		/// Reading the property here creates any formation view that does not exist yet before it
		/// spawns.
		/// </summary>
		public void SpawnInFormationBattleShips ()
		{
			for (int i = 0; i < InFormationBattleShipViewList.Count; i++) {
				ShipView inFormationBattleShipView = InFormationBattleShipViewList [i];
				inFormationBattleShipView.SpawnShipGameObject ();
			}
		}

		public void DespawnInFormationBattleShips ()
		{
			for (int i = 0; i < InFormationBattleShipViewList.Count; i++) {
				ShipView inFormationBattleShipView = InFormationBattleShipViewList [i];
				inFormationBattleShipView.DespawnShipGameObject ();
			}
		}

		// 当前阵型内船
		public void DespawnBattleFormationShips (BattleFormation battleFormation)
		{
			// Unlike SpawnBattleShip, ids that have no view yet are skipped, not created.
			if (battleFormation == null || battleFormation.ShipFormationList == null || battleFormation.ShipFormationList.Count == 0)
				return;
			for (int i = 0; i < battleFormation.ShipFormationList.Count; i++) {
				ShipFormationItem item = battleFormation.ShipFormationList [i];
				if (BattleShipViewDict.ContainsKey (item.shipId)) {
					ShipView shipView = BattleShipViewDict [item.shipId];
					shipView.DespawnShipGameObject ();
				}
			}
		}
		#endregion

		#region 接口
		/// <summary>
		/// Returns the cached view, or builds and caches one when FleetModel has a model for the
		/// id. Unknown ids return null and add nothing.
		/// </summary>
		public ShipView GetBattleShipView (int battleShipId)
		{
			if (BattleShipViewDict.ContainsKey (battleShipId))
				return BattleShipViewDict [battleShipId];

			// 创建使用
			BattleShipModel model = FleetModel.GetBattleShipModel (battleShipId);
			if (model != null) {
				ShipView view = null;
				CreateShipView (ref view, model);
				// The model is non-null here, so CreateShipView always sets view and no null is
				// stored.
				BattleShipViewDict.Add (model.Id, view);
				return view;
			}
			return null;
		}

		public ExplorationShipView GetExplorationShipView (int explorationShipId)
		{
			if (ExplorationShipViewList == null || ExplorationShipViewList.Count == 0)
				return null;

			for (int i = 0; i < ExplorationShipViewList.Count; i++) {
				ExplorationShipView view = ExplorationShipViewList [i];	
				// The first view whose model Id matches is returned.
				if (explorationShipId == view.ShipModel.Id) {
					return view;
				}
			}

			return null;
		}

		/// <summary>
		/// Creates the view on demand before spawning; an id with no model does nothing.
		/// </summary>
		public void SpawnBattleShip (int battleShipId)
		{
			ShipView battleShipView = GetBattleShipView (battleShipId);
			if (battleShipView == null)
				return;
			battleShipView.SpawnShipGameObject ();
		}

		public void DespawnBattleShip (int battleShipId)
		{
			// Never creates a view; an id without one is ignored.
			if (BattleShipViewDict == null || !BattleShipViewDict.ContainsKey (battleShipId))
				return;

			ShipView battleShipView = BattleShipViewDict [battleShipId];
			battleShipView.DespawnShipGameObject ();
		}
		#endregion

		#region 排序
		/// <summary>
		/// Comparator for List.Sort: lower shape priority comes first, and on equal priority the
		/// higher ProtypeId comes first. Priorities 1 and 2 give -1; equal priority with ProtypeIds
		/// 10 and 20 gives 1, putting 20 ahead. Both views must hold BattleShipModel instances.
		/// </summary>
		public static int BattleShipViewSortByShape (ShipView battleShipView1, ShipView battleShipView2)
		{
			
			BattleShipModel battleShipModel1 = battleShipView1.ShipModel as BattleShipModel;
			BattleShipModel battleShipModel2 = battleShipView2.ShipModel as BattleShipModel;
			
			ShipShapeProtype battleShipView1Shape = DataBase.Instance.GetShipShapeProtype (battleShipModel1.Protype.Shape);
			ShipShapeProtype battleShipView2Shape = DataBase.Instance.GetShipShapeProtype (battleShipModel2.Protype.Shape);
			if (battleShipView1Shape.priority < battleShipView2Shape.priority)
				return -1;
			else if (battleShipView1Shape.priority > battleShipView2Shape.priority)
				return 1;
			else {
				if (battleShipModel1.ProtypeId < battleShipModel2.ProtypeId)
					return 1;
				else if (battleShipModel1.ProtypeId > battleShipModel2.ProtypeId)
					return -1;
				else
					return 0;
			}
		}
		#endregion
	}
}
