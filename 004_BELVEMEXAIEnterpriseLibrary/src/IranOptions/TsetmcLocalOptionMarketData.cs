/*
 * Serves Iran option-market queries from one cached market-watch snapshot that this machine
 * fetches through an `ITsetmcFetchRoute` and parses. Every public query goes through
 * `SnapshotAsync`. `SnapshotAsync` returns the cached snapshot while `Reusable` judges it fresh;
 * otherwise it fetches again under a one-slot semaphore, re-checking the cache once it holds the
 * semaphore. A failed fetch or parse records the failure time and throws
 * `TsetmcSourceUnavailableException`, which the failover class above treats as unavailability.
 * Underlying names are resolved to exchange codes against that same snapshot.
 */
using BELVEMEX.AI.Enterprise.Library.IranOptions.Pricing;
using BELVEMEX.AI.Enterprise.Library.Interfaces;
using BELVEMEX.AI.Enterprise.Library.Models;

namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>داده‌های بازار آپشن ایران که همین رایانه مستقیم از TSETMC می‌گیرد</summary>
public sealed class TsetmcLocalOptionMarketData : ITsetmcOptionMarketData
{
    /// <summary>بازه پیش‌فرضِ زنده شدن دوباره</summary>
    public static readonly TimeSpan RefetchAfter = TimeSpan.FromSeconds(30);

    private readonly ITsetmcFetchRoute _route;
    private readonly TimeProvider _time;
    /// <summary>
    /// Allows only one fetch at a time, so concurrent callers that miss the cache wait for a single
    /// request instead of each hitting the exchange.
    /// </summary>
    private readonly SemaphoreSlim _fetch = new(1, 1);

    private TsetmcOptionSnapshot? _snapshot;
    /// <summary>
    /// `MinValue` marks "never fetched" and "never failed".
    /// </summary>
    private DateTime _fetchedAtUtc = DateTime.MinValue;
    private DateTime _failedAtUtc = DateTime.MinValue;

    /// <summary>زمان آخرین دریافت ناموفق از بورس</summary>
    public DateTime LastFailedAtUtc => _failedAtUtc;

    /// <summary>آخرین پاسخ خوانده‌شده از بورس</summary>
    public TsetmcOptionSnapshot? LastSnapshot => _snapshot;

    /// <summary>تا این مدت پس از دریافت، همان پاسخ دوباره به کار می‌رود</summary>
    public TimeSpan RefetchInterval { get; set; } = RefetchAfter;

    /// <summary>پس از دریافت ناموفق، تا این مدت پاسخ قبلی به کار می‌رود؛ صفر یعنی خاموش</summary>
    public TimeSpan FailureBackoff
    {
        // Zero (the default) turns off the failure-backoff branch in `Reusable`.
        get; set;
    } = TimeSpan.Zero;

    public TsetmcLocalOptionMarketData(ITsetmcFetchRoute route,
                                       TimeProvider? time = null,
                                       IranOptionPricingSettings? pricing = null)
    {
        _route = route ?? throw new ArgumentNullException(nameof(route));
        _time = time ?? TimeProvider.System;
        this._pricing = pricing ?? IranOptionPricingSettings.Default;
    }

    private IranOptionPricingSettings _pricing;

    /// <summary>تنظیمات قیمت‌گذاری؛ اگر معتبر باشد تیکرها قیمت‌گذاری می‌شوند</summary>
    public IranOptionPricingSettings Pricing
    {
        get => _pricing;
        // Null is rejected, so `_pricing` is never null after construction.
        set => _pricing = value ?? throw new ArgumentNullException(nameof(value));
    }

    /// <summary>اطلاعات آخرین پاسخ بورس</summary>
    public TsetmcAnswerInfo? LastAnswer
    {
        get
        {
            var s = _snapshot;
            if (s is null)
            {
                return null;
            }

            // Freshness is evaluated against the current clock each time this property is read,
            // not when the snapshot was fetched.
            var f = TsetmcFreshness.Evaluate(s, Now(), maxAge: null);
            return new TsetmcAnswerInfo(_route.Name, s.ObservedAtUtc, f.State, f.LikelyHoliday,
                                        RiskFreeRate: (decimal)_pricing.RiskFreeRate,
                                        RateSetOn: _pricing.RateSetOn,
                                        DividendsExcluded: _pricing.DividendsExcluded,
                                        PricingValid: _pricing.IsValid);
        }
    }

    /// <inheritdoc/>
    public async Task<IReadOnlyList<TsetmcUnderlyingInfo>> GetUnderlyingsAsync(CancellationToken cancellationToken = default)
    {
        var s = await SnapshotAsync(cancellationToken).ConfigureAwait(false);
        return [.. s.Underlyings().Select(u => new TsetmcUnderlyingInfo(u.InsCode, u.Name, u.PairCount, u.LastPrice))];
    }

