// Stand-in for the Xbox 360's screen, speakers and pad motors: what they would show, play or do
// is printed on the console. Not the XNA Framework; see README.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
    internal static class Host
    {
        /// <summary>Frames run so far; each event printed says in which frame it happened.</summary>
        internal static int Frame;

        static readonly List<string> screen = new List<string>();
        static readonly List<int> counts = new List<int>();
        static string lastKey;

        internal static void Say(string what)
        {
            Console.WriteLine("frame " + Frame + ": " + what);
        }

        /// <summary>Starts a new picture on the screen.</summary>
        internal static void ClearScreen()
        {
            screen.Clear();
            counts.Clear();
            lastKey = null;
        }

        /// <summary>Adds what was drawn; draws with the same key in a row collapse into one line with a count.</summary>
        internal static void Show(string key, string what)
        {
            if (key != null && key == lastKey)
            {
                counts[counts.Count - 1]++;
                return;
            }
            lastKey = key;
            screen.Add(what);
            counts.Add(1);
        }

        internal static void PrintScreen()
        {
            Console.WriteLine("--- frame " + Frame + " (" + Text(Frame / 60f) + " s) ---");
            for (int i = 0; i < screen.Count; i++)
            {
                Console.WriteLine("  " + screen[i] + (counts[i] > 1 ? " x" + counts[i] : ""));
            }
        }

        internal static string Text(float value)
        {
            // rounded first, so that no "-0" is printed
            return (Math.Round(value, 2) + 0f).ToString("0.##", CultureInfo.InvariantCulture);
        }

        internal static string Text(Vector3 v)
        {
            return "(" + Text(v.X) + ", " + Text(v.Y) + ", " + Text(v.Z) + ")";
        }
    }
}
