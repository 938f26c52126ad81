using System.Text.Json;

namespace BELVEMEX.AI.Lens.Chart;

/// <summary>
/// A faint diagonal name over the chart, taken from the licence actually in use — never
/// hard-coded — and here rather than in the page so it is drawn before any candle arrives and
/// survives every redraw. The colour its own: it has to be readable on both themes while still
/// behind the candles.
/// </summary>
internal static class LensWatermark
{
    /// <summary>
    /// Must match the '0.08' written in the script. The observer compares the opacity as that exact
    /// string, so both must change together.
    /// </summary>
    public const double Opacity = 0.08;

    /// <summary>
    /// Calling this again disconnects the previous observer so observers do not stack. The mark is
    /// recreated whenever it is removed, its text differs, it is hidden with display none or its
    /// opacity changes. Replacing the text with the same value does not fire the observer again.
    /// </summary>
    internal const string Function =
        """
        window.lensWatermark = function (text) {
          var id = 'lens-watermark';
          var container = document.getElementById('chart-container') || document.body;
          function place() {
            var mark = document.getElementById(id);
            if (!mark) {
              mark = document.createElement('div');
              mark.id = id;
              mark.setAttribute('aria-hidden', 'true');
              var style = mark.style;
              style.position = 'absolute';
              style.left = '50%';
              style.top = '50%';
              style.transform = 'translate(-50%, -50%) rotate(-18deg)';
              style.fontSize = '30px';
              style.fontWeight = '600';
              style.fontFamily = "'Vazir', 'Vazirmatn', sans-serif";
              style.whiteSpace = 'nowrap';
              style.color = '#808080';
              style.opacity = '0.08';
              style.pointerEvents = 'none';
              style.userSelect = 'none';
              style.zIndex = '5';
              container.appendChild(mark);
            }
            if (mark.textContent !== text) mark.textContent = text;
          }
          place();
          if (window.lensWatermarkObserver) window.lensWatermarkObserver.disconnect();
          window.lensWatermarkObserver = new MutationObserver(function () {
            var mark = document.getElementById(id);
            if (!mark || mark.textContent !== text || mark.style.display === 'none' || mark.style.opacity !== '0.08') {
              if (mark) mark.remove();
              place();
            }
          });
          window.lensWatermarkObserver.observe(container, { childList: true, subtree: true, characterData: true, attributes: true });
          return true;
        };
        """;

    /// <summary>What is written across the chart, from the very same licence that has opened it.</summary>
    public static string Text(string customer, string licenseId) =>
        $"لنز ICT · {customer} · {licenseId}";

    /// <summary>The function followed by its one call — one script, one run, one answer.</summary>
    public static string Script(string customer, string licenseId) =>
        Function + "\nlensWatermark(" + JsonSerializer.Serialize(Text(customer, licenseId)) + ");";
}
