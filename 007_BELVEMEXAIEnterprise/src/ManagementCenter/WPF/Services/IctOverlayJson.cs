/*
 * Turns gap, structure, trendline, order-block, MSS, premium/discount, session and level data,
 * plus their visual settings, into JSON strings for the chart's script side. Each public method
 * handles one overlay kind. Each maps domain objects into anonymous objects, dictionaries or
 * arrays, casting decimals to double so prices become plain JSON numbers. Most calls pass a
 * camelCase naming policy. Since the hand-written names are already camelCase, the policy matters
 * only where a name comes from a member, as with ShowProjections. ComputeFormingLegPoint is the
 * one method that computes a structure point instead of serializing.
 */
using System.Text.Json;
using BELVEMEX.AI.Enterprise.Library;
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Services;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services;

/// <summary>
/// Schlanke JSON-Serialisierung für die ICT-Overlays im WebView2-ChartControl.
/// Bewusst separat vom Domain-Modell, damit die JS-Seite einen flachen,
/// camelCase-Vertrag bekommt.
/// </summary>
public static class IctOverlayJson
{
    /// <summary>
    /// Serialisiert Gaps und ermittelt zeitlich den ersten Mitigations-Close pro Gap.
    /// </summary>
    public static string SerializeGapsWithMitigationToJson(IEnumerable<GapDto> gaps, IReadOnlyList<CandleDto> candles)
    {
        // Startzeit -> Index shared map, statt IndexOf pro Gap (O(n*m) -> O(n))
        var timeToIndex = new Dictionary<long, int>(candles.Count);
        // One pass builds a lookup from candle time to candle index, so each gap finds its start
        // candle in constant time. If two candles share a time, the later index overwrites the
        // earlier one.
        for (var i = 0; i < candles.Count; i++)
            timeToIndex[candles[i].Time] = i;

        // Select is lazy, so FindGapMitigationTime runs for each gap only while JsonSerializer
        // walks the sequence. The candles and the lookup must stay unchanged until Serialize
        // returns.
        var mapped = gaps.Select(g =>
        {
            // isMitigated is passed through from the gap as is. mitigationTime is null whenever
            // the scan below finds no touching candle, even if the flag is set.
            return new
            {
                startTime = g.StartTime,
                topPrice = (double)g.TopPrice,
                bottomPrice = (double)g.BottomPrice,
                type = g.Type.ToString(),
                color = g.Color,
                isMitigated = g.IsMitigated,
                mitigationTime = FindGapMitigationTime(g, candles, timeToIndex)
            };
        });

        return JsonSerializer.Serialize(mapped, new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        });
    }

    /// <summary>
    /// Gibt die Zeit der ersten Kerze ab der dritten Kerze des Gaps zurück, die das Gap erreicht
    /// (Bullish: Low bis zur Unterkante, Bearish: High bis zur Oberkante),
    /// oder null falls das Gap in diesem Datensatz nicht mitigiert wurde.
    /// </summary>
    private static long? FindGapMitigationTime(GapDto gap, IReadOnlyList<CandleDto> candles, Dictionary<long, int> timeToIndex)
    {
        // Only gaps already flagged as mitigated get a time; for all others the candle scan is
        // skipped entirely.
        if (!gap.IsMitigated) return null;
        // A gap whose start time is not among the given candles, for example because it lies
        // before the loaded range, gets no mitigation time.
        if (!timeToIndex.TryGetValue(gap.StartTime, out var gapIndex)) return null;

        // The scan starts two candles after the gap's start candle, at the third candle of the
        // gap. If the gap starts at index 10, the search begins at index 12, and candles 10 and 11
        // can never count as touching it.
        for (var i = gapIndex + 2; i < candles.Count; i++)
        {
            var bar = candles[i];
            // A bullish gap counts as reached when a low drops to or below its bottom; every other
            // gap type is checked against the top with the high. Example: bullish gap with bottom
            // 100, a candle low of 99.5 gives touched = true, and that candle's time is returned.
            var touched = gap.Type == GapType.Bullish
                ? bar.Low <= gap.BottomPrice
                : bar.High >= gap.TopPrice;

            if (touched)
                return bar.Time;
        }

        return null;
    }

    /// <summary>
    /// Serialisiert die FVG-Visualisierungseinstellungen für JS.
    /// </summary>
    public static string SerializeFvgSettingsToJson(FvgVisualSettings fvg)
    {
        // Any render order other than Foreground, including values added later, is sent as
        // "background".
        var renderOrder = fvg.RenderOrder == FvgRenderOrder.Foreground ? "foreground" : "background";
        var boxOpacity = fvg.BoxOpacity;
        var lineOpacity = fvg.LineOpacity;
        var bullishColor = fvg.BullishColor;
        var bearishColor = fvg.BearishColor;
        var lineThickness = fvg.LineThickness;
        // Unknown line styles fall back to "dashed", unlike the trendline and zig-zag mappings
        // below, which fall back to "solid".
        var lineStyle = fvg.LineStyle switch
        {
            FvgLineStyle.Solid => "solid",
            FvgLineStyle.Dashed => "dashed",
            FvgLineStyle.Dotted => "dotted",
            _ => "dashed"
        };

        // The JSON keys come from the local names. fvg.ShowProjections keeps its member name and
        // becomes "showProjections" only through the camelCase policy.
        return JsonSerializer.Serialize(new
        {
            renderOrder, boxOpacity, lineOpacity, bullishColor,
            bearishColor, lineThickness, lineStyle, fvg.ShowProjections
        }, new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        });
    }

    /// <summary>
    /// Emits one marker object per structure point, with marker position, color and shape taken
    /// from the point's own helper methods.
    /// </summary>
    public static string SerializeMarketStructureToJson(IEnumerable<MarketStructurePoint> points)
    {
        // Points whose Structure is None are dropped. This includes the unconfirmed point built by
        // ComputeFormingLegPoint, so that point never appears in this output.
        return JsonSerializer.Serialize(
            points.Where(p => p.Structure != StructureType.None).Select(p =>
                new
                {
                    time = p.Time,
                    markerPosition = p.GetMarkerPosition(),
                    color = p.GetColor(),
                    markerShape = p.GetMarkerShape(),
                    type = p.Structure.ToString(),
                    price = (double)p.Price,
                    isConfirmed = p.IsConfirmed
                }),
            new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            });
    }

    /// <summary>
    /// Each trendline becomes a start/end pair of time and price plus its type, broken flag and the
    /// color the DTO itself reports.
    /// </summary>
    public static string SerializeTrendlinesToJson(IEnumerable<TrendlineDto> trendlines)
    {
        return JsonSerializer.Serialize(
            trendlines.Select(t =>
                new
                {
                    startTime = t.StartTime,
                    startPrice = (double)t.StartPrice,
                    endTime = t.EndTime,
                    endPrice = (double)t.EndPrice,
                    type = t.Type.ToString(),
                    isBroken = t.IsBroken,
                    color = t.GetColor()
                }),
            new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            });
    }

    public static string SerializeTrendlineSettingsToJson(TrendlineVisualSettings trendlines)
    {
        // Values are copied into locals so the anonymous object's property names, and with them
        // the JSON keys, match these local names (tlStyle, showBOS and so on).
        var showTrendlines = trendlines.ShowTrendlines;
        var supportColor = trendlines.SupportColor;
        var resistanceColor = trendlines.ResistanceColor;
        var thickness = trendlines.TrendlineThickness;
        // Trendline styles default to "solid", while the BOS line style below defaults to
        // "dashed". The two fallbacks differ on purpose of the code as written.
        var tlStyle = trendlines.TrendlineStyle switch
        {
            TrendlineStyle.Solid => "solid",
            TrendlineStyle.Dashed => "dashed",
            TrendlineStyle.Dotted => "dotted",
            _ => "solid"
        };
        var tlOpacity = trendlines.TrendlineOpacity;
        var showBOS = trendlines.ShowBOS;
        var bullishBosColor = trendlines.BullishBOSColor;
        var bearishBosColor = trendlines.BearishBOSColor;
        var bosThickness = trendlines.BOSLineThickness;
        var bosStyle = trendlines.BOSLineStyle switch
        {
            BOSLineStyle.Solid => "solid",
            BOSLineStyle.Dashed => "dashed",
            BOSLineStyle.Dotted => "dotted",
            _ => "dashed"
        };
        var bosOpacity = trendlines.BOSOpacity;
        var showBosLabels = trendlines.ShowBOSLabels;

        // The camelCase policy leaves names that already start lowercase unchanged, so "showBOS"
        // and "tlStyle" reach the script exactly as spelled here.
        return JsonSerializer.Serialize(new
        {
            showTrendlines, supportColor, resistanceColor, thickness,
            tlStyle, tlOpacity, showBOS, bullishBosColor, bearishBosColor,
            bosThickness, bosStyle, bosOpacity, showBosLabels
        }, new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        });
    }

    /// <summary>
    /// Each BOS event is sent with its time, price, break price, type name and the color from the
    /// DTO.
    /// </summary>
    public static string SerializeBOSToJson(IEnumerable<BreakOfStructureDto> bosEvents)
    {
        return JsonSerializer.Serialize(
            bosEvents.Select(bos => new
            {
                time = bos.Time,
                price = (double)bos.Price,
                breakPrice = (double)bos.BreakPrice,
                type = bos.Type.ToString(),
                color = bos.GetColor()
            }),
            new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase });
    }

    public static string SerializeCHOCHToJson(IEnumerable<ChangeOfCharacterDto> chochEvents)
    {
        // The label arrow is chosen from the type alone: BullishReversal gets the up arrow, every
        // other CHOCH type gets the down arrow.
        return JsonSerializer.Serialize(
            chochEvents.Select(choch => new
            {
                time = choch.Time,
                price = (double)choch.Price,
                breakPrice = (double)choch.BreakPrice,
                type = choch.Type.ToString(),
                color = choch.GetColor(),
                previousTrend = choch.PreviousTrend,
                label = choch.Type == CHOCHType.BullishReversal ? "CHOCH↗" : "CHOCH↘"
            }),
            new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase });
    }

    /// <summary>
    /// Every order block carries a full copy of the shared settings, so the script can draw each
    /// box without a separate settings object.
    /// </summary>
    public static string SerializeOrderBlocksToJson(
        IEnumerable<OrderBlockDto> orderBlocks,
        OrderBlockVisualSettings settings)
    {
        // Fill color and label depend only on whether the type is Bullish. Any other type uses the
        // bearish color and the down arrow. Border style and render order are the enum names
        // lowercased.
        return JsonSerializer.Serialize(
            orderBlocks.Select(ob => new
            {
                startTime = ob.StartTime,
                topPrice = (double)ob.TopPrice,
                bottomPrice = (double)ob.BottomPrice,
                midLevel = (double)ob.GetMidLevel(),
                type = ob.Type.ToString(),
                fillColor = ob.Type == OrderBlockType.Bullish ? settings.BullishColor : settings.BearishColor,
                isMitigated = ob.IsMitigated,
                mitigationPercent = (double)ob.MitigationPercent,
                hasBos = ob.HasBOS,
                hasFvg = ob.HasFVG,
                label = ob.Type == OrderBlockType.Bullish ? "OB↑" : "OB↓",
                // settings
                boxOpacity = settings.BoxOpacity,
                borderOpacity = settings.BorderOpacity,
                borderThickness = settings.BorderThickness,
                borderStyle = settings.BorderStyle.ToString().ToLowerInvariant(),
                showMidLevel = settings.ShowMidLevel,
                midLevelOpacity = settings.MidLevelOpacity,
                showLabels = settings.ShowLabels,
                renderOrder = settings.RenderOrder.ToString().ToLowerInvariant()
            }),
            new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            });
    }

    public static string SerializeMtfOrderBlocksToJson(
        IReadOnlyDictionary<KlineInterval, List<OrderBlockDto>> mtfOrderBlocks,
        MtfOrderBlockSettings settings)
    {
        // Entries are built as string-keyed dictionaries. The naming policy does not rename
        // dictionary keys, so the keys written here are the exact JSON names.
        var result = new List<Dictionary<string, object?>>();

        foreach (var kvp in mtfOrderBlocks)
        {
            var interval = kvp.Key;
            var orderBlocks = kvp.Value;

            // Timeframes without a matching config are skipped along with all their order blocks.
            // If several configs share an interval, the first one wins.
            var config = settings.TimeFrameConfigs.FirstOrDefault(c => c.Interval == interval);
            if (config == null) continue;

            foreach (var ob in orderBlocks)
            {
                // Per-timeframe look comes from the config, and the mid-level opacity is derived
                // from it: a config opacity of 0.5 gives midLevelOpacity 0.4. When timeframe
                // labels are off, the label is an empty string rather than absent.
                result.Add(new Dictionary<string, object?>
                {
                    ["startTime"] = ob.StartTime,
                    ["topPrice"] = (double)ob.TopPrice,
                    ["bottomPrice"] = (double)ob.BottomPrice,
                    ["midLevel"] = (double)ob.GetMidLevel(),
                    ["type"] = ob.Type.ToString(),
                    ["isMitigated"] = ob.IsMitigated,
                    ["mitigationPercent"] = (double)ob.MitigationPercent,
                    ["showLabel"] = true,
                    ["tfLabel"] = config.DisplayName,
                    ["tfColor"] = config.Color,
                    ["tfOpacity"] = config.Opacity,
                    ["borderColor"] = config.Opacity + 0.2,
                    ["tfThickness"] = config.BorderThickness,
                    ["tfStyle"] = config.BorderStyle.ToString().ToLowerInvariant(),
                    ["tfCornerRadius"] = config.CornerRadius,
                    ["showMidLevel"] = true,
                    ["midLevelOpacity"] = config.Opacity * 0.8,
                    ["showLabels"] = settings.ShowTimeFrameLabels,
                    ["label"] = settings.ShowTimeFrameLabels
                        ? config.DisplayName + (ob.Type == OrderBlockType.Bullish ? "↑" : "↓")
                        : "",
                    ["renderOrder"] = "background"
                });
            }
        }

        return JsonSerializer.Serialize(result, new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        });
    }

    /// <summary>
    /// Each MSS zone is flattened to one-letter price and time keys (t, e, h, l, c, o) plus the
    /// settings copied in. The script must read these short names.
    /// </summary>
    public static string SerializeMssToJson(List<MssDto> mssZones, MssVisualSettings settings)
    {
        var mapped = mssZones.Select(m =>
        {
            var t = m.StartTime;
            var e = m.EndTime;
            var h = (double)m.HighPrice;
            var l = (double)m.LowPrice;
            var c = (double)m.ClosePrice;
            var o = (double)m.OpenPrice;
            var type = m.Type.ToString();
            var fillColor = m.Type == MssType.Bullish ? settings.BullishColor : settings.BearishColor;
            var label = m.Type == MssType.Bullish ? "MSS↑" : "MSS↓";
            var boxOpacity = settings.BoxOpacity;
            var borderOpacity = settings.BorderOpacity;
            var borderThickness = settings.BorderThickness;
            // Unknown border styles map to "dashed". The render order is "background" only for
            // Background and "foreground" for anything else.
            var borderStyle = settings.BorderStyle switch
            {
                OrderBlockBorderStyle.Solid => "solid",
                OrderBlockBorderStyle.Dashed => "dashed",
                OrderBlockBorderStyle.Dotted => "dotted",
                _ => "dashed"
            };
            var showArrows = settings.ShowArrows;
            var showLabels = settings.ShowLabels;
            var renderOrder = settings.RenderOrder == OrderBlockRenderOrder.Background ? "background" : "foreground";

            return new {
                t, e, h, l, c, o, type, fillColor, label,
                boxOpacity, borderOpacity, borderThickness, borderStyle,
                showArrows, showLabels, renderOrder
            };
        });

        // No naming policy is passed here. The local names are already lowercase, so the JSON keys
        // match them exactly.
        return JsonSerializer.Serialize(mapped);
    }

    /// <summary>
    /// Produces a single object, not an array, describing one premium/discount range: its high,
    /// low, equilibrium price, the times of the high and low, and the zone styling.
    /// </summary>
    public static string SerializePremiumDiscountToJson(
        PremiumDiscountResult result,
        PremiumDiscountVisualSettings settings)
    {
        var h = (double)result.HighPrice;
        var l = (double)result.LowPrice;
        var eq = (double)result.Equilibrium;
        var highTime = result.HighTime;
        var lowTime = result.LowTime;
        var premiumColor = settings.PremiumColor;
        var discountColor = settings.DiscountColor;
        var zoneOpacity = settings.ZoneOpacity;
        var equilibriumColor = settings.EquilibriumColor;
        var eqOpacity = settings.EquilibriumOpacity;
        var eqThickness = settings.EquilibriumThickness;
        var showLabels = settings.ShowLabels;

        // As in the MSS method, keys are the local names (h, l, eq) because no naming policy is
        // supplied.
        return JsonSerializer.Serialize(new
        {
            h, l, eq, highTime, lowTime, premiumColor,
            discountColor, zoneOpacity, equilibriumColor,
            eqOpacity, eqThickness, showLabels
        });
    }

    /// <summary>
    /// Session-Boxen (London/NewYork/Tokyo/Sydney/Frankfurt + ICT-Sessions).
    /// Setzt auch <c>showIctSessionNotification</c>.
    /// </summary>
    public static string SerializeSessionSettingsToJson(SessionVisualSettings sessions)
    {
        // The ICT session start and end minutes come from the settings' own window conversion, not
        // from the individual color or visibility properties.
        var ictWindows = sessions.ToKillZoneWindows();
        var london = sessions.LondonColor;
        var londonOp = sessions.LondonOpacity;
        var ny = sessions.NewYorkColor;
        var nyOp = sessions.NewYorkOpacity;
        var tokyo = sessions.TokyoColor;
        var tokyoOp = sessions.TokyoOpacity;
        var sydney = sessions.SydneyColor;
        var sydneyOp = sessions.SydneyOpacity;
        var frankfurt = sessions.FrankfurtColor;
        var frankfurtOp = sessions.FrankfurtOpacity;
        var showIctLondon = sessions.ShowIctLondonSession;
        var ictLondonColor = sessions.IctLondonColor;
        var ictLondonOp = sessions.IctLondonOpacity;
        var showIctNewYork = sessions.ShowIctNewYorkSession;
        var ictNyColor = sessions.IctNewYorkColor;
        var ictNyOp = sessions.IctNewYorkOpacity;
        var showIctAsia = sessions.ShowIctAsiaSession;
        var ictAsiaColor = sessions.IctAsiaColor;
        var ictAsiaOp = sessions.IctAsiaOpacity;
        var showIctNewYorkPm = sessions.ShowIctNewYorkPmSession;
        var ictNewYorkPmColor = sessions.IctNewYorkPmColor;
        var ictNewYorkPmOp = sessions.IctNewYorkPmOpacity;
        var ictLondonStart = ictWindows.LondonStartMinutes;
        var ictLondonEnd = ictWindows.LondonEndMinutes;
        var ictNyStart = ictWindows.NewYorkStartMinutes;
        var ictNyEnd = ictWindows.NewYorkEndMinutes;
        var ictNewYorkPmStart = ictWindows.NewYorkPmStartMinutes;
        var ictNewYorkPmEnd = ictWindows.NewYorkPmEndMinutes;
        var ictAsiaStart = ictWindows.AsiaStartMinutes;
        var ictAsiaEnd = ictWindows.AsiaEndMinutes;
        var showIctSessionNotification = sessions.ShowIctSessionNotification;
        var showLabels = sessions.ShowLabels;
        var chartTimezone = sessions.ChartTimezone;

        // The show flags for the five classic sessions are fixed to false, while their colors and
        // opacities are still sent. Only the ICT sessions can be switched on through these
        // settings.
        return JsonSerializer.Serialize(new
        {
            showLondon = false, londonColor = london, londonOpacity = londonOp,
            showNewYork = false, newYorkColor = ny, newYorkOpacity = nyOp,
            showTokyo = false, tokyoColor = tokyo, tokyoOpacity = tokyoOp,
            showSydney = false, sydneyColor = sydney, sydneyOpacity = sydneyOp,
            showFrankfurt = false, frankfurtColor = frankfurt, frankfurtOpacity = frankfurtOp,
            showIctLondonSession = showIctLondon, ictLondonColor, ictLondonOpacity = ictLondonOp,
            showIctNewYorkSession = showIctNewYork, ictNewYorkColor = ictNyColor, ictNewYorkOpacity = ictNyOp,
            showIctAsiaSession = showIctAsia, ictAsiaColor, ictAsiaOpacity = ictAsiaOp,
            showIctNewYorkPmSession = showIctNewYorkPm, ictNewYorkPmColor, ictNewYorkPmOpacity = ictNewYorkPmOp,
            ictLondonStartMinutes = ictLondonStart, ictLondonEndMinutes = ictLondonEnd,
            ictNewYorkStartMinutes = ictNyStart, ictNewYorkEndMinutes = ictNyEnd,
            ictNewYorkPmStartMinutes = ictNewYorkPmStart, ictNewYorkPmEndMinutes = ictNewYorkPmEnd,
            ictAsiaStartMinutes = ictAsiaStart, ictAsiaEndMinutes = ictAsiaEnd,
            showIctSessionNotification,
            showLabels, chartTimezone
        }, new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        });
    }

    /// <summary>
    /// Berechnet den aktuell laufenden "Forming Leg"-Punkt aus den letzten Swing-Points.
    /// Nutzt die CandleDto-Liste als Preisquelle. Wenn der letzte Swing ein Low ist, suchen wir
    /// ab der Kerze nach dem Swing-Low das höchste High, sonst das tiefste Low.
    /// </summary>
    public static MarketStructurePoint? ComputeFormingLegPoint(
        IReadOnlyList<CandleDto> candles,
        IReadOnlyList<MarketStructurePoint> pivots)
    {
        // With no pivots or no candles there is no running leg, so null is returned.
        if (pivots.Count == 0 || candles.Count == 0) return null;

        var lastPivot = pivots[^1];
        // The leg begins on the candle after the last pivot. If that pivot is the last candle,
        // startIdx equals candles.Count and the method returns null. A negative CandleIndex below
        // -1 is rejected the same way.
        var startIdx = lastPivot.CandleIndex + 1;
        if (startIdx < 0 || startIdx >= candles.Count) return null;
        var lastSwingWasLow = lastPivot.Type == SwingType.Low;

        // Ab der Kerze nach dem letzten Pivot das Extrem des laufenden Legs suchen
        // (nach einem Swing-Low das höchste High, nach einem Swing-High das tiefste Low).
        var extremeIdx = startIdx;
        // The first candle of the leg seeds the extreme. The strict comparison in the loop keeps
        // the earliest candle on ties. Example: after a swing low at index 5, highs of 10, 12, 12
        // at indices 6 to 8 give extremeIdx 7 and price 12.
        var extremePrice = lastSwingWasLow ? candles[startIdx].High : candles[startIdx].Low;
        for (var i = startIdx + 1; i < candles.Count; i++)
        {
            var extreme = lastSwingWasLow ? candles[i].High : candles[i].Low;
            if (lastSwingWasLow ? extreme > extremePrice : extreme < extremePrice)
            {
                extremeIdx = i;
                extremePrice = extreme;
            }
        }

        // The point has the opposite swing type of the last pivot, is marked unconfirmed, and has
        // Structure None, so SerializeMarketStructureToJson filters it out. It is only useful
        // where points are passed on without that filter, such as the zig-zag output.
        return new MarketStructurePoint
        {
            Time = candles[extremeIdx].Time,
            Price = extremePrice,
            Type = lastSwingWasLow ? SwingType.High : SwingType.Low,
            Structure = StructureType.None,
            CandleIndex = extremeIdx,
            IsConfirmed = false
        };
    }

    public static string SerializeZigZagToJson(
        IEnumerable<MarketStructurePoint> points,
        TrendlineVisualSettings settings)
    {
        // The points are mapped lazily and enumerated once during serialization; each keeps only
        // time, price and swing type.
        var mapped = points.Select(p => new
        {
            time = p.Time,
            price = (double)p.Price,
            type = p.Type.ToString()
        });

        // The output is one object with a points array and a shared style. Unknown zig-zag styles
        // become "solid".
        return JsonSerializer.Serialize(new
        {
            points = mapped,
            style = new
            {
                color = settings.ZigZagColor,
                thickness = settings.ZigZagThickness,
                opacity = settings.ZigZagOpacity,
                style = settings.ZigZagStyle switch
                {
                    ZigZagLineStyle.Solid => "solid",
                    ZigZagLineStyle.Dashed => "dashed",
                    ZigZagLineStyle.Dotted => "dotted",
                    _ => "solid"
                }
            }
        }, new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        });
    }

    /// <summary>
    /// Each level looks up its style by timeframe through LastCandleExtremeLevels.StyleFor, and its
    /// start time is sent as Unix seconds. ToArray evaluates the sequence before serialization. No
    /// naming policy is passed, and none is needed since the keys are already camelCase.
    /// </summary>
    public static string SerializeLastCandleExtremesToJson(IEnumerable<LastCandleExtremeLevel> levels, IReadOnlyList<LastCandleExtremeStyleV1> styles)
        => JsonSerializer.Serialize(levels.Select(level => { var style = LastCandleExtremeLevels.StyleFor(level.Timeframe, styles); return new { price = level.Price, time = level.StartTimeUtc.ToUnixTimeSeconds(), color = style.Color, lineWidth = style.LineWidth, dashPattern = style.DashPattern, label = level.Label }; }).ToArray());
}
