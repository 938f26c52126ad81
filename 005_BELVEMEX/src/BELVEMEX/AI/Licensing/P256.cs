using System.Security.Cryptography;

namespace BELVEMEX.AI.Licensing;

/// <summary>ECDSA P-256 over SHA-256, signatures in the fixed 64-byte r‖s (IEEE P1363) form.</summary>
public static class P256
{
   public const int SignatureLength = 64;

   /// <summary>Whether <paramref name="signature"/> is the key's over <paramref name="message"/>; false for no key, a key that is not P-256 or a signature of another length.</summary>
   public static bool Verify(ReadOnlySpan<byte> subjectPublicKeyInfo, ReadOnlySpan<byte> message, ReadOnlySpan<byte> signature)
   {
      if (subjectPublicKeyInfo.IsEmpty || signature.Length != SignatureLength)
         return false;
      try
      {
         using var ecdsa = ECDsa.Create();
         ecdsa.ImportSubjectPublicKeyInfo(subjectPublicKeyInfo, out var read);
         return read == subjectPublicKeyInfo.Length
            && ecdsa.ExportParameters(false).Curve.Oid.Value == ECCurve.NamedCurves.nistP256.Oid.Value
            && ecdsa.VerifyData(message, signature, HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
      }
      catch (CryptographicException)
      {
         return false;
      }
   }
}
