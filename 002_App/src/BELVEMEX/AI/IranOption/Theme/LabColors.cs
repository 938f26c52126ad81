/*
 * Supplies theme colours and the logo as a resource dictionary. The constructor reads
 * ThemeManager.IsLight once and picks the light or the dark table of key and colour pairs. It
 * stores each colour as a frozen SolidColorBrush under its key, then adds one raw Color and a logo
 * image. The static helpers expose the same tables and the logo path, so code outside the
 * dictionary can read colours for either theme.
 */
using BELVEMEX.AI.Enterprise.Ict.Presentation.Theming;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using App.Core;
using Localization;

namespace BELVEMEX.AI.IranOption.Theme
{
    public sealed class LabColors : ResourceDictionary
    {
        /// <summary>
        /// The contents are fixed at construction, so a later theme switch shows up only in a new
        /// instance.
        /// </summary>
        public LabColors()
        {
            foreach (var (key, color) in GetEntries(ThemeManager.IsLight))
            {
                var brush = new SolidColorBrush(color);
                brush.Freeze();
                // Indexer assignment replaces any value already stored under the same key.
                this[key] = brush;
            }
            // This key holds a Color rather than a brush, taken from the same table the brushes
            // came from.
            this[StringTable.StringEntry062()] = GetEntryColor(ThemeManager.IsLight, StringTable.StringEntry063());
            this[StringTable.StringEntry064()] = LoadLogo(ThemeManager.IsLight);
        }

        public const string LogoKey = "Lab.Logo";

        /// <summary>
        /// The path is one shared prefix followed by the light or the dark suffix.
        /// </summary>
        public static string GetLogoPath(bool light) =>
            StringTable.StringEntry065() + (light ? StringTable.StringEntry067() : StringTable.StringEntry066());

        private static ImageSource LoadLogo(bool light)
        {
            _ = Application.Current;
            var image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri(GetLogoPath(light));
            // OnLoad decodes the image fully during EndInit, and freezing then makes the bitmap
            // read-only and usable from any thread.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit(); image.Freeze();
            return image;
        }

        /// <summary>
        /// The dark and light tables list the same 25 keys in the same order, so every key resolves
        /// in both themes.
        /// </summary>
        private static readonly (string Key, Color Value)[] DarkEntries =
        [
            (StringTable.StringEntry063(), ToColor(0xFF0CB6C4u)),
            (StringTable.StringEntry068(), ToColor(0xFF153046u)),
            (StringTable.StringEntry069(), ToColor(0xFF1B3B56u)),
            (StringTable.StringEntry070(), ToColor(0xFF10283Cu)),
            (StringTable.StringEntry071(), ToColor(0xFF2B5370u)),
            (StringTable.StringEntry072(), ToColor(0xFFE3EEF3u)),
            (StringTable.StringEntry073(), ToColor(0xFF9FB6C4u)),
            (StringTable.StringEntry074(), ToColor(0xFF2E5671u)),
            (StringTable.StringEntry075(), ToColor(0xFF3F7290u)),
            (StringTable.StringEntry076(), ToColor(0xFF1C4A66u)),
            (StringTable.StringEntry077(), ToColor(0xFF135D70u)),
            (StringTable.StringEntry078(), ToColor(0xFF153046u)),
            (StringTable.StringEntry079(), ToColor(0xFFC9DCE6u)),
            (StringTable.StringEntry080(), ToColor(0xFF0B1C2Au)),
            (StringTable.StringEntry081(), ToColor(0xFF10283Cu)),
            (StringTable.StringEntry082(), ToColor(0xFF0CB6C4u)),
            (StringTable.StringEntry083(), ToColor(0xFF3CCAD5u)),
            (StringTable.StringEntry084(), ToColor(0xFF0A9AA6u)),
            (StringTable.StringEntry085(), ToColor(0xFF06202Eu)),
            (StringTable.StringEntry086(), ToColor(0xFF0CB6C4u)),
            (StringTable.StringEntry087(), ToColor(0xFF3FD18Cu)),
            (StringTable.StringEntry088(), ToColor(0xFF24445Cu)),
            (StringTable.StringEntry089(), ToColor(0xFFE3EEF3u)),
            (StringTable.StringEntry090(), ToColor(0xFF9FB6C4u)),
            (StringTable.StringEntry091(), ToColor(0xFF0F2537u))
        ];

        private static readonly (string Key, Color Value)[] LightEntries =
        [
            (StringTable.StringEntry063(), ToColor(0xFF08808Bu)),
            (StringTable.StringEntry068(), ToColor(0xFFFFFFFFu)),
            (StringTable.StringEntry069(), ToColor(0xFFEEF3F6u)),
            (StringTable.StringEntry070(), ToColor(0xFFFFFFFFu)),
            (StringTable.StringEntry071(), ToColor(0xFFCED7DEu)),
            (StringTable.StringEntry072(), ToColor(0xFF1F2A33u)),
            (StringTable.StringEntry073(), ToColor(0xFF5A6A76u)),
            (StringTable.StringEntry074(), ToColor(0xFFC3CDD4u)),
            (StringTable.StringEntry075(), ToColor(0xFF9EABB5u)),
            (StringTable.StringEntry076(), ToColor(0xFFE6F4F6u)),
            (StringTable.StringEntry077(), ToColor(0xFFCDEBEFu)),
            (StringTable.StringEntry078(), ToColor(0xFFF3F5F7u)),
            (StringTable.StringEntry079(), ToColor(0xFF46545Fu)),
            (StringTable.StringEntry080(), ToColor(0xFFFFFFFFu)),
            (StringTable.StringEntry081(), ToColor(0xFFF1F3F5u)),
            (StringTable.StringEntry082(), ToColor(0xFF0A9AA6u)),
            (StringTable.StringEntry083(), ToColor(0xFF0CB6C4u)),
            (StringTable.StringEntry084(), ToColor(0xFF0AA5B1u)),
            (StringTable.StringEntry085(), ToColor(0xFF06202Eu)),
            (StringTable.StringEntry086(), ToColor(0xFF08808Bu)),
            (StringTable.StringEntry087(), ToColor(0xFF2E7D32u)),
            (StringTable.StringEntry088(), ToColor(0xFFD3DBE1u)),
            (StringTable.StringEntry089(), ToColor(0xFF1F2A33u)),
            (StringTable.StringEntry090(), ToColor(0xFF5A6A76u)),
            (StringTable.StringEntry091(), ToColor(0xFFFFFFFFu))
        ];

        /// <summary>
        /// The chosen array itself is returned, typed as a read-only list.
        /// </summary>
        public static IReadOnlyList<(string Key, Color Value)> GetEntries(bool light) =>
            light ? LightEntries : DarkEntries;

        /// <summary>
        /// Single throws InvalidOperationException when the key is absent or appears more than once
        /// in the chosen table.
        /// </summary>
        public static Color GetEntryColor(bool light, string key) => GetEntries(light).Single(entry => entry.Key == key).Value;

        /// <summary>
        /// Each byte is taken by shifting and truncating: 0xFF0CB6C4 gives alpha 0xFF, red 0x0C,
        /// green 0xB6 and blue 0xC4.
        /// </summary>
        private static Color ToColor(uint argb) => Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
    }
}
