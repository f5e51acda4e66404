/*
 * Adds SpawnPool extension methods that spawn effect prefabs, restart their particle systems and
 * return them to the pool afterwards. SpawnFXPrefab restarts the root system, a lone child system,
 * or every system in the hierarchy, then finds the longest finite lifetime among all of them. If
 * one exists, a coroutine on the pool waits that long, keeps waiting up to fifteen more seconds
 * while the chosen system is alive, then clears the systems and despawns the instance. Effects
 * that only loop, or have no particles, stay spawned until the caller despawns them.
 */
namespace Telnenex.SailCraft.Common
{
	using System.Collections;
	using PathologicalGames;
	using UnityEngine;

	public static class SpawnPoolExt
	{
		/// <summary>
		/// How many seconds ListenForEmitDespawn waits, after the lifetime delay, for particles to
		/// die before it despawns anyway.
		/// </summary>
		public const float PARTICLE_LIFE_TIME_MAX = 15;

		public static Transform SpawnFXPrefab (this SpawnPool value, Transform prefab, Vector3 pos, Quaternion rot, Transform parent, bool autoPlayAtStart = true)
		{
			Transform instance = value.Spawn (prefab, pos, rot, parent);

			#region if it has the particle system, after spawn, must play.
			bool selfParticleExist = false;
			var particleEmitter = instance.GetComponent<ParticleSystem> ();
			// A system on the root is restarted together with its children in one call, with
			// withChildren set to true.
			if (particleEmitter != null) {
				selfParticleExist = true;
				particleEmitter.Stop (true);
				particleEmitter.Clear (true);
				if (autoPlayAtStart) {
					particleEmitter.Play (true);
				}
			} else {
				var particleEmitterChild = instance.GetComponentInChildren<ParticleSystem>();
				// A child system counts as the main one only if it is the only child of its
				// parent; it is then restarted without its own children.
				if (particleEmitterChild != null && particleEmitterChild.transform.parent != null && particleEmitterChild.transform.parent.childCount == 1) {
					particleEmitter = particleEmitterChild;
					selfParticleExist = true;
					particleEmitter.Stop (false);
					particleEmitter.Clear (false);
					if (autoPlayAtStart) {
						particleEmitter.Play (false);
					}
				}
			}

			// Includes inactive systems. Every one feeds the lifetime search, but each is
			// restarted on its own only when no main system was chosen above.
			var particleEmitters = instance.GetComponentsInChildren<ParticleSystem> (true);
			float particleEmitterLifetime = float.NegativeInfinity;
			ParticleSystem longestLifetimeParticleEmitter = null;
			if (particleEmitters != null && particleEmitters.Length > 0) {
				foreach (var emitter in particleEmitters) {
					if (!selfParticleExist) {
						emitter.Stop (false);
						emitter.Clear (false);
						if (autoPlayAtStart) {
							emitter.Play (false);
						}
					}

					var curTmpLifetime = GetParticleSystemLifetime (emitter);
					if (curTmpLifetime > particleEmitterLifetime) {
						particleEmitterLifetime = curTmpLifetime;
						longestLifetimeParticleEmitter = emitter;
					}
				}
			}
			#endregion
			
			// The search starts from negative infinity. If every system loops, the result is -1;
			// if there are no systems, it is null. Both cases return without starting a despawn
			// coroutine.
			if (longestLifetimeParticleEmitter == null || particleEmitterLifetime < 0) {
				return instance;
			}
			
			//manage despawn on complete of particles(all children)
			value.StartCoroutine(ListenForEmitDespawn(value, longestLifetimeParticleEmitter, particleEmitterLifetime, instance));
			return instance;
		}

		static float GetParticleSystemLifetime(ParticleSystem emitter)
		{
			// Looping systems return -1, so they never count as finite.
			if (emitter.main.loop) {
				return -1;
			}
			// A negative emission rate leaves out duration and uses delay plus startLifetime only.
			if (emitter.emission.rateOverTime.constant < 0)
			{
				return emitter.main.startDelay.constant + emitter.main.startLifetime.constant;
			}
			// Example: startDelay 0.5, startLifetime 2 and duration 5 give 0.5 + max(2, 5) = 5.5
			// seconds.
			return emitter.main.startDelay.constant + Mathf.Max (emitter.main.startLifetime.constant, emitter.main.duration);
		}

