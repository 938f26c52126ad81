/*
 * Lists the roles a theme colour can fill, from background and text to threshold and window.
 */
namespace BELVEMEX.AI.Enterprise.Ict.Presentation.Theming;

public enum ThemeRole
{
    Background,
    Foreground,
    Border,
    Stroke,
    Fill,
    Accent,
    Chrome,
    GlyphOnContainer,
    Line,
    Text,
    Threshold,
    Window,
}
