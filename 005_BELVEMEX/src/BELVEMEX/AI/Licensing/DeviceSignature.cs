using System.Text;

namespace BELVEMEX.AI.Licensing;

/// <summary>
/// What the device anchor signs: a fixed domain, the purpose byte, then the payload - so a signature
/// made for one purpose (a session proof) never checks as another (a clock record).
/// </summary>
public static class DeviceSignature
{
   private static readonly byte[] Domain = Encoding.ASCII.GetBytes("BELVEMEX.AI device signature v1\0");

   public static byte[] Sign(IDeviceAnchor anchor, DeviceSignaturePurpose purpose, ReadOnlySpan<byte> payload)
      => anchor.Sign(Message(purpose, payload));

   public static bool Verify(ReadOnlySpan<byte> devicePublicKey, DeviceSignaturePurpose purpose, ReadOnlySpan<byte> payload, ReadOnlySpan<byte> signature)
      => P256.Verify(devicePublicKey, Message(purpose, payload), signature);

   private static byte[] Message(DeviceSignaturePurpose purpose, ReadOnlySpan<byte> payload)
      => [.. Domain, (byte)purpose, .. payload];
}
