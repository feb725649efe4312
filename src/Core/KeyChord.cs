/*
 * Represents a keyboard shortcut as optional Ctrl, Shift and Alt flags plus one Windows
 * virtual-key code. Chords are built only through TryParse or FromVirtualKey. Both check a shared
 * name table that is built once, so only keys listed there can form a chord. Both store a
 * canonical display name, so ToString gives the same text whatever alias was used. IsExtended lets
 * a key sender pick out codes that need extended handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FXAutoCutPro.Core
{
    public sealed class KeyChord
    {
        /// <summary>
        /// Case-insensitive, so "del" and "DEL" both match, and several aliases share one code,
        /// such as Enter and Return both mapping to 13.
        /// </summary>
        private static readonly Dictionary<string, ushort> Names = BuildNames();

        public bool Ctrl { get; private set; }
        public bool Shift { get; private set; }
        public bool Alt { get; private set; }
        public ushort VirtualKey { get; private set; }
        public string KeyName { get; private set; }

        private KeyChord(bool ctrl, bool shift, bool alt, ushort vk, string keyName)
        {
            Ctrl = ctrl;
            Shift = shift;
            Alt = alt;
            VirtualKey = vk;
            KeyName = keyName;
        }

        public bool IsExtended
        {
            get
            {
                switch (VirtualKey)
                {
                    // Codes 33 to 40, 45, 46 and 111 are PageUp through Down, Insert, Delete and
                    // NumDivide in the name table.
                    case 33:
                    case 34:
                    case 35:
                    case 36:
                    case 37:
                    case 38:
                    case 39:
                    case 40:
                    case 45:
                    case 46:
                    case 111:
                    case 144:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public override string ToString()
        {
            var parts = new List<string>();
            if (Ctrl) parts.Add("Ctrl");
            if (Shift) parts.Add("Shift");
            if (Alt) parts.Add("Alt");
            parts.Add(KeyName);
            return string.Join("+", parts);
        }

        private static Dictionary<string, ushort> BuildNames()
        {
            var names = new Dictionary<string, ushort>(StringComparer.OrdinalIgnoreCase);
            // Letters and digits map to their own character code, so "A" becomes 65 and "0"
            // becomes 48.
            for (var c = 'A'; c <= 'Z'; c++) names[c.ToString()] = c;
            for (var c = '0'; c <= '9'; c++) names[c.ToString()] = c;
            // F1 to F24 become 112 to 135, and Num0 to Num9 become 96 to 105.
            for (var i = 1; i <= 24; i++) names["F" + i] = (ushort)(111 + i);
            for (var i = 0; i <= 9; i++) names["Num" + i] = (ushort)(96 + i);

            names["Space"] = 32;
            names["Enter"] = 13;
            names["Return"] = 13;
            names["Tab"] = 9;
            names["Esc"] = 27;
            names["Escape"] = 27;
            names["Backspace"] = 8;
            names["Back"] = 8;
            names["PageUp"] = 33;
            names["PgUp"] = 33;
            names["Prior"] = 33;
            names["PageDown"] = 34;
            names["PgDn"] = 34;
            names["Next"] = 34;
            names["End"] = 35;
            names["Home"] = 36;
            names["Left"] = 37;
            names["Up"] = 38;
            names["Right"] = 39;
            names["Down"] = 40;
            names["Insert"] = 45;
            names["Ins"] = 45;
            names["Delete"] = 46;
            names["Del"] = 46;
            names["Pause"] = 19;
            names["NumMultiply"] = 106;
            names["NumAdd"] = 107;
            names["NumSubtract"] = 109;
            names["NumDecimal"] = 110;
            names["NumDivide"] = 111;
            names[";"] = 186;
            names["="] = 187;
            names[","] = 188;
            names["-"] = 189;
            names["."] = 190;
            names["/"] = 191;
            names["`"] = 192;
            names["["] = 219;
            names["\\"] = 220;
            names["]"] = 221;
            names["'"] = 222;
            return names;
        }

        /// <summary>
        /// Aliased keys get a fixed name, so display does not depend on which alias the table
        /// lookup meets first; other codes take a table key holding that code.
        /// </summary>
        private static string CanonicalName(ushort vk)
        {
            switch (vk)
            {
                case 32: return "Space";
                case 13: return "Enter";
                case 27: return "Esc";
                case 8: return "Backspace";
                case 33: return "PageUp";
                case 34: return "PageDown";
                case 45: return "Insert";
                case 46: return "Delete";
                default:
                    return Names.Where(kv => kv.Value == vk).Select(kv => kv.Key).FirstOrDefault()
                           ?? "VK" + vk;
            }
        }

        public static bool TryParse(string text, out KeyChord chord)
        {
            chord = null;
            if (string.IsNullOrWhiteSpace(text))
                return false;

            // Splitting on '+' means a plus key cannot be named, and "Ctrl+" leaves an empty key
            // part that fails the lookup.
            var parts = text.Trim().Split('+').Select(s => s.Trim()).ToList();
            if (parts.Count == 0)
                return false;

            var ctrl = false;
            var shift = false;
            var alt = false;
            // The last part is the key and all earlier parts must be modifiers; one unknown word
            // rejects the whole text, and a repeated modifier does no harm. For example, "Shift +
            // alt + F5" gives Shift, Alt and code 116.
            var key = parts[parts.Count - 1];
            for (var i = 0; i < parts.Count - 1; i++)
            {
                switch (parts[i].ToLowerInvariant())
                {
                    case "ctrl":
                    case "control":
                        ctrl = true;
                        break;
                    case "shift":
                        shift = true;
                        break;
                    case "alt":
                        alt = true;
                        break;
                    default:
                        return false;
                }
            }

            ushort vk;
            if (!Names.TryGetValue(key, out vk))
                return false;

            chord = new KeyChord(ctrl, shift, alt, vk, CanonicalName(vk));
            return true;
        }

        public static KeyChord FromVirtualKey(ushort vk, bool ctrl, bool shift, bool alt)
        {
            // Returns null for any code not in the name table, so callers must check the result.
            if (!Names.ContainsValue(vk))
                return null;
            return new KeyChord(ctrl, shift, alt, vk, CanonicalName(vk));
        }
    }
}
