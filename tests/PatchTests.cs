/*
 * One test a feature of the README, through the plugin as the host's part in example/ loads it,
 * then the branches each feature rests on. Harmony's patches and the plugin's clones last the
 * process, so the plugin loads once, and one class keeps the tests that share that state from
 * running in parallel; each test starts from the same match, set in the constructor.
 */
using System;
using System.IO;
using System.Linq;
using FishNet;
using HarmonyLib;
using HeathenEngineering.SteamworksIntegration;
using Main;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Plugin = FixedForVanilla.FixedForVanilla;

namespace Tests;

/// <summary>
/// xUnit builds a new instance for each test, so the instance constructor runs before every test,
/// while the static fields and Host persist between them.
/// </summary>
public class PatchTests
{
    // The settings as Awake bound them, before any test changed one.
    private static readonly (bool, bool, float, float, bool, bool, bool) Loaded;

    static PatchTests()
    {
        // The host reads the config from the folder it runs in, here the tests' output folder.
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        Directory.CreateDirectory("BepInEx/config");
        // Delay 9 and Volume -1 fall outside their ranges. Clamp returns max when max.CompareTo(9)
        // < 0 and min when min.CompareTo(-1) > 0, which gives the expected 3 and 0. Blank lines
        // have no "=" and are skipped.
        File.WriteAllText("BepInEx/config/evtatro.fixedforvanilla.cfg",
            "[Debug]\nLogging = true\n\n[Proximity Mine]\nProximity Mine Delay = 9\nProximity Mine Volume = -1\n");
        // The file is written first because the plugin's constructor reads it when Host.Start adds
        // the plugin.
        Host.Start();
        // This captures the settings before the instance constructor overwrites any of them.
        Loaded = (Plugin.Logging.Value, Plugin.BodyGrabbing.Value, Plugin.ProximityMineDelay.Value,
            Plugin.ProximityMineVolume.Value, Plugin.FriendsListHideSelf.Value, Plugin.DisplayHostSettings.Value,
            Plugin.DisplayPlayersRemaining.Value);
    }

    // Logging off, every option on (grabbing left off), a client owning its player on an ordinary map.
    public PatchTests()
    {
        // These settings go through the Value setter, which clamps as well, and they are reset
        // here because tests change them.
        Plugin.Logging.Value = false;
        Plugin.BodyGrabbing.Value = false;
        Plugin.FriendsListHideSelf.Value = true;
        Plugin.DisplayHostSettings.Value = true;
        Plugin.DisplayPlayersRemaining.Value = true;
        // Several tests switch to VictoryScene or MainMenu, so each test starts back on Map.
        SceneManager.LoadScene("Map");
        Host.MenuText.onEndRoundScreen = false;
        Host.Motor.testMap = false;
        Host.Player.IsOwner = true;
        Settings.Instance.minimalistUi = false;
    }

    [Fact]
    public void Awake_BindsSettingsFromConfigFileThenAppliesEveryPatch()
    {
        // Logging comes from the file, Delay and Volume are kept within range, the rest are defaults.
        Assert.Equal((true, false, 3f, 0f, true, true, true), Loaded);
        // Six is the number of methods the tests below drive: PlayerGrab, OnTriggerStay,
        // HandleStateChange, and the Update of FirstToWinsText, PlayerHealth and SceneMotor.
        Assert.Equal(6, new Harmony(Plugin.Identifier).GetPatchedMethods().Count());
    }

    [Fact]
    public void PlayerGrab_ClearsRagdollLayer()
    {
        // The mask starts at a nonzero value so that a cleared mask is told apart from an
        // untouched one.
        Host.Pickup.ragdollInteractionLayer = 8;
        Host.Pickup.PlayerGrab();
        Assert.Equal(0, (int)Host.Pickup.ragdollInteractionLayer);
    }

    [Fact]
    public void PlayerGrab_LeavesLayerWithGrabbingOnOrInVictoryScene()
    {
        Host.Pickup.ragdollInteractionLayer = 8;
        Plugin.BodyGrabbing.Value = true;
        Host.Pickup.PlayerGrab();
        // Grabbing is switched off again so that only the scene keeps the second call from
        // clearing the mask.
        Plugin.BodyGrabbing.Value = false;
        SceneManager.LoadScene("VictoryScene");
        Host.Pickup.PlayerGrab();
        Assert.Equal(8, (int)Host.Pickup.ragdollInteractionLayer);
    }

    [Fact]
    public void OnTriggerStay_BeepsOnceAndDelaysByTheSettings()
    {
        Plugin.ProximityMineDelay.Value = 1f;
        Plugin.ProximityMineVolume.Value = 0.7f;
        // A timer of 0.05 is below 0.1, so this one step is expected to beep at the set volume.
        Host.Mine.bipTimer = 0.05f;
        Assert.Equal(new[] { "Effects plays bip at volume 0.7" }, Output(() => Host.Mine.OnTriggerStay(null)));
        Assert.Equal(1.1f, Host.Mine.bipTimer, 0.001f);
    }

