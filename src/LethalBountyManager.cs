/*
 * Builds per-moon enemy bounties, prices and spawns their scrap rewards, and renders the text
 * shown on the bounty board, HUD and scanner. On the server, GenerateAllMoonBounties rolls a
 * weighted bounty type for each loaded SelectableLevel. It then fills that moon's targets from the
 * level's spawn pools within a power budget, adds threats, stores the result in MoonBounties and
 * syncs the board through BountyNetworking. Static fields on BountyManager hold the shared round
 * state (current bounty, live bounty enemies, kill streak, full-clear totals), which the reward,
 * streak and HUD methods read and change. GetDisplayName's output drives killability checks,
 * prices, the fox lookup and all displayed names, so those string comparisons must match it. The
 * board, scan and synced HUD text read BountyNetworking's synced data, while GetBountyHUDText
 * reads the static fields directly.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using LethalNetworkAPI;
using System;
using Random = UnityEngine.Random;
using LethalBounty.Patches;
using UnityEngine.AI;

namespace LethalBounty
{
    /// <summary>
    /// One moon's rolled bounty: its type, the enemies to kill and the threats listed alongside
    /// them. Targets may hold the same EnemyType more than once, and GetBountyHUDText counts those
    /// duplicates separately.
    /// </summary>
    public class MoonBounty
    {
        public BountyType Type;

        // Primary targets
        public List<EnemyType> Targets = new List<EnemyType>();

        // Threat field
        public List<EnemyType> IndoorThreats = new List<EnemyType>();
        /// <summary>
        /// IndoorThreats is filled only by assassination generation. OutdoorThreats gets entries
        /// from assassination generation and from the fox roll, which appends to whatever is
        /// already there.
        /// </summary>
        public List<EnemyType> OutdoorThreats = new List<EnemyType>();
    }

    /// <summary>
    /// Component added to each spawned non-full-clear reward object, recording the display name of
    /// the enemy it pays for and its value.
    /// </summary>
    public class BountyRewardData : MonoBehaviour
    {
        public string EnemyName;
        public int Value;
        public GrabbableObject Grabbable;
    }

    /// <summary>
    /// Snapshot of the active bounty sent to clients. BountyType holds the enum as an int and is
    /// cast back when read. Targets and Defeated are read as parallel lists by index, and a missing
    /// Defeated entry counts as not defeated.
    /// </summary>
    [Serializable]
    public class BountySyncData
    {
        public int BountyType;
        public int KillStreak;
        public bool TargetsSpawned;

        public List<string> Targets = new List<string>();
        public List<bool> Defeated = new List<bool>();
        public List<string> Threats = new List<string>();
        /// <summary>
        /// GetBountyScanText counts live targets whose name equals EnemyName, so these names must
        /// use the same form as the strings in Targets.
        /// </summary>
        public List<BountyScanEntry> ScanEntries = new List<BountyScanEntry>();
    }

    /// <summary>
    /// One moon's entry on the synced board. GetBountyBoardText prints MoonName, the type cast back
    /// from the int and each target, and appends AssassinationMultiplier only for assassination
    /// bounties.
    /// </summary>
    [Serializable]
    public class MoonBountySyncData
    {
        public string MoonName;
        public int BountyType;
        public float AssassinationMultiplier;
        public float BountyPower;

        public List<string> Targets = new List<string>();
        public List<string> Threats = new List<string>();
    }

    [Serializable]
    public class BountyScanEntry
    {
        public string EnemyName;
        public int Value;
    }

    [Serializable]
    public class BountyBoardSyncData
    {
        public List<MoonBountySyncData> Moons = new List<MoonBountySyncData>();
    }

    [Serializable]
    public class BountyRewardSyncData
    {
        public List<ulong> NetworkObjectIds = new List<ulong>();
        public List<int> Values = new List<int>();
        public bool ZeroWeight;
    }

    /// <summary>
    /// Static holder of all bounty state. Every field is process-wide and is shared by generation,
    /// reward and HUD code.
    /// </summary>
    public static class BountyManager
    {
        // =====================
        // FIELDS
        // =====================

        public static Dictionary<SelectableLevel, MoonBounty> MoonBounties =
            new Dictionary<SelectableLevel, MoonBounty>();

        /// <summary>
        /// Bounty of the moon in play; GetBountyHUDText reads it directly instead of the synced
        /// copy.
        /// </summary>
        public static MoonBounty CurrentBounty = new MoonBounty();

        public static List<NetworkObjectReference> SpawnedRewardObjects =
            new List<NetworkObjectReference>();

        public static List<int> SpawnedRewardValues = new();

        /// <summary>
        /// Live bounty enemies. GetBountyHUDText counts only the keys, per EnemyType, to decide how
        /// many targets of each type are still alive.
        /// </summary>
        public static Dictionary<EnemyAI, int> ActiveBounties =
            new Dictionary<EnemyAI, int>();

        /// <summary>
        /// Consecutive kills. Values of 0 or 1 give a 1.0 multiplier, and ResetKillStreak returns
        /// it to 0.
        /// </summary>
        public static int KillStreak = 0;

        /// <summary>
        /// Until this is true the host HUD marks no target as defeated, because there are no
        /// registered live enemies to compare against.
        /// </summary>
        public static bool BountyTargetsSpawned = false;

        /// <summary>
        /// Running sum and count that GetFullClearRewardValue averages; a count of zero yields a
        /// reward of 0.
        /// </summary>
        public static int FullClearValueTotal = 0;
        public static int FullClearTargetCount = 0;

        // =====================
        // GENERATION
        // =====================

        // Checks whether a spawn pool has anything a bounty can actually do business with.
        private static bool HasValidBountyTargets(List<SpawnableEnemyWithRarity> pool)
        {
            // Null entries, null types and rarity of zero or less are ignored, so a pool qualifies
            // only if PickWeightedEnemy could actually land on one of its killable entries.
            return pool != null &&
                   pool.Any(x => x?.enemyType != null && x.rarity > 0 && IsBountyKillable(x.enemyType));
        }

        /// <summary>
        /// Chooses a bounty type by weighted roll, fills targets from that type's pool and adds
        /// special threats. A null level returns an empty bounty with the default Type.
        /// </summary>
        public static MoonBounty GenerateBounty(SelectableLevel level)
        {
            MoonBounty bounty = new MoonBounty();

            if (level == null)
                return bounty;

            // Apply config toggles by zeroing out weights for disabled bounty types
            int indoorWeight = Plugin.Instance.Configuration.DisableIndoorBounties.Value
                ? 0 : level.maxEnemyPowerCount;
            // Outdoor and daytime weights take a third of their power counts using integer
            // division; for example, maxOutsideEnemyPowerCount 8 gives weight 2.
            int outdoorWeight = Plugin.Instance.Configuration.DisableOutdoorBounties.Value
                ? 0 : level.maxOutsideEnemyPowerCount / 3;
            int daytimeWeight = Plugin.Instance.Configuration.DisableDaytimeBounties.Value
                ? 0 : level.maxDaytimeEnemyPowerCount / 3;
            // This is zero when outside power is greater than or equal to indoor power, and a zero
            // weight is never rolled because of the "> 0" guard below.
            int assassinationWeight = Plugin.Instance.Configuration.DisableAssassinationBounties.Value
                ? 0 : Mathf.Max(0, level.maxEnemyPowerCount - level.maxOutsideEnemyPowerCount);

            // Example: indoor power 10, outside 9 and daytime 6 give weights 10, 3, 2 and max(0,
            // 10 - 9) = 1, for a total of 16.
            int totalWeight = indoorWeight + outdoorWeight + daytimeWeight + assassinationWeight;

            // Keep rolling until we land on a bounty type whose spawn pool has
            // at least one bounty-killable enemy.
            while (totalWeight > 0)
            {
                // Indoor bounty roll
                if (indoorWeight > 0 && HasValidBountyTargets(level.Enemies))
                {
                    // Each branch rolls against the remaining total and, on a miss, removes its
                    // own weight. With the example weights Indoor wins 10 of 16, otherwise Outdoor
                    // wins 3 of the remaining 6, then Daytime 2 of 3, and Assassination's final 1
                    // of 1 always hits. Overall that is 10/16, 3/16, 2/16 and 1/16, each weight's
                    // share of the original total.
                    if (UnityEngine.Random.Range(0, totalWeight) < indoorWeight)
                    {
                        bounty.Type = BountyType.Indoor;
                        break;
                    }
                    // Zeroing the weight drops this branch from later iterations, so each miss
                    // shrinks the set of candidates.
                    totalWeight -= indoorWeight;
                    indoorWeight = 0;
                }
                // Outdoor bounty roll
                else if (outdoorWeight > 0 && HasValidBountyTargets(level.OutsideEnemies))
                {
                    if (UnityEngine.Random.Range(0, totalWeight) < outdoorWeight)
                    {
                        bounty.Type = BountyType.Outdoor;
                        break;
                    }
                    totalWeight -= outdoorWeight;
                    outdoorWeight = 0;
                }
                // Daytime bounty roll
                else if (daytimeWeight > 0 && HasValidBountyTargets(level.DaytimeEnemies))
                {
                    if (UnityEngine.Random.Range(0, totalWeight) < daytimeWeight)
                    {
                        bounty.Type = BountyType.Daytime;
                        break;
                    }
                    totalWeight -= daytimeWeight;
                    daytimeWeight = 0;
                }
                // Assassination bounty roll
                else if (assassinationWeight > 0 && HasValidBountyTargets(level.Enemies))
                {
                    if (UnityEngine.Random.Range(0, totalWeight) < assassinationWeight)
                    {
                        bounty.Type = BountyType.Assassination;
                        break;
                    }
                    totalWeight -= assassinationWeight;
                    assassinationWeight = 0;
                }
                else
                {
                    // Every remaining candidate is disabled by config or has no
                    // bounty-killable spawns. Fall back to Indoor.
                    bounty.Type = BountyType.Indoor;
                    // A type that has positive weight but no valid targets is passed over without
                    // removing its weight from totalWeight. So once every valid type has missed,
                    // the loop still runs and ends here.
                    break;
                }
            }

            // ---------------------------------------
            // Generate Targets
            // ---------------------------------------
            switch (bounty.Type)
            {
                // If the chosen pool yields nothing within its budget, Targets stays empty and the
                // board shows the moon with no valid targets.
                case BountyType.Indoor:
                    GenerateIndoorBounty(level, bounty);
                    break;

                case BountyType.Outdoor:
                    GenerateOutdoorBounty(level, bounty);
                    break;

                case BountyType.Assassination:
                    GenerateAssassinationBounty(level, bounty);
                    break;

                case BountyType.Daytime:
                    GenerateDaytimeBounty(level, bounty);
                    break;
            }

            // Generate moon threats separately
            GenerateSpecialThreats(level, bounty);
            // The fox roll has already run here for every bounty type, so OutdoorThreats can be
            // non-empty even on indoor, outdoor or daytime bounties.
            return bounty;
        }

        /// <summary>
        /// The indoor, outdoor and daytime generators differ only in which pool and power cap they
        /// pass, and all three accept only killable picks.
        /// </summary>
        private static void GenerateIndoorBounty(
            SelectableLevel level,
            MoonBounty bounty)
        {
            float powerBudget = level.maxEnemyPowerCount;

            bounty.Targets =
                GenerateEnemyList(
                    level.Enemies,
                    powerBudget, true);
        }

        private static void GenerateOutdoorBounty(
            SelectableLevel level,
            MoonBounty bounty)
        {
            float powerBudget = level.maxOutsideEnemyPowerCount;

            bounty.Targets =
                GenerateEnemyList(
                    level.OutsideEnemies,
                    powerBudget, true);
        }

        private static void GenerateDaytimeBounty(
            SelectableLevel level,
            MoonBounty bounty)
        {
            float powerBudget = level.maxDaytimeEnemyPowerCount;

            bounty.Targets =
                GenerateEnemyList(
                    level.DaytimeEnemies,
                    powerBudget, true);
        }

        /// <summary>
        /// Picks one killable indoor enemy, weighted by rarity, as the only target, then lists
        /// unkillable indoor and outdoor enemies as threats.
        /// </summary>
        private static void GenerateAssassinationBounty(
            SelectableLevel level,
            MoonBounty bounty)
        {
            var assassinationCandidates = level.Enemies
                .Where(entry =>
                    entry != null &&
                    entry.enemyType != null &&
                    IsBountyKillable(entry.enemyType) &&
                    entry.rarity > 0)
                .ToList();

            // With no candidates, Targets and both threat lists stay empty.
            if (assassinationCandidates.Count == 0)
                return;

            var selectedTarget = PickWeightedEnemy(assassinationCandidates);

            if (selectedTarget == null ||
                selectedTarget.enemyType == null)
                return;

            EnemyType target = selectedTarget.enemyType;
            bounty.Targets.Add(target);

            // Indoor threats use what is left of the indoor power budget
            // after the target's own power level.
            float indoorPowerBudget = Mathf.Max(0f, level.maxEnemyPowerCount - target.PowerLevel);
            
            // Example: maxEnemyPowerCount 10 and a target of power 3 leave 7 for indoor threats. A
            // target stronger than the cap leaves 0, and GenerateEnemyList returns an empty list
            // for a budget of 0.
            bounty.IndoorThreats = GenerateEnemyList(level.Enemies, indoorPowerBudget, false, true);

            // The outdoor budget is not reduced, because the target came from the indoor pool.
            float outdoorPowerBudget = level.maxOutsideEnemyPowerCount;

            bounty.OutdoorThreats =
                GenerateEnemyList(
                    level.OutsideEnemies, outdoorPowerBudget, false, true);
        }

        // Check for bounty validity
        public static bool IsBountyKillable(EnemyType enemyType)
        {
            // Null is never killable. Otherwise the display-name overrides decide first and
            // everything else falls back to EnemyType.canDie.
            if (enemyType == null)
                return false;

            // These checks compare display names, so they depend on the renames in GetDisplayName.
            string displayName = GetDisplayName(enemyType);

            // Hygrodere is never a bounty
            if (displayName == "Hygrodere")
                return false;

            // Some daytime enemies have their killability overridden.
            if (enemyType.isDaytimeEnemy)
            {
                // These overrides apply only when isDaytimeEnemy is set; the same names on a type
                // without that flag fall through to canDie.
                if (displayName == "Giant Sapsucker") return true;
                if (displayName == "Circuit Bees") return true;
                if (displayName == "Roaming Locusts") return false;
                if (displayName == "Tulip Snakes") return true;
            }

            return enemyType.canDie;
        }

        // Enemy generation
        private static List<EnemyType> GenerateEnemyList(
            List<SpawnableEnemyWithRarity> pool,
            float powerBudget,
            bool requireKillable = false,
            bool onlyUnkillable = false)
        {
            // Fills a power budget by repeated weighted picks. Each pass rebuilds the candidates
            // that still fit the remaining power and their MaxCount, picks one by rarity and
            // subtracts its power. Example: a budget of 5 with enemies of power 3 and 2, each with
            // MaxCount 1, can pick both and end at 0.
            List<EnemyType> chosenEnemies = new List<EnemyType>();

            if (pool == null)
                return chosenEnemies;

            var selectedCounts =
                new Dictionary<EnemyType, int>();

            float remainingPower = powerBudget;

            while (remainingPower > 0f)
            {
                var candidates = pool
                    .Where(entry =>
                    {
                        if (entry == null || entry.enemyType == null || entry.rarity <= 0)
                            return false;

                        var enemyType = entry.enemyType;

                        // Rejecting power of 0 or less means every pick lowers remainingPower, so
                        // the loop ends. Zero-power enemies therefore never appear in any list.
                        if (enemyType.PowerLevel <= 0f || enemyType.PowerLevel > remainingPower)
                            return false;

                        var isKillable = IsBountyKillable(enemyType);

                        // requireKillable and onlyUnkillable filter in opposite directions;
                        // setting both would reject every entry.
                        if (requireKillable && !isKillable)
                            return false;

                        if (onlyUnkillable && isKillable)
                            return false;

                        // MaxCount limits duplicates within this one list only; counts are not
                        // carried between calls.
                        if (GetSelectedCount(selectedCounts, enemyType) >= enemyType.MaxCount)
                            return false;

                        return true;
                    })
                    .ToList();

                if (candidates.Count == 0)
                {
                    break;
                }

                var selectedEnemy = PickWeightedEnemy(candidates);

                if (selectedEnemy == null)
                {
                    break;
                }

                EnemyType enemy = selectedEnemy.enemyType;

                chosenEnemies.Add(enemy);

                if (!selectedCounts.ContainsKey(enemy))
                    selectedCounts[enemy] = 0;

                selectedCounts[enemy]++;

                remainingPower -= enemy.PowerLevel;
            }

            return chosenEnemies;
        }

        // =====================
        // MOON BOUNTY GENERATION
        // =====================

        public static void GenerateAllMoonBounties()
        {
            // Server only; clients receive the results through the board sync at the end.
            if (NetworkManager.Singleton == null || !NetworkManager.Singleton.IsServer)
                return;

            // Clearing first drops levels that are no longer found from the dictionary.
            MoonBounties.Clear();

            // FindObjectsOfTypeAll also returns loaded assets that are not in the scene, so every
            // loaded moon gets a bounty in one pass.
            SelectableLevel[] levels =
                Resources.FindObjectsOfTypeAll<SelectableLevel>();

            foreach (SelectableLevel level in levels)
            {
                if (level == null)
                {
                    continue;
                }

                MoonBounty bounty = GenerateBounty(level);

                MoonBounties[level] = bounty;

                Plugin.Instance.logger.LogInfo(
                    $"{level.PlanetName}: {bounty.Type}");
            }

            // Important: sync after generation
            BountyNetworking.SyncBountyBoard();
        }

        // =====================
        // HELPERS
        // =====================

        private static int GetSelectedCount(
            Dictionary<EnemyType, int> selectedCounts,
            EnemyType enemyType)
        {
            if (selectedCounts.TryGetValue(enemyType, out int count))
                return count;

            return 0;
        }

        /// <summary>
        /// Roll-and-accumulate weighted pick. Rarities 10 and 30 give a roll of 0–39, where 0–9
        /// picks the first and 10–39 the second. A list whose rarities sum to zero or less returns
        /// null, and callers stop on null.
        /// </summary>
        private static SpawnableEnemyWithRarity PickWeightedEnemy(List<SpawnableEnemyWithRarity> enemies)
        {
            int totalRarity = enemies.Sum(x => x.rarity);

            if (totalRarity <= 0)
            {
                return null;
            }

            // Integer Random.Range excludes its upper bound, so when every rarity is positive the
            // roll falls inside some entry's cumulative range.
            int roll = Random.Range(0, totalRarity);

            int cumulative = 0;

            foreach (var enemy in enemies)
            {
                cumulative += enemy.rarity;

                if (roll < cumulative)
                    return enemy;
            }

            return enemies[enemies.Count - 1];
        }

        // ---------------------------------------
        // SPECIAL THREATS
        // ---------------------------------------

        private static void GenerateSpecialThreats(SelectableLevel level, MoonBounty bounty)
        {
            GenerateKidnapperFoxThreat(level, bounty);
        }

        // Moons with a mold value of 16+ have a chance of a fox threat. It isn't guaranteed.
        private static void GenerateKidnapperFoxThreat(SelectableLevel level, MoonBounty bounty)
        {
            // Looks up the fox by display name in RoundManager.WeedEnemies, so nothing happens
            // while RoundManager.Instance is absent.
            var roundManager = RoundManager.Instance;

            if (roundManager == null || roundManager.WeedEnemies == null)
                return;

            var foxEntry = roundManager.WeedEnemies
                .FirstOrDefault(x => x?.enemyType != null &&
                    GetDisplayName(x.enemyType) == "Kidnapper Fox");

            if (foxEntry?.enemyType == null)
                return;

            EnemyType fox = foxEntry.enemyType;

            // A fox that cannot spawn, has no slots or alone exceeds the power cap of 4 is never
            // added.
            if (fox.spawningDisabled ||
                fox.MaxCount <= 0 ||
                fox.PowerLevel > 4f)
            {
                return;
            }

            int moldValue = level.moldSpreadIterations;

            // Logged before the mold check, so every moon with a usable fox entry is logged,
            // showing the fox count already in OutdoorThreats.
            Plugin.Instance.logger.LogInfo(
                $"{level.PlanetName} | Mold: {moldValue} | Fox threat: " +
                $"{bounty.OutdoorThreats.Count(x => x == fox)}"
            );

            if (moldValue <= 15)
                return;

            // Only values of 16 and above get here. The chance is out of 70: mold 35 passes on 35
            // of the 70 possible rolls, a half chance, and mold 70 or more always passes.
            int chance = Mathf.Clamp(moldValue, 0, 70);

            if (Random.Range(0, 70) >= chance)
                return;

            // Integer Range excludes the maximum, so this gives 1 or 2 foxes.
            int foxCount = Random.Range(1, 3);
            float totalPowerUsed = 0f;

            for (int i = 0; i < foxCount; i++)
            {
                // Stops early if another fox would push the added power past 4, or if
                // OutdoorThreats already holds MaxCount foxes, counting ones added earlier. With
                // fox power 2 both fit; with power 3 only one does.
                if (totalPowerUsed + fox.PowerLevel > 4f)
                    return;

                if (bounty.OutdoorThreats.Count(x => x == fox) >= fox.MaxCount)
                    return;

                bounty.OutdoorThreats.Add(fox);
                totalPowerUsed += fox.PowerLevel;
            }
        }

        /// <summary>
        /// Prices a kill by display name from configured ranges. The +1 makes each max inclusive,
        /// because integer Random.Range excludes its upper bound, so min 50 and max 100 yield 50 to
        /// 100. Names without a configured range use PowerLevel times 50, so power 2 gives 100.
        /// </summary>
        public static int GetBountyValue(EnemyType enemyType)
        {
            LethalBountiesConfig config = Plugin.Instance.Configuration;

            switch (GetDisplayName(enemyType))
            {
                case "Snare Flea":
                    return Random.Range(config.SnareFleaMin.Value, config.SnareFleaMax.Value + 1);

                case "Bracken":
                    return Random.Range(config.BrackenMin.Value, config.BrackenMax.Value + 1);

                case "Maneater":
                    return Random.Range(config.ManeaterMin.Value, config.ManeaterMax.Value + 1);

                case "Nutcracker":
                    return Random.Range(config.NutcrackerMin.Value, config.NutcrackerMax.Value + 1);

                case "Cadaver Bloom":
                    return Random.Range(config.CadaverBloomMin.Value, config.CadaverBloomMax.Value + 1);

                case "Masked":
                    return Random.Range(config.MaskedMin.Value, config.MaskedMax.Value + 1);

                case "Backwater Gunkfish":
                    return Random.Range(config.BackwaterGunkfishMin.Value, config.BackwaterGunkfishMax.Value + 1);

                case "Bunker Spider":
                    return Random.Range(config.BunkerSpiderMin.Value, config.BunkerSpiderMax.Value + 1);

                case "Butler":
                    return Random.Range(config.ButlerMin.Value, config.ButlerMax.Value + 1);

                case "Hoarding Bug":
                    return Random.Range(config.HoardingBugMin.Value, config.HoardingBugMax.Value + 1);

                case "Thumper":
                    return Random.Range(config.ThumperMin.Value, config.ThumperMax.Value + 1);

                case "Baboon Hawk":
                    return Random.Range(config.BaboonHawkMin.Value, config.BaboonHawkMax.Value + 1);

                case "Eyeless Dog":
                    return Random.Range(config.EyelessDogMin.Value, config.EyelessDogMax.Value + 1);

                case "Forest Keeper":
                    return Random.Range(config.ForestKeeperMin.Value, config.ForestKeeperMax.Value + 1);

                case "Kidnapper Fox":
                    return Random.Range(config.KidnapperFoxMin.Value, config.KidnapperFoxMax.Value + 1);

                case "Feiopar":
                    return Random.Range(config.FeioparMin.Value, config.FeioparMax.Value + 1);
                
                case "Giant Sapsucker":
                    return UnityEngine.Random.Range(config.GiantSapsuckerMin.Value, config.GiantSapsuckerMax.Value + 1);

                case "Manticoil":
                    return Random.Range(config.ManticoilMin.Value, config.ManticoilMax.Value + 1);
                    
                case "Tulip Snakes":
                    return Random.Range(config.TulipSnakesMin.Value, config.TulipSnakesMax.Value + 1);

                default:
                    return Mathf.RoundToInt(enemyType.PowerLevel * 50);
            }
        }

        /// <summary>
        /// Server side: picks a scrap item from the current level weighted by Item.weight and
        /// spawns it at position with bountyValue as its scrap value. It then tags non-full-clear
        /// rewards, optionally overrides the weight, spawns the object on the network and syncs the
        /// value to clients.
        /// </summary>
        public static void SpawnBountyReward(Vector3 position, int bountyValue, EnemyType enemyType, bool fullClear = false)
        {
            if (NetworkManager.Singleton == null || !NetworkManager.Singleton.IsServer)
                return;

            // The RoundManager comes from the instance stored by EnemySpawnPatch, not from
            // RoundManager.Instance.
            RoundManager roundManager = EnemySpawnPatch.RoundManagerInstance;

            if (roundManager == null || roundManager.currentLevel == null)
            {
                Plugin.Instance.logger.LogWarning("[REWARD] Cannot sync reward: server RoundManager instance is null.");
                return;
            }

            List<SpawnableItemWithRarity> scrap = roundManager.currentLevel.spawnableScrap;

            if (scrap == null || scrap.Count == 0)
            {
                Plugin.Instance.logger.LogWarning("No scrap available for bounty reward.");
                return;
            }

            Item chosen = null;

            float totalWeight = scrap.Sum(x => x.spawnableItem.weight);

            // Shuffle reorders the level's own spawnableScrap list in place.
            scrap.Shuffle();

            // Sequential weighted pick: each item wins with its weight out of what remains, then
            // its weight leaves the total. With weights 3 then 1, a roll of 0–4 below 3 picks the
            // first (3 of 4), otherwise the total becomes 1 and the second is tried.
            for (int i = 0; i < scrap.Count; i++)
            {
                Item item = scrap[i].spawnableItem;

                float roll = Random.Range(0f, totalWeight);

                if (roll < item.weight)
                {
                    chosen = item;
                    break;
                }

                totalWeight -= item.weight;
            }

            // If no item is chosen, nothing is spawned or synced.
            if (chosen == null)
                return;

            GameObject obj = UnityEngine.Object.Instantiate(chosen.spawnPrefab, position, Quaternion.identity);
            GrabbableObject grabbable = obj.GetComponent<GrabbableObject>();

            // Objects missing GrabbableObject or NetworkObject are destroyed before any network
            // spawn, so nothing half-built reaches clients.
            if (grabbable == null)
            {
                UnityEngine.Object.Destroy(obj);
                return;
            }

            // The scrap value is set before Spawn, so the server instance has the bounty value
            // from the start.
            grabbable.SetScrapValue(bountyValue);

            // Full clear rewards carry no bounty reward data
            if (!fullClear)
            {
                // Stores the display name and value, plus a direct link to the GrabbableObject on
                // the same object.
                var data = obj.AddComponent<BountyRewardData>();
                data.EnemyName = GetDisplayName(enemyType);
                data.Value = bountyValue;
                data.Grabbable = grabbable;
            }

            // itemProperties is shared by every instance of the item type, so the reward gets its
            // own copy before the weight changes, and other copies keep theirs.
            if (Plugin.Instance.Configuration.OverrideScrapWeight.Value)
            {
                grabbable.itemProperties = UnityEngine.Object.Instantiate(grabbable.itemProperties);
                grabbable.itemProperties.weight = 1f;
            }

            NetworkObject netObj = obj.GetComponent<NetworkObject>();

            if (netObj == null)
            {
                UnityEngine.Object.Destroy(obj);
                return;
            }

            // The false argument is destroyWithScene.
            netObj.Spawn(false);

            // Clients receive the value and the weight-override flag through this sync, because
            // SetScrapValue and the itemProperties copy above ran only on the server's instance.
            BountyNetworking.SyncReward(
                netObj,
                bountyValue,
                Plugin.Instance.Configuration.OverrideScrapWeight.Value
            );
        }

        // Fisher-Yates shuffle
        public static void Shuffle<T>(this List<T> list)
        {
            // Range(0, i + 1) includes i itself, so an element may stay in place, as a uniform
            // shuffle requires.
            for (int i = list.Count - 1; i > 0; i--)
            {
                int randomIndex = Random.Range(0, i + 1);

                var temp = list[i];
                list[i] = list[randomIndex];
                list[randomIndex] = temp;
            }
        }

        /// <summary>
        /// Kill-streak multiplier: every kill after the first
        /// adds 10% to the bounty value.
        /// </summary>
        public static float GetKillStreakMultiplier()
        {
            // Example: KillStreak 3 gives 2 completed kills and a multiplier of 1.2.
            int completedKills = Mathf.Max(0, KillStreak - 1);
            return 1f + (completedKills * 0.1f);
        }

        public static int ApplyKillStreak(int baseValue)
        {
            float multiplier = GetKillStreakMultiplier();

            // Example: base 100 at streak 3 gives 120.
            return Mathf.RoundToInt(baseValue * multiplier);
        }

        public static void ResetKillStreak()
        {
            // Returns early at zero, so losing an empty streak posts no chat message and triggers
            // no sync.
            if (KillStreak <= 0)
                return;

            HUDManager.Instance.AddTextToChatOnServer(
                   "<color=#dd0000>" +
                    "Kill Streak lost!" +
                    "</color>", -1
                );

            Plugin.Instance.logger.LogInfo(
                $"Kill streak lost! Previous streak: {KillStreak}");

            // The chat notice goes out before the value is cleared, and SyncBounty runs last so
            // clients receive streak 0.
            KillStreak = 0;

            BountyNetworking.SyncBounty();
        }

        /// <summary>
        /// Builds the terminal board from BountyNetworking.SyncedBoard, so host and clients produce
        /// the same text. A missing or empty board gives the fallback text.
        /// </summary>
        public static string GetBountyBoardText()
        {
            BountyBoardSyncData board = BountyNetworking.SyncedBoard;

            if (board == null || board.Moons == null || board.Moons.Count == 0)
            {
                return
                    "\n=== BOUNTY BOARD ===\n\n" +
                    "No bounties are currently available.\n\n";
            }

            string text =
                "\n=== BOUNTY BOARD ===\n\n";

            foreach (MoonBountySyncData data in board.Moons)
            {
                if (data == null)
                    continue;

                BountyType type =
                    (BountyType)data.BountyType;

                text += $"{data.MoonName}\n";

                text +=
                    $"  {GetBountyTypeDisplayName(type)}\n";

                // =====================
                // PRIMARY TARGETS
                // =====================

                if (data.Targets == null ||
                    data.Targets.Count == 0)
                {
                    // A moon with no targets still prints its name and type, then this line with
                    // its own blank line, skipping the usual trailing newline.
                    text += "  No valid targets\n\n";
                    continue;
                }

                foreach (string target in data.Targets)
                {
                    text += $"  {target}";

                    if (type == BountyType.Assassination)
                    {
                        // Format 0.## drops trailing zeros: 2.5 prints as x2.5 and 3 as x3.
                        text +=
                            $" [x{data.AssassinationMultiplier:0.##}]";
                    }

                    text += "\n";
                }

                text += "\n";
            }

            return text;
        }

        public static int GetCurrentAssassinationMultiplier(
            SelectableLevel level)
        {
            int totalPower =
                level.maxEnemyPowerCount +
                level.maxOutsideEnemyPowerCount;

            // Integer division: power caps 10 and 9 give 19 / 3 = 6.
            return totalPower / 3;
        }

        public static string GetBountyTypeDisplayName(BountyType type)
        {
            switch (type)
            {
                case BountyType.Indoor:
                    return "Indoor Bounty";

                case BountyType.Outdoor:
                    return "Outdoor Bounty";

                case BountyType.Daytime:
                    return "Daytime Bounty";

                case BountyType.Assassination:
                    return "Assassination Bounty";

                default:
                    return "Bounty";
            }
        }

        /// <summary>
        /// Maps internal enemyName values to player-facing names; names not listed are returned
        /// unchanged. Killability, prices, the fox lookup and all HUD text compare against these
        /// results, so changing a mapping changes those matches too.
        /// </summary>
        public static string GetDisplayName(EnemyType enemyType)
        {
            if (enemyType == null) return "Unknown";

            switch (enemyType.enemyName)
            {
                case "Centipede":
                    return "Snare Flea";

                case "Flowerman":
                    return "Bracken";

                case "Crawler":
                    return "Thumper";

                case "Stingray":
                    return "Backwater Gunkfish";

                case "Hoarding bug":
                    return "Hoarding Bug";

                case "Clay Surgeon":
                    return "Barber";

                case "Blob":
                    return "Hygrodere";

                case "Puffer":
                    return "Spore Lizard";

                case "Spring":
                    return "Coil-head";

                case "Docile Locust Bees":
                    return "Roaming Locusts";

                case "MouthDog":
                    return "Eyeless Dog";

                case "ForestGiant":
                    return "Forest Keeper";

                case "Baboon hawk":
                    return "Baboon Hawk";

                case "RadMech":
                    return "Old Bird";

                case "Girl":
                    return "Ghost Girl";

                case "GiantKiwi":
                    return "Giant Sapsucker";

                case "Red Locust Bees":
                    return "Circuit Bees";
            }

            return enemyType.enemyName;
        }

        /// <summary>
        /// Scanner text: one line per synced scan entry with its live target count and value, one
        /// line for keys outside the ship, and a total. With nothing to list it reports a full
        /// clear.
        /// </summary>
        public static string GetBountyScanText()
        {
            // Scan text, rebuilt from the synced bounty data.
            GrabbableObject[] allObjects =
                UnityEngine.Object.FindObjectsOfType<GrabbableObject>();

            int totalValue = 0;
            string text = "";

            BountySyncData data = BountyNetworking.SyncedBounty;

            if (data != null && data.ScanEntries != null)
            {
                // The live count pairs Targets and Defeated by index, and a target with no
                // matching Defeated entry is not counted. Each entry's Value is added to the total
                // even when its count is 0.
                foreach (BountyScanEntry entry in data.ScanEntries)
                {
                    // Count only live targets of this enemy type.
                    int count = data.Targets
                        .Select((name, index) => new { name, index })
                        .Count(x =>
                            x.name == entry.EnemyName &&
                            x.index < data.Defeated.Count &&
                            !data.Defeated[x.index]);

                    text +=
                        $"{entry.EnemyName} x{count} - " +
                        $"${entry.Value}\n";

                    totalValue += entry.Value;
                }
            }

            // Keys are matched by itemProperties.itemName across every GrabbableObject in the
            // scene, and those in the ship room are excluded.
            List<GrabbableObject> keys =
                allObjects
                    .Where(x =>
                        x != null &&
                        x.itemProperties != null &&
                        x.itemProperties.itemName == "Key" &&
                        !x.isInShipRoom)
                    .ToList();

            // Keys outside the ship are listed at 3 each.
            if (keys.Count > 0)
            {
                // Example: 4 keys outside the ship add a "Key x4 - $12" line and 12 to the total.
                int keyValue = keys.Count * 3;

                text +=
                    $"Key x{keys.Count} - " +
                    $"${keyValue}\n";

                totalValue += keyValue;
            }

            // Empty text means there were no scan entries and no loose keys, so the full-clear
            // line replaces the total.
            if (string.IsNullOrEmpty(text))
                text = "Full Cleared!\n";
            else
                text += $"\nTotal Value - ${totalValue}";

            return text;
        }

        public static int GetFullClearRewardValue()
        {
            // Average value per counted target: a total of 500 over 3 targets gives 166.67,
            // rounded to 167.
            if (FullClearTargetCount <= 0)
                return 0;

            return Mathf.RoundToInt(
                (float)FullClearValueTotal / FullClearTargetCount);
        }

        /// <summary>
        /// Host-side HUD built from CurrentBounty and ActiveBounties instead of synced data.
        /// Returns an empty string when there are no targets.
        /// </summary>
        public static string GetBountyHUDText()
        {
            MoonBounty bounty = CurrentBounty;

            if (bounty == null ||
                bounty.Targets == null ||
                bounty.Targets.Count == 0)
            {
                return "";
            }

            string text = "";

            // Kill streak
            if (KillStreak > 0)
            {
                text += $"KILL STREAK: {KillStreak}\n";
                text += $"x{GetKillStreakMultiplier():0.00} BOUNTY\n\n";
            }

            text +=
                GetBountyTypeDisplayName(
                    bounty.Type).ToUpper() + "\n";

            // Build a count of how many of each enemy type are currently active in the world,
            // so duplicate entries in Targets don't falsely show as complete on a single kill.
            var activeCountByType =
                new Dictionary<EnemyType, int>();

            if (BountyTargetsSpawned)
            {
                foreach (EnemyAI enemy in ActiveBounties.Keys)
                {
                    if (enemy == null || enemy.enemyType == null)
                        continue;

                    if (!activeCountByType.ContainsKey(enemy.enemyType))
                        activeCountByType[enemy.enemyType] = 0;

                    activeCountByType[enemy.enemyType]++;
                }
            }

            // Walk Targets in order, advancing a per-type cursor each time we check it.
            var checkedCountByType =
                new Dictionary<EnemyType, int>();

            foreach (EnemyType enemyType in bounty.Targets)
            {
                if (enemyType == null)
                    continue;

                bool defeated = false;

                if (BountyTargetsSpawned)
                {
                    // Per-type cursor: the first activeCount occurrences of a type show as alive
                    // and later ones as defeated. Targets [Bracken, Bracken, Snare Flea] with one
                    // live Bracken and one live flea show the first Bracken [ ], the second [X]
                    // and the flea [ ].
                    activeCountByType.TryGetValue(enemyType, out int activeCount);
                    checkedCountByType.TryGetValue(enemyType, out int checkedCount);

                    if (checkedCount < activeCount)
                        checkedCountByType[enemyType] = checkedCount + 1;
                    else
                        defeated = true;
                }

                string enemyEntry =
                    GetDisplayName(enemyType);

                if (bounty.Type == BountyType.Assassination)
                {
                    // Here the assassination tag is the literal x5, not the synced
                    // AssassinationMultiplier.
                    enemyEntry += " [x5]";
                }

                text += defeated
                    ? $"{enemyEntry} [X]\n"
                    : $"{enemyEntry} [ ]\n";
            }

            if (bounty.IndoorThreats.Count > 0 ||
                bounty.OutdoorThreats.Count > 0)
            {
                text += "\nTHREATS\n";

                var threats =
                    bounty.IndoorThreats
                        .Concat(bounty.OutdoorThreats);

                // GroupBy on EnemyType references merges indoor and outdoor entries of the same
                // type into one count line, ordered by first appearance.
                var grouped =
                    threats.GroupBy(x => x);

                foreach (var group in grouped)
                {
                    text +=
                        $"{GetDisplayName(group.Key)} " +
                        $"x{group.Count()}\n";
                }
            }

            return text;
        }

        public static string GetSyncedBountyHUDText()
        {
            // Client-side HUD, built entirely off the synced data, using the
            // host-synced Defeated flags per entry.
            BountySyncData data = BountyNetworking.SyncedBounty;

            // Returns empty when no sync has arrived yet or the synced bounty has no targets.
            if (data == null || data.Targets.Count == 0)
                return "";

            string text = "";

            if (data.KillStreak > 0)
            {
                int completedKills =
                    Mathf.Max(0, data.KillStreak - 1);

                // Same formula as GetKillStreakMultiplier, applied to the synced streak so clients
                // show what the host computed.
                float multiplier = 1f + completedKills * 0.1f;

                text += $"KILL STREAK: {data.KillStreak}\n";
                text += $"x{multiplier:0.00} BOUNTY\n\n";
            }

            text += GetBountyTypeDisplayName(
                (BountyType)data.BountyType).ToUpper() + "\n";

            for (int i = 0; i < data.Targets.Count; i++)
            {
                // When Defeated is shorter than Targets, the extra targets show as unchecked.
                bool defeated = i < data.Defeated.Count && data.Defeated[i];

                text += defeated
                    ? $"{data.Targets[i]} [X]\n"
                    : $"{data.Targets[i]} [ ]\n";
            }

            if (data.Threats.Count > 0)
            {
                text += "\nTHREATS\n";

                foreach (string threat in data.Threats)
                {
                    // Threat strings are printed one per line exactly as synced, with no grouping
                    // here.
                    text += $"{threat}\n";
                }
            }

            return text;
        }
    }
}
