/*
 * Declares the plugin's user settings through BepInEx's config system and loads their saved
 * values. The constructor only stores the ConfigFile. RegisterOptions then binds every entry to a
 * section and key, with a default and an accepted range. Each enemy gets a Min and a Max integer
 * entry, each limited to 0–900, marking the bounds of its bounty scrap value. General switches
 * follow for scrap weight, kill rewards and streaks, UI size and which bounty kinds may be
 * assigned. The public ConfigEntry fields stay null until RegisterOptions runs, so it must be
 * called after construction and before any other code reads them.
 */
using BepInEx.Configuration;

/// <summary>
/// Other code reads settings through these ConfigEntry handles, whose Value reflects what was
/// loaded from the file (or the default), not just the default passed to Bind.
/// </summary>
internal class LethalBountiesConfig
{
    #region Fields

    /// <summary>
    /// Kept from the constructor only so RegisterOptions can bind against it; where the settings
    /// are saved is decided by the ConfigFile itself, not by this class.
    /// </summary>
    private readonly ConfigFile _configFile;
    /// <summary>
    /// Min/Max pairs, one pair per enemy. Each pair is bound under the same section name, so both
    /// keys appear together under one heading in the saved file.
    /// </summary>
    public ConfigEntry<int> SnareFleaMin;
    public ConfigEntry<int> SnareFleaMax;
    public ConfigEntry<int> TulipSnakesMin;
    public ConfigEntry<int> TulipSnakesMax;
    public ConfigEntry<int> ManticoilMin;
    public ConfigEntry<int> ManticoilMax;
    public ConfigEntry<int> ButlerMin;
    public ConfigEntry<int> ButlerMax;
    public ConfigEntry<int> BackwaterGunkfishMin;
    public ConfigEntry<int> BackwaterGunkfishMax;
    public ConfigEntry<int> HoardingBugMin;
    public ConfigEntry<int> HoardingBugMax;
    public ConfigEntry<int> CadaverBloomMin;
    public ConfigEntry<int> CadaverBloomMax;
    public ConfigEntry<int> BaboonHawkMin;
    public ConfigEntry<int> BaboonHawkMax;
    public ConfigEntry<int> ThumperMin;
    public ConfigEntry<int> ThumperMax;
    public ConfigEntry<int> FeioparMin;
    public ConfigEntry<int> FeioparMax;
    public ConfigEntry<int> BunkerSpiderMin;
    public ConfigEntry<int> BunkerSpiderMax;
    public ConfigEntry<int> MaskedMin;
    public ConfigEntry<int> MaskedMax;
    public ConfigEntry<int> EyelessDogMin;
    public ConfigEntry<int> EyelessDogMax;
    public ConfigEntry<int> NutcrackerMin;
    public ConfigEntry<int> NutcrackerMax;
    public ConfigEntry<int> KidnapperFoxMin;
    public ConfigEntry<int> KidnapperFoxMax;
    public ConfigEntry<int> GiantSapsuckerMin;
    public ConfigEntry<int> GiantSapsuckerMax;
    public ConfigEntry<int> BrackenMin;
    public ConfigEntry<int> BrackenMax;
    public ConfigEntry<int> ManeaterMin;
    public ConfigEntry<int> ManeaterMax;
    public ConfigEntry<int> ForestKeeperMin;
    public ConfigEntry<int> ForestKeeperMax;

    /// <summary>
    /// General options, all bool except the single float for UI size; they are bound after the
    /// enemy pairs and grouped in the file by their own section names ("Scrap", "Kill", "Bounty").
    /// </summary>
    public ConfigEntry<bool> OverrideScrapWeight;
    public ConfigEntry<float> BountyUISize;
    public ConfigEntry<bool> ResetKillStreakOnOrbit;
    public ConfigEntry<bool> FullClearReward;
    public ConfigEntry<bool> DisableIndoorBounties;
    public ConfigEntry<bool> DisableOutdoorBounties;
    public ConfigEntry<bool> DisableDaytimeBounties;
    public ConfigEntry<bool> DisableAssassinationBounties;

    #endregion


    #region Constructor

    /// <summary>
    /// Binds nothing, so every ConfigEntry field is still null after construction until
    /// RegisterOptions is called.
    /// </summary>
    public LethalBountiesConfig(ConfigFile configFile)
    {
        // No null check happens here; a null file would only surface as a NullReferenceException
        // at the first Bind call in RegisterOptions.
        _configFile = configFile;
    }

    #endregion


    #region Methods

