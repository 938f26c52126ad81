using System.Windows.Media;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

namespace App.Core;

/// <summary>
/// The lab's P&amp;L matrix as the window draws it: one column per date, one row per expected
/// price, each cell with its text, value, colours and tooltip. Without rows it is an empty state
/// whose caveat says why.
/// </summary>
internal sealed record MatrixTable(string Title, IReadOnlyList<HeatmapColumn> Columns, IReadOnlyList<MatrixRow> Rows,
    string Caveat, string Example)
{
    /// <summary>The matrix gate's empty state carries no caption of its own; the window's fixed hint shows.</summary>
    public const string PricingUnavailableCaption = "";

    /// <summary>The unit the values are in when the chain names none: rial, the unit prices arrive in.</summary>
    public static string MoneyUnit => IranOptionPriceText.Unit(true);

    public bool HasData => Columns.Count > 0 && Rows.Count > 0;

    /// <summary>An empty table whose caveat is the given reason.</summary>
    public static MatrixTable Empty(string caveat) => new(string.Empty, [], [], caveat, string.Empty);
}

/// <summary>One date column: the short date under its head, the tooltip, and whether it is expiry.</summary>
internal sealed record HeatmapColumn(DateOnly Date, string Sub, string Head, string Tooltip, bool IsExpiry);

/// <summary>One expected price: its text, the marker (current price or a leg's strike) and its cells.</summary>
internal sealed record MatrixRow(decimal Price, string PriceText, string Marker, IReadOnlyList<MatrixCell> Cells);

/// <summary>One cell: the shown text, the value (null where the model gives none), colours and tooltip.</summary>
internal sealed record MatrixCell(string Text, decimal? Value, Color Background, Color Foreground, string Tooltip);
