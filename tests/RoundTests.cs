/*
 * Checks a round from loading to payout: the config file and patches written on load, the board
 * rolled for every moon and rerolled on leaving, landing that takes the moon's bounty and spawns
 * its targets through vents, rewards paid per kill, and the rules that pick bounty types, targets,
 * threats and killable enemies. The tests share one world and one loaded plugin, so several begin
 * with Leave or Land to reset the board and streak, and Random.InitState fixes the rolls where a
 * test counts outcomes.
 */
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

        // The saved Snare Flea minimum is kept, but the saved UI size of 40 is not: both the file
        // and the entry hold 16.
        Assert.Equal(46, entries.Length);
        Assert.Contains("Forest Keeper Max Value = 180", entries);
        Assert.Contains("Override Scrap Weight = True", entries);
        Assert.Contains("Snare Flea Min Value = 77", entries);
        Assert.Contains("Bounty UI Size = 16", entries);
        Assert.Equal(77, BountyManager.GetBountyValue(Flea));
        Assert.Equal(16f, Config.BountyUISize.Value);

        // Names are sorted, and Start appears twice because two methods of that name are patched.
        Assert.Equal(
            new[] { "AssignRandomEnemyToVent", "DamagePlayer", "KillEnemy", "LoadNewLevel", "ParsePlayerSentence",
                "RefreshEnemyVents", "ShipHasLeft", "SpawnDaytimeEnemiesOutside", "SpawnEnemiesOutside",
                "SpawnScrapInLevel", "SpawnWeedEnemies", "Start", "Start", "Update" },
            Harmony.GetAllPatchedMethods().Select(x => x.Name).OrderBy(x => x));
    }

    [Fact]
    public void EveryMoonGetsABountyOnTheBoardAndLeavingRerollsIt()
    {
        GameWorld.Leave();
        var first = BountyManager.MoonBounties.ToDictionary(x => x.Key, x => x.Value);

        // The board holds one bounty for each moon that Resources knows, and the synced board has
        // the same count.
        Assert.Equal(Resources.FindObjectsOfTypeAll<SelectableLevel>().OrderBy(x => x.PlanetName), first.Keys.OrderBy(x => x.PlanetName));
        Assert.Equal(first.Count, BountyNetworking.SyncedBoard.Moons.Count);
        Assert.Contains(BountyNetworking.SyncedBoard.Moons, x => x.MoonName == "Fleaside" && x.Targets.SequenceEqual(new[] { "Snare Flea x3" }));

        GameWorld.Leave();

        // A second departure replaces every moon's bounty object.
        Assert.All(first, x => Assert.NotSame(x.Value, BountyManager.MoonBounties[x.Key]));
    }

    [Fact]
    public void LandingDropsThePreviousMoonAndTakesTheBoardsBountyOrAFallback()
    {
        GameWorld.Leave();
        Land(FleaMoon);
        EnemyAI[] fleas = GameWorld.LiveEnemies.ToArray();
        BountyManager.KillStreak = 2;

        With(Config.ResetKillStreakOnOrbit, true, () =>
        {
            // LoadNewLevel runs on every peer so each one's state is checked.
            foreach (NetworkManager peer in NetworkManager.Peers)
                NetworkManager.RunAs(peer, () => GameWorld.Round.LoadNewLevel(0, FleaMoon));

            Assert.Empty(BountyManager.ActiveBounties);
            Assert.Empty(BountyNetworking.SyncedBounty.Targets);
            Assert.Equal("BOUNTY NET: EMPTY", GameWorld.HudText());
            Assert.Equal(0, BountyManager.KillStreak);
            // Landing drops the earlier targets, clears the synced list and, with the reset switch
            // on, the streak, then takes the board's bounty for this moon.
            Assert.Same(BountyManager.MoonBounties[FleaMoon], BountyManager.CurrentBounty);
        });

        GameWorld.Round.Update();
        // After the next Update, none of the fleas from the earlier landing is tracked as a
        // bounty.
        Assert.DoesNotContain(fleas, BountyManager.ActiveBounties.ContainsKey);

        SelectableLevel unlisted = GameWorld.Moon("91 Unlisted", 2, 2, 0, 0, new[] { Flea }, new[] { Coil }, new EnemyType[0]);
        Land(unlisted);

        Assert.False(BountyManager.MoonBounties.ContainsKey(unlisted));
        // A moon missing from the board gets a bounty generated at landing, two fleas here.
        Assert.Equal(new[] { Flea, Flea }, BountyManager.CurrentBounty.Targets);
    }

    [Fact]
    public void LandingSpawnsExactlyTheTargetsThroughVentsAtTheirConfiguredValue()
    {
        Land(FleaMoon);

        Assert.Equal(new[] { Flea, Flea, Flea }, GameWorld.LiveEnemies.Select(x => x.enemyType));
        Assert.Equal(new[] { 77, 77, 77 }, GameWorld.LiveEnemies.Select(x => BountyManager.ActiveBounties[x]));
        // Sorted by x, the targets match the vents' floor nodes one to one, so each target stands
        // on a vent.
        Assert.Equal(GameWorld.Round.allEnemyVents.Select(x => x.floorNode.position), GameWorld.LiveEnemies.Select(x => x.transform.position).OrderBy(x => x.x));
        Assert.All(GameWorld.Round.allEnemyVents, x => Assert.True(x.ventIsOpen));
        Assert.Empty(Loot);
        Assert.Equal(3, BountyNetworking.SyncedBounty.Targets.Count);
    }

    [Fact]
    public void AssassinationTargetIsWorthTheMoonsMultiplierAndItsThreatsPayNothing()
    {
        With(Config.DisableIndoorBounties, true, () => With(Config.FullClearReward, true, () =>
        {
            GameWorld.Leave();
            Land(Lair);

            Assert.Equal(BountyType.Assassination, BountyManager.CurrentBounty.Type);
            // The lone flea's 77 times the Lair's x4 gives 308.
            Assert.Equal(4, BountyManager.GetCurrentAssassinationMultiplier(Lair));
            Assert.Equal(77 * 4, BountyManager.ActiveBounties.Single().Value);
            // Only the flea is a target; the Coil-heads are threats.
            Assert.Equal(new[] { Flea, Coil, Coil, Coil, Coil }, GameWorld.LiveEnemies.Select(x => x.enemyType));

            int chat = Chat.Count;
            GameWorld.LiveEnemies.Last().KillEnemy();
            GameWorld.LiveEnemies.First().KillEnemy();

            Assert.Equal(new[] { "Bounty has been completed!" }, Chat.Skip(chat));
            // Killing a Coil-head pays nothing; the flea's kill alone completes the bounty and
            // drops a single item of 308, with no full-clear bonus although that switch is on.
            Assert.Equal(308, Loot.Single().scrapValue);
        }));
    }

    [Fact]
    public void TheGamesOwnSpawnsAreSkipped()
    {
        Land(FleaMoon);
        int enemies = GameWorld.Round.SpawnedEnemies.Count;
        int items = World.Rewards().Count;

        GameWorld.Round.AssignRandomEnemyToVent(GameWorld.Round.allEnemyVents[0]);
        GameWorld.Round.SpawnEnemiesOutside();
        GameWorld.Round.SpawnDaytimeEnemiesOutside();
        GameWorld.Round.SpawnWeedEnemies();
        GameWorld.Round.SpawnScrapInLevel();

        // After landing, the game's own spawn methods add neither enemies nor items.
        Assert.Equal(enemies, GameWorld.Round.SpawnedEnemies.Count);
        Assert.Equal(items, World.Rewards().Count);
    }

    [Fact]
    public void KillsPayTheStreakMultipliedValueAndTheLastOneTheFullClearBonus()
    {
        foreach (bool fullClear in new[] { true, false })
        {
            With(Config.FullClearReward, fullClear, () =>
            {
                Land(FleaMoon);
                int chat = Chat.Count;

                foreach (EnemyAI flea in GameWorld.LiveEnemies)
                    flea.KillEnemy();

                // Kill n is paid at streak n: 77, then 77 x1.1 = 84.7 rounds to 85, then 77 x1.2 =
                // 92.4 rounds to 92; the bonus is 231 / 3 = 77, the average of the base values,
                // not of what was paid.
                Assert.Equal(fullClear ? new[] { 77, 85, 92, 77 } : new[] { 77, 85, 92 }, Loot.Select(x => x.scrapValue));
                Assert.All(Loot, x => Assert.Equal(1f, x.itemProperties.weight));
                Assert.Equal(1.16f, Axle.weight);
                Assert.Equal(new[] { "Bounty has been completed!" }, Chat.Skip(chat));
                Assert.Equal(3, BountyManager.KillStreak);
            });
        }
    }

    [Fact]
    public void KillsThatAreDestroyedOrNotBountiesPayNothing()
    {
        Land(FleaMoon);
        GameObject stranger = GameWorld.Round.SpawnEnemyGameObject(new Vector3(), 0f, -1, Coil);

        // A kill of an enemy that was never a bounty, and a kill that destroys a target, pay
        // nothing and leave the streak at 0.
        stranger.GetComponent<EnemyAI>().KillEnemy();
        GameWorld.LiveEnemies[0].KillEnemy(destroy: true);

        Assert.Empty(Loot);
        Assert.Equal(0, BountyManager.KillStreak);
    }

    [Fact]
    public void StreakMultiplierAndFullClearValue()
    {
        foreach (var (streak, value) in new[] { (0, 100), (1, 100), (2, 110), (6, 150) })
        {
            BountyManager.KillStreak = streak;
            // Streaks 0 and 1 pay the base value, and each kill past the first adds ten percent: 2
            // gives 110, 6 gives 150.
            Assert.Equal(value, BountyManager.ApplyKillStreak(100));
        }

        foreach (var (total, count, value) in new[] { (0, 0, 0), (231, 3, 77), (250, 4, 62) })
        {
            BountyManager.FullClearValueTotal = total;
            BountyManager.FullClearTargetCount = count;
            // The bonus is total over count: 250 / 4 gives 62, and a zero count gives 0.
            Assert.Equal(value, BountyManager.GetFullClearRewardValue());
        }
    }

    [Fact]
    public void DisableSwitchesKeepTheirTypeFromBeingRolled()
    {
        // Every type can be rolled here: weights 9, 2, 2 and 3.
        SelectableLevel moon = GameWorld.Moon("93 Open", 9, 6, 6, 0, new[] { Flea, Coil },
            new[] { World.Enemy("Baboon hawk", 1f, 4) }, new[] { World.Enemy("Manticoil", 1f, 4, daytime: true) });

        foreach (var (entry, type) in new[] { (Config.DisableIndoorBounties, BountyType.Indoor),
            (Config.DisableOutdoorBounties, BountyType.Outdoor), (Config.DisableDaytimeBounties, BountyType.Daytime),
            (Config.DisableAssassinationBounties, BountyType.Assassination) })
        {
            With(entry, true, () =>
            {
                Random.InitState(1);
                // With seed 1, 200 rolls are enough for every type left on to appear.
                var rolled = Enumerable.Range(0, 200).Select(_ => BountyManager.GenerateBounty(moon).Type).Distinct();

                // The disabled type never comes up and every other one does.
                Assert.Equal(System.Enum.GetValues<BountyType>().Where(x => x != type).Order(), rolled.Order());
            });
        }
    }

    [Fact]
    public void TargetsKeepToPowerAndMaxCountAndThreatsToTheirRules()
    {
        EnemyType bracken = World.Enemy("Flowerman", 3f, 1);
        SelectableLevel moon = GameWorld.Moon("94 Budget", 7, 6, 0, 15, new[] { Flea, bracken, Coil },
            new[] { Coil, bracken }, new EnemyType[0]);
        Random.InitState(2);

        for (int i = 0; i < 200; i++)
        {
            MoonBounty bounty = BountyManager.GenerateBounty(moon);

            // Target power totals at least 1 and at most 7, or 6 for an outdoor bounty, and no
            // type goes past its MaxCount.
            Assert.InRange(bounty.Targets.Sum(x => x.PowerLevel), 1f, bounty.Type == BountyType.Outdoor ? 6f : 7f);
            Assert.All(bounty.Targets.GroupBy(x => x), x => Assert.InRange(x.Count(), 1, x.Key.MaxCount));
            // Threats are only enemies that can't be a bounty.
            Assert.All(bounty.IndoorThreats.Concat(bounty.OutdoorThreats), x => Assert.False(BountyManager.IsBountyKillable(x)));
        }

        // With moldSpreadIterations at 70, every roll lists a Kidnapper Fox among the outdoor
        // threats.
        moon.moldSpreadIterations = 70;

        Assert.All(Enumerable.Range(0, 20), _ => Assert.Contains(BountyManager.GenerateBounty(moon).OutdoorThreats,
            x => x.enemyName == "Kidnapper Fox"));
    }

    [Fact]
    public void KillabilityFollowsDisplayNames()
    {
        Assert.False(BountyManager.IsBountyKillable(World.Enemy("Blob", 1f, 1)));
        Assert.False(BountyManager.IsBountyKillable(Coil));
        Assert.False(BountyManager.IsBountyKillable(World.Enemy("Docile Locust Bees", 1f, 1, daytime: true)));
        // Killability goes by name, not by canDie: Red Locust Bees count though they can't die,
        // and Docile Locust Bees don't.
        Assert.True(BountyManager.IsBountyKillable(World.Enemy("Red Locust Bees", 1f, 1, canDie: false, daytime: true)));
    }
}
