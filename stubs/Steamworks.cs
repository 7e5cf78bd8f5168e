/*
 * Stand-in for Steam's lobbies: lobby data kept in memory, set on the lobby owner's side and read
 * by every member.
 */
using System.Collections.Generic;

namespace Steamworks;

public record struct CSteamID(ulong Id);

public static class SteamMatchmaking
{
    private static readonly Dictionary<(CSteamID, string), string> lobbyData = new();

    // Steam answers "" for a key the lobby has not set.
    public static string GetLobbyData(CSteamID lobby, string key) =>
        lobbyData.TryGetValue((lobby, key), out var value) ? value : "";

    public static void SetLobbyData(CSteamID lobby, string key, string value) => lobbyData[(lobby, key)] = value;
}
