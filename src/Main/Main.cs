/*
 * Harmony patches that change game behavior based on the plugin's config entries. Two postfixes
 * overwrite private fields through reflection after game methods run, and a prefix cancels
 * friend-list updates about the local user. The two UI patches clone existing game text objects
 * once, keep the clones in static fields, and refresh their text every frame from the game's
 * manager singletons. Because those statics outlive any single component, each clone is made only
 * when its cache is empty or null and is reused afterward.
 */
using System;
using System.Collections.Generic;
using FishNet;
using FishNet.Managing;
using FishNet.Object;
using HarmonyLib;
using HeathenEngineering.SteamworksIntegration;
using HeathenEngineering.SteamworksIntegration.UI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Main;

[HarmonyPatch(typeof(PlayerPickup), "PlayerGrab")]
public class InteractionPatch
{
    private static string currentMap = "";

    [HarmonyPostfix]
    private static void BodyGrabbing(object __instance)
    {
        currentMap = SceneManager.GetActiveScene().name;
        // If grabbing is enabled, or the active scene is named VictoryScene, the game's value is
        // left alone.
        if (FixedForVanilla.FixedForVanilla.BodyGrabbing.Value
            || currentMap == "VictoryScene") return;
        
        // A LayerMask of 0 selects no layers, so anything using this mask matches nothing; it is
        // reapplied after every PlayerGrab call.
        Traverse.Create(__instance).Field("ragdollInteractionLayer").SetValue((LayerMask)0);

        FixedForVanilla.FixedForVanilla.Log("BodyGrabbing: Value set");
    }
}

[HarmonyPatch(typeof(ProximityMine), "OnTriggerStay")]
public class ProximityMinePatch
{
    [HarmonyPostfix]
    // ReSharper disable once InconsistentNaming
    private static void NearbyPlayerDetected(ProximityMine __instance)
    {
        var tr = Traverse.Create(__instance);
        var bipTimer = tr.Field("bipTimer").GetValue<float>();
        var bipClip = tr.Field("bipClip").GetValue<AudioClip>();
        
        // Acts only when bipTimer is below 0.1. After being set to delay + 0.1 it returns early
        // until bipTimer drops under 0.1 again; with the default 0.2 the timer becomes 0.3.
        if (bipTimer >= 0.1f) return;
        
        tr.Field("bipTimer").SetValue(FixedForVanilla.FixedForVanilla.ProximityMineDelay.Value + 0.1f);

        // Plays through the shared SoundManager effects source, and PlayOneShot lets beeps from
        // several mines overlap.
        SoundManager.Instance._effectsSource.PlayOneShot(bipClip, FixedForVanilla.FixedForVanilla.ProximityMineVolume.Value);

        FixedForVanilla.FixedForVanilla.Log($"NearbyPlayerDetected: Audio delayed (At: '{bipTimer}')");
    }
}

[HarmonyPatch(typeof(FriendList), "HandleStateChange")]
public class FriendsListPatch
{
    [HarmonyPrefix]
    // ReSharper disable once InconsistentNaming
    private static bool HideSelf(PersonaStateChange arg0)
    {
        // Returning true lets the original HandleStateChange run, so only a state change about the
        // local user, with the option on, is skipped.
        if (arg0.SubjectId != UserData.Me || !FixedForVanilla.FixedForVanilla.FriendsListHideSelf.Value) return true;

        FixedForVanilla.FixedForVanilla.Log("HideSelf: Triggered");

        return false;
    }
}

[HarmonyPatch(typeof(FirstToWinsText), "Update")]
public class MainMenuUIPatch
{
    /// <summary>
    /// Each entry holds the clone's text, its label generator, its tween, its hover-text generator
    /// and its hide predicate; the list is static and shared by every FirstToWinsText.
    /// </summary>
    private static readonly List<(TextMeshProUGUI, Func<string>, ButtonSizeTween, Func<string>, Func<bool>)>
        clonedDisplayUIs = new();

    [HarmonyPostfix]

