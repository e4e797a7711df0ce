/*
 * Hooks in after RoundManager.RefreshEnemyVents to spawn the current bounty's targets and threats
 * once per level, on the server or host only. Usable vents are shuffled and handed out in turn to
 * indoor spawns. Outdoor spawns use a random outside AI node and a nearby navmesh point. Enemies
 * spawned as bounty targets are recorded in BountyManager with their value and added to the
 * full-clear totals, and then the bounty is synced. Reset, which MoonPatch calls on every level
 * load, clears the once-per-level flag, the vent state and the reward tracking so the next level
 * can spawn again.
 */
using GameNetcodeStuff;
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;

namespace LethalBounty.Patches
{
    [HarmonyPatch(typeof(RoundManager))]
    public static class EnemySpawnPatch
    {
        /// <summary>
        /// Set on every vent refresh, before the spawned and server checks, so it tracks the latest
        /// RoundManager even on clients or after spawning is done.
        /// </summary>
        public static RoundManager? RoundManagerInstance;

        /// <summary>
        /// The postfix runs on every vent refresh, so this flag stops a second spawn; only Reset
        /// clears it.
        /// </summary>
        private static bool spawnedBounties = false;
        /// <summary>
        /// Turn-taking cursor into availableVents; it keeps growing and GetNextVent wraps it with a
        /// modulo.
        /// </summary>
        private static int nextVent = 0;
        /// <summary>
        /// Shuffled pool of vents that have a floor node, rebuilt by PrepareVents just before
        /// spawning.
        /// </summary>
        private static List<EnemyVent> availableVents = new List<EnemyVent>();

        [HarmonyPatch(nameof(RoundManager.RefreshEnemyVents))]
        [HarmonyPostfix]
        private static void RefreshEnemyVentsPostfix(RoundManager __instance)
        {
            if (__instance == null)
                return;

            RoundManagerInstance = __instance;

            if (spawnedBounties)
                return;

            // Clients stop here, so spawning and bounty registration happen only on the server or
            // host.
            if (!__instance.NetworkManager.IsServer &&
                !__instance.NetworkManager.IsHost)
                return;

            MoonBounty? bounty = BountyManager.CurrentBounty;

            if (bounty == null)
                return;

            // Rebuilds and reshuffles the vent pool on each attempt, since a retry may find vents
            // that an earlier refresh lacked.
            PrepareVents(__instance);

            // With no usable vent, indoor-style bounties leave spawnedBounties false so a later
            // refresh can retry; outdoor and daytime bounties carry on regardless.
            if ((bounty.Type == BountyType.Indoor ||
                 bounty.Type == BountyType.Assassination) &&
                availableVents.Count == 0)
            {
                return;
            }

            // Set before any spawn, so single spawns that fail later do not cause the whole bounty
            // to be spawned again.
            spawnedBounties = true;

            Plugin.Instance.logger.LogInfo(
                $"Spawning {bounty.Type} bounty.");

            switch (bounty.Type)
            {
                case BountyType.Indoor:
                    foreach (EnemyType target in bounty.Targets)
                    {
                        SpawnIndoorEnemy(
                            __instance,
                            target,
                            true);
                    }
                    break;

                case BountyType.Outdoor:
                    foreach (EnemyType target in bounty.Targets)
                    {
                        SpawnOutdoorEnemy(
                            __instance,
                            target,
                            true);
                    }
                    break;

                // Daytime targets spawn exactly as outdoor ones do.
                case BountyType.Daytime:
                    foreach (EnemyType target in bounty.Targets)
                    {
                        SpawnOutdoorEnemy(
                            __instance,
                            target,
                            true);
                    }
                    break;

                case BountyType.Assassination:
                    // Only the targets get this multiplier; the threats below keep the default of
                    // 1 and are not registered anyway.
                    float bonusMultiplier = BountyManager.GetCurrentAssassinationMultiplier(__instance.currentLevel);

                    foreach (EnemyType target in bounty.Targets)
                    {
                        SpawnIndoorEnemy(
                            __instance,
                            target,
                            true,
                            bonusMultiplier);
                    }

                    // Threats draw from the same vent cursor after the targets, so they reuse
                    // vents from the start once the targets have used them all.
                    foreach (EnemyType threat in bounty.IndoorThreats)
                    {
                        SpawnIndoorEnemy(
                            __instance,
                            threat,
                            false);
                    }
                    break;
            }

            // Always spawn outdoor threats.
            foreach (EnemyType threat in bounty.OutdoorThreats)
            {
                // Passing false keeps threats out of ActiveBounties and the full-clear totals.
                SpawnOutdoorEnemy(
                    __instance,
                    threat,
                    false);
            }

			// Set even if no target was registered, for example when every spawn failed, and then
			// pushed to clients by SyncBounty.
			BountyManager.BountyTargetsSpawned = true;
			BountyNetworking.SyncBounty();
			
			Plugin.Instance.logger.LogInfo(
			"[SPAWN DEBUG] Finished bounty spawn. " +
			$"SpawnedEnemies count: {__instance.SpawnedEnemies.Count}");

			// Logs every spawned enemy on the level, not just the bounty ones.
			foreach (EnemyAI enemy in __instance.SpawnedEnemies)
			{
				if (enemy == null)
				{
					continue;
				}

				Plugin.Instance.logger.LogInfo(
				"[SPAWN DEBUG] " +
				$"{enemy.enemyType.enemyName} | " +
				$"NetworkObjectId: {enemy.NetworkObjectId} | " +
				$"IsServer: {enemy.IsServer} | " +
				$"IsSpawned: {enemy.IsSpawned}");
			}
        }

