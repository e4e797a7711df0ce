// The host's part, played on the stand-ins in stubs/: the game's world with a host and a second
// player, and the plugin loaded as the loader loads it. Program reads a session's commands; the
// tests drive the same world.
using System.Collections.Generic;
using System.Linq;
using GameNetcodeStuff;
using LethalBounty;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Everything runs in one process, as the host unless a call says otherwise. The constructor builds
/// the scene, the moons and both peers, then starts the network, ship and HUD. After that, Land,
/// Hurt, Leave and Type play the commands, and HudText and Rewards read back what a player sees.
/// </summary>
public class World
{
    public readonly NetworkManager Host;
    public readonly NetworkManager Client;
    public readonly PlayerControllerB HostPlayer;
    public readonly PlayerControllerB ClientPlayer;
    public readonly StartOfRound Ship;
    public readonly RoundManager Round;
    public readonly HUDManager Hud;
    public readonly Terminal Terminal;
    public readonly List<SelectableLevel> Moons = new();

    public World()
    {
        // The loader adds the plugin to a game object, which runs its Awake.
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();

        // Host starts first below, so it gets client id 0 and Client gets 1, the ids given to
        // HostPlayer and ClientPlayer; GameNetworkManager's local player is the one whose id
        // matches the running peer.
        Host = new GameObject("NetworkManager").AddComponent<NetworkManager>();
        Client = new GameObject("NetworkManager (second player)").AddComponent<NetworkManager>();
        new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>();
        HostPlayer = Player(0);
        ClientPlayer = Player(1);

        Ship = new GameObject("StartOfRound").AddComponent<StartOfRound>();
        Round = new GameObject("RoundManager").AddComponent<RoundManager>();
        // Four outside nodes sit at x 0, 20, 40 and 60. Outside and daytime enemies, the weed
        // enemy and each scrap item appear on one of them, picked at random.
        Round.outsideAINodes = Enumerable.Range(0, 4).Select(i => Node("OutsideAINode", i * 20f)).ToArray();

        // Three vents sit at x 0, 10 and 20, each over its own floor node. Once a level is
        // generated, the game's Update finds them and draws one indoor enemy per vent at its floor
        // node.
        for (int i = 0; i < 3; i++)
            Node("EnemyVent", i * 10f).AddComponent<EnemyVent>().floorNode = Node("VentFloor", i * 10f).transform;

        Canvas canvas = new GameObject("Systems/UI/Canvas").AddComponent<Canvas>();
        Hud = new GameObject("HUDManager").AddComponent<HUDManager>();
        Hud.PTTIcon = Child(canvas.transform, "PTTIcon").AddComponent<Image>();
        Hud.controlTipLines = new[] { Child(canvas.transform, "ControlTip1").AddComponent<TextMeshProUGUI>() };
        Hud.controlTipLines[0].font = ScriptableObject.CreateInstance<TMP_FontAsset>();

        Terminal = new GameObject("Terminal").AddComponent<Terminal>();
        Terminal.screenText = Terminal.gameObject.AddComponent<TMP_InputField>();

        EnemyType flea = Enemy("Centipede", 1f, 3);
        EnemyType bug = Enemy("Hoarding bug", 1f, 3);
        EnemyType blob = Enemy("Blob", 1f, 2);
        EnemyType coil = Enemy("Spring", 1f, 2, canDie: false);
        EnemyType bracken = Enemy("Flowerman", 3f, 1);
        EnemyType dog = Enemy("MouthDog", 2f, 2);
        EnemyType giant = Enemy("ForestGiant", 3f, 1);
        EnemyType hawk = Enemy("Baboon hawk", 1f, 4);
        EnemyType manticoil = Enemy("Manticoil", 1f, 4, daytime: true);
        EnemyType locusts = Enemy("Docile Locust Bees", 1f, 3, daytime: true);
        // The fox sits in no moon's pools; SpawnWeedEnemies draws from this list on every landing,
        // whatever the moon.
        Round.WeedEnemies.Add(new SpawnableEnemyWithRarity { enemyType = Enemy("Kidnapper Fox", 2f, 2), rarity = 1 });

        // Weight 1 is weightless and each hundredth above it is a pound: the axle weighs 16
        // pounds, the register 80 and the key nothing.
        Item axle = Scrap("Large axle", 1.16f);
        Item register = Scrap("Cash register", 1.8f);
        Item key = Scrap("Key", 1f);

        // The four numbers are indoor, outside and daytime power, then mold spread; Titan has no
        // daytime pool and 0 daytime power.
        Moon("41 Experimentation", 4, 4, 3, 0, new[] { flea, bug, blob }, new[] { dog }, new[] { manticoil, locusts }, axle, key);
        Moon("220 Assurance", 10, 4, 2, 20, new[] { bracken, bug, coil }, new[] { hawk, dog }, new[] { manticoil }, axle, register);
        Moon("8 Titan", 12, 6, 0, 60, new[] { bracken, flea, coil }, new[] { giant, dog }, new EnemyType[0], register, key);

        // The network comes up, then the game starts its round and its HUD.
        Host.StartHost();
        // StartClient leaves Singleton on the host, so the calls below and every later command run
        // as the host unless wrapped in RunAs.
        Client.StartClient();
        Ship.Start();
        Hud.Start();
    }

