/*
 * Modal dialog that edits one option leg through its view model. Selection, checkbox and
 * quantity-button handlers call the editor directly. ShowEditor opens the window and returns
 * whether it was confirmed, and because the constructor is private it is the only way in.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Helpers;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Commands;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Views;

/// <summary>پنجرهٔ نمودار پایانی بند گسترده: جایگزین استرایک/سررسید، جایگزین منتخب، حضور و تعداد. سرایدهٔ چسبیدهٔ همسان.</summary>
public partial class OptionLegEditorWindow:Window
{
 private bool _confirmed;
 private OptionLegEditorWindow(OptionLegEditorViewModel editor)
 {
  InitializeComponent();
  Editor=editor;
  DataContext=editor;
  // Only this command sets _confirmed, so closing through Cancel or the window frame reports
  // false.
  ConfirmCommand=new RelayCommand(_=>{_confirmed=true;Close();});
  CancelCommand=new RelayCommand(_=>Close());
  AttachOwner();
 }
 private OptionLegEditorViewModel Editor{get;}
 public System.Windows.Input.ICommand ConfirmCommand{get;}
 public System.Windows.Input.ICommand CancelCommand{get;}
 private void OnSwitchSelected(object sender,SelectionChangedEventArgs e)
 {
  // A selection change that only removes items has no added alternative and is ignored.
  if(e.AddedItems.OfType<OptionLegAlternative>().FirstOrDefault()is not{}alternative)return;
  Editor.PickAlternative(alternative);
 }
 private void OnExpiryAlternativeSelected(object sender,SelectionChangedEventArgs e)
 {
  if(e.AddedItems.OfType<OptionLegAlternative>().FirstOrDefault()is not{}alternative)return;
  Editor.PickAlternative(alternative);
 }
 private void OnExcludeChecked(object sender,RoutedEventArgs e)=>Editor.SetExcluded(true);
 private void OnExcludeUnchecked(object sender,RoutedEventArgs e)=>Editor.SetExcluded(false);
 /// <summary>
 /// Quantity moves one step per click; any limits are left to StepQuantity.
 /// </summary>
 private void OnQuantityMinus(object sender,RoutedEventArgs e)=>Editor.StepQuantity(-1);
 private void OnQuantityPlus(object sender,RoutedEventArgs e)=>Editor.StepQuantity(1);
 private void AttachOwner(){OptionDialogLook.AttachOwner(this);}
 /// <summary>
 /// ShowDialog blocks until the window closes, so _confirmed is read only after one of the commands
 /// or the frame has closed it.
 /// </summary>
 private bool Ask(){ShowDialog();return _confirmed;}
 public static bool ShowEditor(OptionLegEditorViewModel editor){var window=new OptionLegEditorWindow(editor);return window.Ask();}
}
