/*
 * Edits the analysis settings and, when one is given, the chart logo settings, binding the window
 * to the analysis and the logo section to the logo. Both are saved by the Save button and again
 * when the window closes. A category list switches which page is visible by index.
 */
using System.Windows;
using System.Windows.Controls;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;
using BELVEMEX.AI.Lens.Analysis;

namespace BELVEMEX.AI.Lens.Views;

/// <summary>
/// ماشین تحلیل: فعال‌سازی هر تحلیل و تنظیمات موشکافانه‌ی آن، با تنظیم پیش‌فرض همراه هر تحلیل.
/// </summary>
internal partial class AnalysisSettingsWindow : Window
{
    private readonly LensAnalysisViewModel _analysis;
    private readonly ChartLogoSettings? _logo;

    public AnalysisSettingsWindow(LensAnalysisViewModel analysis, ChartLogoSettings? logo = null)
    {
        InitializeComponent();
        LmgCategory.ShowLevelList = false;
        _analysis = analysis;
        _logo = logo;
        // Without a logo object the section binds to a throwaway instance, and its edits are not
        // saved because _logo stays null.
        LogoCategory.DataContext = logo ?? new ChartLogoSettings();
        DataContext = analysis;
        Closed += (_, _) => Save();
    }

    private void Save()
    {
        _analysis.Save();
        if (_logo is not null)
        {
            ChartLogoSettings.SaveAsync(_logo);
        }
    }

    private void OnCategoryChanged(object sender, SelectionChangedEventArgs e)
    {
        // Pages is null when SelectionChanged fires while InitializeComponent is still building
        // the window.
        if (Pages is null)
        {
            return;
        }
        for (var i = 0; i < Pages.Children.Count; i++)
        {
            // The order of the pages must match the order of the categories; page i shows only
            // when category i is selected.
            Pages.Children[i].Visibility = i == Categories.SelectedIndex ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    private void OnSaveClick(object sender, RoutedEventArgs e)
    {
        Save();
        SavedText.Text = "ذخیره شد.";
    }

    private void OnCloseClick(object sender, RoutedEventArgs e) => Close();
}
