using System.Windows.Controls;
using System.Windows.Input;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Views;

/// <summary>Code-behind دارایی همسان پنجرهٔ زنجیره: نمایش صرفاً. دوبل‌کلیک/منوی کلید راست عمداً به کدبک پنجرهٔ میزبان وصل می‌شوند تا کاتالوگ فرمان یگانه بماند.</summary>
public partial class OptionChainLadderView:UserControl
{
 /// <summary>
 /// Rendering only. Double-click and the context menu are raised to the host window, so the host's
 /// command handling stays in one place.
 /// </summary>
 public OptionChainLadderView(){InitializeComponent();}
 /// <summary>پنجرهٔ میزبان به‌همان ابزار رویداد جای مبادله را که روی پنجرهٔ زنجیره داشت وصل می‌کند.</summary>
 public event System.Windows.Input.MouseButtonEventHandler? ChainMouseDoubleClick;
 public event System.Windows.Controls.ContextMenuEventHandler? ChainContextMenuOpening;
 private void OnChainDoubleClick(object sender,System.Windows.Input.MouseButtonEventArgs e)
 {
  // A double-click with no subscriber does nothing.
  ChainMouseDoubleClick?.Invoke(sender,e);
 }
 private void OnChainContextMenuOpening(object sender,System.Windows.Controls.ContextMenuEventArgs e)
 {
  // The handler is copied to a local so that an unsubscribe between the check and the call cannot
  // leave it null.
  var handler=ChainContextMenuOpening;
  // With no host handler, marking the event handled suppresses the grid's context menu altogether.
  if(handler is not null)handler(sender,e);
  else e.Handled=true;
 }
}
