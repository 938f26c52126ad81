/*
 * Builds the status strip shown around an option chain by reading the data source's latest answer
 * and the chain view model's state and turning them into display-ready text, flags and a
 * price-move line. Refresh runs ApplyAnswer, ApplySelection and SyncPriceChange once at
 * construction. After that, the chain's PropertyChanged event and its Strikes and ExpiryChips
 * collection events rerun only the step a given change affects. The currency choice lives on the
 * chain's ShowRial, so IsToman and IsRial are two views of that one flag. HasPriceChange,
 * HasDataTime, HasIvRank and HasNotice are raised together with the strings they test.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using BELVEMEX.AI.Enterprise.Library.IranOptions;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Commands;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;

namespace App.OptionPayoff;

internal sealed partial class OptionChainStatusViewModel : ViewModelBase
{
    /// <summary>
    /// Widths below this, but above zero, get the compact tag from CompactWidthTag.
    /// </summary>
    public const double CompactWidth = 1280;
    public const string CompactTag = "Compact";
    public const string SiteUrl = "https://optiondesk.example";
    public const string NoExpiriesTag = "NoExpiries";
    /// <summary>
    /// These are the glyph, sign and suffix pieces that SyncPriceChange joins into the price-move
    /// text, and the up or down member of each pair is chosen by the sign of the move.
    /// </summary>
    public const string UpGlyph = "▲ ", DownGlyph = "▼ ", SincePhraseUp = "+", SincePhraseDown = "−";
    public const string PriceChangeSeparator = " (", PriceChangeSuffix = "٪)";

    /// <summary>
    /// This supplies the latest answer and, when it is the local implementation, the snapshot that
    /// holds yesterday's underlying price.
    /// </summary>
    private readonly ITsetmcOptionMarketData _data;
    private FeedStatus _state;
    private bool _rateValid;
    private bool _dividendsExcluded;
    private bool _likelyHoliday;
    private int _priceChangeSign;
    private string _stateText = I18n.Get("IranOption_StateWaiting");
    private string _dataTime = string.Empty;
    private string _rateValue = string.Empty;
    private string _rateTip = string.Empty;
    private string _ivRank = string.Empty;
    /// <summary>
    /// This is the same placeholder title that ApplySelection uses when no underlying is selected.
    /// </summary>
    private string _chainName = "زنجیره\u200Cی نماد";
    private string _chainDetail = string.Empty;
    private string _notice = string.Empty;
    private string _priceChange = string.Empty;

    public OptionChainStatusViewModel(OptionChainViewModel chain, ITsetmcOptionMarketData data)
    {
        Chain = chain;
        _data = data;

        // Property changes are routed by name in OnChainPropertyChanged, while any change to the
        // strike or expiry collections recomputes the selection text.
        chain.PropertyChanged += OnChainPropertyChanged;
        chain.Strikes.CollectionChanged += OnChainChanged;
        chain.ExpiryChips.CollectionChanged += OnChainChanged;

        // The command ignores its parameter and goes through OpenLink, so replacing OpenLink also
        // changes what this command opens with.
        OpenSiteCommand = new RelayCommand(static _ =>
        {
            try
            {
                OpenLink(SiteUrl);
            }
            catch (Exception exception) when (exception is Win32Exception or InvalidOperationException)
            {
                // A missing or disabled browser opener must not escape from a toolbar
                // command.
            }
        });
        // This fills every derived property once, since no chain event has fired yet.
        Refresh();
    }

    public RelayCommand OpenSiteCommand { get; }

    /// <summary>
    /// Opens a URL with the shell's default handler.
    /// </summary>
    internal static Action<string> OpenLink { get; set; } = static url =>
        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
    public string PriceChange
    {
        // HasPriceChange is computed from this string, so it is raised only when SetProperty
        // reports a real change.
        get => _priceChange; private set
        {
            if (SetProperty(ref this._priceChange, value))
            {
                OnPropertyChanged(nameof(HasPriceChange));
            }
        }
    }
    public bool HasPriceChange => this._priceChange.Length > 0;
    public int PriceChangeSign
    {
        get => this._priceChangeSign; private set => SetProperty(ref this._priceChangeSign, value);
    }

    /// <summary>
    /// Yesterday's close comes from the local data source's last snapshot, using the first pair
    /// whose underlying equals the selection. Any other data source, a missing snapshot or no
    /// matching pair gives 0, which ComputePriceChange turns into null, and the line is then
    /// cleared. Example: 1,100 against 1,000 gives the up glyph, the change 100 through the chain's
    /// price formatter, then the separator, a plus, 10.0 and the percent suffix, with sign 1.
    /// </summary>
    private void SyncPriceChange()
    {
        TsetmcOptionSnapshot? snapshot =
            (_data as TsetmcLocalOptionMarketData)?.LastSnapshot;
        decimal yesterday = snapshot?.Pairs
            .FirstOrDefault(IsSelectedUnderlyingPair)?.UnderlyingYesterdayPrice ?? 0m;

        (decimal Change, decimal Percent, int Sign)? move =
            ComputePriceChange(Chain.UnderlyingPrice, yesterday);
        if (move is not { } m)
        {
            PriceChange = string.Empty;
            PriceChangeSign = 0;
            return;
        }

        string leading = m.Sign > 0 ? OptionChainStatusViewModel.UpGlyph
                       : m.Sign < 0 ? OptionChainStatusViewModel.DownGlyph
                       : string.Empty;
        // The percent is shown unsigned to one decimal, with halves rounded away from zero, so
        // −2.45 becomes 2.5. The direction is carried by the glyph and the tail instead.
        string magnitude = Math.Round(Math.Abs(m.Percent), 1,
            MidpointRounding.AwayFromZero).ToString("0.0", CultureInfo.InvariantCulture);
        string tail = m.Sign > 0 ? OptionChainStatusViewModel.SincePhraseUp
                    : m.Sign < 0 ? OptionChainStatusViewModel.SincePhraseDown
                    : string.Empty;
        // The change goes through the chain's price formatter, which is why a ShowRial switch
        // reruns this method.
        PriceChange = leading
                    + Chain.IranPrice(Math.Abs(m.Change))
                    + OptionChainStatusViewModel.PriceChangeSeparator
                    + tail + magnitude + OptionChainStatusViewModel.PriceChangeSuffix;
        PriceChangeSign = m.Sign;
    }

    /// <summary>
    /// The move of the underlying against yesterday's close, or <see langword="null"/>
    /// when either side is missing or non-positive (nothing honest to compare then).
    /// </summary>
    internal static (decimal Change, decimal Percent, int Sign)? ComputePriceChange(
        decimal today, decimal yesterday)
    {
        // Zero or negative prices mean there is no data, and a zero yesterday would also divide by
        // zero below.
        if (today <= 0m || yesterday <= 0m)
        {
            return null;
        }
        decimal change = today - yesterday;
        // The percent is relative to yesterday, so 950 against 1,000 gives change −50, percent −5
        // and sign −1. Equal prices give sign 0, which SyncPriceChange shows with no glyph or
        // tail.
        return (change, change / yesterday * 100m, Math.Sign(change));
    }

    public OptionChainViewModel Chain { get; }

    /// <summary>
    /// Zero or negative widths never count as compact. A width of 1000 returns the compact tag, and
    /// 1280 or more returns null.
    /// </summary>
    public static string? CompactWidthTag(double width) =>
        width > 0 && width < CompactWidth ? CompactTag : null;

    /// <summary>
    /// This returns the no-expiries tag when the chain has no expiry chips, and null otherwise.
    /// </summary>
    public static string? RialLabel(bool expiryChipsEmpty) =>
        expiryChipsEmpty ? NoExpiriesTag : null;

    /// <summary>
    /// Setting false does nothing, so the pair behaves like radio buttons. Only the option being
    /// checked writes ShowRial, and the chain's ShowRial notification then raises both properties.
    /// </summary>
    public bool IsToman
    {
        get => !Chain.ShowRial;
        set
        {
            if (value)
            {
                Chain.ShowRial = false;
            }
        }
    }
    public bool IsRial
    {
        get => Chain.ShowRial;
        set
        {
            if (value)
            {
                Chain.ShowRial = true;
            }
        }
    }
    /// <summary>
    /// The caption depends on ShowRial, so OnChainPropertyChanged raises it alongside IsToman and
    /// IsRial.
    /// </summary>
    public string PriceCaption => "ارزش بازار ست اختیار معامله" + IranOptionPriceText.Unit(Chain.ShowRial);

    public FeedStatus State
    {
        get => this._state; private set => SetProperty(ref this._state, value);
    }
    public string StateText
    {
        get => this._stateText; private set => SetProperty(ref this._stateText, value);
    }
    public string DataTime
    {
        get => this._dataTime; private set
        {
            if (SetProperty(ref this._dataTime, value)) { OnPropertyChanged(nameof(HasDataTime)); }
        }
    }
    public bool HasDataTime => this._dataTime.Length > 0;
    public string RateValue
    {
        get => this._rateValue; private set => SetProperty(ref this._rateValue, value);
    }
    public string RateTip
    {
        get => this._rateTip; private set => SetProperty(ref this._rateTip, value);
    }
    public bool RateValid
    {
        get => this._rateValid; private set
        {
            if (SetProperty(ref this._rateValid, value))
            {
                OnPropertyChanged(nameof(RateMissing));
            }
        }
    }

    /// <summary>
    /// This is true only once an answer exists that lacked a valid rate, so nothing reports a
    /// missing rate while still waiting for the first answer.
    /// </summary>
    public bool RateMissing => !RateValid && _data.LastAnswer != null;
    public bool DividendsExcluded
    {
        get => this._dividendsExcluded; private set => SetProperty(ref this._dividendsExcluded, value);
    }
    public bool LikelyHoliday
    {
        get => this._likelyHoliday; private set => SetProperty(ref this._likelyHoliday, value);
    }
    public string IvRank
    {
        get => this._ivRank; private set
        {
            if (SetProperty(ref this._ivRank, value))
            {
                OnPropertyChanged(nameof(HasIvRank));
            }
        }
    }
    public bool HasIvRank => this._ivRank.Length > 0;
    public string ChainName
    {
        get => this._chainName; private set => SetProperty(ref this._chainName, value);
    }
    public string ChainDetail
    {
        get => this._chainDetail; private set => SetProperty(ref this._chainDetail, value);
    }
    public string Notice
    {
        get => this._notice; private set
        {
            if (SetProperty(ref this._notice, value))
            {
                OnPropertyChanged(nameof(HasNotice));
            }
        }
    }
    public bool HasNotice => this._notice.Length > 0;

    /// <summary>
    /// The steps rebuild the feed state, the selection text and the price move in that order. Each
    /// step reads the chain directly rather than another step's output.
    /// </summary>
    public void Refresh()
    {
        ApplyAnswer(_data.LastAnswer);
        ApplySelection();
        SyncPriceChange();
    }

    /// <summary>
    /// No answer yet maps to Waiting, each known freshness maps to its own state and localized
    /// text, and any other freshness value falls to Unknown.
    /// </summary>
    private void ApplyAnswer(TsetmcAnswerInfo? answer)
    {
        (FeedStatus State, string Text) next = answer is null
            ? (FeedStatus.Waiting, I18n.Get("IranOption_StateWaiting"))
            : answer.Freshness switch
            {
                TsetmcFreshnessState.Live => (FeedStatus.Live, I18n.Get("IranOption_StateLive")),
                TsetmcFreshnessState.Stale => (FeedStatus.Stale, I18n.Get("IranOption_StateStale")),
                TsetmcFreshnessState.MarketClosed => (FeedStatus.Closed, I18n.Get("IranOption_StateClosed")),
                _ => (FeedStatus.Unknown, I18n.Get("IranOption_StateUnknown")),
            };
        State = next.State;
        StateText = next.Text;

        // The observation time is converted to Tehran time and shown as a Jalali date, a fixed
        // caption and HH:mm:ss. Without a timestamp the text is cleared and HasDataTime turns
        // false.
        if (answer?.ObservedAtUtc is { } updated)
        {
            DateTime tehran = TehranMarketClock.ToTehran(updated);
            DataTime = TsetmcJalali.Format(DateOnly.FromDateTime(tehran))
                     + "آخرین به\u200Cروزرسانی:"
                     + tehran.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
        }
        else
        {
            DataTime = string.Empty;
        }

        // A rate is shown only when the answer marks pricing valid and carries a rate. The rate is
        // a fraction, so 0.235 becomes 23.5 and 0.2 becomes 20 before the percent sign. The
        // approval date is appended to the tooltip only when the answer has one.
        if (answer is { PricingValid: true, RiskFreeRate: decimal rate })
        {
            RateValid = true;
            RateValue = (rate * 100m).ToString("0.#", CultureInfo.InvariantCulture) + "٪";
            string since = answer.RateSetOn is { } on
                ? " — مصوّب " + TsetmcJalali.Format(on)
                : string.Empty;
            RateTip = "نرخ بازدهی بدون ریسک از اوراق خزانه\u200Cداری.\n"
                + "بازدهی تا سررسید تنزیل نشده (BES)،\n"
                + "تضمین صحت با TsetmcOptionOracle." + since + ".";
            // Dividend exclusion is reported only together with a valid rate; otherwise it is
            // reset to false.
            DividendsExcluded = answer.DividendsExcluded;
        }
        else
        {
            RateValid = false;
            RateValue = string.Empty;
            RateTip = "TSETMC هنوز برای این داده نرخ بدون ریسک منتشر نکرده است.";
            DividendsExcluded = false;
        }
        // RateMissing also depends on whether any answer exists, which RateValid's setter cannot
        // see, so it is raised here on every pass.
        OnPropertyChanged(nameof(RateMissing));
        LikelyHoliday = answer?.LikelyHoliday ?? false;

        // The IV rank is read back out of the chain's data label. A label with the IV Rank pattern
        // around 42 yields 42 followed by a fixed suffix, and no match clears the rank and
        // HasIvRank.
        Match rank = IvRankRegex().Match(Chain.IranDataLabel);
        IvRank = rank.Success ? rank.Groups[1].Value + "/۱۰۰" : string.Empty;
    }

    /// <summary>
    /// Derives the chain's title, detail and notice from the current selection.
    /// </summary>
    private void ApplySelection()
    {
        // A null or empty selection falls back to the placeholder title.
        string? selected = Chain.SelectedUnderlying;
        ChainName = string.IsNullOrEmpty(selected) ? "زنجیره\u200Cی نماد" : selected;

        int strikes = Chain.Strikes.Count;
        // With strikes present, the detail gives the strike and expiry counts. With none, it stays
        // blank while loading and shows a no-contracts message once loading ends.
        ChainDetail = strikes > 0
            ? $"{strikes} قرارداد · {Chain.ExpiryChips.Count} سررسید با افشای کامل"
            : Chain.IsLoading ? "" : "قراردادی برای نمایش نیست";

        // An empty or null message is hidden, and so is a message in the form of a name, a middle
        // dot and a strike count, which repeats the detail line. Any other message becomes the
        // notice.
        string text = Chain.StatusMessage ?? string.Empty;
        Notice = text.Length == 0 || DetailRegex().IsMatch(text) ? string.Empty : text;
    }

    private void OnChainPropertyChanged(object? sender, PropertyChangedEventArgs args)
    {
        // Each listed chain property reruns only the step that reads it, and property names not
        // listed are ignored.
        switch (args.PropertyName)
        {
            case nameof(OptionChainViewModel.ShowRial):
                OnPropertyChanged(nameof(IsToman));
                OnPropertyChanged(nameof(IsRial));
                OnPropertyChanged(nameof(PriceCaption));
                SyncPriceChange();
                break;
            case nameof(OptionChainViewModel.StatusMessage):
            case nameof(OptionChainViewModel.IsLoading):
            case nameof(OptionChainViewModel.SelectedUnderlying):
                ApplySelection();
                break;
            // A change announced under the LastAnswer name re-reads the data source's latest
            // answer rather than anything on the chain.
            case nameof(TsetmcLocalOptionMarketData.LastAnswer):
                ApplyAnswer(_data.LastAnswer);
                break;
            case nameof(OptionChainViewModel.UnderlyingPrice):
                SyncPriceChange();
                break;
        }
    }

    /// <summary>
    /// Adding, removing or resetting strikes or expiry chips changes the counts in the detail line.
    /// </summary>
    private void OnChainChanged(object? sender, NotifyCollectionChangedEventArgs args)
    {
        ApplySelection();
    }

    /// <summary>
    /// The pattern matches the whole message: any text, a spaced middle dot, digits, and the word
    /// strike at the end.
    /// </summary>
    [GeneratedRegex(@"^.+ · \d+ strike$", RegexOptions.CultureInvariant)]
    private static partial Regex DetailRegex();

    [GeneratedRegex(@"IV Rank: (\d+) از 100", RegexOptions.CultureInvariant)]
    private static partial Regex IvRankRegex();

    /// <summary>
    /// This is plain string equality, so a pair matches only when its underlying name equals the
    /// selection exactly, including case.
    /// </summary>
    private bool IsSelectedUnderlyingPair(TsetmcOptionPair pair) =>
        pair.UnderlyingName == Chain.SelectedUnderlying;
}
