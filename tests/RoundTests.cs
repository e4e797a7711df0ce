using System.IO;
using System.Linq;
using HarmonyLib;
using LethalBounty;
using Unity.Netcode;
using UnityEngine;
using Xunit;
using static Game;

public class RoundTests
{
    [Fact]
    public void LoadingWritesTheConfigAndReadsSavedValuesWithinRange()
    {
        string[] entries = File.ReadAllLines(ConfigPath).Where(x => x.Contains(" = ")).ToArray();

        Assert.Equal(46, entries.Length);
        Assert.Contains("Forest Keeper Max Value = 180", entries);
        Assert.Contains("Override Scrap Weight = True", entries);
        Assert.Contains("Snare Flea Min Value = 77", entries);
        Assert.Contains("Bounty UI Size = 16", entries);
        Assert.Equal(77, BountyManager.GetBountyValue(Flea));
        Assert.Equal(16f, Config.BountyUISize.Value);

        Assert.Equal(
            new[] { "AssignRandomEnemyToVent", "DamagePlayer", "KillEnemy", "LoadNewLevel", "ParsePlayerSentence",
                "RefreshEnemyVents", "ShipHasLeft", "SpawnDaytimeEnemiesOutside", "SpawnEnemiesOutside",
                "SpawnScrapInLevel", "SpawnWeedEnemies", "Start", "Start", "Update" },
            Harmony.GetAllPatchedMethods().Select(x => x.Name).OrderBy(x => x));
    }
}