        private static void PrepareVents(RoundManager roundManager)
        {
            // Cleared first, so a level with no vent array leaves an empty pool rather than the
            // last level's vents.
            availableVents.Clear();
            nextVent = 0;

            if (roundManager.allEnemyVents == null)
                return;

            // OrderBy computes one random key per vent, which shuffles the list; vents without a
            // floor node are dropped because spawning needs its position.
            availableVents = roundManager.allEnemyVents
                .Where(x =>
                    x != null &&
                    x.floorNode != null)
                .OrderBy(x =>
                    UnityEngine.Random.value)
                .ToList();
        }

        private static EnemyVent? GetNextVent()
        {
            // An empty pool returns null, which also avoids a modulo by zero below.
            if (availableVents.Count == 0)
                return null;

            // With 3 vents and 5 spawns, the cursor values 0 to 4 pick vents 0, 1, 2, 0 and 1.
            EnemyVent vent = availableVents[
                nextVent % availableVents.Count];

            nextVent++;

            return vent;
        }

        /// <summary>
        /// Spawns the enemy at the next vent's floor node, using that node's yaw and the vent's
        /// enemyTypeIndex, opens the vent for clients and then registers the enemy.
        /// </summary>
        private static void SpawnIndoorEnemy(
            RoundManager roundManager,
            EnemyType enemyType,
            bool registerAsBounty,
			float valueMultiplier = 1f)
        {
            if (enemyType == null)
                return;

            EnemyVent? vent = GetNextVent();

            if (vent == null)
            {
                Plugin.Instance.logger.LogWarning(
                    $"Could not spawn {enemyType.enemyName}: " +
                    "no indoor vents.");

                return;
            }

			Plugin.Instance.logger.LogInfo(
			    $"Spawning indoor enemy: {enemyType.enemyName}");

            GameObject spawnedEnemy =
                roundManager.SpawnEnemyGameObject(
                    vent.floorNode.position,
                    vent.floorNode.eulerAngles.y,
                    vent.enemyTypeIndex,
                    enemyType
                );

            // A failed spawn returns before the vent is opened or a bounty is registered.
            if (spawnedEnemy == null)
            {
                Plugin.Instance.logger.LogWarning(
                    $"Failed to spawn {enemyType.enemyName}.");

                return;
            }

            vent.OpenVentClientRpc();

			RegisterEnemy(
			    spawnedEnemy,
			    enemyType,
			    registerAsBounty,
			    valueMultiplier);
        }

