/*
 * Keeps the auto-refresh interval, limited to 1, 3 or 5 seconds, in step across the settings,
 * three radio-style flags and the local market-data source's refetch interval. ApplyInterval
 * stores a choice and pushes it to the source. OnRefreshTick checks a feature gate and the
 * source's last failure time, and drops from 1 to 3 seconds with a note when a newer failure
 * appears. While the gate function returns false, the source is parked at a one-day interval,
 * which is replaced by the configured interval once the gate returns true.
 */
using System;
using BELVEMEX.AI.Enterprise.Library.IranOptions;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;

namespace App.OptionPayoff;

internal sealed class RefreshIntervalViewModel : ViewModelBase
{
    public const string FellBackNote = "TSETMC در حالت ۱ ثانیه پاسخ نداد؛ به\u200Cروزرسانی خودکار به ۳ ثانیه برگشت.";

    /// <summary>
    /// This is the parking interval, and OnRefreshTick recognizes it by equality so it can restore
    /// the configured interval.
    /// </summary>
    private static readonly TimeSpan Held = TimeSpan.FromDays(1);

    private readonly DeskSettings _settings;
    private readonly ITsetmcOptionMarketData _data;
    private DateTime _failureSeen;
    private string _note = string.Empty;

    public RefreshIntervalViewModel(DeskSettings settings, ITsetmcOptionMarketData data)
    {
        _settings = settings;
        _data = data;
        // Starting from the current failure time means a failure from before this view model
        // existed never triggers a fallback.
        _failureSeen = (data as TsetmcLocalOptionMarketData)?.LastFailedAtUtc ?? DateTime.MinValue;
        PushInterval();
    }

    /// <summary>
    /// The value is rounded, so a stored 2.6 seconds reads as 3 and sets IsThree.
    /// </summary>
    public int Seconds => (int)Math.Round(_settings.RefreshInterval.TotalSeconds);

    public bool IsOne
    {
        get => Seconds == 1;
        set
        {
            if (value)
            {
                ApplyInterval(1);
            }
        }
    }
    public bool IsThree
    {
        get => Seconds == 3;
        set
        {
            if (value)
            {
                ApplyInterval(3);
            }
        }
    }
    public bool IsFive
    {
        get => Seconds == 5;
        set
        {
            if (value)
            {
                ApplyInterval(5);
            }
        }
    }

    public string Note
    {
        get => this._note; private set
        {
            if (SetProperty(ref this._note, value))
            {
                OnPropertyChanged(nameof(HasNote));
            }
        }
    }
    public bool HasNote => this._note.Length > 0;

    public void ApplyInterval(int seconds)
    {
        bool supported = seconds is 1 or 3 or 5;
        // Unsupported values and the current value are ignored, so re-checking the selected option
        // neither clears the note nor raises notifications.
        if (!supported || seconds == Seconds)
        {
            return;
        }
        _settings.SetRefreshSeconds(seconds);
        Note = string.Empty;
        // Failures up to now are marked as seen, so the new interval is judged only on failures
        // after the switch.
        _failureSeen = (_data as TsetmcLocalOptionMarketData)?.LastFailedAtUtc ?? _failureSeen;
        PushInterval();
        OnPropertiesChanged(new[] { nameof(Seconds), nameof(IsOne), nameof(IsThree), nameof(IsFive) });
    }

    public void OnRefreshTick()
    {
        TsetmcLocalOptionMarketData? local = _data as TsetmcLocalOptionMarketData;
        if (local == null)
        {
            return;
        }
        if (!FeatureGates.IsPricesBlocked())
        {
            local.RefetchInterval = Held;
            return;
        }
        if (local.RefetchInterval == Held)
        {
            PushInterval();
        }
        DateTime failed = local.LastFailedAtUtc;
        if (failed <= _failureSeen)
        {
            return;
        }
        _failureSeen = failed;
        if (Seconds != 1)
        {
            return;
        }
        // The one-second mode stopped answering: fall back to three seconds.
        ApplyInterval(3);
        // ApplyInterval clears Note, so the fallback note has to be set after it.
        Note = FellBackNote;
    }

    private void PushInterval()
    {
        if (_data is TsetmcLocalOptionMarketData local)
        {
            local.RefetchInterval = _settings.RefreshInterval;
        }
    }
}
