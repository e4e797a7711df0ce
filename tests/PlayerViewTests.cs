/*
 * Checks what players see and what the second peer receives: the HUD panel's look and text, losing
 * the kill streak to damage, reward values replayed on the client, and the order in which synced
 * targets are marked defeated. Most tests land on the flea moon first, so the streak and loot
 * counts start from zero.
 */
using System.Linq;
using LethalBounty;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using Xunit;
using static Game;

public class PlayerViewTests
{
    [Fact]
    public void HudPanelShowsTheBountyAndStreakAndHidesInOrbit()
    {
        TextMeshProUGUI panel = Object.FindObjectsOfType<TextMeshProUGUI>().Single(x => x.name == "LethalBounties_BountyHUD");
        // Size 16, not the 40 saved in the config file, as the loading test also reads.
        Assert.Equal(16f, panel.fontSize);
        Assert.Same(GameWorld.Hud.controlTipLines[0].font, panel.font);
        Assert.Same(GameWorld.Hud.PTTIcon.GetComponentInParent<Canvas>(), panel.GetComponentInParent<Canvas>());

        Land(FleaMoon);
        Assert.Equal("INDOOR BOUNTY\nSnare Flea [ ]\nSnare Flea [ ]\nSnare Flea [ ]\n", GameWorld.HudText());

        GameWorld.LiveEnemies[0].KillEnemy();
        // One kill gives streak 1, which pays x1.00, and the dead flea's mark goes on the last
        // row.
        Assert.Equal("KILL STREAK: 1\nx1.00 BOUNTY\n\nINDOOR BOUNTY\nSnare Flea [ ]\nSnare Flea [ ]\nSnare Flea [X]\n",
            GameWorld.HudText());

        GameWorld.Leave();
        Assert.Null(GameWorld.HudText());
    }

    [Fact]
    public void DamageLosesTheStreakOnEitherPlayerButNotForZeroOrAnotherPlayer()
    {
        Land(FleaMoon);

        foreach (bool secondPlayer in new[] { false, true })
        {
            BountyManager.KillStreak = 2;
            // Zero damage, and damage dealt to the other peer's player, leave the streak at 2.
            GameWorld.Hurt(0, secondPlayer);
            NetworkManager.RunAs(secondPlayer ? GameWorld.Client : GameWorld.Host,
                () => (secondPlayer ? GameWorld.HostPlayer : GameWorld.ClientPlayer).DamagePlayer(10));
            Assert.Equal(2, BountyManager.KillStreak);

            int chat = Chat.Count;
            GameWorld.Hurt(10, secondPlayer);

            Assert.Equal(0, BountyManager.KillStreak);
            Assert.Equal(0, BountyNetworking.SyncedBounty.KillStreak);
            Assert.Equal(new[] { "<color=#dd0000>Kill Streak lost!</color>" }, Chat.Skip(chat));
        }
    }

    [Fact]
    public void SecondPlayerAppliesEachKnownRewardsValueAndWeight()
    {
        // Split yields one more piece than there are matches, so this counts the update lines
        // logged by one departure.
        Assert.Equal(2, Log(GameWorld.Leave).Split("[NETWORK] Bounty board updated").Length - 1);
        Land(FleaMoon);
        GameWorld.LiveEnemies[0].KillEnemy();
        GrabbableObject first = Loot.Single();
        first.SetScrapValue(1);
        first.itemProperties = Axle;

        string log = Log(() => GameWorld.LiveEnemies[0].KillEnemy());
        Assert.Contains("[REWARD SYNC] Applied $85 to Large axle", log);
        Assert.Equal(77, first.scrapValue);
        Assert.Equal(1f, first.itemProperties.weight);
        // $85 is 77 raised by ten percent at streak 2; the spoiled first reward is set back to 77
        // as well, and the shared Axle item keeps its own weight.
        Assert.Equal(1.16f, Axle.weight);

        // Once the client no longer knows the first reward's object, the sync logs that and leaves
        // its value at 1.
        GameWorld.Client.SpawnManager.SpawnedObjects.Remove(first.NetworkObjectId);
        first.SetScrapValue(1);
        log = Log(() => GameWorld.LiveEnemies[0].KillEnemy());

        Assert.Contains($"[REWARD SYNC] Could not find NetworkObject {first.NetworkObjectId}.", log);
        Assert.Equal(1, first.scrapValue);
    }

    [Fact]
    public void SyncedTargetsOfOneTypeAreDefeatedFromTheLast()
    {
        Land(FleaMoon);
        Assert.Equal(new[] { false, false, false }, BountyNetworking.SyncedBounty.Defeated);

        GameWorld.LiveEnemies[1].KillEnemy();
        // Killing the second flea marks the last slot: slots of one type are filled from the end.
        Assert.Equal(new[] { false, false, true }, BountyNetworking.SyncedBounty.Defeated);
    }
}