    [Fact]
    public void OnTriggerStay_StaysQuietWhileTimerIsAtLeastPointOne()
    {
        Host.Mine.bipTimer = 0.5f;
        Assert.Empty(Output(() => Host.Mine.OnTriggerStay(null)));
        // 0.48 is just the stub's own 0.5 - 0.02, so the expected timer is only the original
        // count-down.
        Assert.Equal(0.48f, Host.Mine.bipTimer, 0.001f);
    }

    [Fact]
    public void HandleStateChange_SkipsYourOwnChangeButNotAFriends()
    {
        // The list persists across tests and the example, so it is emptied first.
        Host.Friends.users.Clear();
        Host.Friends.HandleStateChange(new PersonaStateChange(UserData.Me));
        Host.Friends.HandleStateChange(new PersonaStateChange(new UserData(2)));
        Assert.Equal(new[] { new UserData(2) }, Host.Friends.users);
    }

    [Fact]
    public void HandleStateChange_ShowsYouWithHideSelfOff()
    {
        Plugin.FriendsListHideSelf.Value = false;
        Host.Friends.users.Clear();
        Host.Friends.HandleStateChange(new PersonaStateChange(UserData.Me));
        Assert.Equal(new[] { UserData.Me }, Host.Friends.users);
    }

    [Fact]
    public void FirstToWinsTextUpdate_ShowsHostSettingsAboveOriginal()
    {
        SetHostSettings(true, false, true, "True");
        // Going back to the main menu destroys the clones of the last visit; the next frame makes new ones.
        foreach (var old in MenuFrame()) UnityEngine.Object.Destroy(old);
        var clones = MenuFrame();
        Assert.Equal(new[] { "Team Damage On", "Outlines Off", "Random Weapons On" }, clones.Select(Label));
        Assert.Equal(new[]
        {
            "Killing your own team is possible but not reccomended", "Only teammates will have an outline",
            "Each map will have randomized spawners based on the host's preferences"
        }, clones.Select(clone => clone.GetComponent<ButtonSizeTween>().customText));
        // The slots sit 70 apart above the original's -300: -300 + 70 = -230, + 140 = -160, + 210
        // = -90.
        Assert.Equal(new[] { -230f, -160f, -90f }, clones.Select(clone => clone.transform.localPosition.y));
        Assert.All(clones, clone => Assert.True(clone.activeSelf));
    }

    [Fact]
    public void FirstToWinsTextUpdate_FollowsTheHostAndHidesRandomWeaponsOnlyForDlcFalse()
    {
        SetHostSettings(true, false, true, "True");
        // A frame with the first settings comes before the second one, so the expected labels show
        // that the existing clones follow the host's change.
        MenuFrame();
        SetHostSettings(false, true, false, "False");
        var clones = MenuFrame();
        Assert.Equal(new[] { "Team Damage Off", "Outlines On", "Random Weapons Off" }, clones.Select(Label));
        Assert.Equal("Most types of damage or interaction with your team are disabled",
            clones[0].GetComponent<ButtonSizeTween>().customText);
        Assert.Equal(new[] { true, true, false }, clones.Select(clone => clone.activeSelf));
        // An unset key reads "", and unlike "False" it leaves the random-weapons clone (index 2)
        // shown.
        SetHostSettings(false, true, false, "");
        Assert.True(MenuFrame()[2].activeSelf);
    }

    [Fact]
    public void FirstToWinsTextUpdate_HidesOnServerAndDoesNothingOnEndRoundScreenOrWithOptionOff()
    {
        SetHostSettings(true, true, true, "True");
        MenuFrame();
        SetHostSettings(false, true, true, "True");
        Host.MenuText.onEndRoundScreen = true;
        // Neither this frame nor the option-off frame below may change the label, so it still
        // reads "Team Damage On" from the first frame.
        MenuFrame();
        Host.MenuText.onEndRoundScreen = false;
        Plugin.DisplayHostSettings.Value = false;
        Assert.Equal("Team Damage On", Label(MenuFrame()[0]));
        Plugin.DisplayHostSettings.Value = true;
        Assert.All(MenuFrame(server: true), clone => Assert.False(clone.activeSelf));
    }

    [Fact]
    public void PlayerHealthUpdate_ShowsPlayersAliveInMinimalistHud()
    {
        // Before the FPS text is cloned, an owner without a pause manager is skipped.
        Host.Player.Update();
        // The clone is destroyed and the static field is nulled through Harmony's Traverse, so the
        // next Update has to build a new clone.
        UnityEngine.Object.Destroy(MinimalText().gameObject);
        Traverse.Create(typeof(InGameUIPatch)).Field("minimalPlayersText").SetValue(null);
        // This player has no controller, and it is expected to be passed over without error.
        var bare = new GameObject().AddComponent<PlayerHealth>();
        bare.IsOwner = true;
        bare.Update();
        Host.Player.Update();
        var text = MinimalText();
        Assert.Equal("FFV_MinimalPlayersText", text.gameObject.name);
        // -800 mirrors the FPS text's x of 800.
        Assert.Equal(-800f, text.transform.localPosition.x);
        Assert.Equal(HorizontalAlignmentOptions.Right, text.horizontalAlignment);
        // The expected text is built from Count because another test adds to alivePlayers, which
        // persists.
        Assert.Equal($"{GameManager.Instance.alivePlayers.Count} alive", text.text);
    }

