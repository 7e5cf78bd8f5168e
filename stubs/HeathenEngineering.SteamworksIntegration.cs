/*
 * Stand-in for Heathen's Steamworks integration: a Steam user, the one signed in (set by the host's
 * part at sign-in), and Steam's notice that a user's persona changed.
 */
namespace HeathenEngineering.SteamworksIntegration;

public record struct UserData(ulong Id)
{
    public static UserData Me;
}

public record struct PersonaStateChange(UserData SubjectId);
