/*
 * Runs after every level load and first clears each peer's per-level bounty state, resetting the
 * kill streak too if the config asks for it. After that, only the server picks the level's bounty:
 * the one pre-generated for that moon, or, if none exists, a new one generated on the spot. The
 * chosen bounty is then logged.
 */
using HarmonyLib;
using Unity.Netcode;

namespace LethalBounty.Patches
{
    [HarmonyPatch(typeof(RoundManager))]
    public static class MoonPatch
    {
        [HarmonyPatch(nameof(RoundManager.LoadNewLevel))]
        [HarmonyPostfix]
        static void LoadNewLevelPostfix(SelectableLevel newLevel)
        {
            // Cleanup comes before the null and server checks, so every peer starts the level
            // clean even when no bounty is picked.
            EnemySpawnPatch.Reset();
			BountyManager.ActiveBounties.Clear();
			BountyNetworking.Clear();

			if (Plugin.Instance.Configuration.ResetKillStreakOnOrbit.Value)
			{
				BountyManager.KillStreak = 0;
			}

            if (newLevel == null)
            {
                Plugin.Instance.logger.LogWarning("Loaded level was null!");
                return;
            }

            // Only the server picks the bounty
            if (NetworkManager.Singleton == null ||
                !NetworkManager.Singleton.IsServer)
                return;

            Plugin.Instance.logger.LogInfo(
                $"Loading bounty for {newLevel.PlanetName}"
            );

            // Check if this moon already has a pre-generated bounty
            if (BountyManager.MoonBounties.TryGetValue(
                newLevel,
                out MoonBounty bounty
            ))
            {
                // Uses the same MoonBounty object that the pre-generated board holds for this
                // moon.
                BountyManager.CurrentBounty = bounty;

                Plugin.Instance.logger.LogInfo(
                    $"Loaded {bounty.Type} bounty."
                );
            }
            else
            {
                // Fallback if none exist yet
                Plugin.Instance.logger.LogWarning(
                    $"No pre-generated bounty existed for {newLevel.PlanetName}; generating fallback."
                );

                BountyManager.CurrentBounty =
                    BountyManager.GenerateBounty(newLevel);
            }

            LogCurrentBounty();
        }

        /// <summary>
        /// Called only right after CurrentBounty has been assigned in one of the branches above.
        /// </summary>
        private static void LogCurrentBounty()
        {
            MoonBounty bounty = BountyManager.CurrentBounty;

            Plugin.Instance.logger.LogInfo(
                $"BOUNTY TYPE: {bounty.Type}"
            );

            foreach (var target in bounty.Targets)
            {
                Plugin.Instance.logger.LogInfo(
                    $"TARGET: {target.enemyName}"
                );
            }

            foreach (var indoor in bounty.IndoorThreats)
            {
                Plugin.Instance.logger.LogInfo(
                    $"INDOOR THREAT: {indoor.enemyName}"
                );
            }

            foreach (var outdoor in bounty.OutdoorThreats)
            {
                Plugin.Instance.logger.LogInfo(
                    $"OUTDOOR THREAT: {outdoor.enemyName}"
                );
            }
        }
    }
}
