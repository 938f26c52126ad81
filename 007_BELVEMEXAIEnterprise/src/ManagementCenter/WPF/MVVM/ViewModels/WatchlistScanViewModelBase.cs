using System.Collections.ObjectModel;
using BELVEMEX.AI.Enterprise.Library.Logging;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Commands;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;

/// <summary>
/// کلاس پایه مشترک اسکن‌های واچ‌لیست.
///
/// زیرکلاس‌ها فقط محاسبه واقعی هر نسخه (<see cref="RunScanAsync"/>) و مقدار نتیجه‌شان را خودشان
/// نگه می‌دارند — این کلاس فقط watchlist مشترک، وضعیت/پیشرفت و چرخه اسکن را نگه می‌دارد.
/// </summary>
public abstract class WatchlistScanViewModelBase<TResult> : ViewModelBase
{
    private readonly string _logTag;
    private bool _isBusy;
    private string _statusText;
    private string _progressText = string.Empty;

    public ObservableCollection<string> Watchlist { get; } = [];
    public ObservableCollection<TResult> Results { get; } = [];

    /// <summary>
    /// <paramref name="logTag"/>: برچسب لاگ <see cref="ScanAsync"/>.
    /// </summary>
    protected WatchlistScanViewModelBase(IAppLogger logger, string logTag, string readyText)
    {
        Logger = logger;
        _logTag = logTag;
        _statusText = readyText;

        // Scanning is enabled only while the watchlist has at least one symbol.
        ScanCommand = new AsyncRelayCommand(ScanAsync, () => Watchlist.Count > 0);
        // Cancel is available only during a scan; it signals the token passed into ScanAsync.
        CancelCommand = new RelayCommand(_ => ScanCommand.Cancel(), _ => IsBusy);
    }

    protected IAppLogger Logger { get; }

    public bool IsBusy
    {
        get => _isBusy;
        private set => SetProperty(ref _isBusy, value);
    }

    public string StatusText
    {
        get => _statusText;
        private set => SetProperty(ref _statusText, value);
    }

    public string ProgressText
    {
        get => _progressText;
        private set => SetProperty(ref _progressText, value);
    }

    public AsyncRelayCommand ScanCommand { get; }
    public RelayCommand CancelCommand { get; }

    /// <summary>
    /// محاسبه واقعی اسکن هر واچ‌لیست — هر نسخه مقدار <typeparamref name="TResult"/> خودش را
    /// پر می‌کند (مثلاً <c>Results.Add(row)</c>) و متن وضعیت نهایی را برمی‌گرداند.
    /// </summary>
    protected abstract Task<string> RunScanAsync(IReadOnlyList<string> symbols, IProgress<int> progress, CancellationToken ct);

    private async Task ScanAsync(CancellationToken ct)
    {
        IsBusy = true;
        // Results from an earlier scan are cleared before the new run fills them.
        Results.Clear();
        ProgressText = string.Empty;
        StatusText = "در حال اسکن…";
        try
        {
            // The copy keeps edits to the watchlist during the scan from changing the set or its
            // count.
            var symbols = Watchlist.ToList(); // snapshot قبل از هر await
            // Progress raises its callback on the context where it was built, so ProgressText
            // updates on the UI thread; for example, 3 of 10 done shows "3/10".
            var progress = new Progress<int>(done => ProgressText = $"{done}/{symbols.Count}");
            StatusText = await RunScanAsync(symbols, progress, ct);
        }
        catch (OperationCanceledException) { StatusText = "لغو شد."; }
        catch (Exception ex)
        {
            StatusText = "خطا: " + ex.Message;
            // Logger may be null, in which case the error appears only in the status text.
            Logger?.Warning("[" + _logTag + "] " + ex.Message);
        }
        finally { IsBusy = false; }
    }
}
