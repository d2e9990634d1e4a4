/*
 * Asks another plug-in, a hammer that selects several pieces and sorts them into types, about its
 * selection. It is found by GUID in the loader's plug-in list and reached by reflection: each
 * question calls the plug-in's method of the same name. While that plug-in is absent, or lacks
 * the method, every question answers false, 0 or an empty list, so the brush acts on its own.
 */
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;

namespace PaintBrush.Brush
{
    internal static class HammerBridge
    {
        /// <summary>
        /// GUID of the hammer plug-in. Its real GUID isn't known here, so this is a plain
        /// placeholder name, to be set to the real one.
        /// </summary>
        private const string HammerGuid = "modauthor.hammer";

        /// <summary>Whether the piece is among the hammer's selected pieces.</summary>
        public static bool IsSelected(Piece piece) => piece != null && Ask<bool>(nameof(IsSelected), piece);

        /// <summary>The hammer's type number for the piece; 0 for every piece while the hammer is absent.</summary>
        public static int TypeOf(Piece piece) => piece != null ? Ask<int>(nameof(TypeOf), piece) : 0;

        /// <summary>The hammer's selected pieces, never null.</summary>
        public static List<Piece> Selection() => Ask<List<Piece>>(nameof(Selection)) ?? new List<Piece>();

        /// <summary>Whether the hammer is moving a piece or placing a copy.</summary>
        public static bool MovingOrPlacingCopy() => Ask<bool>(nameof(MovingOrPlacingCopy));

        /// <summary>Calls the plug-in's method of that name, static or on its instance.</summary>
        private static T Ask<T>(string name, params object[] args)
        {
            if (!Chainloader.PluginInfos.TryGetValue(HammerGuid, out PluginInfo info) || info.Instance == null)
                return default;

            MethodInfo method = AccessTools.Method(info.Instance.GetType(), name);
            return method?.Invoke(method.IsStatic ? null : info.Instance, args) is T answer ? answer : default;
        }
    }
}
