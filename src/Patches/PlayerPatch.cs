/*
 * Once the local player takes positive damage, asks the bounty networking to reset the kill
 * streak; other players' controllers and damage of zero or less are ignored.
 */
using GameNetcodeStuff;
using HarmonyLib;
using Unity.Netcode;

namespace LethalBounty.Patches
{
    [HarmonyPatch(typeof(PlayerControllerB))]
    public static class PlayerPatch
    {
        [HarmonyPatch(nameof(PlayerControllerB.DamagePlayer))]
        [HarmonyPostfix]
        private static void DamagePlayerPostfix(
            PlayerControllerB __instance,
            int damageNumber )
        {
            if (damageNumber <= 0)
                return;

            if (__instance != GameNetworkManager.Instance.localPlayerController)
                return;

			BountyNetworking.RequestKillStreakReset();
        }
    }
}
