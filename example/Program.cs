// Plays a session from standard input, a command a line (see README), and prints after each line
// what a player would see: the terminal screen, new chat lines, the rewards that appeared and the
// bounty panel on the HUD while it is shown. The plugin's log lines go to the console as they are.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

World world = new();
int chatSeen = 0;
HashSet<GrabbableObject> rewardsSeen = new();

for (string line; (line = Console.ReadLine()) != null;)
{
    string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);

    if (words.Length == 0)
        continue;

    Console.WriteLine($"> {line.Trim()}");

    switch (words[0].ToLower())
    {
        case "land":
            SelectableLevel moon = world.Moons.FirstOrDefault(x =>
                words.Length > 1 && x.PlanetName.ToLower().Contains(words[1].ToLower()));

            if (moon == null)
            {
                Console.WriteLine("Moons: " + string.Join(", ", world.Moons.Select(x => x.PlanetName)));
                break;
            }

            world.Land(moon);
            Console.WriteLine($"Landed on {moon.PlanetName}. Enemies: " +
                string.Join(", ", world.LiveEnemies.Select(x => x.enemyType.enemyName)));
            break;

        case "kill":
            foreach (EnemyAI enemy in world.LiveEnemies.Take(words.Length > 1 && words[1] == "all" ? int.MaxValue : 1))
            {
                Console.WriteLine($"Killed {enemy.enemyType.enemyName}.");
                enemy.KillEnemy();
            }
            break;

        case "hurt" when words.Length > 1 && int.TryParse(words[1], out int damage):
            world.Hurt(damage, words.Length > 2 && words[2] == "client");
            break;

        case "leave":
            world.Leave();
            Console.WriteLine("The ship is in orbit.");
            break;

        default:
            Console.WriteLine(world.Type(line.Trim()));
            break;
    }

    foreach (string chat in world.Hud.ChatMessageHistory.Skip(chatSeen))
        Console.WriteLine($"[chat] {chat}");

    chatSeen = world.Hud.ChatMessageHistory.Count;

    foreach (GrabbableObject reward in World.Rewards().Where(rewardsSeen.Add))
        Console.WriteLine($"[reward] {reward.itemProperties.itemName} ${reward.scrapValue} weight {reward.itemProperties.weight}");

    if (world.HudText() is string hud)
        Console.WriteLine("[HUD]\n" + hud);
}
