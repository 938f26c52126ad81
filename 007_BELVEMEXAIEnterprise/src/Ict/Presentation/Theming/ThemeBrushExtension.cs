using System.Windows;
using System.Windows.Markup;

namespace BELVEMEX.AI.Enterprise.Ict.Presentation.Theming;

/// <summary>A theme brush by resource key, looked up dynamically so a theme switch repaints it: <c>{theming:ThemeBrush Key=SurfaceBrush}</c>.</summary>
[MarkupExtensionReturnType(typeof(object))]
public sealed class ThemeBrushExtension : MarkupExtension
{
    public string Key { get; set; } = "";

    public override object ProvideValue(IServiceProvider serviceProvider) =>
        new DynamicResourceExtension(Key).ProvideValue(serviceProvider);
}
