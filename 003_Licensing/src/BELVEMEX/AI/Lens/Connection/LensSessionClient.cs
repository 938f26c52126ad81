using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using BELVEMEX.AI.Enterprise.MarketData.Client;
using BELVEMEX.AI.Licensing;

namespace BELVEMEX.AI.Lens.Connection;

/// <summary>
/// The one session with the ONE license: opened once, used for every call, renewed a
/// while before the grant it carries expires. ONE grant, not one per worker: a second
/// concurrent asking is exactly a second running copy.
/// </summary>
/// <remarks>
/// THE SESSION TAKEOVER GUARD. When enabled, an opening that follows the previous one
/// within QuickReopen is counted; three such in a row and another copy is taking the
/// session, so opening is refused for TakeoverPause. An opening after a longer gap
/// resets the count, an opening before any session was answered never counts, and the
/// first opening after the pause starts a fresh count. The clock is the monotonic
/// timestamp of the TimeProvider, not wall time.
/// </remarks>
internal sealed class LensSessionClient : ILensSessionTokens, IDisposable
{
  /// <summary>Five minutes: how long before the grant expires the token is renewed.</summary>
  public static readonly TimeSpan RenewBefore = TimeSpan.FromMinutes(5);

  /// <summary>One minute: a re-opening within this of the last one counts as quick.</summary>
  public static readonly TimeSpan QuickReopen = TimeSpan.FromMinutes(1);

  /// <summary>Two minutes: the pause after three quick re-openings.</summary>
  public static readonly TimeSpan TakeoverPause = TimeSpan.FromMinutes(2);

  /// <summary>Quick re-openings in a row that start the pause.</summary>
  public const int QuickReopensAllowed = 3;

  private readonly HttpClient _server;
  private readonly IDeviceAnchor _anchor;
  private readonly string _license;
  private readonly ulong _licenseId;
  private readonly byte[] _serverKey;
  private readonly TrustedClock? _clock;
  private readonly TimeProvider _time;
  private readonly LicenseProduct _product;
  private readonly bool _clientNonce;
  private readonly bool _stopTakeoverLoop;
  /// <summary>
  /// One permit: at most one opening runs at a time, and it also guards the takeover counters,
  /// which only OpenAsync changes.
  /// </summary>
  private readonly SemaphoreSlim _gate = new(1, 1);
  private int _quickReopens;
  private long _pausedAt;

  public LensSessionClient(HttpClient server, IDeviceAnchor anchor, string licenseText,
      ulong licenseId, byte[] serverPublicKey, TrustedClock? clock = null, TimeProvider? time = null,
      LicenseProduct? product = null, bool clientNonce = false, bool stopTakeoverLoop = false)
  {
    _stopTakeoverLoop = stopTakeoverLoop;
    _product = product ?? LicenseProduct.Lens;
    _clientNonce = clientNonce;
    _server = server ?? throw new ArgumentNullException(nameof(server));
    _anchor = anchor ?? throw new ArgumentNullException(nameof(anchor));
    _license = licenseText ?? throw new ArgumentNullException(nameof(licenseText));
    _licenseId = licenseId;
    // A null key becomes empty, which turns grant verification off; such answers are never marked
    // as trusted server time.
    _serverKey = serverPublicKey ?? [];
    _clock = clock;
    _time = time ?? TimeProvider.System;
  }

  /// <summary>The server's answer to the last opening, the grant's durable part.</summary>
  public LensSessionAnswer? Last { get; private set; }

  /// <summary>Whether the last grant was one the signed key verified with a server-rooted clock behind it, the only grant whose expiry may be priced against the trusted clock.</summary>
  public bool ServerTimeTrusted { get; private set; }

  /// <summary>
  /// The last verified grant and the server's signature over it, for one retained
  /// request's successor proofs (Licensing/CONTRACT.md #2). An answer opened without a
  /// server key leaves the previous pair in place.
  /// </summary>
  public (SessionGrant Grant, byte[] Signature)? LastGrant { get; private set; }

  public string? Token => Volatile.Read(ref _token);
  private string? _token;
  private long _openedAt; // _time.GetTimestamp at opening
  private TimeSpan _usableFor = TimeSpan.Zero;

