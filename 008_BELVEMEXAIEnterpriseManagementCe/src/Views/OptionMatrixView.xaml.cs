/*
 * Draws a strike-by-expiry matrix on a Canvas, clearing it and placing one bordered text cell per
 * header and value on every redraw. Redraw runs whenever Presentation changes or the control is
 * resized. It reads the current Host size, so it only draws once layout has given Host a size.
 * When there is no data or too little room, it shows EmptyLabel with the presentation's caveat or
 * a default message instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BELVEMEX.AI.Enterprise.Ict.Presentation.Theming;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Views;

/// <summary>استرایک در برابر سررسید: سلول‌ها با Canvas چیده می‌شوند و چیدمان صرفاً نمایشی است.</summary>
public partial class OptionMatrixView:UserControl
{
 /// <summary>
 /// Fixed width of the strike column and fixed height of every row, header row included.
 /// </summary>
 private const double RowHeaderWidth=64;private const double RowHeight=26;
 private static readonly Brush HeaderText=Frozen(AppTheme.Adapt(Color.FromRgb(0x54,0x6E,0x7A),ThemeRole.GlyphOnContainer));
 private static readonly Brush HeaderBack=Frozen(AppTheme.Adapt(Color.FromRgb(0xF3,0xF6,0xF8),ThemeRole.Chrome));
 private static readonly Brush GridLine=Frozen(AppTheme.Adapt(Color.FromRgb(0xE0,0xE4,0xEA),ThemeRole.Border));
 /// <summary>
 /// The default is an empty presentation, so Redraw shows the empty label until a binding supplies
 /// real data.
 /// </summary>
 public static readonly DependencyProperty PresentationProperty=DependencyProperty.Register(nameof(Presentation),typeof(OptionMatrixPresentation),typeof(OptionMatrixView),new PropertyMetadata(OptionMatrixPresentation.Empty("ماتریسی برای نمایش نیست."),OnPresentationChanged));
 public OptionMatrixView(){InitializeComponent();SizeChanged+=(_,_)=>Redraw();}
 public OptionMatrixPresentation Presentation{get=>(OptionMatrixPresentation)GetValue(PresentationProperty);set=>SetValue(PresentationProperty,value);}
 private static void OnPresentationChanged(DependencyObject d,DependencyPropertyChangedEventArgs e)=>((OptionMatrixView)d).Redraw();
 private void Redraw()
 {
  GridCanvas.Children.Clear();
  var presentation=Presentation;
  var width=Host.ActualWidth;var height=Host.ActualHeight;
  // Below 124 pixels wide or 52 tall, including before the first layout pass when both sizes are
  // still zero, the empty label is shown instead of the grid.
  if(presentation is null||!presentation.HasData||width<124||height<52)
  {
   EmptyLabel.Text=string.IsNullOrWhiteSpace(presentation?.Caveat)?"ماتریسی برای نمایش نیست":presentation.Caveat!;
   EmptyLabel.Visibility=Visibility.Visible;TitleText.Visibility=Visibility.Collapsed;return;
  }
  EmptyLabel.Visibility=Visibility.Collapsed;
  TitleText.Text=presentation.Title;TitleText.Visibility=Visibility.Visible;
  var columns=presentation.ColumnHeaders.Count;
  // Columns share the width left after the strike column but never shrink below 30. At 700 wide
  // with 6 columns each is (700-64)/6 = 106; with 30 columns each gets 30 and the canvas grows to
  // 964, wider than the host.
  var cellWidth=Math.Max(30,(width-RowHeaderWidth)/columns);
  var headerHeight=RowHeight;
  Cell(0,0,RowHeaderWidth,headerHeight,"استرایک ↓","#FFF3F6F8","#FF546E7A","بالا: گران‌ترین استرایک",true,11.5);
  // ColumnTooltips is indexed alongside ColumnHeaders, so it needs at least as many entries.
  for(var c=0;c<columns;c++)Cell(RowHeaderWidth+c*cellWidth,0,cellWidth,headerHeight,presentation.ColumnHeaders[c],"#FFF3F6F8","#FF546E7A",presentation.ColumnTooltips[c],true,11.5);
  for(var r=0;r<presentation.Rows.Count;r++)
  {
   var row=presentation.Rows[r];
   var y=headerHeight+r*RowHeight;
   Cell(0,y,RowHeaderWidth,RowHeight,row.StrikeText,"#FFF3F6F8","#FF37474F",null,true,11.5);
   // Each row draws its own cell count from the left edge, independently of the header count.
   for(var c=0;c<row.Cells.Count;c++)
    {var cell=row.Cells[c];Cell(RowHeaderWidth+c*cellWidth,y,cellWidth,RowHeight,cell.Text,cell.Background,cell.Foreground,cell.Tooltip,false,11.5);}
  }
  // Canvas does not size itself to its children, so the drawn extent is set explicitly.
  GridCanvas.Width=RowHeaderWidth+columns*cellWidth;
  GridCanvas.Height=headerHeight+presentation.Rows.Count*RowHeight;
 }
 private static Brush ParseBrush(string hex){var b=new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));b.Freeze();return b;}
 private static Brush Frozen(Color color){var b=new SolidColorBrush(color);b.Freeze();return b;}
 private void Cell(double x,double y,double width,double height,string text,string background,string foreground,string? tooltip,bool bold=false,double size=11.5)
 {
  // Cell colours arrive as hex strings. Each is passed through the theme adapter and parsed into a
  // new frozen brush for every cell.
  var border=new Border{Width=width,Height=height,Background=ParseBrush(AppTheme.Adapt(background,ThemeRole.Chrome)),BorderBrush=GridLine,BorderThickness=new Thickness(0.5)};
  border.Child=new TextBlock{Text=text,Foreground=ParseBrush(AppTheme.Adapt(foreground,ThemeRole.GlyphOnContainer)),FontSize=size,FontWeight=bold?FontWeights.SemiBold:FontWeights.Normal,TextAlignment=TextAlignment.Center,VerticalAlignment=VerticalAlignment.Center,FlowDirection=FlowDirection.LeftToRight};
  if(!string.IsNullOrEmpty(tooltip))border.ToolTip=tooltip;
  Canvas.SetLeft(border,x);Canvas.SetTop(border,y);
  GridCanvas.Children.Add(border);
 }
}
