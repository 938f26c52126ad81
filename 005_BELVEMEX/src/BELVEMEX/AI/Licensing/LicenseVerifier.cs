/*
 * Check runs its tests in a fixed order and returns at the first that fails, with a status naming
 * that step and the Persian text Message gives for it. Every failure after the signature check
 * also carries the decoded license, so the caller can still show its details.
 */
namespace BELVEMEX.AI.Licensing;

/// <summary>The outcome of checking a license text on this device; <see cref="License"/> is set once the authority's signature verified.</summary>
public sealed record LicenseCheck(LicenseStatus Status, string Message, LicenseData? License = null)
{
   public bool IsValid => Status == LicenseStatus.Valid;
}

/// <summary>The local license check: text, product, the authority's signature, payload, device, version and expiry, in that order.</summary>
public static class LicenseVerifier
{
   public static LicenseCheck Check(
      string? text, byte[] authorityKey, LicenseProduct product, DeviceIdentity device, Version appVersion, TrustedClock clock)
   {
      // A null or empty key fails before the text is even looked at.
      if (authorityKey is not { Length: > 0 })
         return Fail(LicenseStatus.NoAuthority);
      if (LicenseCodec.Split(text) is not (var payload, var signature))
         return Fail(LicenseStatus.Malformed);
      // The product is read from the payload before the signature is verified.
      if (LicenseCodec.ProductOf(payload) != product)
         return Fail(LicenseStatus.WrongProduct);
      if (!P256.Verify(authorityKey, LicenseCodec.SignedMessage(payload), signature))
         return Fail(LicenseStatus.BadSignature);
      if (LicenseCodec.ReadPayload(payload) is not { } license)
         return Fail(LicenseStatus.Malformed);
      // The device must share the licence's anchor and also match at least its minimum number of
      // hardware slots.
      if (!license.Device.SameAnchor(device) || license.Device.HardwareMatches(device) < license.MinimumHardwareMatches)
         return Fail(LicenseStatus.WrongDevice, license);
      // Only major and minor are compared. For example, app 2.3.7 becomes 2.3, which is not above
      // an UpdatesUntil of 2.3 and passes, while 2.4 fails.
      if (new Version(appVersion.Major, appVersion.Minor) > license.UpdatesUntil)
         return Fail(LicenseStatus.SoftwareUpdateRequired, license);
      if (clock.Now is not { } now)
         return Fail(LicenseStatus.ClockUnavailable, license);
      // Expiry is exclusive: a clock reading equal to ExpiresUtc already counts as expired.
      if (now >= license.ExpiresUtc)
         return Fail(LicenseStatus.Expired, license);
      return new LicenseCheck(LicenseStatus.Valid, "لایسنس معتبر است.", license);
   }

   private static LicenseCheck Fail(LicenseStatus status, LicenseData? license = null)
      => new(status, Message(status), license);

   /// <summary>
   /// A status with no text of its own falls back to its enum name.
   /// </summary>
   public static string Message(LicenseStatus status) => status switch
   {
      LicenseStatus.Valid => "لایسنس معتبر است.",
      LicenseStatus.NoAuthority => "کلید تأیید لایسنس در این نسخه نیست.",
      LicenseStatus.Malformed => "این متن لایسنس نیست. آن را کامل و بدون تغییر بچسبانید.",
      LicenseStatus.BadSignature => "امضای لایسنس معتبر نیست.",
      LicenseStatus.WrongDevice => "این لایسنس برای این کامپیوتر نیست.",
      LicenseStatus.SoftwareUpdateRequired => "این لایسنس این نسخهٔ برنامه را پوشش نمی\u200Cدهد.",
      LicenseStatus.Expired => "لایسنس تمام شده.",
      LicenseStatus.ClockUnavailable => "ساعت این کامپیوتر عقب برده شده است. تاریخ و ساعت ویندوز را روی تنظیم خودکار بگذارید.",
      LicenseStatus.WrongProduct => "این لایسنس برای برنامهٔ دیگری است.",
      _ => status.ToString(),
   };
}