    /// <inheritdoc/>
    public async Task<IReadOnlyList<OptionInstrumentDto>> GetChainAsync(string underlying, CancellationToken cancellationToken = default)
    {
        var s = await SnapshotAsync(cancellationToken).ConfigureAwait(false);
        // `CodeOf` throws `InvalidOperationException` when the name is not in this snapshot.
        return TsetmcDtoMapper.ToInstruments(s, CodeOf(s, underlying));
    }

    /// <inheritdoc/>
    public async Task<IReadOnlyList<OptionTickerDto>> GetTickersAsync(string underlying,
                                                 string? expDate = null,
                                                 CancellationToken cancellationToken = default)
    {
        var s = await SnapshotAsync(cancellationToken).ConfigureAwait(false);
        var code = CodeOf(s, underlying);

        // Valid pricing settings switch to priced tickers built at the current time; otherwise the
        // plain mapping is used.
        return _pricing.IsValid
            ? TsetmcPricedTickers.Build(s, code, Now(), _pricing)
            : TsetmcDtoMapper.ToTickers(s, code);
    }

    /// <inheritdoc/>
    public Task<TsetmcIvRankInfo?> GetIvRankAsync(string underlying, CancellationToken cancellationToken = default) =>
        Task.FromResult<TsetmcIvRankInfo?>(null);

    /// <summary>پاسخ بورس — از حافظه اگر هنوز تازه است، وگرنه دریافت دوباره</summary>
    private async Task<TsetmcOptionSnapshot> SnapshotAsync(CancellationToken ct)
    {
        // A fast path without the semaphore, so fresh-cache reads never wait behind a fetch in
        // progress.
        var reusable = Reusable();
        if (reusable is not null)
        {
            return reusable;
        }

        // If cancellation happens while waiting, the exception is thrown before the `try`, so no
        // release happens for a slot that was never taken.
        await _fetch.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // شاید درخواست دیگری در این فاصله پاسخ را گرفته باشد.
            var t = Reusable();
            if (t is not null)
            {
                return t;
            }

            // Fetches the whole market watch, so one snapshot serves every underlying.
            var got = await _route.FetchAsync(MarketWatchScope.All, ct).ConfigureAwait(false);

            if (!got.IsSuccess)
            {
                // Records the failure time for the backoff check. The previous snapshot is kept.
                _failedAtUtc = Now();
                throw new TsetmcSourceUnavailableException(
                    $"بورس از این کامپیوتر هم جواب نداد ({got.Failure}{(got.StatusCode is int c ? " " + c : "")}).");
            }

            var result = TsetmcMarketWatchParser.Parse(
                got.Text, got.ReceivedAtUtc);

            if (!result.IsSuccess)
            {
                _failedAtUtc = Now();
                throw new TsetmcSourceUnavailableException(
                    $"شکل پاسخ بورس عوض شده است ({result.Failure}).");
            }

            // Freshness is measured from the local clock after parsing, not from
            // `got.ReceivedAtUtc`.
            _snapshot = result.Snapshot;
            _fetchedAtUtc = Now();

            return _snapshot;
        }
        finally
        {
            // Releases the slot on success and on every throw, so a failed fetch does not block
            // later callers.
            _fetch.Release();
        }
    }

    /// <summary>پاسخ قبلی اگر هنوز قابل استفاده است؛ وگرنه null</summary>
    private TsetmcOptionSnapshot? Reusable()
    {
        var now = Now();

        var s = _snapshot;
        if (s is null)
        {
            return null;
        }

        // With a 30-second interval and a fetch at T, a call at T+29s reuses the snapshot and one
        // at T+30s does not. The `now >= _fetchedAtUtc` check stops a clock that moved backwards,
        // which would make the difference negative, from counting as fresh forever.
        if (now - _fetchedAtUtc < RefetchInterval && now >= _fetchedAtUtc)
        {
            return s;
        }

        // With a 60-second backoff and a failure at F, a call at F+10s gets the older snapshot
        // without a new fetch, even though the refetch interval has passed. This only applies when
        // some snapshot already exists.
        if (FailureBackoff > TimeSpan.Zero && now - _failedAtUtc < FailureBackoff && now >= _failedAtUtc)
        {
            return s;
        }

        return null;
    }

    /// <summary>نام یا کد دارایی پایه را به کد بورس تبدیل می‌کند</summary>
    private static string CodeOf(TsetmcOptionSnapshot s, string underlying)
    {
        // Input that normalizes to all ASCII digits is taken as an exchange code as-is, without
        // checking it against the snapshot.
        var want = TsetmcText.Normalize(underlying);
        if (want.Length > 0 && want.All(char.IsAsciiDigit))
        {
            return want;
        }

        // Only the input is normalized; it must equal a stored name exactly, and the first match
        // wins.
        var code = s.Underlyings().FirstOrDefault(u => u.Name == want)?.InsCode;
        if (code is null)
        {
            throw new InvalidOperationException($"«{want}» در فهرست آپشن\u200cهای بورس ایران نیست.");
        }

        return code;
    }

    /// <summary>
    /// All timestamps come from the injected `TimeProvider` in UTC, so a test clock controls
    /// caching and backoff.
    /// </summary>
    private DateTime Now() => _time.GetUtcNow().UtcDateTime;
}
