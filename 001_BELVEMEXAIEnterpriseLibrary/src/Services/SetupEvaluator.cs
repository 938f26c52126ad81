/*
 * Turns a stored setup version into a trading signal for a candle series. Evaluate parses the
 * version's JSON entry rules into conditions. It runs each condition's registered indicator with
 * merged parameters and matches the result fields against the condition's operator and value. It
 * then gates on required and minimum match counts. A signal is built only when these pass:
 * direction is inferred from matched results, and entry, stop and take-profit levels come from
 * their price levels and the exit-rule JSON. The score and descriptive text come from the same
 * condition results.
 */
using System.Globalization;
using System.Text.Json;
using BELVEMEX.AI.Enterprise.Database.Models;
using BELVEMEX.AI.Enterprise.Library.Indicators;
using BELVEMEX.AI.Enterprise.Library.Models;

namespace BELVEMEX.AI.Enterprise.Library.Services;

/// <summary>
/// Evaluates versioned setup rules against indicator blocks.
/// Parses EntryRulesJson condition groups, evaluates each indicator block
/// with merged parameters, and produces a TradingSetupSignal when conditions match.
/// </summary>
public static class SetupEvaluator
{
    /// <summary>
    /// Evaluates a setup version against a set of candles and produces a trading signal.
    /// </summary>
    public static TradingSetupSignal? Evaluate(
        IReadOnlyList<CandleDto> candles,
        TradingSetupVersion version,
        TradingSetup setup,
        string symbol,
        string timeframe,
        int swingStrength = 5)
    {
        // Fewer than 15 candles yields no signal before any JSON is parsed.
        if (candles.Count < 15)
            return null;

        // Parse entry rules into conditions
        var conditionGroup = ParseConditionGroup(version.EntryRulesJson);
        if (conditionGroup == null || conditionGroup.Conditions.Count == 0)
            return null;

        // Evaluate all conditions
        var conditionResults = new List<ConditionResult>();
        foreach (var condition in conditionGroup.Conditions)
        {
            var indicator = IndicatorRegistry.Get(condition.Indicator);
            if (indicator == null)
                continue;

            // The version-wide parameters are parsed again for each condition, so every condition
            // starts from its own fresh dictionary. Per-condition params override the global ones,
            // and swingStrength then overrides both.
            var mergedParams = MergeParameters(
                ParseParameters(version.ParametersJson),
                condition.Params);
            mergedParams["swingStrength"] = swingStrength;

            var result = indicator.Evaluate(candles, mergedParams);
            // The condition's value is compared as text against the indicator's named field. See
            // EvaluateCondition for the operator forms.
            var isMatch = EvaluateCondition(result, condition.Field, condition.Operator, condition.Value);

            conditionResults.Add(new ConditionResult
            {
                Condition = condition,
                IndicatorResult = result,
                IsMatch = isMatch
            });
        }

        // Reached when every condition names an indicator the registry does not return.
        if (conditionResults.Count == 0)
            return null;

        // Check required conditions
        if (conditionResults.Any(r => r.Condition.Required && !r.IsMatch))
            return null;

        // Count matches
        var matchCount = conditionResults.Count(r => r.IsMatch);
        // A MinRequired of 0 or less means every parsed condition must match. Conditions skipped
        // for an unregistered indicator still count toward that total but can never add a match.
        var totalRequired = conditionGroup.MinRequired > 0
            ? conditionGroup.MinRequired
            : conditionGroup.Conditions.Count;

        if (matchCount < totalRequired)
            return null;

        // Determine direction from indicator fields
        var direction = DetermineDirection(conditionResults);

        // Calculate exit levels
        var exitRules = ParseExitRules(version.ExitRulesJson);
        var (stopLoss, tp1, tp2) = CalculateExitLevels(exitRules, conditionResults, candles, direction);

        // Calculate score
        var totalWeight = conditionResults.Sum(r => r.Condition.Weight);
        var matchWeight = conditionResults.Where(r => r.IsMatch).Sum(r => r.Condition.Weight);
        // Weights are doubles, so the ratio is fractional before scaling to 1–5. Example: weights
        // 1, 1 and 2 with the second and third matched gives 3/4 × 5 = 3.75, which rounds up to 4.
        // Zero total weight gives 1.
        var rawScore = totalWeight > 0 ? (int)Math.Ceiling((matchWeight / totalWeight) * 5) : 1;

        var currentPrice = candles[^1].Close;
        // CalculateExitLevels makes this same deterministic call, so the stop and targets are
        // measured from this entry.
        var entryPrice = DetermineEntryPrice(conditionResults, candles, direction);
        var candleTimingInfo = TradingSetupDetector.GetCandleTimingInfo(candles);

        // Build confirmations from all evaluated conditions
        var confirmations = conditionResults
            .Select(r => new SetupConfirmation
            {
                Name = r.Condition.Label,
                IsConfirmed = r.IsMatch,
                Description = r.IndicatorResult.Description ?? ""
            })
            .ToList();

        // The entry and last timestamps both come from the final candle's timing info, and the
        // entry index is always the last candle.
        return new TradingSetupSignal
        {
            SetupType = MapToSetupType(setup.Name),
            Direction = direction,
            Symbol = symbol,
            Timeframe = timeframe,
            Strength = Math.Clamp(rawScore, 1, 5),
            CurrentPrice = currentPrice,
            SuggestedEntry = entryPrice,
            SuggestedStopLoss = stopLoss,
            SuggestedTakeProfit1 = tp1,
            SuggestedTakeProfit2 = tp2,
            RiskRewardRatio = CalculateRiskReward(entryPrice, stopLoss, tp1, direction),
            DetectedAtUtc = DateTime.UtcNow,
            EntryCandleIndex = candles.Count - 1,
            EntryCandleTimestamp = candleTimingInfo.Time,
            LastCandleTimestamp = candleTimingInfo.Time,
            CandleIntervalSeconds = candleTimingInfo.Interval,
            ConfirmationCount = matchCount,
            MaxConfirmations = conditionResults.Count,
            Confirmations = confirmations,
            Summary = BuildSummary(setup.Name, direction, conditionResults),
            EntryZoneDescription = BuildEntryZoneDescription(conditionResults),
            SetupVersionId = version.Id,
        };
    }

