using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace BELVEMEX.AI.Lens.Views;

/// <summary>
/// ONE face for the application, applied once, for every surface, every shell view,
/// and the chart page: every font family comes from the Vazirmatn files bundled with
/// the ICT presentation library, whatever the machine's default face is.
/// </summary>
internal static class LensFont
{
  /// <summary>The pack-URI folder holding the bundled font files.</summary>
  public const string FolderUri = "pack://application:,,,/BELVEMEX.AI.Enterprise.Ict.Presentation;component/Resources/Fonts/";

  /// <summary>The one face for every text element in the application.</summary>
  public static System.Windows.Media.FontFamily Family { get; }
      = new(new Uri(FolderUri), "./#Vazirmatn");

  /// <summary>Registered once, at application start: every element and content element is checked on load and given the face where it needs it.</summary>
  public static void Enforce()
  {
    // handledEventsToo makes the handler run even when an element marks Loaded handled, so no
    // element escapes the face.
    EventManager.RegisterClassHandler(typeof(FrameworkElement), FrameworkElement.LoadedEvent, new RoutedEventHandler(OnLoaded), handledEventsToo: true);
    // Runs and other text content elements raise their own Loaded, which the FrameworkElement
    // handler does not see.
    EventManager.RegisterClassHandler(typeof(FrameworkContentElement), FrameworkContentElement.LoadedEvent, new RoutedEventHandler(OnLoaded), handledEventsToo: true);
  }

  /// <summary>
  /// The cast is safe because both registered class types derive from DependencyObject.
  /// </summary>
  private static void OnLoaded(object sender, RoutedEventArgs e) => Apply((DependencyObject)sender);

  public static void Apply(DependencyObject element)
  {
    // The value source tells a family set on purpose (style, local value, template) apart from one
    // taken from the default or a parent.
    var source = DependencyPropertyHelper.GetValueSource(element, TextElement.FontFamilyProperty);
    var inherits = source.BaseValueSource is BaseValueSource.Default or BaseValueSource.Inherited;
    // A window always takes the face and passes it down; other elements only where something other than default or inheritance set their family.
    if ((element is Window || !inherits) && !Equals(element.GetValue(TextElement.FontFamilyProperty), Family))
      element.SetValue(TextElement.FontFamilyProperty, Family);
  }

  /// <summary>
  /// The chart PAGE's script: a face per Farsi weight from Lens's own files (the bundled
  /// pack is also Vazirmatn), plus forcing the family on every element, plus repainting
  /// the chart once the face is readable (a chart drawn before that would hold a glyph
  /// cache of the face it was missing). Returns null when a face cannot be read; the page
  /// then keeps its own first family in its stack.
  /// </summary>
  public static string? ChartPageScript()
  {
    // Both weights are needed: with only one, bold text would be synthesized or taken from another
    // face.
    var regular = Read("Vazirmatn-Regular.ttf");
    var bold = Read("Vazirmatn-Bold.ttf");
    // Null sends the page back to its own font stack rather than injecting half a set of faces.
    if (regular is null || bold is null) return null;
    var style = string.Concat(
        string.Concat(new[]
        {
          ("Vazir", 400, regular), ("Vazirmatn", 400, regular), ("Vazir", 700, bold), ("Vazirmatn", 700, bold),
        }.Select(face =>
            $"@font-face{{font-family:'{face.Item1}';font-weight:{face.Item2};font-display:block;" +
            $"src:url(data:font/ttf;base64,{face.Item3}) format('truetype')}}")),
        "html,body,body *{font-family:'Vazir','Vazirmatn',sans-serif !important}");
    // The script can run more than once: it reuses the style element with id lens-font instead of
    // adding a new one. The CSS goes in through a JSON string literal so quotes and backslashes
    // inside it cannot break the script.
    return "(function () {\n" +
        "  var style = document.getElementById('lens-font') || document.head.appendChild(document.createElement('style'));\n" +
        "  style.id = 'lens-font';\n" +
        $"  style.textContent = {System.Text.Json.JsonSerializer.Serialize(style)};\n" +
        "  if (document.fonts && typeof chart !== 'undefined' && chart && chart.applyOptions)\n" +
        "    document.fonts.load('12px Vazir').then(function () { chart.applyOptions({ layout: { fontFamily: \"'Vazir', 'Vazirmatn', sans-serif\" } }); });\n" +
        "  return true;\n" +
        "})();";
  }

  /// <summary>
  /// Returns the whole file as base64 for a data: URL, or null when the resource is not in the
  /// pack.
  /// </summary>
  private static string? Read(string file)
  {
    var pack = Application.GetResourceStream(new Uri(FolderUri + file));
    if (pack is null) return null;
    using var buffer = new System.IO.MemoryStream();
    // The pack stream is disposed here so it closes even if the copy throws.
    using (pack.Stream)
      pack.Stream.CopyTo(buffer);
    return Convert.ToBase64String(buffer.ToArray());
  }
}
