/*
 * Caches a session token and opens a new one once it expires, serializing renewals through a
 * one-slot semaphore. CurrentAsync returns a fresh cached token without locking, then checks again
 * under the gate so concurrent callers trigger only one OpenAsync. Invalidate clears the token
 * only if it still matches the one the caller used, so a newer token is kept.
 */
namespace Licensing;
using BELVEMEX.AI.Enterprise.MarketData.Client;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

sealed partial class SessionTokenProvider:ILensSessionTokens,IDisposable{
public static readonly TimeSpan RenewBefore=TimeSpan.FromMinutes(5d);

readonly HttpClient _server;
readonly string _license;
readonly ulong _licenseId;
readonly byte[] _serverKey;
readonly Clock _clock;
readonly TimeProvider _time;
readonly ProductDefinition _product;
readonly bool _clientNonce;
readonly SemaphoreSlim _gate=new(1,1);
string _token;
long _openedAt;
TimeSpan _usableFor;
public LensSessionAnswer Last{get;private set;}

public bool ServerTimeTrusted{get;private set;}
public string Token=>Volatile.Read(ref _token);

public async ValueTask<string> CurrentAsync(CancellationToken cancellationToken){
var current=Fresh();
if(current!=null)return current;
await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
try{
current=Fresh();
if(current!=null)return current;
return await OpenAsync(cancellationToken).ConfigureAwait(false);
}finally{
_gate.Release();
}
}
public void Invalidate(string used)=>Interlocked.CompareExchange(ref _token,null,used);
public void Dispose()=>_gate.Dispose();
string Fresh()
{
var token=Volatile.Read(ref _token);
// A token counts as fresh while the time elapsed since _openedAt, a TimeProvider timestamp, stays
// under _usableFor.
return token!=null&&_time.GetElapsedTime(Volatile.Read(ref _openedAt))<_usableFor?token:null;
}
static byte[] DecodeBase64(string value,int? length){
if(string.IsNullOrEmpty(value))
return null;
// A buffer the size of the text always suffices because decoding yields fewer bytes; when a length
// is given, any other decoded size is rejected.
var bytes=new byte[value.Length];
return Convert.TryFromBase64String(value,bytes,out var written)&&(length==null||written==length.Value)
    ?bytes[..written]
    :null;
}
static byte[] DecodeBase64Url(string value){
if(string.IsNullOrEmpty(value))
return null;
var base64=value.Replace('-','+').Replace('_','/');
// Restores the standard alphabet and padding. A 43-character value gets one '=' to make 44
// characters, which must decode to exactly 32 bytes.
return DecodeBase64(base64.PadRight(base64.Length+(4-base64.Length%4)%4,'='),32);
}
}
