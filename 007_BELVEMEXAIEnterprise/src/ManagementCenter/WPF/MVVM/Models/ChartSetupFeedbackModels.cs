/*
 * Defines the enums that chart setup settings pick from: the logo corner, whether zones draw
 * behind or in front, and line or border styles for each overlay kind. Every member has an
 * explicit number. Most enums also give each member a lowercase JSON name, so settings can be
 * stored as numbers or as strings.
 */
using System.Text.Json.Serialization;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

/// <summary>
/// Unlike the enums below, these members carry no JSON names. Values 0 to 3 run clockwise from the
/// top-right corner.
/// </summary>
public enum ChartLogoPosition
{
    TopRight = 0,
    TopLeft = 1,
    BottomRight = 2,
    BottomLeft = 3
}

/// <summary>
/// With string enum conversion, "background" and "foreground" stand for 0 and 1. Numeric JSON uses
/// the explicit values.
/// </summary>
public enum FvgRenderOrder
{
    /// <summary>Mum gövdeleri üstte (varsayılan).</summary>
    [JsonPropertyName("background")]
    Background = 0,

    [JsonPropertyName("foreground")]
    Foreground = 1
}

public enum OrderBlockRenderOrder
{
    [JsonPropertyName("background")]
    Background = 0,

    [JsonPropertyName("foreground")]
    Foreground = 1
}

/// <summary>
/// The style enums share the same names, numbers and JSON tokens, so a stored "dashed" means 1 in
/// each of them.
/// </summary>
public enum FvgLineStyle
{
    [JsonPropertyName("solid")]
    Solid = 0,

    [JsonPropertyName("dashed")]
    Dashed = 1,

    [JsonPropertyName("dotted")]
    Dotted = 2
}

public enum OrderBlockBorderStyle
{
    [JsonPropertyName("solid")]
    Solid = 0,

    [JsonPropertyName("dashed")]
    Dashed = 1,

    [JsonPropertyName("dotted")]
    Dotted = 2
}

public enum BOSLineStyle
{
    [JsonPropertyName("solid")]
    Solid = 0,

    [JsonPropertyName("dashed")]
    Dashed = 1,

    [JsonPropertyName("dotted")]
    Dotted = 2
}

public enum TrendlineStyle
{
    [JsonPropertyName("solid")]
    Solid = 0,

    [JsonPropertyName("dashed")]
    Dashed = 1,

    [JsonPropertyName("dotted")]
    Dotted = 2
}

public enum ZigZagLineStyle
{
    [JsonPropertyName("solid")]
    Solid = 0,

    [JsonPropertyName("dashed")]
    Dashed = 1,

    [JsonPropertyName("dotted")]
    Dotted = 2
}
