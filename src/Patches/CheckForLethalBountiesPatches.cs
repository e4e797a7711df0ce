/*
 * Hooks the game through Harmony to show the synced bounty on the HUD, stop the game's own enemy
 * and scrap spawning, and pay bounty rewards when a registered enemy dies on the server. The HUD
 * patch builds one text element when HUDManager starts and refreshes it every Update from
 * BountyNetworking.SyncedBounty. The death patch updates BountyManager's active list and kill
 * streak, spawns rewards, then calls SyncBounty so clients see the new state.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace LethalBounty.Patches
{
    [HarmonyPatch(typeof(HUDManager))]
    public static class BountyHUDPatch
    {
        /// <summary>
        /// Shared between Start and Update. It stays null until Start succeeds, and Update does
        /// nothing while it is null.
        /// </summary>
        static TextMeshProUGUI bountyText;

        [HarmonyPostfix]
        [HarmonyPatch("Start")]
        static void StartPostfix(HUDManager __instance)
        {
            Plugin.Instance.logger.LogInfo("Creating Bounty HUD...");

            if (__instance == null)
            {
                Plugin.Instance.logger.LogWarning("HUDManager was null.");
                return;
            }

            // The HUD text borrows the font and material of the first control tip line, so
            // creation stops if that line is missing.
            if (__instance.controlTipLines == null ||
                __instance.controlTipLines.Length == 0 ||
                __instance.controlTipLines[0] == null)
            {
                Plugin.Instance.logger.LogWarning("Could not find controlTipLines font.");
                return;
            }

            // The HUD canvas is found through the push-to-talk icon's parent chain.
            Canvas canvas = __instance.PTTIcon.GetComponentInParent<Canvas>();

            if (canvas == null)
            {
                Plugin.Instance.logger.LogWarning("Could not find HUD Canvas.");
                return;
            }

            GameObject bountyTextObject =
                new GameObject("LethalBounties_BountyHUD");

            RectTransform rect =
                bountyTextObject.AddComponent<RectTransform>();

            bountyText =
                bountyTextObject.AddComponent<TextMeshProUGUI>();

            rect.SetParent(canvas.transform, false);

            // Top-right anchor
            rect.anchorMin = new Vector2(1f, 1f);
            rect.anchorMax = new Vector2(1f, 1f);
            rect.pivot = new Vector2(1f, 1f);

            // With the anchor and pivot at the top right, the box's top-right corner sits 25 units
            // left of and 120 below the canvas corner, and the box is 350 by 450.
            rect.anchoredPosition = new Vector2(-25f, -120f);
            rect.sizeDelta = new Vector2(350f, 450f);

            bountyText.font = __instance.controlTipLines[0].font;
            bountyText.fontMaterial = __instance.controlTipLines[0].fontMaterial;

            // The size is read once here, so a changed config value applies only when the HUD
            // starts again.
            bountyText.fontSize = Plugin.Instance.Configuration.BountyUISize.Value;
            bountyText.alignment = TextAlignmentOptions.TopRight;
            bountyText.color = Color.white;
            bountyText.enableWordWrapping = false;
            bountyText.richText = true;
            // Turning off raycastTarget keeps the text from catching pointer input meant for
            // elements beneath it.
            bountyText.raycastTarget = false;

            bountyText.text = "BOUNTY HUD TEST";

            // Moving the object to the last sibling draws it above the other canvas children.
            bountyTextObject.transform.SetAsLastSibling();

            Plugin.Instance.logger.LogInfo(
                "Bounty HUD created on Canvas: " + canvas.name
            );
        }

        [HarmonyPostfix]
        [HarmonyPatch("Update")]
        static void UpdatePostfix()
        {
            if (bountyText == null)
                return;

            // The text is hidden in orbit and when no round exists.
            if (StartOfRound.Instance == null || StartOfRound.Instance.inShipPhase)
            {
                bountyText.enabled = false;
                return;
            }

            bountyText.enabled = true;

            BountySyncData data = BountyNetworking.SyncedBounty;

            if (data == null)
            {
                bountyText.text = "BOUNTY NET: NO DATA";
                return;
            }

            // Cleared snapshots have no targets, so Update shows a status line instead of building
            // bounty text.
            if (data.Targets == null || data.Targets.Count == 0)
            {
                bountyText.text = "BOUNTY NET: EMPTY";
                return;
            }

            bountyText.text =
                BountyManager.GetSyncedBountyHUDText();
        }
    }

    [HarmonyPatch(typeof(RoundManager), "AssignRandomEnemyToVent")]
    public static class DisableNormalIndoorEnemySpawningPatch
    {
        /// <summary>
        /// Returning false from a Harmony prefix skips the original method, so the game never
        /// assigns its own enemies to vents.
        /// </summary>
        [HarmonyPrefix]
        static bool Prefix()
        {
            return false;
        }
    }

    [HarmonyPatch(typeof(RoundManager), "SpawnDaytimeEnemiesOutside")]
    public static class DisableNormalDaytimeEnemySpawningPatch
    {
        /// <summary>
        /// Skips the game's daytime outdoor spawning in the same way.
        /// </summary>
        [HarmonyPrefix]
        static bool Prefix()
        {
            return false;
        }
    }

    [HarmonyPatch(typeof(RoundManager), "SpawnEnemiesOutside")]
    public static class DisableNormalOutdoorEnemySpawningPatch
    {
        /// <summary>
        /// Skips the game's nighttime outdoor spawning.
        /// </summary>
        [HarmonyPrefix]
        static bool Prefix()
        {
            return false;
        }
    }

    [HarmonyPatch(typeof(RoundManager), "SpawnWeedEnemies")]
    public static class DisableNormalWeedEnemySpawningPatch
    {
        /// <summary>
        /// Skips the game's weed enemy spawning.
        /// </summary>
        [HarmonyPrefix]
        static bool Prefix()
        {
            return false;
        }
    }

    [HarmonyPatch(typeof(RoundManager), "SpawnScrapInLevel")]
    public static class DisableScrapSpawnPatch
    {
        /// <summary>
        /// Skips the game's scrap placement, so a level gets no normal scrap.
        /// </summary>
        [HarmonyPrefix]
        static bool SpawnScrapInLevelPrefix()
        {
            return false;
        }
    }

    [HarmonyPatch(typeof(EnemyAI), "KillEnemy")]
    public static class EnemyDeathPatch
    {
        [HarmonyPostfix]
        static void KillEnemyPostfix(EnemyAI __instance, bool destroy)
        {
            // A kill that destroys the enemy outright pays nothing and leaves it registered.
            if (__instance == null || destroy)
                return;

            // Only the server pays rewards and changes bounty state.
            if (__instance.NetworkManager == null || !__instance.NetworkManager.IsServer)
                return;

            if (!BountyManager.ActiveBounties.TryGetValue(__instance, out int reward))
                return;

            // The streak is raised before it is applied, so the first kill is scaled with a streak
            // of 1.
            BountyManager.KillStreak++;

            int finalReward = BountyManager.ApplyKillStreak(reward);

            Plugin.Instance.logger.LogInfo(
                $"Bounty completed: {__instance.enemyType.enemyName} | " +
                $"Base: ${reward} | " +
                $"Streak: {BountyManager.KillStreak} | " +
                $"Reward: ${finalReward}"
            );

            Vector3 spawnPos =
                __instance.transform.position + Vector3.up * 0.5f;

            // The enemy is removed before the count check, so the last kill sees zero remaining
            // and the following sync marks it defeated.
            BountyManager.ActiveBounties.Remove(__instance);

            // Spawn completion reward
            BountyManager.SpawnBountyReward(
                spawnPos,
                finalReward,
                __instance.enemyType,
                false
            );

            bool allDead =
                BountyManager.ActiveBounties.Count == 0;

            // Full clear reward
            if (allDead)
            {
                HUDManager.Instance.AddTextToChatOnServer("Bounty has been completed!", -1);

                MoonBounty currentBounty = BountyManager.CurrentBounty;

                // Assassination bounties never get the full clear bonus, and the bonus depends on
                // the FullClearReward option.
                if (Plugin.Instance.Configuration.FullClearReward.Value && currentBounty.Type != BountyType.Assassination)
                {
                    Plugin.Instance.logger.LogInfo(
                        $"[FULL CLEAR] Total=${BountyManager.FullClearValueTotal} | " +
                        $"Targets={BountyManager.FullClearTargetCount}"
                    );

                    int fullClearValue =
                        BountyManager.GetFullClearRewardValue();

                    Plugin.Instance.logger.LogInfo(
                        $"Full bounty cleared! Bonus reward: ${fullClearValue}"
                    );

                    BountyManager.SpawnBountyReward(
                        spawnPos,
                        fullClearValue,
                        __instance.enemyType,
                        true
                    );
                }
            }

            // Sync bounty AFTER list update
            BountyNetworking.SyncBounty();
        }
    }
}