    // ReSharper disable once InconsistentNaming
    private static void DisplayHostSettings(FirstToWinsText __instance)
    {
        // onEndRoundScreen is private, so it is read by reflection on every frame.
        var onEndRoundScreen = (bool)AccessTools.Field(typeof(FirstToWinsText), "onEndRoundScreen").GetValue(__instance);
        // Clones that a scene change destroyed compare equal to null; dropping them lets the menu
        // rebuild its own.
        clonedDisplayUIs.RemoveAll(ui => ui.Item1 == null);
        // True before the first rebuild and after a scene change; it is computed before the early return below.
        var rebuildClones = clonedDisplayUIs.Count == 0;

        if (SceneMotor.Instance == null || GameManager.Instance == null || SpawnerManager.Instance == null ||
            onEndRoundScreen || !FixedForVanilla.FixedForVanilla.DisplayHostSettings.Value) return;

        // The host is not shown its own settings, and clones made earlier on the client branch are
        // hidden through their parent object.
        if (InstanceFinder.NetworkManager.IsServer)
        {
            foreach (var (text, label, _, _, _) in clonedDisplayUIs)
                if (text.IsActive())
                {
                    text.transform.parent.gameObject.SetActive(false);

                    FixedForVanilla.FixedForVanilla.Log($"DisplayHostSettings: Disabled {label()}");
                }
        }

        else
        {
            // Builds the three clones on the first client frame that has no entries.
            if (rebuildClones)
            {
                DisplayUIs(__instance);
                
                FixedForVanilla.FixedForVanilla.Log("DisplayHostSettings: Called rebuild");
            }
                
            // Labels, hover text and visibility are re-evaluated every frame so they follow the
            // host's settings and lobby data.
            foreach (var (text, label, tween, hoverText, hide) in clonedDisplayUIs)
            {
                text.text = label();
                AccessTools.Field(typeof(ButtonSizeTween), "customText").SetValue(tween, hoverText());
                
                // Toggles the text's parent; a hide result of true makes it inactive.
                text.transform.parent.gameObject.SetActive(!hide());
            }
        }
    }

    private static void DisplayUIs(FirstToWinsText originalDisplayUI)
    {
        // Slots 1 to 3 stack the clones 70, 140 and 210 units above the original.
        CloneUI(originalDisplayUI, 1,
            () => $"Team Damage {(GameManager.Instance.FriendlyFireEnabled ? "On" : "Off")}",
            () =>
                GameManager.Instance.FriendlyFireEnabled ? "Killing your own team is possible but not reccomended" : "Most types of damage or interaction with your team are disabled");

        CloneUI(originalDisplayUI, 2,
            () =>
                $"Outlines {(GameManager.Instance.EnemyOutlinesEnabled ? "On" : "Off")}",
            () =>
                GameManager.Instance.EnemyOutlinesEnabled ? "Players on the opposing team will have a visble outline" : "Only teammates will have an outline");

        CloneUI(originalDisplayUI, 3, () => $"Random Weapons {(SpawnerManager.Instance.randomiseWeapons ? "On" : "Off")}",
            () =>
                SpawnerManager.Instance.randomiseWeapons ? "Each map will have randomized spawners based on the host's preferences" : "Every map will have a single value for the spawners",
            () =>
            {
                // GetLobbyData returns an empty string when the key is missing, so the clone stays
                // visible; only the exact value "False" hides it, and any other value shows it.
                var lobby = new Steamworks.CSteamID(SteamLobby.Instance.CurrentLobbyID);
                var dlc0 = Steamworks.SteamMatchmaking.GetLobbyData(lobby, "ownDlc0");

                // so that if we're not in a lobby, it doesn't hide itself
                
                if (string.IsNullOrEmpty(dlc0))
                    return false;

                return dlc0 == "False";
            });
    }

    private static void CloneUI(FirstToWinsText originalDisplayUI, int slot, Func<string> text,
        Func<string> hoverText, Func<bool> hide = null)
    {
        // Parented beside the original, so the offset below is in the same local space.
        var clone = UnityEngine.Object.Instantiate(originalDisplayUI.gameObject, originalDisplayUI.transform.parent);
        // Removing the copied FirstToWinsText stops the clone from running the game's text logic
        // and from triggering this postfix as another instance.
        UnityEngine.Object.Destroy(clone.GetComponent<FirstToWinsText>());
        // For slot 2 this adds 140 to the original's local y.
        clone.transform.localPosition = originalDisplayUI.transform.localPosition + new Vector3(0, 70 * slot, 0);

        var textComponent = clone.GetComponentInChildren<TextMeshProUGUI>();
        textComponent.text = text();

        var tween = clone.GetComponent<ButtonSizeTween>();
        AccessTools.Field(typeof(ButtonSizeTween), "customText").SetValue(tween, hoverText());

        // Sets the tween's target scale to unit size for the clone.
        AccessTools.Field(typeof(ButtonSizeTween), "targetScale").SetValue(tween, Vector3.one);
        // A missing hide predicate becomes one that always returns false, so the update loop can
        // call it unconditionally.
        clonedDisplayUIs.Add((textComponent, text, tween, hoverText, hide ?? (() => false)));
    }
}

