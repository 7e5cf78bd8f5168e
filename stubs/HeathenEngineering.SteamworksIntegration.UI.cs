/*
 * Stand-in for Heathen's friends list UI: the users it shows.
 */
using System.Collections.Generic;
using UnityEngine;

namespace HeathenEngineering.SteamworksIntegration.UI;

public class FriendList : MonoBehaviour
{
    public readonly List<UserData> users = new();

    // The plugin's prefix binds this parameter by its name, arg0.
    public void HandleStateChange(PersonaStateChange arg0)
    {
        if (!users.Contains(arg0.SubjectId)) users.Add(arg0.SubjectId);
    }
}
