/*
 * A palette holds a name and a fixed array of 24 optional colours, and says whether it can be
 * edited.
 */
using UnityEngine;

namespace PaintBrush.Palettes {
    // One palette: a name and up to 24 slots, each holding a colour or nothing.
    internal sealed class Palette {
        public const int Size = 24;

        public Palette(string name, string starter = null) {
            Name = name;
            Starter = starter;
            // Every slot starts empty, and the array keeps its length of 24 for the palette's
            // whole life.
            Colors = new Color32?[Size];
        }

        public string Name { get; set; }

        // Which of the starter palettes this one came from, or null for a palette you
        // made yourself.
        public string Starter { get; }

        public bool IsBuiltIn => Starter != null;

        // A locked palette can't be edited until it's unlocked. New palettes stay unlocked.
        public bool Locked { get; set; }

        /// <summary>
        /// Both are needed: a built-in palette can't be edited even when it isn't locked.
        /// </summary>
        public bool Editable => !IsBuiltIn && !Locked;

        /// <summary>
        /// The property can't be replaced, but its slots are written in place by the palette
        /// library.
        /// </summary>
        public Color32?[] Colors { get; }

        // A copy with the same slots under another name, as a palette of your own.
        public Palette CopyAs(string name) {
            // The copy has no Starter and isn't locked, so it can be edited. Its name isn't
            // checked here for clashes with other palettes.
            Palette copy = new(name);
            Colors.CopyTo(copy.Colors, 0);
            return copy;
        }
    }
}
