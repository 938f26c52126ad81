using System.Collections.Generic;
using System.Globalization;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Models.Options;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;

/// <summary>
/// The leg editor: size, custom entry price (for rebuilding an opened position when the monitor
/// has no mark), in-workspace alternatives, drop, remove. Returns a result instead of an action —
/// the confirm/cancel choice happens at the placement, and cancelling the removal must throw
/// away every edit including the quantity typed before the decision.
/// </summary>
public sealed partial class OptionLegEditorViewModel : ViewModelBase
{
    private OptionWorkspaceLeg _current;
    private bool _isRemoved;
    private string _quantityText;
    private string _customEntryText;

    public OptionLegEditorViewModel(OptionWorkspaceLeg original, IReadOnlyList<OptionLegAlternative> alternatives)
    {
        Original = original ?? throw new ArgumentNullException(nameof(original));
        _current = original;
        // Up to eight fraction digits and invariant culture, so the box round-trips through
        // TryParsePositive without a thousands separator or exponent.
        _quantityText = original.Quantity.ToString("0.########", CultureInfo.InvariantCulture);
        _customEntryText = original.CustomEntryPrice?.ToString("0.########", CultureInfo.InvariantCulture) ?? "";
        // Null entries and entries without a leg are dropped here, so the Switch/Expiry lists
        // never have to check for them.
        Alternatives = (alternatives ?? Array.Empty<OptionLegAlternative>()).Where(a => a?.Leg != null).ToList();
    }

    /// <summary>The leg as opened — never mutated.</summary>
    public OptionWorkspaceLeg Original { get; }

    /// <summary>The offered alternatives, in the order given.</summary>
    public IReadOnlyList<OptionLegAlternative> Alternatives { get; }

    /// <summary>Same-expiry chips.</summary>
    public IEnumerable<OptionLegAlternative> SwitchAlternatives =>
        Alternatives.Where(a => a.Kind == "Switch");

    /// <summary>Cross-expiry chips.</summary>
    public IEnumerable<OptionLegAlternative> ExpiryAlternatives =>
        Alternatives.Where(a => a.Kind == "Expiry");

    /// <summary>The leg's persian caption on the sheet's header.</summary>
    public string Header =>
        "ویرایش پا: " + OptionSymbol.ComposeShortLabel(
            Original.Underlying, Original.Strike, Original.Type == OptionType.Call, Original.Expiry)
            .ToUpperInvariant();

    /// <summary>The current state of the editing leg.</summary>
    public OptionWorkspaceLeg Current => _current;

    /// <summary>Whether the leg is marked for removal.</summary>
    public bool IsRemoved => _isRemoved;

    private bool _quantityIsValid = true;

    /// <summary>Quantity text, parsed with the null-on-invalid idiom.</summary>
    public string QuantityText
    {
        get => _quantityText;
        set
        {
            // SetProperty returning false means the text is unchanged, so there is nothing to
            // re-parse or re-raise.
            if (!SetProperty(ref _quantityText, value ?? "")) return;
            _quantityIsValid = TryParsePositive(_quantityText, out var parsed);
            // While removed, typing only updates the text and the verdict; _current stays frozen
            // so a removed leg cannot be edited behind the notice.
            if (_quantityIsValid && !_isRemoved)
                _current = _current with { Quantity = parsed!.Value };
            OnPropertyChanged(nameof(QuantityIsValid));
            OnPropertyChanged(nameof(CanConfirm));
        }
    }

    /// <summary>
    /// True = accepted, false = mistyped, null = no verdict yet — the visual's vocabulary, so
    /// WPF draws the green or red edge without inventing its own reading of the rule.
    /// </summary>
    public bool? QuantityIsValid =>
        _isRemoved || string.IsNullOrWhiteSpace(_quantityText) ? null : _quantityIsValid;

    private bool _customEntryIsValid = true;

    /// <summary>
    /// Override price for this leg's price basis — the same for a short as quoted. A premium
    /// copied off the terminal, for instance. Empty = use the live price as usual.
    /// </summary>
    public string CustomEntryText
    {
        get => _customEntryText;
        set
        {
            if (!SetProperty(ref _customEntryText, value ?? "")) return;
            if (string.IsNullOrWhiteSpace(_customEntryText))
            {
                _customEntryIsValid = true;
                // Emptying the box is a valid state that means live pricing, so it clears the
                // override instead of being flagged as mistyped.
                if (!_isRemoved) _current = _current with { CustomEntryPrice = null };
            }
            else
            {
                _customEntryIsValid = TryParsePositive(_customEntryText, out var parsed);
                if (_customEntryIsValid && !_isRemoved) _current = _current with { CustomEntryPrice = parsed };
            }

            OnPropertyChanged(nameof(IsCustomEntryActive));
            OnPropertyChanged(nameof(CustomEntryIsValid));
            OnPropertyChanged(nameof(CanConfirm));
        }
    }

    /// <summary>Same true/false/null vocabulary as <see cref="QuantityIsValid"/>; null while empty.</summary>
    public bool? CustomEntryIsValid =>
        _isRemoved || string.IsNullOrWhiteSpace(_customEntryText) ? null : _customEntryIsValid;

    /// <summary>Whether the leg is priced from the custom entry instead of the live price.</summary>
    public bool IsCustomEntryActive => _current.CustomEntryPrice.HasValue;

    /// <summary>Hint text for the custom entry box.</summary>
    public string CustomEntryHint =>
        "قیمت واقعی ورود این پا — برای بازسازی یک معاملهٔ بازشده. خالی = قیمت فعلی بازار مبنای محاسبه است.";

    /// <summary>Flip buy/sell via the library.</summary>
    public void Flip()
    {
        if (_isRemoved) return;
        _current = _current.WithFlippedSide();
        RaiseCurrent();
    }

