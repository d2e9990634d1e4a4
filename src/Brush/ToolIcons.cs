/*
 * The brush's icons, read from PNG files in an Icons folder beside the plug-in's DLL. A missing
 * file gives null, and the callers then keep the icons the prefabs were cloned with.
 */
using System.IO;
using Jotunn.Utils;
using UnityEngine;

namespace PaintBrush.Brush
{
    internal static class ToolIcons
    {
        public static Sprite Paint() => Load("paint.png");

        public static Sprite Clear() => Load("clear.png");

        public static Sprite Pick() => Load("pick.png");

        private static Sprite Load(string file)
        {
            string path = Path.Combine(Path.GetDirectoryName(typeof(ToolIcons).Assembly.Location) ?? "", "Icons", file);
            return File.Exists(path) ? AssetUtils.LoadSpriteFromFile(path) : null;
        }
    }
}
