/*
 * The host's part, on the stand-in in stubs/: loads the plugin as BepInEx does, sets up what a match
 * would have, then calls each patched game method as the game loop would and prints what each patch
 * left. Settings come from BepInEx/config/evtatro.fixedforvanilla.cfg under the folder it runs in.
 */
using System;
using System.Linq;
using FishNet;
using FishNet.Managing;
using HeathenEngineering.SteamworksIntegration;
using HeathenEngineering.SteamworksIntegration.UI;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

// Start has to run first, because every call below relies on the plugin, the match state and the
// singleton Instance fields that it sets up.
Host.Start();

Host.Pickup.PlayerGrab();
// The stub starts the mask at ~0, which prints as -1, so any other number here is what the grab
// left.
Console.WriteLine($"Body grabbing: ragdoll layer mask {(int)Host.Pickup.ragdollInteractionLayer}");

Console.WriteLine("Proximity mine: a player in range for 20 physics steps");
// Each stub call takes 0.02 from a timer that starts at 0, and any beep shows up as an "Effects
// plays bip" line.
for (var step = 0; step < 20; step++) Host.Mine.OnTriggerStay(null);

// The first change is the signed-in user and the second is another id, so whether the list shows
// the first depends on the hide-self setting.
Host.Friends.HandleStateChange(new PersonaStateChange(UserData.Me));
Host.Friends.HandleStateChange(new PersonaStateChange(new UserData(76561198000000002)));
Console.WriteLine($"Friends list: {string.Join(", ", Host.Friends.users)}");

Host.MenuText.Update();
// The label is read with includeInactive set to true, so clones that were hidden still print their
// text.
foreach (var clone in Host.ClonesOf(Host.MenuText.transform))
    Console.WriteLine($"Main menu: \"{clone.GetComponentInChildren<TextMeshProUGUI>(true).text}\" " +
        $"at y {clone.transform.localPosition.y}, shown {clone.activeInHierarchy}, " +
        $"hover \"{clone.GetComponent<ButtonSizeTween>().customText}\"");

// The HUD patches are called with a match map loaded; in the main menu the standard HUD text is
// expected to stay hidden.
SceneManager.LoadScene("Map");
Host.Player.Update();
Host.Motor.Update();
// The FPS text and the exploration text are each the only original child under their own parent,
// so ClonesOf, which starts at index 1, returns only the clones.
foreach (var clone in Host.ClonesOf(Host.Player.controller.pauseManager.minimalFpsText.transform)
             .Concat(Host.ClonesOf(Host.Motor.explorationText.transform)))
    Console.WriteLine($"HUD {clone.name}: \"{clone.GetComponentInChildren<TMP_Text>(true).text}\" " +
        $"at x {clone.transform.localPosition.x}, shown {clone.activeInHierarchy}");

/// <summary>
/// The fields are static, so the example and the tests drive the same components.
/// </summary>
public static class Host
{
    public static PlayerPickup Pickup;
    public static ProximityMine Mine;
    public static FriendList Friends;
    public static FirstToWinsText MenuText;
    public static PlayerHealth Player;
    public static SceneMotor Motor;

    public static void Start()
    {
        // The plugin is added first. Its base constructor reads BepInEx/config/<GUID>.cfg relative
        // to the current folder, and AddComponent then runs its Awake.
        new GameObject("BepInEx").AddComponent<FixedForVanilla.FixedForVanilla>();
        SceneManager.LoadScene("MainMenu");

        var game = new GameObject("Game");
        var gameManager = game.AddComponent<GameManager>();
        gameManager.FriendlyFireEnabled = true;
        // Three alive players, so the HUD texts read "3 alive" and "3 Players Alive".
        gameManager.alivePlayers.AddRange(new[] { 1, 2, 3 });
        game.AddComponent<SpawnerManager>();
        game.AddComponent<Settings>();
        // Awake sets SteamLobby.Instance while the component is added, and the next line reads
        // that field.
        game.AddComponent<SteamLobby>().CurrentLobbyID = 109775240000000001;
        // The tests expect "False" to hide the random-weapons clone and an unset key, which reads
        // "", to leave it shown.
        SteamMatchmaking.SetLobbyData(new CSteamID(SteamLobby.Instance.CurrentLobbyID), "ownDlc0", "True");
        // The source is named "Effects", which is the name at the start of each beep line.
        game.AddComponent<SoundManager>()._effectsSource = new GameObject("Effects").AddComponent<AudioSource>();
        // IsServer starts false, so the menu is run as a client's.
        InstanceFinder.NetworkManager = game.AddComponent<NetworkManager>();
        UserData.Me = new UserData(76561198000000001);
        Pickup = game.AddComponent<PlayerPickup>();
        Mine = game.AddComponent<ProximityMine>();
        Mine.bipClip = new AudioClip { name = "bip" };
        Friends = game.AddComponent<FriendList>();

        var canvas = new GameObject("Canvas").transform;
        // FirstToWins is the first child of Canvas, at y -300, so ClonesOf treats index 0 as the
        // original.
        MenuText = Child("FirstToWins", canvas, new Vector3(0, -300, 0)).AddComponent<FirstToWinsText>();
        MenuText.gameObject.AddComponent<ButtonSizeTween>();
        Child("Text", MenuText.transform, new Vector3()).AddComponent<TextMeshProUGUI>();

        Motor = game.AddComponent<SceneMotor>();
        Motor.explorationText = Child("ExplorationText", Child("HUD", null, new Vector3()).transform, new Vector3());
        Motor.explorationText.AddComponent<TextMeshProUGUI>();

        Player = new GameObject("Player").AddComponent<PlayerHealth>();
        Player.IsOwner = true;
        Player.controller = Player.gameObject.AddComponent<PlayerController>();
        Player.controller.pauseManager = Player.gameObject.AddComponent<PauseManager>();
        var hud = Child("MinimalHUD", null, new Vector3()).transform;
        Player.controller.pauseManager.minimalFpsText = Child("FpsText", hud, new Vector3(800, 500, 0))
            .AddComponent<TextMeshProUGUI>();
    }

    // The plugin puts its clones under the original's parent, after the original, in the order made.
    public static GameObject[] ClonesOf(Transform original) => Enumerable.Range(1, original.parent.childCount - 1)
        .Select(i => original.parent.GetChild(i).gameObject).ToArray();

    /// <summary>
    /// Each child is appended to its parent's children, so the first one made under a parent is
    /// index 0. A null parent leaves it at the root.
    /// </summary>
    private static GameObject Child(string name, Transform parent, Vector3 position)
    {
        var child = new GameObject(name);
        child.transform.parent = parent;
        child.transform.localPosition = position;
        return child;
    }
}
