/*
 * Stand-in for the game's own classes that the plugin patches or reads. The patched methods do
 * nothing else here but the mine's count-down; the managers set their Instance in Awake, as
 * singletons in the game do.
 */
using System.Collections.Generic;
using FishNet.Object;
using TMPro;
using UnityEngine;

public class PlayerPickup : MonoBehaviour
{
    public LayerMask ragdollInteractionLayer = ~0;

    public void PlayerGrab()
    {
    }
}

public class ProximityMine : MonoBehaviour
{
    public float bipTimer;
    public AudioClip bipClip;

    // Called once a physics step, 0.02 s, while a player is in range.
    public void OnTriggerStay(Collider other) => bipTimer -= 0.02f;
}

public class SoundManager : MonoBehaviour
{
    public static SoundManager Instance;
    public AudioSource _effectsSource;

    private void Awake() => Instance = this;
}

public class FirstToWinsText : MonoBehaviour
{
    public bool onEndRoundScreen;

    public void Update()
    {
    }
}

public class ButtonSizeTween : MonoBehaviour
{
    public string customText;
    public Vector3 targetScale;
}

public class SceneMotor : MonoBehaviour
{
    public static SceneMotor Instance;
    public bool testMap;
    public GameObject explorationText;

    private void Awake() => Instance = this;

    public void Update()
    {
    }
}

public class GameManager : MonoBehaviour
{
    public static GameManager Instance;
    public bool FriendlyFireEnabled, EnemyOutlinesEnabled;
    public readonly List<int> alivePlayers = new();

    private void Awake() => Instance = this;
}

public class SpawnerManager : MonoBehaviour
{
    public static SpawnerManager Instance;
    public bool randomiseWeapons;

    private void Awake() => Instance = this;
}

public class SteamLobby : MonoBehaviour
{
    public static SteamLobby Instance;
    public ulong CurrentLobbyID;

    private void Awake() => Instance = this;
}

public class Settings : MonoBehaviour
{
    public static Settings Instance;
    public bool minimalistUi;

    private void Awake() => Instance = this;
}

public class PlayerHealth : NetworkBehaviour
{
    public PlayerController controller;

    public void Update()
    {
    }
}

public class PlayerController : MonoBehaviour
{
    public PauseManager pauseManager;
}

public class PauseManager : MonoBehaviour
{
    public TextMeshProUGUI minimalFpsText;
}
