using BELVEMEX.AI.Enterprise.Ict.Presentation.Chart;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace BELVEMEX.AI.Lens.Chart;

/// <summary>نمای واقعی چارت: کنترل WebView2 در پنجره درج شده؛ این نما صفحهٔ چارت را درون آن می‌سازد وقتی فراخوانده شود.</summary>
internal sealed class WebViewChartPage : IChartPage
{
    private readonly WebView2 view;
    private readonly string profileFolder;
    private bool ready;

    public WebViewChartPage(WebView2 view, string profileFolder)
    {
        this.view = view;
        this.profileFolder = profileFolder;
    }

    public event Action<ChartMessage>? MessageReceived;

    /// <returns>
    /// متن خطا هنگام نبودن WebView2 Runtime یا باز نشدن صفحهٔ چارت (<c>null</c> = آماده).
    /// </returns>
    public async Task<string?> OpenAsync()
    {
        string html = ChartLibrary.InlineBuiltIn(AnalysisChartPage.Html());
        try
        {
            Directory.CreateDirectory(profileFolder);
            // The user data folder must exist before the environment is created, so the browser
            // profile lands in the app's chosen folder.
            CoreWebView2Environment environment = await CoreWebView2Environment.CreateAsync(userDataFolder: profileFolder);
            await view.EnsureCoreWebView2Async(environment);
        }
        catch (WebView2RuntimeNotFoundException)
        {
            // Newlines are flattened to spaces so the text fits a single-line display.
            return "برای نمایش چارت، Microsoft Edge WebView2 Runtime لازم است و روی این کامپیوتر نیست.\nآن را از سایت مایکروسافت نصب کنید و لنز ICT را دوباره باز کنید. فعال‌سازی لایسنس بدون آن هم کار می‌کند."
                .Replace('\n', ' ');
        }
        CoreWebView2 core = view.CoreWebView2;
        core.Settings.IsScriptEnabled = true; // نمودار تعاملی و رد و بدل پیام بین صفحه و پوسته.
        core.Settings.AreDefaultContextMenusEnabled = false; // منوی کلیک راست مرورگر دیده نمی‌شود.
        core.Settings.AreDevToolsEnabled = false; // ابزار برنامه‌نویسان مرورگر در دسترس نیست.
        core.Settings.IsZoomControlEnabled = false; // بزرگ‌نمایی مرورگر غیرفعال است.
        core.Settings.IsStatusBarEnabled = false; // نوار وضعیت پایین پنجره نمی‌ماند.
        core.Settings.AreBrowserAcceleratorKeysEnabled = false; // میان‌بر کلیدهای مرورگر (چاپ/یافتن/بزرگ‌نمایی و مانند آن) فعال نمی‌شود.
        // Only http and https URIs are cancelled; the initial NavigateToString load and other
        // non-network schemes still proceed.
        core.NavigationStarting += (_, e) =>
        {
            if (e.Uri.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                e.Cancel = true; // صفحه کاملاً خودکفاست؛ ناوبری به شبکه لغو می‌شود.
        };
        core.NewWindowRequested += (_, e) =>
        {
            e.Handled = true; // Window.open همیشه نادیده گرفته می‌شود.
        };
        core.WebMessageReceived += (_, e) =>
        {
            // Non-string messages make TryGetWebMessageAsString return null, which Parse turns
            // into no event.
            ChartMessage? message = ChartMessage.Parse(e.TryGetWebMessageAsString());
            if (message is not null)
                MessageReceived?.Invoke(message);
        };
        // NavigationCompleted موفق یا ناموفق بودن اولین بارگذاری را نشان می‌دهد.
        var loaded = new TaskCompletionSource<bool>();
        // The handler is attached before navigation starts so the first completion cannot be
        // missed, and it detaches itself so only that first load resolves the task.
        core.NavigationCompleted += OnNavigationCompleted;
        view.NavigateToString(html);
        if (!await loaded.Task)
            return "صفحهٔ چارت باز نشد. لنز ICT را دوباره باز کنید.";
        // RunAsync returns null until this point, so scripts never run against a half-loaded page.
        ready = true;
        return null;

        void OnNavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            core.NavigationCompleted -= OnNavigationCompleted;
            loaded.TrySetResult(e.IsSuccess);
        }
    }

    /// <returns>
    /// نتیجهٔ JSON اجرای اسکریپت، یا <c>null</c> وقتی صفحه هنوز آماده نشده است.
    /// </returns>
    public async Task<string?> RunAsync(string script) => ready
        ? await view.CoreWebView2.ExecuteScriptAsync(script)
        : null;
}
