/*
 * Holds a fixed lookup from English option labels to their translated text, with both sides read
 * from StringTable entries, plus a marker suffix for persisted display strings.
 */
using System.Collections.Generic;
using Localization;

namespace App.Core;

/// <summary>
/// The dictionary is built once, when the class is first used. Keys compare ordinally, so a label
/// that differs only in case or culture form finds no match. Entries are set through the indexer,
/// so if two keys resolve to the same text, the later pair silently wins.
/// </summary>
internal static class LabelMap
{
    /// <summary>
    /// Marker suffix for persisted display strings.
    /// </summary>
    public const string Mark = " (؟)";

    /// <summary>Translations keyed by the English option labels.</summary>
    public static readonly IReadOnlyDictionary<string, string> ByLabel = new Dictionary<string, string>(System.StringComparer.Ordinal)
    {
        [StringTable.StringEntry099()] = StringTable.StringEntry100(),
        [StringTable.StringEntry101()] = StringTable.StringEntry102(),
        [StringTable.StringEntry103()] = StringTable.StringEntry104(),
        [StringTable.StringEntry105()] = StringTable.StringEntry106(),
        [StringTable.StringEntry107()] = StringTable.StringEntry108(),
        [StringTable.StringEntry109()] = StringTable.StringEntry110(),
        [StringTable.StringEntry111()] = StringTable.StringEntry112(),
        [StringTable.StringEntry113()] = StringTable.StringEntry114(),
        [StringTable.StringEntry115()] = StringTable.StringEntry116(),
        [StringTable.StringEntry117()] = StringTable.StringEntry118(),
        [StringTable.StringEntry119()] = StringTable.StringEntry120(),
        [StringTable.StringEntry121()] = StringTable.StringEntry122(),
        [StringTable.StringEntry123()] = StringTable.StringEntry124(),
        [StringTable.StringEntry125()] = StringTable.StringEntry126(),
        [StringTable.StringEntry127()] = StringTable.StringEntry128(),
    };
}
