/*
 * Builds and shows modal, right-to-left, theme-coloured dialogs. ShowMessage and ShowChoice both
 * go through BuildDialog, which returns a window that has not yet been shown, and then call
 * ShowDialog on it. With no choice tuple the dialog has one button. With a tuple it has a confirm
 * button and a cancel button, and ShowChoice turns their outcome into a bool.
 */
using Localization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace App.Core
{
    /// <summary>
    /// Themed modal dialogs: a plain message with one button, or a choice between two buttons.
    /// </summary>
    internal static class MessageDialogs
    {
        /// <summary>
        /// The result of ShowDialog is discarded; the call only blocks until the dialog closes.
        /// </summary>
        public static void ShowMessage(string message, string title, Window owner = null) =>
            BuildDialog(message, title, owner, null).ShowDialog();

        /// <summary>Modal with Yes/No buttons — true when the user chose Yes.</summary>
        public static bool ShowChoice(string message, string title, string yes, string no, Window owner = null) =>
            BuildDialog(message, title, owner, (yes, no)).ShowDialog().GetValueOrDefault();

        /// <summary>
        /// When choice is null, the confirm button takes its caption from the string table;
        /// otherwise the tuple supplies both captions.
        /// </summary>
        internal static Window BuildDialog(string message, string title, Window owner, (string Yes, string No)? choice)
        {
            // IsDefault lets Enter press this button; in the one-button form IsCancel is also set,
            // so Escape presses it too.
            var confirmButton = new Button
            {
                Content = choice?.Yes ?? StringTable.StringEntry092(),
                MinWidth = 96, Padding = new System.Windows.Thickness(14, 5, 14, 5),
                IsDefault = true, IsCancel = choice == null,
                Margin = new System.Windows.Thickness(0, 16, 0, 0)
            };
            var buttonRow = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Left };
            buttonRow.Children.Add(confirmButton);
            if (choice != null)
            {
                // Only the two-button form restyles the confirm button; if there is no current
                // application or the resource is not found, the cast yields null and the default
                // style stays.
                confirmButton.Style = System.Windows.Application.Current?.TryFindResource(StringTable.StringEntry093()) as System.Windows.Style;
                var cancelButton = new Button
                {
                    Content = choice.Value.No,
                    MinWidth = 96, Padding = new System.Windows.Thickness(14, 5, 14, 5),
                    IsCancel = true,
                    Margin = new System.Windows.Thickness(8, 16, 0, 0)
                };
                buttonRow.Children.Add(cancelButton);
            }
            // The owner is used, and the window centred on it, only when it is visible; otherwise
            // the dialog has no owner and centres on the screen.
            var dialog = new Window
            {
                Title = title,
                Owner = owner is { IsVisible: true } ? owner : null,
                WindowStartupLocation = owner is { IsVisible: true } ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize, ShowInTaskbar = owner == null,
                FlowDirection = System.Windows.FlowDirection.RightToLeft,
                FontFamily = BELVEMEX.AI.Lens.Views.LensFont.Family, FontSize = 13,
                Background = CreateBrush(ThemePalette.Window), Foreground = CreateBrush(ThemePalette.Text),
                Content = new Border
                {
                    Padding = new System.Windows.Thickness(22, 18, 22, 16),
                    Child = new StackPanel
                    {
                        Children =
                    {
                        new TextBlock
                        {
                            Text = message, TextWrapping = System.Windows.TextWrapping.Wrap,
                            MaxWidth = 460, LineHeight = 22
                        },
                        buttonRow
                    }
                    }
                }
            };
            void HandleClick()
            {
                // In the two-button form, setting DialogResult to true closes the modal window and
                // makes ShowDialog return true; the cancel button is IsCancel, and any outcome
                // other than true becomes false through GetValueOrDefault.
                if (choice != null) dialog.DialogResult = true; else dialog.Close();
            }
            // The handler is attached only after the window exists, because HandleClick refers to
            // dialog.
            confirmButton.Click += delegate { HandleClick(); };
            return dialog;
        }
        private static SolidColorBrush CreateBrush(Color color) { var brush = new SolidColorBrush(color); brush.Freeze(); return brush; }
    }
}