    public static EnemyType Enemy(string name, float power, int maxCount, bool canDie = true, bool daytime = false)
    {
        EnemyType type = ScriptableObject.CreateInstance<EnemyType>();
        type.name = type.enemyName = name;
        type.PowerLevel = power;
        type.MaxCount = maxCount;
        type.canDie = canDie;
        type.isDaytimeEnemy = daytime;
        type.enemyPrefab = Prefab(name);
        type.enemyPrefab.AddComponent<EnemyAI>();
        return type;
    }

    public static Item Scrap(string name, float weight)
    {
        Item item = ScriptableObject.CreateInstance<Item>();
        item.name = item.itemName = name;
        item.weight = weight;
        item.spawnPrefab = Prefab(name);
        // The item is set on the prefab, so every spawned copy carries it; the scrap value is set
        // only when the round spawns a copy.
        item.spawnPrefab.AddComponent<GrabbableObject>().itemProperties = item;
        return item;
    }

    // A moon's enemy pools, one rarity each, with its power counts, mold and scrap.
    public SelectableLevel Moon(string name, int indoorPower, int outsidePower, int daytimePower, int mold,
        EnemyType[] indoor, EnemyType[] outside, EnemyType[] daytime, params Item[] scrap)
    {
        SelectableLevel level = ScriptableObject.CreateInstance<SelectableLevel>();
        level.name = level.PlanetName = name;
        level.maxEnemyPowerCount = indoorPower;
        level.maxOutsideEnemyPowerCount = outsidePower;
        level.maxDaytimeEnemyPowerCount = daytimePower;
        level.moldSpreadIterations = mold;
        level.Enemies = Pool(indoor);
        level.OutsideEnemies = Pool(outside);
        level.DaytimeEnemies = Pool(daytime);
        level.spawnableScrap = scrap.Select(x => new SpawnableItemWithRarity { spawnableItem = x, rarity = 1 }).ToList();
        Moons.Add(level);
        return level;
    }

    // Every machine loads the moon; the level generates and the ship lands.
    public void Land(SelectableLevel moon)
    {
        // Each peer loads the moon running as itself, with the moon's place in Moons as the seed:
        // 0 for Experimentation, 1 for Assurance, 2 for Titan.
        foreach (NetworkManager peer in NetworkManager.Peers)
            NetworkManager.RunAs(peer, () => Round.LoadNewLevel(Moons.IndexOf(moon), moon));

        // One Update finishes generation for the shared RoundManager. It runs as the host, so the
        // server branch spawns scrap and enemies once; a second call would do nothing until the
        // next load.
        Round.Update();
        Ship.inShipPhase = false;
    }

    /// <summary>
    /// Each read builds a fresh list. Killed enemies stay in SpawnedEnemies marked dead and are
    /// filtered out here, while the previous moon's enemies were already removed by LoadNewLevel.
    /// </summary>
    public List<EnemyAI> LiveEnemies => Round.SpawnedEnemies.Where(x => !x.isEnemyDead).ToList();

    public void Hurt(int damage, bool secondPlayer)
    {
        PlayerControllerB player = secondPlayer ? ClientPlayer : HostPlayer;

        // The damage is taken on the hurt player's own machine.
        NetworkManager.RunAs(secondPlayer ? Client : Host, () => player.DamagePlayer(damage));
    }

    public void Leave() => Ship.ShipHasLeft();

    public string Type(string words)
    {
        // The typed words are appended to the screen, then the parsed node's text replaces or
        // extends it, so the whole screen comes back, prompt included.
        Terminal.TypeAndSubmit(words);
        return Terminal.screenText.text;
    }

    // The panel's text after the engine's next HUD update, or null while it is hidden.
    public string HudText()
    {
        Hud.Update();
        // The panel is found by its object name; if none exists or it is disabled, the HUD counts
        // as hidden.
        TextMeshProUGUI panel = Object.FindObjectsOfType<TextMeshProUGUI>().FirstOrDefault(x => x.name == "LethalBounties_BountyHUD");
        return panel != null && panel.enabled ? panel.text : null;
    }

    /// <summary>
    /// Every spawned item counts, the moon's own scrap as well as any reward. Program keeps a set
    /// so each prints only once, and prefabs, never spawned, are left out by IsSpawned.
    /// </summary>
    public static List<GrabbableObject> Rewards() =>
        Object.FindObjectsOfType<GrabbableObject>().Where(x => x.GetComponent<NetworkObject>().IsSpawned).ToList();

    static List<SpawnableEnemyWithRarity> Pool(EnemyType[] types) =>
        types.Select(x => new SpawnableEnemyWithRarity { enemyType = x, rarity = 1 }).ToList();

    // Prefabs are assets: inactive, so that only their spawned copies are found in the scene.
    static GameObject Prefab(string name)
    {
        GameObject prefab = new(name);
        prefab.AddComponent<NetworkObject>();
        prefab.SetActive(false);
        return prefab;
    }

    PlayerControllerB Player(ulong clientId)
    {
        PlayerControllerB player = new GameObject("Player" + clientId).AddComponent<PlayerControllerB>();
        player.actualClientId = clientId;
        return player;
    }

    static GameObject Node(string name, float x)
    {
        GameObject node = new(name);
        node.transform.position = new Vector3(x, 0f, 0f);
        return node;
    }

    static GameObject Child(Transform parent, string name)
    {
        GameObject child = new(name);
        child.transform.SetParent(parent, false);
        return child;
    }
}