    /// <summary>
    /// Binds every setting in turn. For each section and key, Bind returns the entry already
    /// registered under that pair if there is one. Otherwise it uses the value saved in the file
    /// when present, or the default given here when not. Renaming a section or key string therefore
    /// creates a new setting, and a user's earlier value under the old name is no longer read.
    /// </summary>
    public void RegisterOptions()
    {
        #region Enemy Bounties > Scrap Values

        // AcceptableValueRange(0, 900) clamps out-of-range values to its nearest bound: a saved
        // 1200 is read as 900 and a saved -5 as 0. The 20 here only applies when the key is absent
        // from the file.
        SnareFleaMin = _configFile.Bind(
            "Snare Flea",
            "Snare Flea Min Value",
            20,
            new ConfigDescription(
                "The minimum scrap value of the Snare Flea scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        // Each bound is clamped on its own, and nothing in this method ties Min to Max, so a file
        // holding Min 60 and Max 40 for this enemy is loaded exactly as written.
        SnareFleaMax = _configFile.Bind(
            "Snare Flea",
            "Snare Flea Max Value",
            40,
            new ConfigDescription(
                "The maximum scrap value of the Snare Flea scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        // Default spread here is 20 points (10 to 30). Checked across all pairs in this method,
        // every default Max sits between 20 and 30 above its Min.
        TulipSnakesMin = _configFile.Bind(
            "Tulip Snakes",
            "Tulip Snakes Min Value",
            10,
            new ConfigDescription(
                "The minimum scrap value of the Tulip Snakes scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        TulipSnakesMax = _configFile.Bind(
            "Tulip Snakes",
            "Tulip Snakes Max Value",
            30,
            new ConfigDescription(
                "The maximum scrap value of the Tulip Snakes scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        // Manticoil defaults 15 to 35 keep the same 20-point spread as the two entries above, with
        // values kept well below the 900 ceiling.
        ManticoilMin = _configFile.Bind(
            "Manticoil",
            "Manticoil Min Value",
            15,
            new ConfigDescription(
                "The minimum scrap value of the Manticoil scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        ManticoilMax = _configFile.Bind(
            "Manticoil",
            "Manticoil Max Value",
            35,
            new ConfigDescription(
                "The maximum scrap value of the Manticoil scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        // Section and key strings are the identity of each setting in the saved file; the section
        // name "Butler" also groups Min and Max together there.
        ButlerMin = _configFile.Bind(
            "Butler",
            "Butler Min Value",
            25,
            new ConfigDescription(
                "The minimum scrap value of the Butler scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        ButlerMax = _configFile.Bind(
            "Butler",
            "Butler Max Value",
            45,
            new ConfigDescription(
                "The maximum scrap value of the Butler scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        // Gunkfish and Hoarding Bug share identical defaults (30 to 50) but live in separate
        // sections, so each can be changed without affecting the other.
        BackwaterGunkfishMin = _configFile.Bind(
            "Backwater Gunkfish",
            "Backwater Gunkfish Min Value",
            30,
            new ConfigDescription(
                "The minimum scrap value of the Backwater Gunkfish scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        BackwaterGunkfishMax = _configFile.Bind(
            "Backwater Gunkfish",
            "Backwater Gunkfish Max Value",
            50,
            new ConfigDescription(
                "The maximum scrap value of the Backwater Gunkfish scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        HoardingBugMin = _configFile.Bind(
            "Hoarding Bug",
            "Hoarding Bug Min Value",
            30,
            new ConfigDescription(
                "The minimum scrap value of the Hoarding Bug scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        HoardingBugMax = _configFile.Bind(
            "Hoarding Bug",
            "Hoarding Bug Max Value",
            50,
            new ConfigDescription(
                "The maximum scrap value of the Hoarding Bug scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        // Defaults step up here to 70 to 100, a 30-point spread, the widest gap used by any
        // default pair.
        CadaverBloomMin = _configFile.Bind(
            "Cadaver Bloom",
            "Cadaver Bloom Min Value",
            70,
            new ConfigDescription(
                "The minimum scrap value of the Cadaver Bloom scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        CadaverBloomMax = _configFile.Bind(
            "Cadaver Bloom",
            "Cadaver Bloom Max Value",
            100,
            new ConfigDescription(
                "The maximum scrap value of the Cadaver Bloom scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        // Baboon Hawk and Thumper both default to 45 to 70, a 25-point spread, yet remain
        // independent entries under their own section names.
        BaboonHawkMin = _configFile.Bind(
            "Baboon Hawk",
            "Baboon Hawk Min Value",
            45,
            new ConfigDescription(
                "The minimum scrap value of the Baboon Hawk scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        BaboonHawkMax = _configFile.Bind(
            "Baboon Hawk",
            "Baboon Hawk Max Value",
            70,
            new ConfigDescription(
                "The maximum scrap value of the Baboon Hawk scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        ThumperMin = _configFile.Bind(
            "Thumper",
            "Thumper Min Value",
            45,
            new ConfigDescription(
                "The minimum scrap value of the Thumper scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        ThumperMax = _configFile.Bind(
            "Thumper",
            "Thumper Max Value",
            70,
            new ConfigDescription(
                "The maximum scrap value of the Thumper scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        // Feiopar defaults run from 80 to 110 (30 points); like every enemy entry, both values
        // share the same 0–900 range object settings.
        FeioparMin = _configFile.Bind(
            "Feiopar",
            "Feiopar Min Value",
            80,
            new ConfigDescription(
                "The minimum scrap value of the Feiopar scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        FeioparMax = _configFile.Bind(
            "Feiopar",
            "Feiopar Max Value",
            110,
            new ConfigDescription(
                "The maximum scrap value of the Feiopar scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        // Bunker Spider defaults 50 to 75; any user value between 0 and 900 is kept as written,
        // only values outside that band are clamped.
        BunkerSpiderMin = _configFile.Bind(
            "Bunker Spider",
            "Bunker Spider Min Value",
            50,
            new ConfigDescription(
                "The minimum scrap value of the Bunker Spider scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        BunkerSpiderMax = _configFile.Bind(
            "Bunker Spider",
            "Bunker Spider Max Value",
            75,
            new ConfigDescription(
                "The maximum scrap value of the Bunker Spider scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        MaskedMin = _configFile.Bind(
            "Masked",
            "Masked Min Value",
            50,
            new ConfigDescription(
                "The minimum scrap value of the Masked scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        MaskedMax = _configFile.Bind(
            "Masked",
            "Masked Max Value",
            80,
            new ConfigDescription(
                "The maximum scrap value of the Masked scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        // Eyeless Dog and Kidnapper Fox both default to 100 to 130, among the highest pairs apart
        // from Bracken and Forest Keeper.
        EyelessDogMin = _configFile.Bind(
            "Eyeless Dog",
            "Eyeless Dog Min Value",
            100,
            new ConfigDescription(
                "The minimum scrap value of the Eyeless Dog scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        EyelessDogMax = _configFile.Bind(
            "Eyeless Dog",
            "Eyeless Dog Max Value",
            130,
            new ConfigDescription(
                "The maximum scrap value of the Eyeless Dog scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        // Nutcracker uses a narrower 20-point default spread (70 to 90) than the enemies around
        // it.
        NutcrackerMin = _configFile.Bind(
            "Nutcracker",
            "Nutcracker Min Value",
            70,
            new ConfigDescription(
                "The minimum scrap value of the Nutcracker scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        NutcrackerMax = _configFile.Bind(
            "Nutcracker",
            "Nutcracker Max Value",
            90,
            new ConfigDescription(
                "The maximum scrap value of the Nutcracker scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        KidnapperFoxMin = _configFile.Bind(
            "Kidnapper Fox",
            "Kidnapper Fox Min Value",
            100,
            new ConfigDescription(
                "The minimum scrap value of the Kidnapper Fox scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        KidnapperFoxMax = _configFile.Bind(
            "Kidnapper Fox",
            "Kidnapper Fox Max Value",
            130,
            new ConfigDescription(
                "The maximum scrap value of the Kidnapper Fox scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        GiantSapsuckerMin = _configFile.Bind(
            "Giant Sapsucker",
            "Giant Sapsucker Min Value",
            60,
            new ConfigDescription(
                "The minimum scrap value of the Giant Sapsucker scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        GiantSapsuckerMax = _configFile.Bind(
            "Giant Sapsucker",
            "Giant Sapsucker Max Value",
            85,
            new ConfigDescription(
                "The maximum scrap value of the Giant Sapsucker scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        // Bracken defaults 110 to 135, a 25-point spread; a maintainer changing only a default
        // here affects new files, since an existing saved value takes precedence.
        BrackenMin = _configFile.Bind(
            "Bracken",
            "Bracken Min Value",
            110,
            new ConfigDescription(
                "The minimum scrap value of the Bracken scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        BrackenMax = _configFile.Bind(
            "Bracken",
            "Bracken Max Value",
            135,
            new ConfigDescription(
                "The maximum scrap value of the Bracken scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        ManeaterMin = _configFile.Bind(
            "Maneater",
            "Maneater Min Value",
            90,
            new ConfigDescription(
                "The minimum scrap value of the Maneater scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        ManeaterMax = _configFile.Bind(
            "Maneater",
            "Maneater Max Value",
            120,
            new ConfigDescription(
                "The maximum scrap value of the Maneater scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        // Forest Keeper has the largest defaults in this method, 150 to 180, still far inside the
        // 0–900 accepted range.
        ForestKeeperMin = _configFile.Bind(
            "Forest Keeper",
            "Forest Keeper Min Value",
            150,
            new ConfigDescription(
                "The minimum scrap value of the Forest Keeper scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        ForestKeeperMax = _configFile.Bind(
            "Forest Keeper",
            "Forest Keeper Max Value",
            180,
            new ConfigDescription(
                "The maximum scrap value of the Forest Keeper scrap.",
                new AcceptableValueRange<int>(0, 900)
            )
        );

        #endregion

        #region General

        // AcceptableValueRange<bool>(false, true) spans both bool values, so it rejects nothing;
        // in practice it only attaches an accepted-range note to the entry's description in the
        // saved file. The same holds for every bool entry below.
        OverrideScrapWeight = _configFile.Bind(
            "Scrap",
            "Override Scrap Weight",
            true,
            new ConfigDescription(
                "If enabled, scrap by bounties will be 0lb. If disabled, scrap will have their default lb values.",
                new AcceptableValueRange<bool>(false, true)
            )
        );

        // Shares the "Kill" section with the kill-streak entry below, so both appear under one
        // heading; defaults to false, leaving the extra reward off until a user enables it.
        FullClearReward = _configFile.Bind(
            "Kill",
            "Enable Bounty Clear Reward",
            false,
            new ConfigDescription(
                "If enabled, the last bounty kill will spawn an additional item. Excludes Assassination Bounties.",
                new AcceptableValueRange<bool>(false, true)
            )
        );

        // Defaults to false, meaning the streak carries over between days unless the user turns
        // this on.
        ResetKillStreakOnOrbit = _configFile.Bind(
            "Kill",
            "Reset Kill Streak On Orbit",
            false,
            new ConfigDescription(
                "If enabled, your Kill Streak is reset every day.",
                new AcceptableValueRange<bool>(false, true)
            )
        );

        // The only float setting. Its range clamps a saved 20 to 16 and a saved -1 to 0; the
        // default is 11.
        BountyUISize = _configFile.Bind(
            "Bounty",
            "Bounty UI Size",
            11f,
            new ConfigDescription(
                "The size of the Bounty UI. 0 size would just disable it.",
                new AcceptableValueRange<float>(0f, 16f)
            )
        );

        // The four Disable flags below share the "Bounty" section with the UI size and all default
        // to false, so with an untouched file none of these bounty kinds is excluded.
        DisableIndoorBounties = _configFile.Bind(
            "Bounty",
            "Disable Indoor Bounties",
            false,
            new ConfigDescription(
                "If enabled, Indoor bounties can not be assigned.",
                new AcceptableValueRange<bool>(false, true)
            )
        );

        // Independent of the indoor flag; nothing here prevents both indoor and outdoor flags from
        // being enabled at once.
        DisableOutdoorBounties = _configFile.Bind(
            "Bounty",
            "Disable Outdoor Bounties",
            false,
            new ConfigDescription(
                "If enabled, Outdoor bounties can not be assigned.",
                new AcceptableValueRange<bool>(false, true)
            )
        );

        // Like the other flags, this is read at runtime through the entry's Value, so it reflects
        // whatever the file held when bound.
        DisableDaytimeBounties = _configFile.Bind(
            "Bounty",
            "Disable Daytime Bounties",
            false,
            new ConfigDescription(
                "If enabled, Daytime bounties can not be assigned.",
                new AcceptableValueRange<bool>(false, true)
            )
        );

        // Last binding in the method; after this returns, every public ConfigEntry field in the
        // class has been assigned.
        DisableAssassinationBounties = _configFile.Bind(
            "Bounty",
            "Disable Assassination Bounties",
            false,
            new ConfigDescription(
                "If enabled, Assassination bounties can not be assigned.",
                new AcceptableValueRange<bool>(false, true)
            )
        );
        #endregion
    }

    #endregion
}
