/*
 * Applies a bundled font to WPF elements and packages the same font files for use in a browser
 * document. RegisterLoadedHandlers hooks the Loaded event of every FrameworkElement and
 * FrameworkContentElement, including events already handled, so ApplyFontFamily runs on each
 * element as it loads. BuildFontBundle reads the regular and italic font resources as Base64 and
 * wraps them in a JavaScript snippet that registers them as web font faces.
 */
namespace Licensing;
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

internal static class FontHelper
{

public const string FolderUri="pack://application:,,,/BELVEMEX.AI.Enterprise.Ict.Presentation;component/Resources/Fonts/";

public static void RegisterLoadedHandlers(){
EventManager.RegisterClassHandler(typeof(FrameworkElement),FrameworkElement.LoadedEvent,new RoutedEventHandler(OnLoaded),handledEventsToo:true);
EventManager.RegisterClassHandler(typeof(FrameworkContentElement),FrameworkContentElement.LoadedEvent,new RoutedEventHandler(OnLoaded),handledEventsToo:true);
}


static void OnLoaded(object sender,RoutedEventArgs e)=>ApplyFontFamily((DependencyObject)sender);
public static void ApplyFontFamily(DependencyObject element)
{
var source=DependencyPropertyHelper.GetValueSource(element,TextElement.FontFamilyProperty);
// A Window always gets the family so its descendants inherit it. Any other element is changed only
// when its font comes from a source other than default or inheritance, such as a local value or a
// style, which is then overridden.
if(element is not Window&&source.BaseValueSource is BaseValueSource.Default or BaseValueSource.Inherited)return;
if(!object.Equals(element.GetValue(TextElement.FontFamilyProperty),Family))
element.SetValue(TextElement.FontFamilyProperty,Family);
}

public static FontFamily Family{get;}=new FontFamily(
new Uri(FolderUri),
 "InstrumentSans")
;


public static string BuildFontBundle() {



string regular=ReadFontBase64("InstrumentSans[wdth,wght].ttf");
string italic=ReadFontBase64("InstrumentSans-Italic[wdth,wght].ttf");
// Both files are required; if either resource is missing, no bundle is produced.
if (regular is null||italic is null) return null;
        // Each tuple becomes one addFace call. Regular bytes serve weight 400 and italic bytes
        // serve weight 700, for both the "*" name and the SerifPair family name.
        string script=String.Concat(new (string,int,string)[]{("*",400,regular),("SerifPair[opsz,wght]",400,regular),("*",700,italic),("SerifPair[opsz,wght]",700,italic)}.Select(member=>$$"""
        addFace({name:"{{member.Item1}}",weight:{{member.Item2}},bytes:Uint8Array.from(atob("{{member.Item3}}"),i=>i.charCodeAt(0)).buffer});
        """))
        +"function addFace(face){document.fonts.add(new FontFace(face.name,face.bytes,{weight:\"\"+face.weight}));}";
        // JSON-serializing the script turns it into an escaped string literal, so its quotes and
        // Base64 payload survive embedding before new Function runs it.
        return "new Function("+JsonSerializer.Serialize(script)+")();";
}


/// <summary>
/// Returns null when the resource is absent. Otherwise it copies the resource stream into memory,
/// disposing the stream afterwards, and Base64-encodes the bytes.
/// </summary>
static string ReadFontBase64(string path) {
 var source=Application.GetResourceStream(new Uri("pack://application:,,,/BELVEMEX.AI.Enterprise.Ict.Presentation;component/Resources/Fonts/"+path));
 if(source is null)return null;
    using var stream=new MemoryStream();
    using(source.Stream)
    source.Stream.CopyTo(stream);
    return Convert.ToBase64String( stream.ToArray());


}

}