  /// <summary>The token to attach, opening or renewing it first when none is usable; only one opening at a time runs, and the answer that was waited for is taken by whoever waited.</summary>
  public async ValueTask<string?> CurrentAsync(CancellationToken cancellationToken)
  {
    // Fast path with no lock; a token that has just expired or been invalidated sends the caller
    // to the gate.
    if (Usable() is string token) return token;
    await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
    // Checked again under the gate: a caller that waited while another caller opened takes that
    // token instead of opening a second session.
    try { return Usable() ?? await OpenAsync(cancellationToken).ConfigureAwait(false); }
    finally { _gate.Release(); }
  }

  /// <summary>Clear the token a request failed on, but only if it is still the one cleared on (another request may have renewed in between).</summary>
  public void Invalidate(string token) => Interlocked.CompareExchange(ref _token, null, token);

  /// <summary>
  /// The age is measured on the monotonic timestamp, so changing the wall clock neither extends nor
  /// shortens the token.
  /// </summary>
  private string? Usable()
      => Volatile.Read(ref _token) is { } token && _time.GetElapsedTime(Volatile.Read(ref _openedAt)) < _usableFor
          ? token
          : null;

  private async Task<string> OpenAsync(CancellationToken cancellationToken)
  {
    // The count runs before any network call, so a refused opening costs no round trip.
    if (_stopTakeoverLoop) CountTakeover();
    using var asking = new HttpRequestMessage(HttpMethod.Post, _product.ChallengeRoute);
    var nonce = await LensHttp.SendAsync<LensChallengeAnswer>(_server, asking, cancellationToken)
        .ConfigureAwait(false);
    // The challenge must be exactly 32 bytes; anything else is refused before the device signs it.
    var challenge = FromBase64(nonce.Nonce, 32)
        ?? throw new LensServerException(System.Net.HttpStatusCode.OK, "LENS_BAD_NONCE", "The server sent a nonce of the wrong shape.");
    var proof = LensSession.Prove(_anchor, challenge, _licenseId);
    // The asker's own nonce: fresh per opening, the server echoes it signed.
    var clientNonce = _clientNonce ? RandomNumberGenerator.GetBytes(32) : null;
    using var session = new HttpRequestMessage(HttpMethod.Post, _product.SessionRoute)
    {
      Content = LensHttp.Body(new LensSessionAsk(_license,
          Convert.ToBase64String(_anchor.PublicKey), Convert.ToBase64String(challenge), Convert.ToBase64String(proof),
          clientNonce is null ? null : Convert.ToBase64String(clientNonce))),
    };
    var answer = await LensHttp.SendAsync<LensSessionAnswer>(_server, session, cancellationToken)
        .ConfigureAwait(false);
    // The token is only decoded to check its shape and hash it; the string form is what gets
    // stored and returned.
    var token = FromBase64Url(answer.Token)
        ?? throw new LensServerException(System.Net.HttpStatusCode.OK, "LENS_BAD_TOKEN", "The server sent a token of the wrong shape.");
    // Stays false when there is no server key, so ServerTimeTrusted stays false for grants that
    // were not checked.
    var grant = false;
    if (_serverKey.Length != 0) // THE GRANT BEHIND A RETAINED REQUEST (Licensing/CONTRACT.md #2): signed against the anchor's own challenge, licence, anchor hash and the server's clock; the successor proofs this session's client makes carry only what this says.
    {
      var session_grant = new SessionGrant(challenge, _licenseId,
          DeviceIdentity.AnchorHash(_anchor.PublicKey), answer.ServerTimeUtc, answer.ExpiresUtc,
          SHA256.HashData(token), clientNonce);
      // A null length means the signature may be any size, but it must be valid base64.
      var proofBytes = FromBase64(answer.Grant, null);
      if (proofBytes is null || !LensSession.VerifyGrant(_serverKey, session_grant, proofBytes, _product))
        throw new LensServerException(System.Net.HttpStatusCode.OK, "LENS_GRANT_NOT_SIGNED", "The answer was not signed by the BELVEMEX server key.");
      // Fed only AFTER the signature verifies: feeding before verification would let a fake answer advance the trusted clock.
      _clock?.ObserveServerTime(answer.ServerTimeUtc);
      // Persisted only after the signature has verified, like the observation above.
      _clock?.Persist();
      grant = true;
      LastGrant = (session_grant, proofBytes);
    }
    // Example: a grant with ServerTime 10:00 and Expires 11:00 is usable for 55 minutes. A grant
    // shorter than five minutes gives a negative span, so every call opens again. Both times come
    // from the server, so a skewed local clock does not matter.
    _usableFor = answer.ExpiresUtc - answer.ServerTimeUtc - RenewBefore;
    // The timestamp is written before the token, so a reader that sees the new token also sees its
    // opening time.
    Volatile.Write(ref _openedAt, _time.GetTimestamp());
    Last = answer;
    ServerTimeTrusted = grant;
    // Published last, after Last and ServerTimeTrusted are set, so a lock-free reader never sees a
    // token whose state is not set yet.
    Volatile.Write(ref _token, answer.Token);
    return answer.Token;
  }

