/*
 * Registers the plugin with BepInEx, binds seven settings to its config file in Awake, and then
 * applies every Harmony patch in the assembly. The patch classes read these static entries each
 * time they run, so Awake must bind them before PatchAll. Log is the shared output path for all
 * patches and writes only when the Logging entry is true.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace FixedForVanilla;

[BepInPlugin(
    Identifier,
    "FixedForVanilla",
    Version)]
public class FixedForVanilla : BaseUnityPlugin
{
    /// <summary>
    /// Also passed as the Harmony instance ID, so all patches are registered under this plugin's
    /// ID.
    /// </summary>
    public const string Identifier = "evtatro.fixedforvanilla";

    public const string Version = "1.0.0";

    public static FixedForVanilla Instance;

    public static ConfigEntry<bool> Logging;

    /// <summary>
    /// Patches read these through Value on every call, so a changed config value applies to later
    /// calls without re-patching.
    /// </summary>
    public static ConfigEntry<bool> BodyGrabbing;
    public static ConfigEntry<bool> FriendsListHideSelf;
    public static ConfigEntry<bool> DisplayHostSettings;
    public static ConfigEntry<bool> DisplayPlayersRemaining;

    public static ConfigEntry<float> ProximityMineDelay;
    public static ConfigEntry<float> ProximityMineVolume;

    private void Awake()
    {
        Instance = this;

        Logging = Config.Bind("Debug", "Logging", false,
            new ConfigDescription("Should logging be enabled?"));

        BodyGrabbing = Config.Bind("In Game", "Body Grabbing", false,
            new ConfigDescription("Should body grabbing be enabled?"));

        DisplayPlayersRemaining = Config.Bind("In Game", "Display Players Remaining", true,
            new ConfigDescription("Should the players remaining be displayed on the HUD?"));

        FriendsListHideSelf = Config.Bind("Main Menu", "Friends List Hide Self", true,
            new ConfigDescription("Should you be hidden on the friends list? (This bug occurs when joining a lobby)"));

        DisplayHostSettings = Config.Bind("Main Menu", "Display Host Settings", true,
            new ConfigDescription("Should the host's settings be displayed while on the main menu?"));

        // AcceptableValueRange keeps the value within 0 to 3 seconds; the mine patch adds 0.1, so
        // the timer it sets lies between 0.1 and 3.1.
        ProximityMineDelay = Config.Bind("Proximity Mine", "Proximity Mine Delay", 0.2f,
            new ConfigDescription(
                "How long until proximity mines can play another audio clip when a player is detected? (Vanilla: '0.006f')",
                new AcceptableValueRange<float>(0f, 3f)));

        // Used as the volume scale passed to PlayOneShot, from 0 (silent) to 2.
        ProximityMineVolume = Config.Bind("Proximity Mine", "Proximity Mine Volume", 0.5f,
            new ConfigDescription("How loud should proximity mines be when a player is detected?",
                new AcceptableValueRange<float>(0f, 2f)));

        Log($"Using configs: (Logging {Logging.Value}) (BodyGrabbing {BodyGrabbing.Value}) " +
            $"(ProximityMineDelay {ProximityMineDelay.Value}) (ProximityMineVolume {ProximityMineVolume.Value}) " +
            $"(FriendsListHideSelf {FriendsListHideSelf.Value}) (DisplayHostSettings {DisplayHostSettings.Value}) " +
            $"(DisplayPlayersRemaining {DisplayPlayersRemaining.Value}");

        // PatchAll scans this assembly for [HarmonyPatch] classes; it runs last because those
        // patches read the entries bound above.
        new Harmony(Identifier).PatchAll();
    }

    public static void Log(string message)
    {
        // Depends on Awake having bound Logging.
        if (Logging.Value) Debug.Log($"[FFV] {message}");
    }
}