    // ---------------------------------------------------------------
    // Condition parsing
    // ---------------------------------------------------------------

    internal class ConditionGroup
    {
        /// <summary>
        /// Read from JSON and defaulted to AND, but the gating in Evaluate uses only Required and
        /// MinRequired.
        /// </summary>
        public string Operator { get; set; } = "AND";
        /// <summary>
        /// 0 (the default) means all conditions must match.
        /// </summary>
        public int MinRequired { get; set; }
        public List<Condition> Conditions { get; set; } = [];
    }

    internal class Condition
    {
        public string Indicator { get; set; } = "";
        public string Field { get; set; } = "";
        public string Operator { get; set; } = "==";
        /// <summary>
        /// Holds the raw text of the JSON value. A number keeps its literal text, a JSON boolean
        /// becomes "True" or "False", and an array stays as JSON text for the IN operators.
        /// </summary>
        public string Value { get; set; } = "";
        public string Label { get; set; } = "";
        /// <summary>
        /// Contributes to the strength score only. It does not affect whether the signal is
        /// produced.
        /// </summary>
        public double Weight { get; set; } = 1.0;
        /// <summary>
        /// When true, this condition failing blocks the signal regardless of how many others match.
        /// </summary>
        public bool Required { get; set; }
        /// <summary>
        /// Null when the condition has no params object. When present, these entries override the
        /// version parameters.
        /// </summary>
        public Dictionary<string, object>? Params { get; set; }
    }

    internal class ExitRules
    {
        public string StopLossMethod { get; set; } = "";
        public string StopLossRef { get; set; } = "";
        public decimal StopLossOffset { get; set; }
        public string TakeProfit1Method { get; set; } = "";
        public string TakeProfit1Ref { get; set; } = "";
        public decimal TakeProfit1Offset { get; set; }
        public string TakeProfit2Method { get; set; } = "";
        /// <summary>
        /// Defaults used when the exit JSON omits them or fails to parse. MinRiskReward scales the
        /// heuristic TP1 distance.
        /// </summary>
        public decimal TakeProfit2Multiplier { get; set; } = 2.0m;
        public decimal MinRiskReward { get; set; } = 2.0m;
    }

