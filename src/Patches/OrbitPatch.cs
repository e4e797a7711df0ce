/*
 * Rebuilds the bounty for every moon when StartOfRound starts and again each time the ship leaves
 * a moon, so the next level load draws from a fresh board.
 */
using HarmonyLib;

namespace LethalBounty.Patches
{
    [HarmonyPatch(typeof(StartOfRound))]
    public static class OrbitPatch
    {
        [HarmonyPatch("Start")]
        [HarmonyPostfix]
        static void StartPostfix()
        {
            Plugin.Instance.logger.LogInfo(
                "Generating initial bounty board."
            );

            BountyManager.GenerateAllMoonBounties();
        }

        [HarmonyPatch(nameof(StartOfRound.ShipHasLeft))]
        [HarmonyPostfix]
        static void ShipHasLeftPostfix()
        {
            Plugin.Instance.logger.LogInfo(
                "Ship has left the moon. Rerolling all bounties."
            );

            // This reroll replaces the entries that MoonPatch looks up on the next level load.
            BountyManager.GenerateAllMoonBounties();
        }
    }
}
