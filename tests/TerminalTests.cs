/*
 * Checks the bounty, bounties and scan commands as a player types them, by the text the terminal
 * shows.
 */
using LethalBounty;
using UnityEngine;
using Xunit;
using static Game;

public class TerminalTests
{
    /// <summary>
    /// Start of the game's own reply to a command nothing handled, seen when the plugin lets the
    /// input pass.
    /// </summary>
    const string GameParser = "[There is no action for";

    // A board with the Lair's assassination on it.
    static void Reroll() => With(Config.DisableIndoorBounties, true, GameWorld.Leave);

    [Fact]
    public void BountiesShowsEveryMoonOfTheBoardOrThatThereIsNone()
    {
        BountyBoardSyncData board = BountyNetworking.SyncedBoard;
        BountyNetworking.SyncedBoard = new BountyBoardSyncData();
        // With an empty synced board the listing says so; the real board is put back for later
        // tests.
        Assert.Contains("No bounties are currently available.", GameWorld.Type("bounties"));
        BountyNetworking.SyncedBoard = board;

        Reroll();
        string screen = GameWorld.Type("bounty");

        Assert.Contains("\nFleaside\n  Indoor Bounty\n  Snare Flea x3\n", screen);
        // Each moon is listed with its type and targets, and an assassination shows its multiplier
        // after the count.
        Assert.Contains("\nLair\n  Assassination Bounty\n  Snare Flea x1 [x4]\n", screen);
    }

    [Fact]
    public void BountyWithAMoonShowsThatMoonsBounty()
    {
        Reroll();

        Assert.Contains("=== INDOOR BOUNTY ===\nSnare Flea x3\n\nBounty Power: 3\n", GameWorld.Type("bounty fleaside"));
        Assert.Contains("=== ASSASSINATION ===\n\nTARGET:\nSnare Flea x1\nReward: x4 value\n\nTHREATS:\nCoil-head x4\n",
            GameWorld.Type("bounties Lair"));
    }

    [Fact]
    public void OnlyAUniquePrefixOfThreeLettersOrMoreFindsAMoon()
    {
        GameWorld.Moon("95 Fleamarket", 1, 1, 0, 0, new EnemyType[0], new EnemyType[0], new EnemyType[0]);
        Reroll();

        // Two letters are too few, flea fits both Fleaside and Fleamarket, xyz fits nothing and a
        // missing space is not the command, so each falls to the game's parser.
        Assert.Contains(GameParser + " \"bounty fl\"", GameWorld.Type("bounty fl"));
        Assert.Contains(GameParser, GameWorld.Type("bounty flea"));
        Assert.Contains(GameParser, GameWorld.Type("bounty xyz"));
        Assert.Contains(GameParser, GameWorld.Type("bountyfleas"));
        Assert.Contains("=== INDOOR BOUNTY ===\nSnare Flea x3\n", GameWorld.Type("bounty fleas"));
        // A unique prefix finds Fleamarket, which has no bounty targets.
        Assert.Contains("No valid bounty targets.", GameWorld.Type("bounty fleam"));
    }

    [Fact]
    public void ScanCountsLiveTargetsAndKeysOutsideTheShip()
    {
        Land(FleaMoon);
        Assert.Contains("Snare Flea x3 - $231\n\nTotal Value - $231", GameWorld.Type("scan"));

        GameWorld.LiveEnemies[0].KillEnemy();
        Item key = World.Scrap("Key", 1f);
        GrabbableObject[] keys = { Object.Instantiate(key.spawnPrefab, new Vector3(), Quaternion.identity).GetComponent<GrabbableObject>(),
            Object.Instantiate(key.spawnPrefab, new Vector3(), Quaternion.identity).GetComponent<GrabbableObject>() };
        keys[1].isInShipRoom = true;

        // Only living targets and keys outside the ship count: 2 x 77 + 3 = 157.
        Assert.Contains("Snare Flea x2 - $154\nKey x1 - $3\n\nTotal Value - $157", GameWorld.Type("scan"));

        GameWorld.LiveEnemies.ForEach(x => x.KillEnemy());
        keys[0].isInShipRoom = true;

        // Upper case and a trailing space are accepted, and with every target dead the scan
        // reports a full clear.
        Assert.Contains("Full Cleared!", GameWorld.Type("SCAN "));
    }
}