  /// <summary>
  /// Counts the opening about to run, and refuses once three quick ones have followed
  /// each other. Only openings that follow an answered session count: a server that
  /// never answered (Last == null) is not a takeover, just unreachable.
  /// </summary>
  /// <remarks>
  /// An opening more than QuickReopen after the last one resets the count. While the
  /// pause runs every opening is refused; the first opening after it resets both the
  /// pause and the count.
  /// </remarks>
  private void CountTakeover()
  {
    // Zero means no pause; GetTimestamp is taken as never returning zero.
    if (_pausedAt != 0)
    {
      // During the pause the count does not change; each refusal only throws.
      if (_time.GetElapsedTime(_pausedAt) < TakeoverPause)
        throw Taken();
      // Pause elapsed: the count starts again from zero.
      _pausedAt = 0;
      _quickReopens = 0;
      return;
    }
    // Until a first answer the counter never moves, so retrying an unreachable server never starts
    // a pause.
    if (Last is null) return; // nothing answered yet: not a takeover, just an unreachable server
    // The gap is measured from the last successful opening, not from the last attempt. Example:
    // three openings each within a minute of that answer reach 3 and start the pause.
    _quickReopens = _time.GetElapsedTime(Volatile.Read(ref _openedAt)) < QuickReopen ? _quickReopens + 1 : 0;
    if (_quickReopens < QuickReopensAllowed) return;
    // The pause clock starts at the refused opening itself.
    _pausedAt = _time.GetTimestamp();
    throw Taken();
  }

  /// <summary>
  /// default is HttpStatusCode 0: the refusal is local and no server status was received.
  /// </summary>
  private static LensServerException Taken()
      => new(default, "LENS_SESSION_TAKEN", "Another copy keeps taking this license's session.");

  /// <summary>Exactly length bytes of good base64 (any length when null), or null.</summary>
  private static byte[]? FromBase64(string? text, int? length)
  {
    if (string.IsNullOrEmpty(text)) return null;
    // Decoded base64 is never longer than its text, so this buffer is always big enough.
    var data = new byte[text.Length];
    if (Convert.TryFromBase64String(text, data, out var written) && (length is null || written == length))
      return data[..written];
    return null;
  }

  /// <summary>The bearer token's own base64url, unpadded, 32 bytes.</summary>
  private static byte[]? FromBase64Url(string? text)
  {
    if (string.IsNullOrEmpty(text)) return null;
    var padded = text.Replace('-', '+').Replace('_', '/');
    // Pads to a multiple of four: a 43-character token gets one '=' to make 44 characters, which
    // decode to 32 bytes.
    return FromBase64(padded.PadRight(padded.Length + (4 - padded.Length % 4) % 4, '='), 32);
  }

  /// <summary>
  /// Disposing while a CurrentAsync call waits at the gate makes that call fail; HttpClient and the
  /// anchor belong to the caller and are not disposed here.
  /// </summary>
  public void Dispose() => _gate.Dispose();
}