    /// <summary>
    /// Pairs a condition with its indicator output so later steps can read fields and price levels
    /// of matched conditions only.
    /// </summary>
    internal class ConditionResult
    {
        public Condition Condition { get; set; } = null!;
        public IndicatorResult IndicatorResult { get; set; } = null!;
        public bool IsMatch { get; set; }
    }

    internal static ConditionGroup? ParseConditionGroup(string json)
    {
        // Blank text and an empty object both mean no rules.
        if (string.IsNullOrWhiteSpace(json) || json == "{}")
            return null;

        try
        {
            // Any parse error or wrong JSON kind (for example a string minRequired, which GetInt32
            // rejects) lands in the catch and yields null. One bad condition therefore discards
            // the whole group.
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;

            var group = new ConditionGroup
            {
                Operator = root.TryGetProperty("operator", out var opProp)
                    ? opProp.GetString() ?? "AND"
                    : "AND",
                MinRequired = root.TryGetProperty("minRequired", out var minReqProp)
                    ? minReqProp.GetInt32()
                    : 0,
            };

            if (root.TryGetProperty("conditions", out var conditionsProp) && conditionsProp.ValueKind == JsonValueKind.Array)
            {
                foreach (var item in conditionsProp.EnumerateArray())
                {
                    var cond = new Condition
                    {
                        Indicator = item.TryGetProperty("indicator", out var ind) ? ind.GetString() ?? "" : "",
                        Field = item.TryGetProperty("field", out var fld) ? fld.GetString() ?? "" : "",
                        Operator = item.TryGetProperty("operator", out var op) ? op.GetString() ?? "==" : "==",
                        Value = item.TryGetProperty("value", out var val) ? val.ToString() : "",
                        Label = item.TryGetProperty("label", out var lbl) ? lbl.GetString() ?? "" : "",
                        Weight = item.TryGetProperty("weight", out var wt) ? wt.GetDouble() : 1.0,
                        Required = item.TryGetProperty("required", out var req) && req.GetBoolean(),
                    };

                    // Parse per-condition params override
                    if (item.TryGetProperty("params", out var paramsProp) && paramsProp.ValueKind == JsonValueKind.Object)
                    {
                        cond.Params = new Dictionary<string, object>();
                        foreach (var p in paramsProp.EnumerateObject())
                        {
                            // Whole numbers that fit an int become int, and others become decimal:
                            // 14 gives int 14, 2.5 gives 2.5m. Null gives "". An object or array
                            // value throws here, so the whole group is discarded.
                            cond.Params[p.Name] = p.Value.ValueKind switch
                            {
                                JsonValueKind.Number => p.Value.TryGetInt32(out var i) ? i : p.Value.GetDecimal(),
                                JsonValueKind.True => true,
                                JsonValueKind.False => false,
                                _ => p.Value.GetString() ?? "",
                            };
                        }
                    }

                    group.Conditions.Add(cond);
                }
            }

            // A group whose conditions array is missing or empty is treated like no rules.
            return group.Conditions.Count > 0 ? group : null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Each section is optional. A missing property keeps the default from ExitRules, and a parse
    /// failure keeps whatever fields were already assigned.
    /// </summary>
    internal static ExitRules ParseExitRules(string json)
    {
        var rules = new ExitRules();
        if (string.IsNullOrWhiteSpace(json) || json == "{}")
            return rules;

        try
        {
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;

            if (root.TryGetProperty("stopLoss", out var sl))
            {
                rules.StopLossMethod = sl.TryGetProperty("method", out var slMethod)
                    ? slMethod.GetString() ?? ""
                    : "";
                rules.StopLossRef = sl.TryGetProperty("ref", out var slRef)
                    ? slRef.GetString() ?? ""
                    : "";
                rules.StopLossOffset = sl.TryGetProperty("offset", out var slOffset) ? slOffset.GetDecimal() : 0m;
            }

            if (root.TryGetProperty("takeProfit1", out var tp1))
            {
                rules.TakeProfit1Method = tp1.TryGetProperty("method", out var tp1Method)
                    ? tp1Method.GetString() ?? ""
                    : "";
                rules.TakeProfit1Ref = tp1.TryGetProperty("ref", out var tp1Ref)
                    ? tp1Ref.GetString() ?? ""
                    : "";
                rules.TakeProfit1Offset = tp1.TryGetProperty("offset", out var tp1Offset) ? tp1Offset.GetDecimal() : 0m;
            }

            if (root.TryGetProperty("takeProfit2", out var tp2))
            {
                rules.TakeProfit2Method = tp2.TryGetProperty("method", out var tp2Method)
                    ? tp2Method.GetString() ?? ""
                    : "";
                rules.TakeProfit2Multiplier = tp2.TryGetProperty("multiplier", out var tp2Mul) ? tp2Mul.GetDecimal() : 2.0m;
            }

            // Only this top-level value changes the multiplier used for the TP1 fallback target.
            if (root.TryGetProperty("minRiskReward", out var rr))
                rules.MinRiskReward = rr.GetDecimal();
        }
        catch
        {
            // Keep defaults
        }

        return rules;
    }

    internal static Dictionary<string, object> ParseParameters(string json)
    {
        var parameters = new Dictionary<string, object>();
        if (string.IsNullOrWhiteSpace(json) || json == "{}")
            return parameters;

        try
        {
            using var doc = JsonDocument.Parse(json);
            foreach (var prop in doc.RootElement.EnumerateObject())
            {
                // Uses the same number, boolean and string mapping as per-condition params, so
                // global and override values merge with matching types.
                parameters[prop.Name] = prop.Value.ValueKind switch
                {
                    JsonValueKind.Number => prop.Value.TryGetInt32(out var intVal) ? intVal : prop.Value.GetDecimal(),
                    JsonValueKind.True => true,
                    JsonValueKind.False => false,
                    _ => prop.Value.GetString() ?? "",
                };
            }
        }
        catch
        {
            // Keep empty
        }

        return parameters;
    }

    // ---------------------------------------------------------------
    // Condition evaluation
    // ---------------------------------------------------------------

    internal static bool EvaluateCondition(IndicatorResult result, string field, string op, string value)
    {
        // An invalid indicator result never matches, whatever the operator.
        if (!result.IsValid)
            return false;

        // If field is empty (e.g. OB), just check IsValid → true means match
        if (string.IsNullOrEmpty(field))
            return result.IsValid;

        // A field the indicator did not emit fails every operator, including EXISTS and NOT_IN.
        if (!result.Fields.TryGetValue(field, out var fieldValue))
            return false;

        var actualStr = fieldValue?.ToString() ?? "";

        // The operator is upper-cased, so "gt" and "GT" are equivalent. An unrecognised operator
        // falls back to case-insensitive equality.
        return op.ToUpperInvariant() switch
        {
            "==" or "EQ" => string.Equals(actualStr, value, StringComparison.OrdinalIgnoreCase),
            "!=" or "NEQ" => !string.Equals(actualStr, value, StringComparison.OrdinalIgnoreCase),
            "GT" or ">" => TryCompareNumeric(actualStr, value) > 0,
            ">=" or "GTE" => TryCompareNumeric(actualStr, value) >= 0,
            "LT" or "<" => TryCompareNumeric(actualStr, value) < 0,
            "<=" or "LTE" => TryCompareNumeric(actualStr, value) <= 0,
            "IN" => IsValueInSet(actualStr, value),
            "NOT_IN" => !IsValueInSet(actualStr, value),
            "EXISTS" => true, // field exists
            "TRUE" => actualStr.Equals("true", StringComparison.OrdinalIgnoreCase) || actualStr == "True",
            "FALSE" => actualStr.Equals("false", StringComparison.OrdinalIgnoreCase) || actualStr == "False",
            _ => string.Equals(actualStr, value, StringComparison.OrdinalIgnoreCase),
        };
    }

    private static int TryCompareNumeric(string a, string b)
    {
        // Both sides must parse as invariant-culture decimals for a numeric comparison. Otherwise
        // the comparison is ordinal and ignores case. Example: "10" vs "9" compares as 10 > 9, but
        // "10" vs "abc" compares as text.
        if (decimal.TryParse(a, NumberStyles.Any, CultureInfo.InvariantCulture, out var dA) &&
            decimal.TryParse(b, NumberStyles.Any, CultureInfo.InvariantCulture, out var dB))
            return dA.CompareTo(dB);
        return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsValueInSet(string fieldValue, string setJson)
    {
        try
        {
            // A JSON array is matched element by element, and a non-string element throws, which
            // gives false. Plain text is split on commas and trimmed, so "Bullish, Bearish"
            // matches "bearish".
            if (setJson.StartsWith('['))
            {
                using var doc = JsonDocument.Parse(setJson);
                return doc.RootElement.EnumerateArray().Any(e =>
                    string.Equals(e.GetString(), fieldValue, StringComparison.OrdinalIgnoreCase));
            }
            return setJson.Split(',').Any(v => string.Equals(v.Trim(), fieldValue, StringComparison.OrdinalIgnoreCase));
        }
        catch
        {
            return false;
        }
    }

    // ---------------------------------------------------------------
    // Direction determination
    // ---------------------------------------------------------------

    internal static SetupDirection DetermineDirection(List<ConditionResult> results)
    {
        // Check each indicator for any "Direction" field, starting from matched conditions
        foreach (var r in results.Where(r => r.IsMatch))
        {
            // The first matched condition, in rule order, with an exact Bullish or Bearish
            // direction decides the result.
            if (r.IndicatorResult.Fields.TryGetValue("Direction", out var dir))
            {
                var dirStr = dir?.ToString() ?? "";
                if (dirStr.Equals("Bullish", StringComparison.OrdinalIgnoreCase))
                    return SetupDirection.Long;
                if (dirStr.Equals("Bearish", StringComparison.OrdinalIgnoreCase))
                    return SetupDirection.Short;
            }
        }

        // Fallback: count bullish vs bearish votes among matching conditions
        var bullishCount = 0;
        var bearishCount = 0;

        // Reached only when no matched direction is exactly Bullish or Bearish. Substrings such as
        // "BullishBreak" are counted instead.
        foreach (var r in results.Where(r => r.IsMatch))
        {
            if (r.IndicatorResult.Fields.TryGetValue("Direction", out var dir))
            {
                var dirStr = dir?.ToString() ?? "";
                if (dirStr.Contains("Bull", StringComparison.OrdinalIgnoreCase))
                    bullishCount++;
                else if (dirStr.Contains("Bear", StringComparison.OrdinalIgnoreCase))
                    bearishCount++;
            }
        }

        // Ties resolve to Long, including the case where no matched result has a direction.
        return bullishCount >= bearishCount ? SetupDirection.Long : SetupDirection.Short;
    }

    // ---------------------------------------------------------------
    // Exit / entry level calculation
    // ---------------------------------------------------------------

    internal static decimal DetermineEntryPrice(List<ConditionResult> results, IReadOnlyList<CandleDto> candles, SetupDirection direction)
    {
        // The first matched OrderBlock or FVG condition, in rule order, that exposes a midpoint
        // sets the entry. Otherwise the last close is used.
        foreach (var r in results.Where(r => r.IsMatch))
        {
            if (r.Condition.Indicator == "OrderBlock" && r.IndicatorResult.PriceLevels.ContainsKey("OrderBlock.Mid"))
                return r.IndicatorResult.PriceLevels["OrderBlock.Mid"];
            if (r.Condition.Indicator == "FVG" && r.IndicatorResult.PriceLevels.ContainsKey("FVG.Mid"))
                return r.IndicatorResult.PriceLevels["FVG.Mid"];
        }

        return candles[^1].Close;
    }

    internal static (decimal StopLoss, decimal Tp1, decimal? Tp2) CalculateExitLevels(
        ExitRules exitRules, List<ConditionResult> results, IReadOnlyList<CandleDto> candles, SetupDirection direction)
    {
        var currentClose = candles[^1].Close;
        var entryPrice = DetermineEntryPrice(results, candles, direction);

        // Collect price levels from indicator results for ref-based lookups
        var refLevels = new Dictionary<string, decimal>();
        // Levels from later matched conditions overwrite earlier ones with the same key.
        foreach (var r in results.Where(r => r.IsMatch))
        {
            foreach (var kvp in r.IndicatorResult.PriceLevels)
                refLevels[kvp.Key] = kvp.Value;
        }

        // Stop Loss: use named ref if specified, else fall back to directional heuristic
        decimal stopLoss;
        if (!string.IsNullOrEmpty(exitRules.StopLossRef) && refLevels.TryGetValue(exitRules.StopLossRef, out var slRefBase))
        {
            // The offset always moves the stop away from the trade: below the reference for Long,
            // above it for Short.
            stopLoss = direction == SetupDirection.Long
                ? slRefBase - exitRules.StopLossOffset
                : slRefBase + exitRules.StopLossOffset;
        }
        else if (direction == SetupDirection.Long)
        {
            // Without order-block levels this assumes a bottom 2% below the close and a size of
            // 0.5% of it. Example: close 100 gives 98 − 0.25 = 97.75.
            var obBottom = refLevels.GetValueOrDefault("OrderBlock.Bottom", currentClose * 0.98m);
            var obSize = refLevels.GetValueOrDefault("OrderBlock.Size", currentClose * 0.005m);
            stopLoss = obBottom - obSize * 0.5m;
        }
        else
        {
            var obTop = refLevels.GetValueOrDefault("OrderBlock.Top", currentClose * 1.02m);
            var obSize = refLevels.GetValueOrDefault("OrderBlock.Size", currentClose * 0.005m);
            stopLoss = obTop + obSize * 0.5m;
        }

        // Guarantee directional validity
        if (direction == SetupDirection.Long && stopLoss >= entryPrice)
            stopLoss = entryPrice * 0.98m;
        // A stop on the wrong side of entry is replaced with 2% beyond entry, so the risk distance
        // below is positive whenever entry is nonzero.
        if (direction == SetupDirection.Short && stopLoss <= entryPrice)
            stopLoss = entryPrice * 1.02m;

        // Take Profit 1: use named ref if specified, else fall back to directional heuristic
        decimal takeProfit1;
        if (!string.IsNullOrEmpty(exitRules.TakeProfit1Ref) && refLevels.TryGetValue(exitRules.TakeProfit1Ref, out var tp1RefBase))
        {
            // The offset is added in both directions, so a Short target below its reference needs
            // a negative offset.
            takeProfit1 = tp1RefBase + exitRules.TakeProfit1Offset;
        }
        else if (direction == SetupDirection.Long)
        {
            // The fallback target is entry plus risk times MinRiskReward. Example: entry 100 and
            // stop 97.75 with the default 2.0 gives 104.5.
            takeProfit1 = refLevels.GetValueOrDefault("MarketStructure.LastHigh", entryPrice + Math.Abs(entryPrice - stopLoss) * exitRules.MinRiskReward);
        }
        else
        {
            takeProfit1 = refLevels.GetValueOrDefault("MarketStructure.LastLow", entryPrice - Math.Abs(stopLoss - entryPrice) * exitRules.MinRiskReward);
        }

        // Take Profit 2: multiplier-based projection (orthogonal to TP1 ref/directional heuristic)
        decimal? takeProfit2 = null;
        // Uses the stop after correction. Distance is zero only when the stop equals entry, for
        // example an entry of 0, and then TP2 stays null.
        var distance = Math.Abs(entryPrice - stopLoss);
        if (distance > 0)
        {
            // A zero or negative multiplier falls back to 2. Example: entry 100 and stop 97.75
            // give a Long TP2 of 104.5.
            var multiplier = exitRules.TakeProfit2Multiplier > 0 ? exitRules.TakeProfit2Multiplier : 2.0m;
            takeProfit2 = direction == SetupDirection.Long
                ? entryPrice + distance * multiplier
                : entryPrice - distance * multiplier;
        }

        // This correction runs after TP2 is computed and uses a fixed 2× risk, not MinRiskReward.
        if (direction == SetupDirection.Long && takeProfit1 <= entryPrice)
            takeProfit1 = entryPrice + Math.Abs(entryPrice - stopLoss) * 2.0m;
        if (direction == SetupDirection.Short && takeProfit1 >= entryPrice)
            takeProfit1 = entryPrice - Math.Abs(stopLoss - entryPrice) * 2.0m;

        return (stopLoss, takeProfit1, takeProfit2);
    }

    internal static decimal CalculateRiskReward(decimal entry, decimal sl, decimal tp1, SetupDirection direction)
    {
        var risk = Math.Abs(entry - sl);
        // A zero risk distance reports a ratio of 0 rather than dividing. Example: entry 100, stop
        // 97.75 and TP1 104.5 give 4.5 / 2.25 = 2.00.
        if (risk <= 0) return 0;
        var reward = Math.Abs(tp1 - entry);
        return Math.Round(reward / risk, 2);
    }

    // ---------------------------------------------------------------
    // Parameter merging
    // ---------------------------------------------------------------

    internal static Dictionary<string, object> MergeParameters(
        Dictionary<string, object> global,
        Dictionary<string, object>? conditionParams)
    {
        // Copies the global dictionary so the caller's parameters stay unchanged when overrides
        // and swingStrength are written.
        var merged = new Dictionary<string, object>(global);
        if (conditionParams != null)
        {
            foreach (var kvp in conditionParams)
                merged[kvp.Key] = kvp.Value;
        }
        return merged;
    }

    // ---------------------------------------------------------------
    // Signal construction helpers
    // ---------------------------------------------------------------

    internal static TradingSetupType MapToSetupType(string setupName)
    {
        // Checks run in this order, and the first hit wins. A name with both BOS and OB maps to
        // BosObContinuation, and "SMC CHOCH" maps to SmcConfluence because SMC is checked before
        // CHOCH.
        if (setupName.Contains("BOS", StringComparison.OrdinalIgnoreCase) &&
            setupName.Contains("OB", StringComparison.OrdinalIgnoreCase))
            return TradingSetupType.BosObContinuation;

        if (setupName.Contains("SMC", StringComparison.OrdinalIgnoreCase))
            return TradingSetupType.SmcConfluence;

        if (setupName.Contains("CHOCH", StringComparison.OrdinalIgnoreCase))
            return TradingSetupType.ChochReversal;

        if (setupName.Contains("MTF", StringComparison.OrdinalIgnoreCase))
            return TradingSetupType.MtfOrderBlockCluster;

        if (setupName.Contains("FVG", StringComparison.OrdinalIgnoreCase))
            return TradingSetupType.FvgRebalance;

        if (setupName.Contains("ICT", StringComparison.OrdinalIgnoreCase))
            return TradingSetupType.IctStrategy;

        // Names matching none of the markers also map to SmcConfluence.
        return TradingSetupType.SmcConfluence;
    }

    internal static string BuildSummary(string setupName, SetupDirection direction, List<ConditionResult> results)
    {
        var conditions = results.Where(r => r.IsMatch).Select(r => r.Condition.Label).ToList();
        var dir = direction == SetupDirection.Long ? "Long" : "Short";
        // Example: "[My Setup] Long — OB touch + FVG (2/3)". The denominator counts evaluated
        // conditions only, not those skipped for an unregistered indicator.
        return $"[{setupName}] {dir} — {string.Join(" + ", conditions)} ({conditions.Count}/{results.Count})";
    }

    internal static string BuildEntryZoneDescription(List<ConditionResult> results)
    {
        foreach (var r in results.Where(r => r.IsMatch))
        {
            // The first matched OrderBlock or FVG result, in rule order, that has both bounds
            // supplies the zone. Prices use two-decimal N2 formatting in the current culture.
            if (r.Condition.Indicator == "OrderBlock" &&
                r.IndicatorResult.PriceLevels.ContainsKey("OrderBlock.Top") &&
                r.IndicatorResult.PriceLevels.ContainsKey("OrderBlock.Bottom"))
            {
                var dir = r.IndicatorResult.Fields.GetValueOrDefault("Direction", "")?.ToString() ?? "";
                return $"{dir} OB @ {r.IndicatorResult.PriceLevels["OrderBlock.Bottom"]:N2}-{r.IndicatorResult.PriceLevels["OrderBlock.Top"]:N2}";
            }
            if (r.Condition.Indicator == "FVG" &&
                r.IndicatorResult.PriceLevels.ContainsKey("FVG.Low") &&
                r.IndicatorResult.PriceLevels.ContainsKey("FVG.High"))
            {
                var dir = r.IndicatorResult.Fields.GetValueOrDefault("Direction", "")?.ToString() ?? "";
                return $"{dir} FVG @ {r.IndicatorResult.PriceLevels["FVG.Low"]:N2}-{r.IndicatorResult.PriceLevels["FVG.High"]:N2}";
            }
        }
        // Returned when no matched result has both zone bounds.
        return "";
    }
}
