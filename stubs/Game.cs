// Stand-in for the game itself: its round, ship, HUD, terminal, players, enemies, items and levels.
// The methods that the plugin patches carry the game's names and the parameter names that the
// patches bind, and each does the plain thing the game does; they are kept from inlining so that
// Harmony's patches reach every caller. The host program calls Start and Update as the engine would.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

public class SpawnableEnemyWithRarity
{
    public EnemyType enemyType;
    public int rarity;
}

public class SpawnableItemWithRarity
{
    public Item spawnableItem;
    public int rarity;
}

public class EnemyType : ScriptableObject
{
    public string enemyName;
    public float PowerLevel = 1f;
    public int MaxCount = 1;
    public bool canDie = true;
    public bool isDaytimeEnemy;
    public bool spawningDisabled;
    public GameObject enemyPrefab;
}

public class Item : ScriptableObject
{
    public string itemName;
    // 1 is weightless; each hundredth above it is a pound.
    public float weight = 1f;
    public GameObject spawnPrefab;
}

public class SelectableLevel : ScriptableObject
{
    public string PlanetName;
    public List<SpawnableEnemyWithRarity> Enemies = new();
    public List<SpawnableEnemyWithRarity> OutsideEnemies = new();
    public List<SpawnableEnemyWithRarity> DaytimeEnemies = new();
    public int maxEnemyPowerCount;
    public int maxOutsideEnemyPowerCount;
    public int maxDaytimeEnemyPowerCount;
    public int moldSpreadIterations;
    public List<SpawnableItemWithRarity> spawnableScrap = new();
}

public class EnemyAI : NetworkBehaviour
{
    public EnemyType enemyType;
    public bool isEnemyDead;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void KillEnemy(bool destroy = false)
    {
        isEnemyDead = true;

        if (destroy)
            Destroy(gameObject);
    }
}

public class GrabbableObject : NetworkBehaviour
{
    public Item itemProperties;
    public int scrapValue;
    public bool isInShipRoom;

    public void SetScrapValue(int setValueTo) => scrapValue = setValueTo;
}

public class EnemyVent : NetworkBehaviour
{
    public Transform floorNode;
    public int enemyTypeIndex;
    public bool ventIsOpen;

    public void OpenVentClientRpc() => ventIsOpen = true;
}

public class RoundManager : NetworkBehaviour
{
    public static RoundManager Instance { get; private set; }

    public SelectableLevel currentLevel;
    public List<SpawnableEnemyWithRarity> WeedEnemies = new();
    public EnemyVent[] allEnemyVents = new EnemyVent[0];
    public GameObject[] outsideAINodes = new GameObject[0];
    public List<EnemyAI> SpawnedEnemies = new();
    bool generatingLevel;

    void Awake() => Instance = this;

    // Every machine loads the level; the previous moon's enemies go with it. The level finishes
    // generating a frame later, in Update.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadNewLevel(int randomSeed, SelectableLevel newLevel)
    {
        foreach (EnemyAI enemy in SpawnedEnemies)
            Destroy(enemy.gameObject);

        SpawnedEnemies.Clear();
        currentLevel = newLevel;
        generatingLevel = true;
    }