        /// <summary>
        /// Spawns at a random point on the navmesh near a random outside AI node, facing a random
        /// direction, and then registers it.
        /// </summary>
        private static void SpawnOutdoorEnemy(
            RoundManager roundManager,
            EnemyType enemyType,
            bool registerAsBounty,
			float valueMultiplier = 1f)
        {
            if (enemyType == null)
                return;

            if (roundManager.outsideAINodes == null ||
                roundManager.outsideAINodes.Length == 0)
            {
                Plugin.Instance.logger.LogWarning(
                    $"Could not spawn {enemyType.enemyName}: " +
                    "no outside AI nodes.");

                return;
            }

            GameObject node =
                roundManager.outsideAINodes[
                    UnityEngine.Random.Range(
                        0,
                        roundManager.outsideAINodes.Length)];

            if (node == null)
                return;

            // Looks for a navmesh position within 4 units of the chosen node.
            Vector3 spawnPos =
                roundManager.GetRandomNavMeshPositionInRadius(
                    node.transform.position,
                    4f,
                    new NavMeshHit());

            Plugin.Instance.logger.LogInfo(
			    $"Spawning outdoor enemy: {enemyType.enemyName}");

            GameObject spawnedEnemy =
                roundManager.SpawnEnemyGameObject(
                    spawnPos,
                    UnityEngine.Random.Range(0f, 360f),
                    -1,
                    enemyType
                );

			// No null check comes before this call; RegisterEnemy returns early on a null object,
			// which covers a failed spawn.
			RegisterEnemy(
			    spawnedEnemy,
			    enemyType,
			    registerAsBounty,
			    valueMultiplier);
        }

        /// <summary>
        /// Records only bounty targets that carry an EnemyAI, keyed by that component so a kill can
        /// be matched to its value.
        /// </summary>
        private static void RegisterEnemy(
            GameObject spawnedEnemy,
            EnemyType enemyType,
			bool registerAsBounty,
			float valueMultiplier)
        {
            if (!registerAsBounty || spawnedEnemy == null)
                return;

            EnemyAI ai = spawnedEnemy.GetComponent<EnemyAI>();

            if (ai == null)
                return;

			int baseValue = BountyManager.GetBountyValue(enemyType);
			// For example, a base of 75 at a multiplier of 1.25 gives 93.75, which rounds to 94;
			// at the default of 1 the base is kept.
			int finalValue = Mathf.RoundToInt(baseValue * valueMultiplier);

            // Assigning through the indexer overwrites an existing entry for the same EnemyAI
            // instead of throwing.
            BountyManager.ActiveBounties[ai] = finalValue;
			BountyManager.FullClearValueTotal += finalValue;
			BountyManager.FullClearTargetCount++;
			BountyManager.BountyTargetsSpawned = true;

			Plugin.Instance.logger.LogInfo(
			    $"Registered bounty target: {enemyType.enemyName} worth ${finalValue}");
        }

        /// <summary>
        /// Does not clear ActiveBounties; MoonPatch clears that separately right after calling
        /// this.
        /// </summary>
        public static void Reset()
        {
            spawnedBounties = false;
            availableVents.Clear();
            nextVent = 0;
			BountyManager.BountyTargetsSpawned = false;
			BountyManager.FullClearValueTotal = 0;
			BountyManager.FullClearTargetCount = 0;
			BountyManager.SpawnedRewardObjects.Clear();
			BountyManager.SpawnedRewardValues.Clear();
			BountyNetworking.ClearRewards();
			Plugin.Instance.BountyRewardObjects.Clear();
			Plugin.Instance.BountyRewardValues.Clear();
        }
    }
}
