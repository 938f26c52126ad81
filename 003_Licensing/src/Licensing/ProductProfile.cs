/*
 * Describes each product's display and connection settings as immutable records. The two
 * predefined profiles share one relay server and one server variable name, and only Iran Option
 * sets GrantNamesClientNonce. Helpers derive the settings folder and shortcut name, choose a
 * server URI from an override, and load frozen icon images from pack URIs.
 */
namespace Licensing;
using System;
public sealed record ProductProfile{
public static readonly System.Uri RelayServer=new("https://lens-relay.example");
public static ProductProfile Lens{get;}=new(){
Product=ProductDefinition.Lens,
DisplayName="Lens",
StartTagline="Markets through a lens",
IconUri="pack://application:,,,/BELVEMEX.AI.Lens;component/Images/LensIcon.png",
LogoUri="pack://application:,,,/BELVEMEX.AI.Lens;component/Images/LensIcon.svg",
DefaultServer=RelayServer,
ServerVariable="A_RELAY"
};
public static ProductProfile IranOption{get;}=new(){
Product=ProductDefinition.IranOption,
DisplayName="Iran Option",
StartTagline="The Iran basket",
IconUri="pack://application:,,,/BELVEMEX.AI.Lens;component/Images/IranOptionIcon.png",
LogoUri="pack://application:,,,/BELVEMEX.AI.Lens;component/Images/IranOptionIcon.svg",
DefaultServer=RelayServer,
ServerVariable="A_RELAY",
GrantNamesClientNonce=true
};
public required ProductDefinition Product{
get;init;
}
public required string DisplayName{
get;init;
}
public required string StartTagline{
get;init;
}
public required string IconUri{
get;init;
}
public required string LogoUri{
get;init;
}
public required System.Uri DefaultServer{
get;init;
}
public required string ServerVariable{
get;init;
}

public bool GrantNamesClientNonce{
get;
init;
}

public string SettingsFolder=>Product.DataFolder;
public string ShortcutFileName=>DisplayName+".lnk";

public System.Uri ResolveServer(string overrideValue){
    return System.Uri.TryCreate(overrideValue?.Trim(),System.UriKind.Absolute,out var uri)&&
        (uri.Scheme==System.Uri.UriSchemeHttps||uri.Scheme==System.Uri.UriSchemeHttp)
        ?uri
        :DefaultServer;
}
/// <summary>
/// Each access loads the image again; nothing caches it on the instance.
/// </summary>
public System.Windows.Media.ImageSource Icon=>Load(IconUri);
public System.Windows.Media.ImageSource Logo=>Load(LogoUri);
static System.Windows.Media.ImageSource Load(string uri)
{
    try{
        // Reading UriSchemePack runs PackUriHelper's static setup, which registers the pack scheme
        // so the pack URI below can be parsed.
        _=System.IO.Packaging.PackUriHelper.UriSchemePack;
        // OnLoad decodes the whole image at creation so no stream stays open. Freezing makes the
        // image read-only and usable across threads.
        var image=System.Windows.Media.Imaging.BitmapFrame.Create(new System.Uri(uri,System.UriKind.Absolute),System.Windows.Media.Imaging.BitmapCreateOptions.None,System.Windows.Media.Imaging.BitmapCacheOption.OnLoad);
        image.Freeze();
        return image;
    }catch(Exception ex)when(ex is System.IO.IOException or System.UriFormatException or NotSupportedException or InvalidOperationException or System.Reflection.TargetInvocationException){
        return null;
    }
}
}
