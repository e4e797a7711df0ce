/*
 * Keeps bounty state in step between the host and clients, and starts the mod. Initialize creates
 * three network variables that only the server writes and one message that clients send to the
 * server. The server builds snapshots from BountyManager in SyncBounty, SyncBountyBoard and
 * SyncReward and writes them. The change callbacks copy those snapshots into SyncedBounty and
 * SyncedBoard, which the HUD reads, or apply reward values to spawned items on clients.
 * Plugin.Awake sets the shared Instance and logger, registers configuration, then initializes
 * networking and applies the Harmony patches.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using GameNetcodeStuff;
using HarmonyLib;
using LethalNetworkAPI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

namespace LethalBounty
{
    public static class BountyNetworking
    {
        public static void Initialize()
        {
            // Each variable is keyed by a fixed string that must match on every peer and starts
            // from an empty snapshot. Only the server may write it, and the callback runs when the
            // value changes.
            bountyVariable = LethalNetworkAPI.LNetworkVariable<BountySyncData>.Create(
                    "LethalBounties_BountySync",
                    new BountySyncData(),
                    LethalNetworkAPI.LNetworkVariableWritePerms.Server,
                    OnBountyChanged);

            bountyBoardVariable =
                LethalNetworkAPI.LNetworkVariable<BountyBoardSyncData>.Create(
                    "LethalBounties_BountyBoard",
                    new BountyBoardSyncData(),
                    LethalNetworkAPI.LNetworkVariableWritePerms.Server,
                    OnBountyBoardChanged);

            rewardVariable = LethalNetworkAPI.LNetworkVariable<BountyRewardSyncData>.Create(
                   "LethalBounties_RewardValue",
                   new BountyRewardSyncData(),
                   LethalNetworkAPI.LNetworkVariableWritePerms.Server,
                   OnRewardChanged);

            // A joining client may find values already set, so the initialized handlers copy them
            // in instead of waiting for a change.
            bountyBoardVariable.OnInitialized += OnBoardInitialized;

            // Clients use this to ask the server to reset the kill streak; the handler ignores the
            // bool payload.
            resetKillStreakMessage = LNetworkMessage<bool>.Connect(
                "LethalBounties_ResetKillStreak",
                OnResetKillStreakReceived);

            bountyVariable.OnInitialized += OnInitialized;

            Plugin.Instance.logger.LogInfo("[NETWORK] Bounty network variable created.");
        }

        private static void OnInitialized()
        {
            Plugin.Instance.logger.LogInfo("[NETWORK] Bounty network variable initialized.");

            // A null value is skipped so SyncedBounty keeps its empty default rather than becoming
            // null for the HUD.
            if (bountyVariable.Value != null)
                SyncedBounty = bountyVariable.Value;
        }

        private static void OnBountyChanged(BountySyncData oldValue, BountySyncData newValue)
        {
            // A null snapshot leaves the previous SyncedBounty in place.
            if (newValue == null)
                return;

            SyncedBounty = newValue;

            Plugin.Instance.logger.LogInfo("[NETWORK] Bounty updated | " +
                $"Type: {(BountyType)newValue.BountyType} | " +
                $"Targets: {newValue.Targets.Count} | " +
                $"Streak: {newValue.KillStreak}");
        }

        /// <summary>
        /// Server only: appends the item and its value, then resends the whole accumulated list
        /// rather than just the new entry. Calls made before the variable is initialized, or with
        /// an unspawned object, return before anything is stored.
        /// </summary>
        public static void SyncReward(NetworkObject networkObject, int value, bool zeroWeight)
        {
            if (NetworkManager.Singleton == null || !NetworkManager.Singleton.IsServer || networkObject == null || !networkObject.IsSpawned || rewardVariable == null || !rewardVariable.IsInitialized)
                return;

            rewardObjects.Add(networkObject);
            rewardValues.Add(value);

            BountyRewardSyncData data = new()
            {
                ZeroWeight = zeroWeight
            };

            // Despawned entries stay in the lists but are left out of the message. Ids and values
            // are added together so index i matches in both; for example, lists [A,B,C] with B
            // despawned send ids [A,C] and those two values.
            for (int i = 0; i < rewardObjects.Count; i++)
            {
                if (rewardObjects[i] == null || !rewardObjects[i].IsSpawned)
                    continue;

                data.NetworkObjectIds.Add(rewardObjects[i].NetworkObjectId);
                data.Values.Add(rewardValues[i]);
            }

            Plugin.Instance.logger.LogInfo($"[REWARD SYNC] Syncing {data.NetworkObjectIds.Count} rewards.");

            rewardVariable.Value = data;
        }

        private static void OnRewardChanged(BountyRewardSyncData oldValue, BountyRewardSyncData newValue)
        {
            // The server returns early, so only clients apply values here.
            if (newValue == null || NetworkManager.Singleton == null || NetworkManager.Singleton.IsServer)
                return;

            // Min pairs entries only up to the shorter list if the id and value lists differ in
            // length.
            int count = Mathf.Min(newValue.NetworkObjectIds.Count, newValue.Values.Count);

            for (int i = 0; i < count; i++)
            {
                ulong networkObjectId = newValue.NetworkObjectIds[i];
                int value = newValue.Values[i];

                // An id not yet spawned on this client is logged and skipped; a later SyncReward
                // resend includes it again if it is still spawned.
                if (!NetworkManager.Singleton.SpawnManager.SpawnedObjects.TryGetValue(networkObjectId, out NetworkObject networkObject))
                {
                    Plugin.Instance.logger.LogWarning(
                        $"[REWARD SYNC] Could not find NetworkObject {networkObjectId}.");

                    continue;
                }

                GrabbableObject grabbable = networkObject.GetComponent<GrabbableObject>();

                // The GrabbableObject may sit on the network object itself or on one of its
                // parents.
                if (grabbable == null)
                    grabbable = networkObject.GetComponentInParent<GrabbableObject>();

                if (grabbable == null)
                    continue;

                grabbable.SetScrapValue(value);

                // Sets the weight of the reward's own copy of the item to 1, which weighs 0 lb.
                if (newValue.ZeroWeight)
                {
                    grabbable.itemProperties = UnityEngine.Object.Instantiate(grabbable.itemProperties);
                    grabbable.itemProperties.weight = 1f;
                }

                Plugin.Instance.logger.LogInfo(
                    $"[REWARD SYNC] Applied ${value} to " +
                    grabbable.itemProperties.itemName);
            }
        }

        private static IEnumerator WaitForRewardToSpawn(ulong networkObjectId, int value, bool zeroWeight)
        {
            NetworkObject networkObject = null;

            float startTime = Time.realtimeSinceStartup;
            float timeout = 8f;

            while (Time.realtimeSinceStartup - startTime < timeout)
            {
                if (NetworkManager.Singleton.SpawnManager
                    .SpawnedObjects.TryGetValue(networkObjectId, out networkObject))
                {
                    break;
                }

                yield return new WaitForSeconds(0.03f);
            }

            if (networkObject == null)
            {
                Plugin.Instance.logger.LogWarning(
                    $"[REWARD SYNC] Could not find NetworkObject {networkObjectId} after {timeout} seconds.");

                yield break;
            }

            yield return new WaitForEndOfFrame();

            GrabbableObject grabbable =
                networkObject.GetComponent<GrabbableObject>();

            if (grabbable == null)
                grabbable = networkObject.GetComponentInParent<GrabbableObject>();

            if (grabbable == null)
            {
                Plugin.Instance.logger.LogWarning(
                    $"[REWARD SYNC] NetworkObject {networkObjectId} has no GrabbableObject.");

                yield break;
            }

            grabbable.SetScrapValue(value);

            if (zeroWeight)
            {
                grabbable.itemProperties = UnityEngine.Object.Instantiate(grabbable.itemProperties);
                grabbable.itemProperties.weight = 1f;
            }

            Plugin.Instance.logger.LogInfo(
                $"[REWARD SYNC] Applied ${value}, ZeroWeight={zeroWeight} " +
                "to " + grabbable.itemProperties.itemName);
        }

        /// <summary>
        /// Server only: rebuilds the whole bounty snapshot from BountyManager and writes it, and
        /// does nothing when there is no current bounty.
        /// </summary>
        public static void SyncBounty()
        {
            if (NetworkManager.Singleton == null ||
                !NetworkManager.Singleton.IsServer ||
                bountyVariable == null ||
                !bountyVariable.IsInitialized)
                return;

            MoonBounty bounty = BountyManager.CurrentBounty;

            if (bounty == null)
                return;

            BountySyncData syncData = new()
            {
                BountyType = (int)bounty.Type,
                KillStreak = BountyManager.KillStreak,
                TargetsSpawned = BountyManager.BountyTargetsSpawned
            };

            // Counts how many registered bounty enemies of each type are still in ActiveBounties.
            // EnemyDeathPatch removes killed ones, so this gives the number left per type.
            Dictionary<EnemyType, int> activeCounts = new();

            foreach (EnemyAI enemy in BountyManager.ActiveBounties.Keys)
            {
                if (enemy == null || enemy.enemyType == null)
                    continue;

                if (!activeCounts.ContainsKey(enemy.enemyType))
                    activeCounts[enemy.enemyType] = 0;

                activeCounts[enemy.enemyType]++;
            }

            Dictionary<EnemyType, int> seenCounts = new();

            // Marks the first N entries of each type as alive, where N is its active count, and
            // marks the rest defeated. For targets [A,A,A] with one A still active: entry 1 sees
            // 0<1 and is alive, while entries 2 and 3 see 1>=1 and are defeated. Before targets
            // spawn, none are defeated.
            foreach (EnemyType target in bounty.Targets)
            {
                syncData.Targets.Add(
                    BountyManager.GetDisplayName(target));

                activeCounts.TryGetValue(target, out int maxCount);
                seenCounts.TryGetValue(target, out int currentCount);

                bool isDefeated =
                    BountyManager.BountyTargetsSpawned &&
                    (currentCount >= maxCount);

                syncData.Defeated.Add(isDefeated);

                if (!isDefeated)
                    seenCounts[target] = currentCount + 1;
            }

            // Indoor and outdoor threats are merged and grouped by EnemyType. For example, two of
            // one type indoors and one outdoors give a single "Name x3" line.
            foreach (var group in
                bounty.IndoorThreats
                    .Concat(bounty.OutdoorThreats)
                    .GroupBy(x => x))
            {
                syncData.Threats.Add(
                    $"{BountyManager.GetDisplayName(group.Key)} x{group.Count()}");
            }

            // Only living registered enemies are listed, grouped by display name with their
            // rewards summed. For example, two alive with 100 and 150 give one entry worth 250.
            var scanEntries = BountyManager.ActiveBounties
                .Where(x => x.Key != null &&
                            x.Key.enemyType != null &&
                            !x.Key.isEnemyDead)
                .GroupBy(x => BountyManager.GetDisplayName(x.Key.enemyType));

            foreach (var group in scanEntries)
            {
                syncData.ScanEntries.Add(new BountyScanEntry
                {
                    EnemyName = group.Key,
                    Value = group.Sum(x => x.Value)
                });
            }

            // SyncedBounty is set directly too, so the host's own HUD gets the snapshot at once.
            SyncedBounty = syncData;
            bountyVariable.Value = syncData;

            Plugin.Instance.logger.LogInfo(
                $"[NETWORK] Synced bounty | " +
                $"{bounty.Type} | {syncData.Targets.Count} targets");
        }

        /// <summary>
        /// The host resets locally; a client sends the request message, and the server then resets
        /// it in OnResetKillStreakReceived.
        /// </summary>
        public static void RequestKillStreakReset()
        {
            if (NetworkManager.Singleton == null)
                return;

            if (NetworkManager.Singleton.IsServer)
            {
                BountyManager.ResetKillStreak();
            }
            else
            {
                resetKillStreakMessage.SendServer(true);
            }
        }

        private static void OnResetKillStreakReceived(bool msg, ulong clientId)
        {
            // The same server check guards against the handler running on a client.
            if (NetworkManager.Singleton == null ||
                !NetworkManager.Singleton.IsServer)
                return;

            Plugin.Instance.logger.LogInfo(
                $"Client {clientId} requested kill streak reset.");

            BountyManager.ResetKillStreak();
        }

        /// <summary>
        /// Empties the local snapshot on any peer, but only the server also pushes an empty
        /// snapshot to clients.
        /// </summary>
        public static void Clear()
        {
            SyncedBounty = new BountySyncData();

            if (NetworkManager.Singleton != null &&
                NetworkManager.Singleton.IsServer &&
                bountyVariable != null &&
                bountyVariable.IsInitialized)
            {
                bountyVariable.Value = new BountySyncData();
            }
        }

        private static void OnBoardInitialized()
        {
            if (bountyBoardVariable.Value != null)
                SyncedBoard = bountyBoardVariable.Value;

            // If bounties were already rolled before the variable was ready, the server pushes the
            // board now.
            if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer && BountyManager.MoonBounties.Count > 0)
            {
                SyncBountyBoard();
            }
        }

        private static void OnBountyBoardChanged(BountyBoardSyncData oldValue, BountyBoardSyncData newValue)
        {
            if (newValue == null)
                return;

            SyncedBoard = newValue;

            Plugin.Instance.logger.LogInfo($"[NETWORK] Bounty board updated | {newValue.Moons.Count} moons");
        }

        /// <summary>
        /// Empties both lists together, so the next SyncReward sends only entries added after this
        /// call.
        /// </summary>
        public static void ClearRewards()
        {
            rewardObjects.Clear();
            rewardValues.Clear();
        }

        public static void SyncBountyBoard()
        {
            if (NetworkManager.Singleton == null ||
                !NetworkManager.Singleton.IsServer ||
                bountyBoardVariable == null ||
                !bountyBoardVariable.IsInitialized
            )
                return;

            // The board is rebuilt from scratch on every call, one entry per moon whose key and
            // bounty are both non-null.
            BountyBoardSyncData boardData = new();

            foreach (var pair in BountyManager.MoonBounties)
            {
                SelectableLevel moon = pair.Key;
                MoonBounty bounty = pair.Value;

                if (moon == null || bounty == null)
                    continue;

                // BountyPower adds the PowerLevel of every listed enemy, repeats included. For
                // example, two targets of power 2 plus one threat of power 1 give 5.
                MoonBountySyncData moonData = new()
                {
                    MoonName = CleanMoonName(moon.PlanetName),
                    BountyType = (int)bounty.Type,
                    AssassinationMultiplier = BountyManager.GetCurrentAssassinationMultiplier(moon),
                    BountyPower = bounty.Targets.Sum(x => x.PowerLevel) + bounty.IndoorThreats.Sum(x => x.PowerLevel) + bounty.OutdoorThreats.Sum(x => x.PowerLevel)
                };

                foreach (var group in
                    bounty.Targets
                        .GroupBy(x => x))
                {
                    moonData.Targets.Add(
                        $"{BountyManager.GetDisplayName(group.Key)} x{group.Count()}"
                    );
                }

                foreach (var group in
                    bounty.IndoorThreats
                        .Concat(bounty.OutdoorThreats)
                        .GroupBy(x => x))
                {
                    moonData.Threats.Add(
                        $"{BountyManager.GetDisplayName(group.Key)} x{group.Count()}"
                    );
                }

                boardData.Moons.Add(moonData);
            }

            SyncedBoard = boardData;
            bountyBoardVariable.Value = boardData;

            Plugin.Instance.logger.LogInfo(
                $"[NETWORK] Synced bounty board | {boardData.Moons.Count} moons"
            );
        }

        /// <summary>
        /// Drops a leading integer token. For example, "41 Experimentation" becomes
        /// "Experimentation", while a name with no space or a non-numeric first word stays as is,
        /// only trimmed. Null or blank input gives "".
        /// </summary>
        private static string CleanMoonName(string planetName)
        {
            if (string.IsNullOrWhiteSpace(planetName))
                return "";

            string cleaned = planetName.Trim();

            int firstSpace = cleaned.IndexOf(' ');

            if (firstSpace >= 0 && firstSpace < cleaned.Length - 1)
            {
                string possibleNumber = cleaned.Substring(0, firstSpace);

                if (int.TryParse(possibleNumber, out _))
                {
                    cleaned = cleaned.Substring(firstSpace + 1);
                }
            }

            return cleaned.Trim();
        }

        /// <summary>
        /// Latest bounty snapshot on this peer, read by the HUD. The code here replaces it only
        /// with non-null values.
        /// </summary>
        public static BountySyncData SyncedBounty = new();
        private static LNetworkVariable<BountyBoardSyncData> bountyBoardVariable;
        /// <summary>
        /// Latest board snapshot on this peer; like SyncedBounty, it is replaced only with non-null
        /// values.
        /// </summary>
        public static BountyBoardSyncData SyncedBoard = new();
        private static LNetworkVariable<BountyRewardSyncData> rewardVariable;
        private static LNetworkVariable<BountySyncData> bountyVariable;
        private static LNetworkMessage<bool> resetKillStreakMessage;
        /// <summary>
        /// Parallel to rewardValues: index i of each list describes the same reward, which is why
        /// both are added to and cleared together.
        /// </summary>
        private static readonly List<NetworkObject> rewardObjects = new();
        private static readonly List<int> rewardValues = new();
    }


    [BepInPlugin(modGUID, modName, modVersion)]
    public class Plugin : BaseUnityPlugin
    {
        const string modGUID = "Drarovex.LethalBounties"; 
    	const string modName = "Lethal Bounties"; 
    	const string modVersion = "1.0.4";

        public static Plugin Instance;

        public readonly Harmony harmony = new(modGUID);

        internal ManualLogSource logger;

        internal LethalBountiesConfig Configuration;

        public readonly List<NetworkObjectReference> BountyRewardObjects = new();

        public readonly List<int> BountyRewardValues = new();

        void Awake()
        {
            // Only the first instance is kept as Instance, which the networking and patch code use
            // for the logger and configuration.
            if (Instance == null)
                Instance = this;

            logger = base.Logger;

            logger.LogInfo(" -- Lethal Bounties");
            logger.LogInfo(" | Registering Configuration Options...");

            // Configuration is created and registered before patching, because patched methods
            // such as the HUD and death patches read its options.
            Configuration = new LethalBountiesConfig(base.Config);
            Configuration.RegisterOptions();

            logger.LogInfo(" | Patching All...");

            // The network variables are created before patches apply, so patched code that syncs
            // finds them set up.
            BountyNetworking.Initialize();
            harmony.PatchAll();

            logger.LogInfo(" -- Lethal Bounties Loaded Successfully!");
        }
    }
}