    /// <summary>Toggle whether this leg contributes to the strategy's payoff curve and economics.</summary>
    public void SetExcluded(bool excluded)
    {
        if (_isRemoved) return;
        _current = _current with { Excluded = excluded };
        RaiseCurrent();
    }

    /// <summary>Clears the custom entry override, back to live pricing.</summary>
    public void ClearCustomEntry()
    {
        if (_isRemoved) return;
        // Set the field directly rather than through the property, so the setter's parse path is
        // skipped and the raises below are done once by hand.
        _customEntryText = "";
        _customEntryIsValid = true;
        _current = _current with { CustomEntryPrice = null };
        OnPropertyChanged(nameof(CustomEntryText));
        OnPropertyChanged(nameof(IsCustomEntryActive));
        OnPropertyChanged(nameof(CustomEntryIsValid));
        OnPropertyChanged(nameof(CanConfirm));
    }

    /// <summary>Keep the current side, quantity and exclusion; the entry-price override is cleared.</summary>
    public void PickAlternative(OptionLegAlternative alternative)
    {
        if (_isRemoved || alternative?.Leg == null) return;
        // Side, exclusion and quantity carry over from the edited leg; the entry override is
        // dropped because a price for one strike or expiry does not apply to another.
        _current = alternative.Leg with
        {
            Side = _current.Side,
            Quantity = ParseQuantityOrCurrent(),
            Excluded = _current.Excluded,
            CustomEntryPrice = null,
        };
        _customEntryText = "";
        _customEntryIsValid = true;
        OnPropertyChanged(nameof(CustomEntryText));
        OnPropertyChanged(nameof(IsCustomEntryActive));
        OnPropertyChanged(nameof(CustomEntryIsValid));
        RaiseCurrent();
    }

    /// <summary>Marks the leg for removal; the notice says nothing happens until confirm.</summary>
    public void Remove()
    {
        // Only a flag is set; _current and the texts are kept as they are.
        _isRemoved = true;
        OnPropertyChanged(nameof(IsRemoved));
        OnPropertyChanged(nameof(CanConfirm));
        OnPropertyChanged(nameof(RemovedNotice));
    }

    /// <summary>One step of notch wheel rotation: +1 up, −1 down, in steps of 0.1 with a floor of 0.01.</summary>
    public void StepQuantity(decimal direction)
    {
        if (_isRemoved) return;
        // Steps from the typed text when it parses, so rotating after typing "2" gives 2.1, not
        // the stale quantity plus 0.1; a bad box falls back to _current.Quantity.
        var baseline = TryParsePositive(_quantityText, out var parsed) ? parsed!.Value : _current.Quantity;
        // The floor keeps the quantity positive: from 0.05 a downward step gives −0.05, clamped to
        // 0.01.
        var value = Math.Max(0.01m, baseline + direction * 0.1m);
        // Two decimals are enough here because steps are 0.1 and the floor is 0.01; this
        // overwrites any longer typed fraction.
        _quantityText = value.ToString("0.##", CultureInfo.InvariantCulture);
        _quantityIsValid = true;
        _current = _current with { Quantity = value };
        OnPropertyChanged(nameof(QuantityText));
        OnPropertyChanged(nameof(QuantityIsValid));
        OnPropertyChanged(nameof(CanConfirm));
    }

    /// <summary>A persian notice while the removal is merely marked.</summary>
    public string RemovedNotice => _isRemoved
        ? "این پا با تأیید از میز کار حذف می\u200Cشود — تا وقتی تأیید نکنید چیزی حذف نشده."
        : "";

    /// <summary>Confirmable when removed, or when both number boxes and quantity parse clean.</summary>
    public bool CanConfirm => _isRemoved ||
                              (_quantityIsValid && _customEntryIsValid && !_current.Quantity.Equals(0m));

    /// <summary>Builds the result from the current state.</summary>
    public OptionLegEditorResult BuildResult()
    {
        // A marked removal skips FinalizeCurrent entirely, so whatever was typed into the boxes
        // never reaches the result; only the removal flag goes back.
        if (_isRemoved) return new OptionLegEditorResult(true, null);
        FinalizeCurrent();
        return new OptionLegEditorResult(false, _current);
    }

    private OptionWorkspaceLeg FinalizeCurrent()
    {
        // Re-reads the text rather than trusting _current, so the returned quantity is whatever
        // the box shows at confirm time; an unparsable box leaves the last good quantity in place.
        if (TryParsePositive(_quantityText, out var quantity))
            _current = _current with { Quantity = quantity!.Value };
        // An empty box clears the override; a box that does not parse keeps the last accepted
        // price rather than dropping it, e.g. "12.5" accepted, then "12.x" typed, still gives
        // 12.5.
        _current = _current with
        {
            CustomEntryPrice = string.IsNullOrWhiteSpace(_customEntryText)
                ? null
                : TryParsePositive(_customEntryText, out var entry) ? entry : _current.CustomEntryPrice,
        };
        return _current;
    }

    private decimal ParseQuantityOrCurrent() =>
        TryParsePositive(_quantityText, out var parsed) ? parsed!.Value : _current.Quantity;

    private static bool TryParsePositive(string text, out decimal? value)
    {
        var parsed = decimal.TryParse(
            text.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out var number);
        // Zero and negative values count as invalid, so quantity and entry price share one
        // positive-only rule; InvariantCulture means only "." is read as the decimal separator.
        value = parsed && number > 0 ? number : null;
        return value.HasValue;
    }

    private void RaiseCurrent()
    {
        OnPropertyChanged(nameof(Current));
        OnPropertyChanged(nameof(IsCustomEntryActive));
        OnPropertyChanged(nameof(CanConfirm));
    }
}