[HarmonyPatch]
public static class InGameUIPatch
{
    /// <summary>
    /// The clone for the minimalist HUD; null until DisplayMinimalist creates it.
    /// </summary>
    private static TextMeshProUGUI minimalPlayersText;

    /// <summary>
    /// The clone for the standard HUD and its text; both are null until DisplayStandard creates
    /// them.
    /// </summary>
    private static TMP_Text playersText;
    private static GameObject playersObject;

    [HarmonyPatch(typeof(PlayerHealth), "Update")]
    [HarmonyPostfix]
    
    // ReSharper disable once InconsistentNaming
    private static void DisplayMinimalist(PlayerHealth __instance)
    {
        // The null-conditional chain yields null instead of throwing when the controller or pause
        // manager is missing.
        var fpsText = __instance.controller?.pauseManager?.minimalFpsText;

        // Only the locally owned PlayerHealth updates the count, and test maps are skipped. When
        // logging is on, this logs on every frame it returns.
        if (!__instance.IsOwner || !FixedForVanilla.FixedForVanilla.DisplayPlayersRemaining.Value || SceneMotor.Instance.testMap)
        {
            FixedForVanilla.FixedForVanilla.Log($"DisplayMinimalist: Returning, (IsOwner {__instance.IsOwner}) (Value {FixedForVanilla.FixedForVanilla.DisplayPlayersRemaining.Value}) (Settings {Settings.Instance.minimalistUi}) (SceneMotor {SceneMotor.Instance.testMap})");
            return;
        }
        
        if (minimalPlayersText == null && fpsText != null)
        {
            FixedForVanilla.FixedForVanilla.Log("DisplayMinimalist: Cloning text");
            
            var clone = UnityEngine.Object.Instantiate(fpsText.gameObject, fpsText.transform.parent);
            clone.name = "FFV_MinimalPlayersText";
            // Mirrors x across the parent's origin, so an FPS text at x = 800 puts the clone at x
            // = -800; right alignment then anchors it on the opposite side.
            clone.transform.localPosition = new Vector3(-fpsText.transform.localPosition.x,
                fpsText.transform.localPosition.y, fpsText.transform.localPosition.z);

            minimalPlayersText = clone.GetComponent<TextMeshProUGUI>();
            minimalPlayersText.horizontalAlignment = HorizontalAlignmentOptions.Right;
        }
        
        // Nothing to show until there has been an FPS text to clone.
        if (minimalPlayersText == null) return;
        // Rewritten each frame from GameManager's alivePlayers count.
        minimalPlayersText.text = $"{GameManager.Instance.alivePlayers.Count} alive";
    }
    
    [HarmonyPatch(typeof(SceneMotor), "Update")]
    [HarmonyPostfix]
    
    // ReSharper disable once InconsistentNaming
    private static void DisplayStandard(SceneMotor __instance, GameObject ___explorationText)
    {
        // Harmony fills ___explorationText with SceneMotor's private explorationText field.
        if (!FixedForVanilla.FixedForVanilla.DisplayPlayersRemaining.Value || __instance.testMap)
        {
            FixedForVanilla.FixedForVanilla.Log($"DisplayStandard: Returning, (Value {FixedForVanilla.FixedForVanilla.DisplayPlayersRemaining.Value}) (Settings {Settings.Instance.minimalistUi}) (SceneMotor {__instance.testMap})");
            return;
        }
        
        if (playersText == null && ___explorationText != null)
        {
            FixedForVanilla.FixedForVanilla.Log("DisplayStandard: Cloning text");
            
            playersObject = UnityEngine.Object.Instantiate(___explorationText, ___explorationText.transform.parent);
            playersObject.name = "FFV_PlayersText";

            // includeInactive is true so the text is found even when the cloned object starts
            // inactive.
            playersText = playersObject.GetComponentInChildren<TMP_Text>(true);
        }

        // Nothing to show until there has been an exploration text to clone.
        if (playersText == null) return;
        // Shown only when the minimalist UI is off and the active scene is not named MainMenu.
        playersObject.SetActive(!Settings.Instance.minimalistUi && SceneManager.GetActiveScene().name != "MainMenu");
        
        playersText.text = $"{GameManager.Instance.alivePlayers.Count} Players Alive";
    }
}
