/*
 * Header control whose visual tree comes from one ControlTemplate, loaded lazily from a resource
 * dictionary and shared by every instance. Two content properties hold arbitrary objects that are
 * also registered as logical children of the header, while the template only displays them. An
 * optional guide button in the template is looked up each time the template is applied. It is
 * visible only while at least one GuideRequested handler is attached, and its clicks are forwarded
 * to those handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Views;

/// <summary>اداستهٔ مشترک سرطرف پنجرهٔ اختیاری. یک بار ناظام تصویر می‌شود؛ دستگیره‌های محتوا، نمایشگر اتاق و دستورالعمل متحرک هستند تا عضو منطقی میزبان فقط همان دستگیره‌ها باشند.</summary>
public sealed class OptionDeskHeaderView:Control
{
 public static readonly DependencyProperty VenueContentProperty=DependencyProperty.Register(nameof(VenueContent),typeof(object),typeof(OptionDeskHeaderView),new FrameworkPropertyMetadata(null,OnLogicalContentChanged));
 public static readonly DependencyProperty NoticeContentProperty=DependencyProperty.Register(nameof(NoticeContent),typeof(object),typeof(OptionDeskHeaderView),new FrameworkPropertyMetadata(null,OnLogicalContentChanged));
 public static readonly DependencyProperty HidesExpiriesProperty=DependencyProperty.Register(nameof(HidesExpiries),typeof(bool),typeof(OptionDeskHeaderView));
 /// <summary>
 /// Built on the first constructor call and assigned unchanged to every later instance.
 /// </summary>
 private static readonly Lazy<ControlTemplate> SharedTemplate=new(()=>(ControlTemplate)new ResourceDictionary{Source=new Uri("/BELVEMEX.AI.Enterprise.Options.Presentation;component/Views/OptionDeskHeaderTemplate.xaml",UriKind.Relative)}["OptionDeskHeaderTemplate"]!);
 private Button? _guide;private RoutedEventHandler? _guideRequested;
 /// <summary>
 /// Each add or remove re-evaluates the button's visibility, so removing the last handler collapses
 /// the button again.
 /// </summary>
 public event RoutedEventHandler GuideRequested{add{_guideRequested+=value;UpdateGuide();}remove{_guideRequested-=value;UpdateGuide();}}
 public OptionDeskHeaderView(){Template=SharedTemplate.Value;}
 public object? VenueContent{get=>GetValue(VenueContentProperty);set=>SetValue(VenueContentProperty,value);}
 public object? NoticeContent{get=>GetValue(NoticeContentProperty);set=>SetValue(NoticeContentProperty,value);}
 public bool HidesExpiries{get=>(bool)GetValue(HidesExpiriesProperty);set=>SetValue(HidesExpiriesProperty,value);}
 /// <summary>
 /// Unhooks the previous PART_Guide before taking the new one, so reapplying the template leaves no
 /// stale Click subscription. If the template lacks that part, handlers can subscribe but the event
 /// never fires.
 /// </summary>
 public override void OnApplyTemplate(){base.OnApplyTemplate();if(_guide is not null)_guide.Click-=OnGuideClick;_guide=GetTemplateChild("PART_Guide") as Button;if(_guide is not null)_guide.Click+=OnGuideClick;UpdateGuide();}
 private void UpdateGuide(){if(_guide is not null)_guide.Visibility=_guideRequested is null?Visibility.Collapsed:Visibility.Visible;}
 private void OnGuideClick(object sender,RoutedEventArgs e)=>_guideRequested?.Invoke(sender,e);
 private static void OnLogicalContentChanged(DependencyObject d,DependencyPropertyChangedEventArgs e)
 {
  var header=(OptionDeskHeaderView)d;
  // The old value is detached before the new one is attached, which keeps the logical tree in step
  // with both properties.
  if(e.OldValue is not null)header.RemoveLogicalChild(e.OldValue);
  if(e.NewValue is not null)header.AddLogicalChild(e.NewValue);
 }
 /// <summary>
 /// Must list the same objects added in OnLogicalContentChanged, so that walks of the logical tree
 /// find them.
 /// </summary>
 protected override System.Collections.IEnumerator LogicalChildren
 {
  get
  {
   if(VenueContent is{}venue)yield return venue;
   if(NoticeContent is{}notice)yield return notice;
  }
 }
}