    [Fact]
    public void SceneMotorUpdate_ShowsPlayersAliveInStandardHud()
    {
        // Before the exploration text is cloned, a scene without one is skipped.
        Host.Motor.Update();
        UnityEngine.Object.Destroy(StandardText().gameObject);
        Traverse.Create(typeof(InGameUIPatch)).Field("playersText").SetValue(null);
        var explorationText = Host.Motor.explorationText;
        // With explorationText null there is nothing to clone from; it is put back before the
        // Update that must rebuild.
        Host.Motor.explorationText = null;
        Host.Motor.Update();
        Host.Motor.explorationText = explorationText;
        Host.Motor.Update();
        Assert.Equal("FFV_PlayersText", StandardText().gameObject.name);
        Assert.True(StandardText().gameObject.activeSelf);
        Assert.Equal($"{GameManager.Instance.alivePlayers.Count} Players Alive", StandardText().text);
    }

    [Fact]
    public void SceneMotorUpdate_HidesWithMinimalistUiAndInMainMenu()
    {
        Settings.Instance.minimalistUi = true;
        Host.Motor.Update();
        Assert.False(StandardText().gameObject.activeSelf);
        Settings.Instance.minimalistUi = false;
        SceneManager.LoadScene("MainMenu");
        Host.Motor.Update();
        Assert.False(StandardText().gameObject.activeSelf);
    }

    [Fact]
    public void PlayersRemaining_SkipsNonOwnersTestMapsAndOptionOff()
    {
        Host.Player.Update();
        Host.Motor.Update();
        var before = (MinimalText().text, StandardText().text);
        // A larger count means any update that ran would change the text, so an unchanged text
        // proves each case was skipped.
        GameManager.Instance.alivePlayers.Add(9);
        Host.Player.IsOwner = false;
        Host.Player.Update();
        Host.Player.IsOwner = true;
        Host.Motor.testMap = true;
        Host.Player.Update();
        Host.Motor.Update();
        Host.Motor.testMap = false;
        Plugin.DisplayPlayersRemaining.Value = false;
        Host.Player.Update();
        Host.Motor.Update();
        Assert.Equal(before, (MinimalText().text, StandardText().text));
    }

    [Fact]
    public void Logging_WritesFfvLinesOnlyWhileOn()
    {
        Plugin.Logging.Value = true;
        Assert.Equal(new[] { "[FFV] BodyGrabbing: Value set" }, Output(Host.Pickup.PlayerGrab));
        Plugin.Logging.Value = false;
        Assert.Empty(Output(Host.Pickup.PlayerGrab));
    }

    private static void SetHostSettings(bool friendlyFire, bool outlines, bool randomWeapons, string ownDlc0)
    {
        GameManager.Instance.FriendlyFireEnabled = friendlyFire;
        GameManager.Instance.EnemyOutlinesEnabled = outlines;
        SpawnerManager.Instance.randomiseWeapons = randomWeapons;
        // The key is set on the current lobby, where the menu patch reads it.
        SteamMatchmaking.SetLobbyData(new CSteamID(SteamLobby.Instance.CurrentLobbyID), "ownDlc0", ownDlc0);
    }

    // Runs one main-menu frame and returns the clones in slot order.
    private static GameObject[] MenuFrame(bool server = false)
    {
        // IsServer is set on every call, so a call without server: true runs as a client again.
        InstanceFinder.NetworkManager.IsServer = server;
        Host.MenuText.Update();
        return Host.ClonesOf(Host.MenuText.transform);
    }

    private static string Label(GameObject clone) => clone.GetComponentInChildren<TextMeshProUGUI>(true).text;

    /// <summary>
    /// Index 0 is the first clone, built from the FPS text.
    /// </summary>
    private static TextMeshProUGUI MinimalText() =>
        Host.ClonesOf(Host.Player.controller.pauseManager.minimalFpsText.transform)[0].GetComponent<TextMeshProUGUI>();

    private static TMP_Text StandardText() => Host.ClonesOf(Host.Motor.explorationText.transform)[0].GetComponent<TMP_Text>();

    // What the step wrote to the console: the plugin's log lines and the sounds played.
    private static string[] Output(Action step)
    {
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        step();
        Console.SetOut(console);
        // Empty entries are removed, so the trailing newline adds no "" and a silent step returns
        // an empty array.
        return output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
    }
}
