/*
 * A XAML markup extension that turns its one constructor argument into a Thickness of that width
 * on all four sides.
 */
using System.Windows;
using System.Windows.Markup;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Markup;

/// <summary>A uniform window-chrome border thickness: <c>{ex:ChromeThickness 1}</c>.</summary>
public sealed class ChromeThicknessExtension(double width) : MarkupExtension
{
    public override object ProvideValue(IServiceProvider serviceProvider) => new Thickness(width);
}
