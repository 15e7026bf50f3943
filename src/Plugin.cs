/*
 * Entry point the mod loader calls: Load keeps the log in L, binds the Enabled switch and the
 * island size settings, then installs the island size rules (patching under the plug-in's id) and
 * the game value rules; On reads the switch on every use, so a change applies at once.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using MelsaNex.ModCore.Tools;
using MelsaNex.UiKit;

namespace MelsaNex.LobbyRules;

[BepInPlugin(Guid, "Lobby Rules", "1.0.0")]
public class Plugin : BasePlugin
{
    internal const string Guid = "melsanex.lobbyrules";

    internal static ManualLogSource L;
    private static ConfigEntry<bool> _enabled;

    /// <summary>Whether the plug-in's rules apply. When false, the game's own values are written back.</summary>
    internal static bool On => _enabled.Value;

    public override void Load()
    {
        L = Log;
        _enabled = Config.Bind("General", "Enabled", true, "Whether the lobby rules of this plug-in apply. Off, matches use the game's own islands.");
        IslandSize.Bind(Config);
        IslandSize.Install(new Patcher(Guid), new UiScope());
        GameValues.Install();
    }
}