		public static Transform SpawnFXPrefab (this SpawnPool value, Transform prefab, Vector3 pos, Quaternion rot, bool autoPlayAtStart = true)
		{
			return value.SpawnFXPrefab (prefab, pos, rot, null, autoPlayAtStart);
		}

		public static Transform SpawnFXPrefab (this SpawnPool value, Transform prefab, bool autoPlayAtStart = true)
		{
			return value.SpawnFXPrefab (prefab, Vector3.zero, Quaternion.identity, null, autoPlayAtStart);
		}

		public static Transform SpawnFXPrefabWithLocalSpatialInfo (this SpawnPool value, Transform prefab, Transform parent, bool autoPlayAtStart = true)
		{
			var instance = value.SpawnFXPrefab (prefab, Vector3.zero, Quaternion.identity, parent, autoPlayAtStart);
			// Replaces the zero position and identity rotation used for the spawn with the
			// prefab's local position and rotation under the new parent, and copies its scale.
			instance.localPosition = prefab.localPosition;
			instance.localScale = prefab.localScale;
			instance.localRotation = prefab.localRotation;
			return instance;
		}

		static IEnumerator ListenForEmitDespawn(SpawnPool value, ParticleSystem emitter, float duration, Transform transform)
		{
			yield return new WaitForSeconds(duration);

			#region 因为粒子有自己的死亡机制了, 目前下面这一段应该是以前遗留的代码
			if (emitter == null) {
				LoggerSingleton<AppLogger>.Info("{0} has no emitter to listen for despawn, just wait the duration, then despawn it", transform.name);
				if (value.IsSpawned(transform)) {
					value.Despawn(transform, value.group);
					if (transform.parent != null) {
						NGUITools.SetLayer(transform.gameObject, transform.parent.gameObject.layer);
					} else {
						NGUITools.SetLayer(transform.gameObject, 0);
					}
					LoggerSingleton<AppLogger>.Info(string.Format("SpawnPool {0} Despawn {1}", value.poolName, transform.gameObject.name));
				}
				yield break;
			}
			#endregion
			
			//listen for particle to die, or timeout
			float fxLifeTime = PARTICLE_LIFE_TIME_MAX;
			float safetimer = 0f;
			// Collects only active systems, unlike the spawn path, which also included inactive
			// ones.
			var emitters = transform.GetComponentsInChildren<ParticleSystem>();
			while (emitter.IsAlive(true))
			{
				// If the effect was deactivated from outside, its systems are cleared and the
				// coroutine ends without despawning.
				if (!transform.gameObject.activeInHierarchy)
				{
					if (emitters != null && emitters.Length > 0) {
						foreach (var outEmitter in emitters) {
							outEmitter.Stop(true);
							outEmitter.Clear(true);
						}
					}

					//there was an outside call to deactivate it
					yield break;
				}
				safetimer += Time.deltaTime;
				// The timer starts after the initial lifetime wait, so an effect can stay up for
				// that lifetime plus 15 seconds.
				if (safetimer > fxLifeTime)
				{
					LoggerSingleton<AppLogger>.Info(string.Format("SpawnPool {0} timed out while listening for all particles of the fx object: {1} to die. Waited for {2} sec.", 
					                         value.poolName, transform.gameObject.name, PARTICLE_LIFE_TIME_MAX));
					break;
				}
				yield return null;
			}

			if (emitters != null && emitters.Length > 0) {
				foreach (var outEmitter in emitters) {
					// Each system is stopped and cleared individually, so the children flag is
					// false.
					outEmitter.Stop(false);
					outEmitter.Clear(false);
				}
			}
			
			// Skips the despawn if the instance was already returned to the pool elsewhere.
			// Otherwise its layer is reset to its parent's layer, or to 0 when it has no parent.
			if (value.IsSpawned(transform))
			{
				value.Despawn(transform, value.group);
				if (transform.parent != null) {
					NGUITools.SetLayer(transform.gameObject, transform.parent.gameObject.layer);
				} else {
					NGUITools.SetLayer(transform.gameObject, 0);
				}
			}
		}

		public static Transform SpawnWithPrefabLocalSpatialInfo(this SpawnPool value, string prefabName, Transform parent)
		{
			var prefab = value.prefabs[prefabName];

			// Unlike SpawnFXPrefab, this neither restarts particle systems nor schedules a
			// despawn.
			var instance = value.Spawn(prefab, parent);
			instance.localPosition = prefab.localPosition;
			instance.localScale = prefab.localScale;
			instance.localRotation = prefab.localRotation;
			return instance;
		}
	}
}
