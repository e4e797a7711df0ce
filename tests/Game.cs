using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using LethalBounty;
using Unity.Netcode;
using UnityEngine;
using Xunit;

// The plugin's state is static: tests run one at a time on one loaded plugin.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One world for the whole run, built as the example builds it, after a player saved some values in
// the config file.
static class Game
{
    public static readonly string ConfigPath =
        Path.Combine(Environment.CurrentDirectory, "BepInEx", "config", typeof(Plugin).GetCustomAttribute<BepInPlugin>().GUID + ".cfg");

    public static readonly World GameWorld;

    // Moons of fixed outcome. Flea moon: only Snare Fleas can be a bounty, indoors, three of them.
    // Lair: with indoor bounties disabled, one Snare Flea to assassinate at x4, Coil-heads around.
    public static readonly SelectableLevel FleaMoon;
    public static readonly SelectableLevel Lair;
    public static readonly EnemyType Flea = World.Enemy("Centipede", 1f, 3);
    public static readonly EnemyType Coil = World.Enemy("Spring", 1f, 2, canDie: false);
    public static readonly Item Axle = World.Scrap("Large axle", 1.16f);

    static Game()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
        File.WriteAllText(ConfigPath,
            "[Snare Flea]\nSnare Flea Min Value = 77\nSnare Flea Max Value = 77\n\n[Bounty]\nBounty UI Size = 40\n");

        GameWorld = new World();
        FleaMoon = GameWorld.Moon("90 Fleaside", 3, 3, 3, 0, new[] { Flea }, new[] { Coil },
            new[] { World.Enemy("Docile Locust Bees", 1f, 3, daytime: true) }, Axle);
        Lair = GameWorld.Moon("92 Lair", 10, 2, 0, 0, new[] { Flea, Coil }, new[] { Coil }, new EnemyType[0], Axle);
    }

    public static LethalBountiesConfig Config => Plugin.Instance.Configuration;

    // Lands on a moon with the kill streak cleared and earlier rewards carried into the ship, so a
    // test counts its own rewards from zero.
    public static void Land(SelectableLevel moon)
    {
        BountyManager.KillStreak = 0;
        World.Rewards().ForEach(x => x.isInShipRoom = true);
        GameWorld.Land(moon);
    }

    public static List<GrabbableObject> Loot => World.Rewards().Where(x => !x.isInShipRoom).ToList();

    // Runs a test step with one config entry set, then puts it back.
    public static void With<T>(BepInEx.Configuration.ConfigEntry<T> entry, T value, Action step)
    {
        T saved = entry.Value;
        entry.Value = value;

        try
        {
            step();
        }
        finally
        {
            entry.Value = saved;
        }
    }

    // What the plugin logs while a step runs.
    public static string Log(Action step)
    {
        TextWriter console = Console.Out;
        StringWriter log = new();
        Console.SetOut(log);

        try
        {
            step();
        }
        finally
        {
            Console.SetOut(console);
        }

        return log.ToString();
    }

    public static List<string> Chat => GameWorld.Hud.ChatMessageHistory;
}
