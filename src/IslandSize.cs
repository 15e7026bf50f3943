/*
 * Resizes islands from lobby rules and adjusts the camera, sea and UI to match. When islands
 * spawn, the first prefab's generation parameters are captured once as the game's values. A scaled
 * copy (grid side, land radius, feature counts) is then written to the prefab and to each island
 * as it wakes, and fish are thinned to a target during the spawn call. At match start or rejoin,
 * the camera bounds, sea planes, camera-space canvases and harvest dice are widened by the scale,
 * and their originals are recorded in the lists at the end of the class. Reset and match end
 * restore those records and turn off the optional patches, which are switched on only while their
 * state is set.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using DiceKingdoms.Game;
using DiceKingdoms.Interface;
using MelsaNex.ModCore;
using MelsaNex.ModCore.Tools;
using MelsaNex.UiKit;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;
using UnityEngine.SceneManagement;
using Unity.Mathematics;
using Math = System.Math;

namespace MelsaNex.LobbyRules;

internal static class IslandSize
{
    /// <summary>
    /// Grid sides run from the game's own side up to this value; above NormalMax a confirmation is
    /// required first.
    /// </summary>
    private const int MaxGrid = 201;
    private const int NormalMax = 119;
    private const int NatureLayerOffset = 296;
    private const int FishTile = 5;
    /// <summary>
    /// Enabled only between SpawnPrefix and SpawnPostfix, so thinning touches islands created
    /// during that one spawn call.
    /// </summary>
    private static PatchSwitch _fishPatch;
    /// <summary>
    /// Number of fish tiles to keep per island; 0 turns thinning off.
    /// </summary>
    private static int _fishTarget;

    private static UiScope _scope;
    /// <summary>
    /// _extendedOk is never cleared in this class, so one confirmation covers every later change
    /// above NormalMax; _asking blocks a second dialog while one is open.
    /// </summary>
    private static bool _extendedOk, _asking;
    private static LobbyRule<int> _grid, _land;

    /// <summary>
    /// The game's unmodified grid size, parameters and land radius; Remember fills them once, and a
    /// nonzero _gameRadius marks them as captured.
    /// </summary>
    private static int2 _gameSize;
    private static IslandGeneration.Parameters _gameParameters;
    private static int _gameRadius;
    private static IslandGrid _prefab;
    /// <summary>
    /// Custom grid side while a fixed-rule match uses custom islands; 0 makes Scale 1.
    /// </summary>
    private static int _side;
    /// <summary>
    /// Focus radius a game-sized island would have; 0 means no capping.
    /// </summary>
    private static float _normalFocus;
    private static CameraMovement _camera;
    /// <summary>
    /// Original camera values, captured on first use; 0 means not yet read, so repeated widening
    /// starts from the game's values and does not compound.
    /// </summary>
    private static float _gameBound;
    private static float _gameMinHeight;
    private static bool _inPosition;
    private static PatchSwitch _positionPatch;
    private static ConfigEntry<bool> _capCamera;
    private static ConfigEntry<bool> _widenSea;
    /// <summary>
    /// Near-canvas distance range before pushing, and the new nearest distance, reused by
    /// MapDistance for the dice.
    /// </summary>
    private static float _mapLo, _mapHi, _mapNear;
    private static PatchSwitch _dicePatch;

    internal static void Bind(ConfigFile config)
    {
        _capCamera = config.Bind("Big islands", "NormalCameraDistance", true,
            "On islands bigger than the game's, the start view and focus views keep a normal island's distance. Read at the start of a match.");
        _widenSea = config.Bind("Big islands", "WidenSea", true,
            "On islands bigger than the game's, the sea plane is widened so the outer islands do not lie past its edge. Read at the start of a match.");
    }

    internal static void Install(Patcher patcher, UiScope ui)
    {
        _scope = ui;
        var settings = MelsaNex.ModCore.ModCore.Lobby.Groups.Get("lobbyrules.islands", "Islands", 500);
        _grid = MelsaNex.ModCore.ModCore.Lobby.Rules.Number("lobbyrules.islandGrid", "Island grid size", 49, 49, MaxGrid, 2,
                $"Tiles per side of every island. 49 = the game's islands. The land, its hills, forests, rocks and fish, and the space between islands grow with it. " +
                $"Up to {NormalMax} plays normally; {NormalMax + 2} .. {MaxGrid} is experimental and asks first.")
            .InGroup(settings);
        _grid.Changed += OnGridChanged;
        _land = MelsaNex.ModCore.ModCore.Lobby.Rules.Number("lobbyrules.landSize", "Land size %", 100, 70, 110, 5,
                "How much of the island grid is land. 100 = like the game's islands.")
            .InGroup(settings);
        // The prefab is resized before the game spawns its islands, and fish thinning is limited
        // to that call.
        patcher.Patch(typeof(GameState), nameof(GameState.SpawnIslands), typeof(IslandSize), nameof(SpawnPrefix), nameof(SpawnPostfix));
        _fishPatch = patcher.Switch(typeof(IslandGrid), "UpdateNatureVisuals", typeof(IslandSize), nameof(ThinFishPrefix), null);
        patcher.Patch(typeof(IslandGrid), nameof(IslandGrid.Awake), typeof(IslandSize), nameof(AwakePrefix), nameof(AwakePostfix));
        _positionPatch = patcher.Switch(typeof(CameraMovement), nameof(CameraMovement.Position), typeof(IslandSize), null, nameof(PositionPostfix));
        _dicePatch = patcher.Switch(typeof(HarvestInterface), nameof(HarvestInterface.CreateDices), typeof(IslandSize), null, nameof(DicePostfix));
        MelsaNex.ModCore.ModCore.Match.Started += WidenCamera;
        MelsaNex.ModCore.ModCore.Match.Rejoined += WidenCamera;
        MelsaNex.ModCore.ModCore.Match.Reset += Restore;
        MelsaNex.ModCore.ModCore.Match.Ended += Restore;
    }

    /// <summary>
    /// Ratio of the custom side to the game's side, e.g. 99 / 49 ≈ 2.02; it is 1 when no custom
    /// side is set or the game size is unknown.
    /// </summary>
    private static float Scale => _side > 0 && _gameSize.x > 0 ? (float)_side / _gameSize.x : 1f;

    private static void OnGridChanged(int value)
    {
        // Values up to NormalMax need no confirmation.
        if (value <= NormalMax || _extendedOk || _asking || !_grid.Editable) return;
        var text = Tx.T("islands.experimental", value, NormalMax + 2, MaxGrid) ?? "";
        _asking = true;
        // Confirm returns false when it cannot show a dialog; that case, like a missing scope,
        // falls through and resets the rule to NormalMax.
        if (_scope != null && _scope.Native.Dialogs.Confirm(text, () => { _asking = false; _extendedOk = true; }, () => { _asking = false; _grid.TrySet(NormalMax); }, "uikit:warning", null))
            return;
        _asking = false; _grid.TrySet(NormalMax);
        Plugin.L.LogInfo($"[island] grid {value} needs the warning dialog, which is not available here: set to {NormalMax}");
    }

    internal static void SpawnPrefix(GameState __instance)
    {
        try
        {
            var grid = __instance?.islandPrefab?.grid;
            if (grid == null) return;
            _prefab = grid;
            // Capture must happen before Apply writes scaled parameters into the same prefab.
            Remember(grid);
            Apply(grid, "island prefab");
            if (_fishTarget > 0) _fishPatch.On = true;
        }
        catch (Exception e) { Plugin.L.LogWarning("[island] spawn: " + e.Message); }
    }

    internal static void SpawnPostfix() => _fishPatch.On = false;

    /// <summary>
    /// Reads the island's nature layer from native memory at fixed offsets. Entries are 8 bytes: a
    /// nonzero first byte plus an int of FishTile at offset 4 mark a fish tile.
    /// </summary>
    internal static unsafe void ThinFishPrefix(IslandGrid __instance)
    {
        try
        {
            if (_fishTarget <= 0 || __instance == null) return;
            var nature = *(IntPtr*)(__instance.Pointer + NatureLayerOffset);
            if (nature == IntPtr.Zero) return;
            var buffer = *(IntPtr*)(nature + 16);
            if (buffer == IntPtr.Zero) return;
            var tiles = *(int*)(buffer + 24);
            var entries = (byte*)(buffer + 32);
            var fish = new List<int>();
            for (var i = 0; i < tiles; i++)
                if (entries[i * 8] != 0 && *(int*)(entries + i * 8 + 4) == FishTile) fish.Add(i);
            // Thinning only happens when generation, with its cap lifted by Apply, produced more
            // fish than the target.
            if (fish.Count <= _fishTarget) return;
            // Seeded from the tile and fish counts, so the same layout always keeps the same
            // tiles.
            var rng = new System.Random(tiles * 31 + fish.Count);
            // Keep a random _fishTarget tiles and clear the rest.
            for (var i = 0; i < _fishTarget; i++)
            {
                // Partial Fisher–Yates shuffle: after this loop the first _fishTarget entries are
                // a uniform random pick, and the rest are zeroed below.
                var j = rng.Next(i, fish.Count);
                (fish[i], fish[j]) = (fish[j], fish[i]);
            }
            for (var i = _fishTarget; i < fish.Count; i++) *(long*)(entries + fish[i] * 8) = 0;
            *(sbyte*)(nature + 32) = 1;
            Plugin.L.LogInfo($"[island] fish spread evenly: {_fishTarget} of {fish.Count}");
        }
        catch (Exception e) { Plugin.L.LogWarning("[island] fish: " + e.Message); }
    }

    internal static void AwakePrefix(IslandGrid __instance)
    {
        try
        {
            // Islands are resized only once the lobby rules are fixed.
            if (!MelsaNex.ModCore.ModCore.Lobby.Rules.Fixed) return;
            Remember(__instance);
            Apply(__instance, "island");
        }
        catch (Exception e) { Plugin.L.LogWarning("[island] awake: " + e.Message); }
    }

    // The camera's focus radius comes from the island bounds, which are already stretched.
    // Keep a normal island's distance when the island is bigger than the game's.
    internal static void AwakePostfix(IslandGrid __instance)
    {
        try
        {
            // The capped radius is computed once per match, from the first island to wake, by
            // dividing its stretched focus radius by Scale.
            if (_normalFocus > 0 || Scale <= 1f || !MelsaNex.ModCore.ModCore.Lobby.Rules.Fixed) return;
            if (!_capCamera.Value) return;
            _normalFocus = new CameraMovement.Focus(__instance, 0f, false).Radius / Scale;
            if (_positionPatch != null) _positionPatch.On = true;
        }
        catch (Exception e) { Plugin.L.LogWarning("[island] focus size: " + e.Message); }
    }

    private static void Remember(IslandGrid grid)
    {
        // Only the first call records values; later calls would read parameters that Apply has
        // already scaled.
        if (_gameRadius != 0) return;
        _gameParameters = grid.generationParameters;
        _gameSize = grid.size;
        _gameRadius = _gameParameters.hardLimit.radius;
    }

    private static void Apply(IslandGrid grid, string what)
    {
        if (_gameRadius <= 0 || _gameSize.x <= 0) return;
        var custom = Plugin.On && MelsaNex.ModCore.ModCore.Lobby.Rules.Fixed;
        // The side is clamped to [game side, MaxGrid] and made odd, e.g. 100 becomes 101.
        var side = custom ? Odd(Math.Clamp(_grid.Value, _gameSize.x, MaxGrid)) : _gameSize.x;
        var pct = custom ? _land.Value : 100;
        var size = side == _gameSize.x ? _gameSize : new int2(side, side);
        // Land radius scales with the side and the land percentage and stays within 1..side/2.
        // Example with a game radius of 20, side 99 and 100%: round(20 × 99/49) = 40.
        var radius = Math.Clamp((int)Math.Round(_gameRadius * (float)side / _gameSize.x * pct / 100f), 1, side / 2);
        _side = custom ? side : 0;
        // Runs in every case, so a game-sized island also resets the combat path limit to the
        // game's side.
        CombatPathLimit.Set(side, _gameSize.x);
        var factor = (float)radius / _gameRadius;
        var area = factor * factor; // feature counts grow with the land area
        var p = _gameParameters;
        p.hardLimit.radius = radius;
        // Height falloff is stretched as land shrinks; at 80% the game's scale grows by 1.25.
        p.altitude.distanceVerticalScale = _gameParameters.altitude.distanceVerticalScale * 100f / pct;
        p.innerCliffs.numberMains = Times(_gameParameters.innerCliffs.numberMains, area);
        p.nature.trees.count = Times(_gameParameters.nature.trees.count, area);
        p.nature.rocks.count = Times(_gameParameters.nature.rocks.count, area);
        p.nature.fish.maximumDistance = factor > 1 ? _gameParameters.nature.fish.maximumDistance * factor * 1.15f : _gameParameters.nature.fish.maximumDistance;
        // For bigger islands the game's fish cap is lifted and ThinFishPrefix later trims to
        // maxCount × area; at factor 2 that keeps 4 × maxCount.
        p.nature.fish.maxCount = factor > 1 ? 1000000 : _gameParameters.nature.fish.maxCount;
        _fishTarget = custom && factor > 1 ? (int)Math.Round(_gameParameters.nature.fish.maxCount * area) : 0;
        // Compared before the assignment so that only real changes are logged.
        var changed = grid.size.x != size.x || grid.size.y != size.y || grid.generationParameters.hardLimit.radius != radius;
        grid.generationParameters = p;
        grid.size = size;
        if (changed && custom) Plugin.L.LogInfo($"[island] {what}: grid {size.x}x{size.y}, land radius {radius}, hill groups {p.innerCliffs.numberMains.x}-{p.innerCliffs.numberMains.y}, forests ~{p.nature.trees.count.average:0.#}, rock fields ~{p.nature.rocks.count.average:0.#}, fish ~{_fishTarget}");
    }

    private static int2 Times(int2 range, float factor) => new((int)Math.Round(range.x * factor), (int)Math.Round(range.y * factor));

    /// <summary>
    /// The average grows with the area factor, the deviation with its square root.
    /// </summary>
    private static IslandGeneration.Parameters.Gaussian Times(IslandGeneration.Parameters.Gaussian count, float factor) => new()
    {
        average = count.average * factor,
        deviation = count.deviation * MathF.Sqrt(factor),
    };

    /// <summary>
    /// Even sides become the next odd number, so the grid keeps a centre tile.
    /// </summary>
    private static int Odd(int n) => n % 2 == 0 ? n + 1 : n;

    private static void WidenCamera()
    {
        try
        {
            var scale = Scale;
            // Nothing is widened unless islands are bigger than the game's.
            if (scale <= 1f) return;
            if (_camera == null) _camera = UnityEngine.Object.FindObjectOfType<CameraMovement>();
            if (_camera == null) return;
            if (_gameBound == 0) _gameBound = _camera.baseHorizontalBound;
            _camera.baseHorizontalBound = _gameBound * scale;
            Plugin.L.LogInfo($"[island] camera panning area x{scale:0.##}");
            if (_widenSea.Value) WidenSea(scale);
            // The UI is pushed further out; the camera floor is raised by the same amount so it
            // cannot sink into the nearest layer.
            var extra = PushUi(scale);
            if (_gameMinHeight == 0) _gameMinHeight = _camera.minHeight;
            // Example: if furthest UI lies at 7.8 units, the floor becomes the game's height plus
            // 11.7.
            _camera.minHeight = Math.Max(_gameMinHeight, _gameMinHeight + extra * 1.5f);
            Plugin.L.LogInfo($"[island] lowest camera height {_camera.minHeight:0.0} (game {_gameMinHeight:0.0})");
        }
        catch (Exception e) { Plugin.L.LogWarning("[island] camera: " + e.Message); }
    }

    private static void WidenSea(float scale)
    {
        // Planes are already widened, e.g. after a rejoin, so scaling again would compound.
        if (_sea.Count > 0) return;
        var found = new List<(MeshRenderer, float)>();
        foreach (var r in UnityEngine.Object.FindObjectsOfType<MeshRenderer>())
        {
            if (r == null) continue;
            var b = r.bounds;
            var span = Math.Max(b.size.x, b.size.z);
            if (span < 100) continue; // not one of the big planes under the map
            found.Add((r, span));
        }
        // Biggest first; the material name tells which plane is the sea.
        found.Sort((a, b) => b.Item2.CompareTo(a.Item2));
        foreach (var (r, span) in found)
        {
            var material = r.sharedMaterial != null ? r.sharedMaterial.name : "";
            // Matched by substring, case-insensitive; each match among the large planes is scaled
            // in x and z and its original scale is kept for RestoreSea.
            var sea = material.IndexOf("water", StringComparison.OrdinalIgnoreCase) >= 0
                || material.IndexOf("ocean", StringComparison.OrdinalIgnoreCase) >= 0
                || material.IndexOf("sea", StringComparison.OrdinalIgnoreCase) >= 0;
            Plugin.L.LogInfo($"[island] large object '{r.gameObject.name}' material '{material}' size {span:0}{(sea ? " -> sea, widened" : "")}");
            if (!sea) continue;
            var t = r.transform;
            _sea.Add((t, t.localScale));
            t.localScale = new Vector3(t.localScale.x * scale, t.localScale.y, t.localScale.z * scale);
        }
    }

    // Root camera-space canvases are moved away from the camera so the bigger islands do not
    // draw over them. Near layers keep their relative order; far layers stay behind them.
    private static float PushUi(float scale)
    {
        // Starts from the recorded original distances, so repeated calls do not push canvases
        // further each time.
        RestoreUi();
        var near = new List<Canvas>();
        var far = new List<Canvas>();
        foreach (var canvas in Resources.FindObjectsOfTypeAll<Canvas>())
        {
            if (canvas == null) continue;
            // Only canvases in a loaded scene that render in camera space; FindObjectsOfTypeAll
            // also returns assets that are not in a scene.
            if (!canvas.gameObject.scene.IsValid() || canvas.renderMode != RenderMode.ScreenSpaceCamera) continue;
            var parent = canvas.transform.parent;
            // Nested canvases are skipped because they move with their root.
            if (parent != null && parent.GetComponentInParent<Canvas>(true) != null) continue;
            _ui.Add((canvas, canvas.renderMode, canvas.worldCamera, canvas.planeDistance));
            (canvas.planeDistance >= 2f ? far : near).Add(canvas);
        }
        var lo = float.MaxValue;
        var hi = 0f;
        foreach (var c in near)
        {
            lo = Math.Min(lo, c.planeDistance);
            hi = Math.Max(hi, c.planeDistance);
        }
        // Example with near canvases at 0.5 and 1.0 and scale 2: nearest = 0.5 × 6 × 2 = 6 and the
        // 1.0 canvas goes to 6 × 1.3 = 7.8, so far canvases sit at 9.75 or more.
        var nearest = Math.Max(0.11f, lo == float.MaxValue ? 0.11f : lo) * 6f * scale;
        var furthest = nearest;
        _mapLo = lo == float.MaxValue ? 0.11f : lo;
        // Keeps _mapHi above _mapLo, so MapDistance never divides by zero.
        _mapHi = hi > _mapLo ? hi : _mapLo + 1f;
        _mapNear = nearest;
        foreach (var c in near)
        {
            var t = hi > lo ? (c.planeDistance - lo) / (hi - lo) : 0f;
            c.planeDistance = nearest * (1f + 0.3f * t);
            furthest = Math.Max(furthest, c.planeDistance);
        }
        foreach (var c in far) c.planeDistance = Math.Max(c.planeDistance, furthest * 1.25f);
        Plugin.L.LogInfo($"[island] {_ui.Count} camera-space UI canvases moved away from the camera ({nearest:0.0} .. {furthest:0.0} units)");
        // Dice are moved only when there are near canvases to stay in line with.
        if (_dicePatch != null) _dicePatch.On = near.Count > 0;
        return furthest;
    }

    /// <summary>
    /// The same linear map PushUi uses for near canvases, applied to any depth.
    /// </summary>
    private static float MapDistance(float d) => _mapNear * (1f + 0.3f * (d - _mapLo) / (_mapHi - _mapLo));

    // Dice float in front of the camera; move them out with the UI and grow them so they keep
    // their screen size.
    internal static void DicePostfix(HarvestInterface __instance)
    {
        try
        {
            var holder = __instance != null ? __instance.dicesHolder : null;
            if (holder == null || _mapNear <= 0) return;
            // The unscaled size is cached per holder, so repeated CreateDices calls scale from it
            // rather than compound.
            if (!_diceScale.TryGetValue(holder.Pointer, out var baseScale))
                _diceScale[holder.Pointer] = baseScale = holder.localScale;
            var position = holder.localPosition;
            if (position.z <= 0) return;
            // Position and size share one factor, so under perspective the dice keep their
            // on-screen size.
            var factor = MapDistance(position.z) / position.z;
            holder.localPosition = new Vector3(position.x * factor, position.y * factor, position.z * factor);
            holder.localScale = new Vector3(baseScale.x * factor, baseScale.y * factor, baseScale.z * factor);
        }
        catch (Exception e) { Plugin.L.LogWarning("[island] dice depth: " + e.Message); }
    }

    private static void RestoreUi()
    {
        foreach (var (canvas, mode, camera, distance) in _ui)
        {
            if (canvas == null) continue;
            canvas.renderMode = mode;
            canvas.worldCamera = camera;
            canvas.planeDistance = distance;
        }
        _ui.Clear();
    }

    private static void RestoreSea()
    {
        foreach (var (t, scale) in _sea)
            if (t != null) t.localScale = scale;
        _sea.Clear();
    }

    internal static void PositionPostfix(CameraMovement __instance, CameraMovement.Focus focus, ref float3 __result)
    {
        // The _inPosition guard stops the nested Position call below from re-entering this
        // postfix; small focuses are left alone.
        if (_inPosition || _normalFocus <= 0 || focus.Radius <= _normalFocus) return;
        try
        {
            _inPosition = true;
            // Recomputes the result with the same focus, its radius capped at a normal island's.
            __result = __instance.Position(new CameraMovement.Focus(focus.Position, _normalFocus, focus.EndTime, focus.StopAfterEnd));
        }
        catch (Exception e) { Plugin.L.LogWarning("[island] camera focus: " + e.Message); }
        finally { _inPosition = false; }
    }

    private static void Restore()
    {
        try
        {
            // Re-runs Apply on the prefab with the current rules, then clears _side so Scale drops
            // back to 1.
            if (_prefab != null) Apply(_prefab, "island prefab restored");
            _side = 0;
            CombatPathLimit.Reset();
            _normalFocus = 0;
            _asking = false;
            if (_positionPatch != null) _positionPatch.On = false;
            if (_dicePatch != null) _dicePatch.On = false;
            _mapNear = 0;
            // Dice holders are scaled back to their cached sizes before the cache is cleared.
            foreach (var harvest in Resources.FindObjectsOfTypeAll<HarvestInterface>())
                if (harvest != null && harvest.dicesHolder != null && _diceScale.TryGetValue(harvest.dicesHolder.Pointer, out var scale))
                    harvest.dicesHolder.localScale = scale;
            _diceScale.Clear();
            if (_fishPatch != null) _fishPatch.On = false;
            if (_camera != null && _gameBound != 0) _camera.baseHorizontalBound = _gameBound;
            if (_camera != null && _gameMinHeight != 0) _camera.minHeight = _gameMinHeight;
            RestoreSea();
            RestoreUi();
        }
        catch (Exception e) { Plugin.L.LogWarning("[island] restore: " + e.Message); }
    }

    /// <summary>
    /// Original values recorded when the sea, canvases and dice holders are changed, read back by
    /// the Restore methods.
    /// </summary>
    private static readonly List<(Transform, Vector3)> _sea = new();
    private static readonly List<(Canvas, RenderMode, Camera, float)> _ui = new();
    private static readonly Dictionary<IntPtr, Vector3> _diceScale = new();
}
