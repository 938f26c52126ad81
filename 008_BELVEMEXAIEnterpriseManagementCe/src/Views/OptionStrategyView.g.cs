namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Views
{
    public partial class OptionStrategyView : System.Windows.Controls.UserControl
    {
        public bool OpensLegEditorOnClick { get; set; } = true;

        public OptionStrategyView()
        {
            InitializeComponent();
        }

        void OnMatrixClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sender is not System.Windows.FrameworkElement { DataContext: { } context })
                return;

            var window = new OptionMatrixWindow
            {
                Owner = System.Windows.Window.GetWindow(this),
                DataContext = context
            };
            window.ShowDialog();
        }

        public void ShowViewOnly(bool viewOnly)
        {
            var editorVisibility = viewOnly
                ? System.Windows.Visibility.Collapsed
                : System.Windows.Visibility.Visible;
            StrategyApplyButton.Visibility = editorVisibility;
            SavedStructuresCard.Visibility = editorVisibility;
            StrategyCopyLinkButton.Visibility = editorVisibility;
            StrategyLoadLinkButton.Visibility = editorVisibility;
            BuilderLegNameColumn.Visibility = viewOnly
                ? System.Windows.Visibility.Visible
                : System.Windows.Visibility.Collapsed;
        }

        void StrategyWorkspaceScroll_SizeChanged(
            object sender,
            System.Windows.SizeChangedEventArgs e)
        {
            if (!e.WidthChanged)
                return;
            StrategyWorkspaceGrid.Width = System.Math.Max(
                980d,
                e.NewSize.Width - 4);
        }

        void StrategySlider_RequestBringIntoView(
            object sender,
            System.Windows.RequestBringIntoViewEventArgs e)
            => e.Handled = true;

        void StrategyIvPreset_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sender is not System.Windows.Controls.Button { Tag: { } tag })
                return;
            if (!double.TryParse(
                    tag.ToString(),
                    System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out var value))
                return;
            StrategyIvSlider.Value = value;
        }

        void BuilderLegs_MouseLeftButtonUp(
            object sender,
            System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!OpensLegEditorOnClick) return;
            if (sender is not System.Windows.Controls.DataGrid grid ||
                e.OriginalSource is not System.Windows.DependencyObject source)
                return;

            var row = System.Windows.Controls.ItemsControl.ContainerFromElement(grid, source)
                as System.Windows.Controls.DataGridRow;
            if (row?.Item is not BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models.OptionBuilderLegRow leg ||
                DataContext is not BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels.OptionStrategyBuilderViewModel builder)
                return;

            builder.OpenLegEditor(leg);
            e.Handled = true;
        }
    }
}
