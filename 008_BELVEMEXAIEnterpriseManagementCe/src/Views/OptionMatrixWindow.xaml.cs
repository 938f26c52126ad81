/*
 * Hosts the matrix view in a window that creates the view only after the window's first render,
 * then fills it through a one-time asynchronous binding to MatrixData. The first load shows a full
 * overlay and later refreshes show a status bar indicator. The view's TargetUpdated event clears
 * either one once the new value has been laid out. User edits to sliders and combo boxes restart a
 * short timer that re-evaluates the binding, and the refresh button does so at once. Closing sets
 * a flag that every handler checks and detaches the view.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using BELVEMEX.AI.Enterprise.Ict.Presentation.Theming;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Views;

/// <summary>پنجرهٔ غیرمودال ماتریس با راه‌اندازی تنبل برای جلوگیری از بستهٔ XAML بزرگ.</summary>
public partial class OptionMatrixWindow:Window
{
 /// <summary>
 /// Restarted on each user edit, so it fires 280 ms after the last one.
 /// </summary>
 private readonly DispatcherTimer _refreshDebounce;
 private OptionMatrixView? _matrixView;
 private bool _contentCreated;
 private bool _initialLoadComplete;
 private bool _isClosing;
 public OptionMatrixWindow()
 {
  InitializeComponent();
  _refreshDebounce=new(DispatcherPriority.Background)
  {
   Interval=TimeSpan.FromMilliseconds(280)
  };
  _refreshDebounce.Tick+=RefreshDebounce_Tick;
  PreviewKeyDown+=OptionMatrixWindow_PreviewKeyDown;
 }
 private async void OptionMatrixWindow_ContentRendered(object sender,EventArgs e)
 {
  if(_contentCreated||_isClosing)return;
  _contentCreated=true;
  ShowInitialBusy("در حال ساخت نمای ماتریس...");
  // Yields until the dispatcher is idle, so the busy overlay is painted before the view is built.
  await Dispatcher.InvokeAsync(static()=>{},DispatcherPriority.ContextIdle);
  try
  {
   _matrixView=new()
   {
    HorizontalAlignment=HorizontalAlignment.Stretch,
    VerticalAlignment=VerticalAlignment.Stretch,
    MinHeight=420
   };
   _matrixView.TargetUpdated+=MatrixView_TargetUpdated;
   MatrixHost.Content=_matrixView;
   BindMatrix(initialLoad:true);
  }
  catch(Exception ex)
  {
   ShowLoadError(ex);
  }
 }
 private void BindMatrix(bool initialLoad)
 {
  if(_matrixView is null||_isClosing)return;
  if(initialLoad)ShowInitialBusy("در حال محاسبه و انتقال داده‌های ماتریس...");
  else ShowRefreshProgress("در حال ساخت Snapshot تازه...");
  // داده در ترد پس‌زمینه محاسبه می‌شود و فقط اتصال در Dispatcher پرداخت می‌شود.
  var binding=new Binding("MatrixData")
  {
   Mode=BindingMode.OneTime,
   IsAsync=true,
   NotifyOnTargetUpdated=true
  };
  // IsAsync fetches MatrixData off the UI thread, resolved against the view's inherited
  // DataContext. OneTime means a new value arrives only when the binding is updated again, which
  // RefreshSnapshot does.
  BindingOperations.SetBinding(_matrixView,OptionMatrixView.PresentationProperty,binding);
 }
 private async void MatrixView_TargetUpdated(object? sender,DataTransferEventArgs e)
 {
  // TargetUpdated bubbles up from bindings inside the view, so only a Presentation transfer ends
  // the progress display.
  if(_isClosing||!ReferenceEquals(e.Property,OptionMatrixView.PresentationProperty))return;
  if(BusyOverlay.Visibility==Visibility.Visible)
   BusyText.Text="در حال چیدمان نهایی جدول...";
  else StatusText.Text="در حال چیدمان نهایی جدول...";
  // Waiting for Render priority lets the redraw for the new value reach the screen before the
  // overlay is hidden. The window may have closed meanwhile, hence the second check.
  await Dispatcher.InvokeAsync(static()=>{},DispatcherPriority.Render);
  if(_isClosing)return;
  _initialLoadComplete=true;
  BusyOverlay.Visibility=Visibility.Collapsed;
  RefreshProgress.Visibility=Visibility.Collapsed;
  StatusText.Text="Snapshot ماتریس آماده است؛ برای قیمت تازه دکمهٔ به‌روزرسانی را بزنید.";
 }
 private void MatrixInputChanged(object sender,RoutedEventArgs e)
 {
  // Changes that arrive before the first load finishes are ignored.
  if(!_initialLoadComplete||_matrixView is null||_isClosing) return;
  // فقط اقدام کاربر دیباونس می‌شود؛ پیام سیستمی عمداً نمی‌کاود.
  var editingSlider=sender is Slider{IsMouseCaptureWithin:true}or Slider{IsKeyboardFocusWithin:true};
  var editingComboBox=sender is ComboBox comboBox&&(comboBox.IsDropDownOpen||comboBox.IsKeyboardFocusWithin);
  if(!(editingSlider||editingComboBox))return;
  StatusText.Text="تنظیمات تغییر کرد؛ Snapshot پس از مکث کوتاه به‌روزرسانی می‌شود...";
  // Stopping before starting resets the interval, so steady dragging keeps postponing the refresh.
  _refreshDebounce.Stop();
  _refreshDebounce.Start();
 }
 private void RefreshDebounce_Tick(object? sender,EventArgs e)
 {
  // Stopped so the timer fires only once per burst of edits.
  _refreshDebounce.Stop();
  if(_matrixView is null||_isClosing)return;
  RefreshSnapshot();
 }
 private void RefreshSnapshot()
 {
  if(_matrixView is null||_isClosing)return;
  ShowRefreshProgress("در حال به‌روزرسانی Snapshot ماتریس...");
  // حتی پیش از داده، داده در ترد پس‌زمینه ساخته می‌شود تا UI ترک نگردد؛ رسم نهایی در TargetUpdated.
  var expression=BindingOperations.GetBindingExpression(_matrixView,OptionMatrixView.PresentationProperty);
  // With no binding expression, as after ClearBinding, the binding is created again. Otherwise
  // UpdateTarget re-reads the source asynchronously.
  if(expression is null)BindMatrix(initialLoad:false);
  else expression.UpdateTarget();
 }
 private void ShowInitialBusy(string message)
 {
  BusyText.Text=message;
  BusyOverlay.Visibility=Visibility.Visible;
  RefreshProgress.Visibility=Visibility.Collapsed;
 }
 private void ShowRefreshProgress(string message)
 {
  StatusText.Text=message;
  RefreshProgress.Visibility=Visibility.Visible;
 }
 private void ShowLoadError(Exception exception)
 {
  // The error is shown on the initial overlay, which nothing in this window hides afterwards.
  BusyText.Text="بارگذاری ماتریس انجام نشد: "+exception.Message;
  BusyOverlay.Visibility=Visibility.Visible;
  RefreshProgress.Visibility=Visibility.Collapsed;
 }
 private void RefreshMatrix_Click(object sender,RoutedEventArgs e)
 {
  // Cancels a pending debounced refresh, so one click does not also set off a second update.
  _refreshDebounce.Stop();
  RefreshSnapshot();
 }
 private void Close_Click(object sender,RoutedEventArgs e){Close();}
 private void OptionMatrixWindow_PreviewKeyDown(object sender,KeyEventArgs e)
 {
  // Esc همین پنجره را می‌بندد.
  if(e.Key!=Key.Escape)return;
  // Marking the key handled keeps Escape from reaching focused child controls.
  e.Handled=true;
  Close();
 }
 private void OptionMatrixWindow_Closing(object sender,CancelEventArgs e)
 {
  // Set first so that async continuations and timer ticks running after this point return early.
  _isClosing=true;
  _refreshDebounce.Stop();
  if(_matrixView is not null)
  {
   _matrixView.TargetUpdated-=MatrixView_TargetUpdated;
   // Clearing the binding and removing the view leaves a late asynchronous result with no target
   // in this window.
   BindingOperations.ClearBinding(_matrixView,OptionMatrixView.PresentationProperty);
   MatrixHost.Content=null;
  }
 }
}