    // Once the level is generated the vents are found, and the server spawns the level's scrap and
    // enemies.
    public void Update()
    {
        if (!generatingLevel)
            return;

        generatingLevel = false;
        RefreshEnemyVents();

        if (!IsServer)
            return;

        SpawnScrapInLevel();

        foreach (EnemyVent vent in allEnemyVents)
            AssignRandomEnemyToVent(vent);

        SpawnEnemiesOutside();
        SpawnDaytimeEnemiesOutside();
        SpawnWeedEnemies();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RefreshEnemyVents() => allEnemyVents = FindObjectsOfType<EnemyVent>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AssignRandomEnemyToVent(EnemyVent vent) => SpawnFrom(currentLevel.Enemies, vent.floorNode.position);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpawnEnemiesOutside() => SpawnFrom(currentLevel.OutsideEnemies, RandomOutsidePosition());

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpawnDaytimeEnemiesOutside() => SpawnFrom(currentLevel.DaytimeEnemies, RandomOutsidePosition());

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpawnWeedEnemies() => SpawnFrom(WeedEnemies, RandomOutsidePosition());

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpawnScrapInLevel()
    {
        foreach (SpawnableItemWithRarity scrap in currentLevel.spawnableScrap)
        {
            GameObject item = Instantiate(scrap.spawnableItem.spawnPrefab, RandomOutsidePosition(), Quaternion.identity);

            item.GetComponent<GrabbableObject>().SetScrapValue(Random.Range(10, 100));
            item.GetComponent<NetworkObject>().Spawn();
        }
    }

    void SpawnFrom(List<SpawnableEnemyWithRarity> pool, Vector3 position)
    {
        if (pool.Count > 0)
            SpawnEnemyGameObject(position, 0f, -1, pool[Random.Range(0, pool.Count)].enemyType);
    }

    Vector3 RandomOutsidePosition() =>
        outsideAINodes.Length == 0 ? new Vector3() : outsideAINodes[Random.Range(0, outsideAINodes.Length)].transform.position;

    public NetworkObjectReference SpawnEnemyGameObject(Vector3 spawnPosition, float yRot, int enemyNumber, EnemyType enemyType = null)
    {
        enemyType ??= currentLevel.Enemies[enemyNumber].enemyType;

        GameObject enemy = Instantiate(enemyType.enemyPrefab, spawnPosition, Quaternion.identity);
        enemy.transform.eulerAngles = new Vector3(0f, yRot, 0f);

        EnemyAI ai = enemy.GetComponent<EnemyAI>();
        ai.enemyType = enemyType;
        ai.NetworkObject.Spawn(true);
        SpawnedEnemies.Add(ai);

        return new NetworkObjectReference(ai.NetworkObject);
    }

    // A point within radius of pos on each flat axis; there is no navigation mesh to snap to.
    public Vector3 GetRandomNavMeshPositionInRadius(Vector3 pos, float radius, NavMeshHit navHit) =>
        pos + new Vector3(Random.Range(-radius, radius), 0f, Random.Range(-radius, radius));
}

public class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance { get; private set; }

    public bool inShipPhase = true;

    void Awake() => Instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() => inShipPhase = true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShipHasLeft() => inShipPhase = true;
}

public class HUDManager : NetworkBehaviour
{
    public static HUDManager Instance { get; private set; }

    public TextMeshProUGUI[] controlTipLines = new TextMeshProUGUI[0];
    public Image PTTIcon;
    public readonly List<string> ChatMessageHistory = new();

    void Awake() => Instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update() { }

    public void AddTextToChatOnServer(string chatMessage, int playerId = -1) => ChatMessageHistory.Add(chatMessage);
}

public class TerminalNode : ScriptableObject
{
    public string displayText = "";
    public bool clearPreviousText;
}

public class Terminal : NetworkBehaviour
{
    public TMP_InputField screenText;
    public int textAdded;

    // What a player types after the prompt, then submits.
    public void TypeAndSubmit(string typed)
    {
        screenText.text += typed;
        textAdded = typed.Length;
        LoadNewNode(ParsePlayerSentence());
    }

    // The game's own parser knows none of the plugin's words; any word gets this plain answer.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public TerminalNode ParsePlayerSentence()
    {
        TerminalNode node = ScriptableObject.CreateInstance<TerminalNode>();
        node.displayText = $"\n\n[There is no action for \"{screenText.text[^textAdded..].Trim()}\".]\n\n";
        node.clearPreviousText = true;
        return node;
    }

    public void LoadNewNode(TerminalNode node)
    {
        screenText.text = (node.clearPreviousText ? "" : screenText.text) + node.displayText + "\n\n>";
        textAdded = 0;
    }
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance { get; private set; }

    void Awake() => Instance = this;

    // The player of the peer whose code is running.
    public PlayerControllerB localPlayerController =>
        FindObjectsOfType<PlayerControllerB>().FirstOrDefault(x => x.actualClientId == NetworkManager.Singleton.LocalClientId);
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : NetworkBehaviour
    {
        public ulong actualClientId;
        public int health = 100;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DamagePlayer(int damageNumber) => health -= damageNumber;
    }
}
