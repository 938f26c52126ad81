using System;
using System.Formats.Asn1;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using Localization;

namespace App.OptionPayoff;

/// <summary>
/// لنگر گام اول — اعتبارسنجی امضای Authenticode اجرایی.
/// </summary>
/// <remarks>
/// فرمت PE:
/// <list type="bullet">
/// <item>هر دو قالب <c>PE32</c> و <c>PE32+</c> پذیرفته می‌شوند و قالب ناشناخته رد می‌شود.</item>
/// <item>آفست جدول گواهی‌ها از فهرست داده‌های سربرگ اختیاری خوانده می‌شود، نه از مکان ثابت.</item>
/// <item>چک‌سام، ورودی فهرست گواهی و جدول گواهی از هش کنار گذاشته می‌شوند.</item>
/// <item>ورودی امضا باید در قالب WIN_CERTIFICATE از نوع PKCS#7 باشد؛ هر خطای تجزیه به نتیجه‌ی خراب می‌انجامد.</item>
/// </list>
/// </remarks>
internal static class SignatureVerifier
{
    /// <summary>نام ساده‌ی ناشر مجاز در گواهی امضاکننده.</summary>
    public static readonly string Publisher = StringTable.ft();

    /// <summary>شیء <c>IndirectData</c> متن امضای Authenticode (<c>SPC_INDIRECT_DATA_OBJID</c>).</summary>
    private static readonly string SpcIndirectData = StringTable.fU();

    /// <summary>
    /// گواهی ریشه‌ی مورد اعتماد برای ساخت زنجیره، به صورت Base64.
    /// </summary>
    private static readonly string RootBase64 = StringTable.fu();

    /// <summary>فایل را در مسیر داده‌شده بررسی می‌کند؛ اگر فایل خوانده نشود نتیجه نامعلوم است.</summary>
    public static ChainHealth VerifyFile(string path)
    {
        // Only file-access failures map to Unknown here; parse and signature failures are turned
        // into Broken inside VerifyStream.
        try
        {
            // Sharing ReadWrite and Delete lets the check open an executable that is running or
            // held open by another process.
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, bufferSize: 1 << 16);
            return VerifyStream(stream);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return ChainHealth.Unknown;
        }
    }

    /// <summary>امضای یک جریان داده‌ی PE را بررسی می‌کند.</summary>
    internal static ChainHealth VerifyStream(Stream input)
    {
        try
        {
            var layout = ReadLayout(input);
            if (layout is null)
                return ChainHealth.Broken;

            var signed = new SignedCms();
            signed.Decode(layout.Pkcs7);
            // Authenticode content must be SpcIndirectData with exactly one signer;
            // ChainsToPublisher reads only SignerInfos[0].
            if (signed.ContentInfo.ContentType.Value != SpcIndirectData || signed.SignerInfos.Count != 1)
                return ChainHealth.Broken;

            (HashAlgorithmName Algorithm, byte[] Hash)? indirect =
                ReadIndirectDigest(signed.ContentInfo.Content);
            if (indirect is not { } meta)
                return ChainHealth.Broken;

            // The stream is hashed with the algorithm named inside the signed content, so a file
            // hashed with another algorithm cannot match.
            byte[] actualDigest = ComputeDigest(input, layout, meta.Algorithm);
            if (!actualDigest.AsSpan().SequenceEqual(meta.Hash))
                return ChainHealth.Broken;

            // Only the signature value is checked here; trust in the certificate is decided
            // separately by ChainsToPublisher against the embedded root.
            signed.CheckSignature(verifySignatureOnly: true);
            return ChainsToPublisher(signed) ? ChainHealth.Sealed : ChainHealth.Broken;
        }
        catch (Exception ex) when (ex is System.Security.Cryptography.CryptographicException
                                   or AsnContentException
                                   or ArgumentException
                                   or InvalidOperationException)
        {
            // Malformed headers, ASN.1 or CMS data all count as a broken signature rather than an
            // unreadable file.
            return ChainHealth.Broken;
        }
        catch (IOException)
        {
            // An I/O failure while hashing (for example a truncated read in HashRange) leaves the
            // result undetermined instead of failing it.
            return ChainHealth.Unknown;
        }
    }

    /// <summary>
    /// زنجیره‌ی گواهی امضاکننده را تا ریشه‌ی مورد اعتماد می‌سازد و نام ناشر را بررسی می‌کند.
    /// </summary>
    internal static bool ChainsToPublisher(SignedCms signed)
    {
        X509Certificate2? signer = signed.SignerInfos[0].Certificate;
        if (signer is null)
            return false;

        using X509Certificate2 root = X509CertificateLoader.LoadCertificate(Convert.FromBase64String(RootBase64));
        using var chain = new X509Chain();
        // CustomRootTrust ignores the machine store, so only the embedded root can anchor the
        // chain.
        chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
        chain.ChainPolicy.CustomTrustStore.Add(root);
        // Intermediates come only from the certificates carried in the signature, because
        // downloads are disabled below.
        chain.ChainPolicy.ExtraStore.AddRange(signed.Certificates);
        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        chain.ChainPolicy.DisableCertificateDownloads = true;

        // گواهی منقضی‌شده مانع ساخت زنجیره نمی‌شود.
        chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid;
        // The chain must build, and then the signer's simple name must equal Publisher exactly,
        // case included.
        if (!chain.Build(signer))
            return false;

        return string.Equals(
            signer.GetNameInfo(X509NameType.SimpleName, false),
            Publisher,
            StringComparison.Ordinal);
    }

    /// <summary>
    /// سربرگ‌های DOS و PE را می‌خواند و محل چک‌سام، ورودی فهرست گواهی و جدول گواهی را برمی‌گرداند؛
    /// اگر امضایی نباشد <c>null</c> برمی‌گرداند.
    /// </summary>
    private static PeSignatureInfo? ReadLayout(Stream v)
    {
        long fileLen = v.Length;

        byte[]? dos = ReadAt(v, 0, 64);
        if (dos is null || dos[0] != (byte)'M' || dos[1] != (byte)'Z')
            return null;

        // e_lfanew at offset 60 gives the PE header position; a negative or out-of-range value
        // makes ReadAt return null.
        long peOff = System.Buffers.Binary.BinaryPrimitives.ReadInt32LittleEndian(dos.AsSpan(60));

        // 26 bytes cover the 4-byte signature, the 20-byte file header and the 2-byte
        // optional-header magic at offset 24.
        byte[]? sig = ReadAt(v, peOff, 26);
        if (sig is null
            || System.Buffers.Binary.BinaryPrimitives.ReadUInt32LittleEndian(sig) != 0x00004550u)
            return null; // not "PE\0\0" — no header, no signature
        long optOff = peOff + 24;

        ushort magic = System.Buffers.Binary.BinaryPrimitives.ReadUInt16LittleEndian(sig.AsSpan(24));
        // The data directories begin 96 bytes into a PE32 optional header and 112 into PE32+; the
        // names cks and optOff+64 differ in meaning, so do not swap them.
        long cks = magic switch
        {
            0x010B => optOff + 96,   // PE32
            0x020B => optOff + 112,  // PE32+
            _ => -1,
        };
        if (cks < 0)
            return null;

        // The certificate entry is directory index 4; 4 entries × 8 bytes = 32 bytes past the
        // start of the directories.
        long dirOff = cks + 32;
        byte[]? dir = ReadAt(v, dirOff, 8);
        if (dir is null)
            return null;

        long tableAt = System.Buffers.Binary.BinaryPrimitives.ReadUInt32LittleEndian(dir);
        long tableLen = System.Buffers.Binary.BinaryPrimitives.ReadUInt32LittleEndian(dir.AsSpan(4));

        // Adding the two lengths as long cannot overflow, since each is at most uint.MaxValue.
        if (tableAt == 0 || tableLen < 8 || tableAt + tableLen > fileLen)
            return null; // the certificate table must lie inside the file

        byte[]? we = ReadAt(v, tableAt, 8);
        if (we is null)
            return null;

        long certLen = System.Buffers.Binary.BinaryPrimitives.ReadUInt32LittleEndian(we);

        static bool IsWinCertificate(byte[] v) // certificate type must be PKCS#7 signed data
            => System.Buffers.Binary.BinaryPrimitives.ReadUInt16LittleEndian(v.AsSpan(6)) == 2;

        // dwLength includes the 8-byte WIN_CERTIFICATE header, so it must exceed 8 and fit within
        // the table.
        if (!IsWinCertificate(we) || certLen <= 8 || certLen > tableLen)
            return null;

        byte[]? blob = ReadAt(v, tableAt + 8, (int)(certLen - 8));
        return blob is null
            ? null
            : new PeSignatureInfo(ChecksumAt: optOff + 64, CertificateEntryAt: dirOff, TableAt: tableAt,
                         TableLength: tableLen, FileLength: fileLen, Pkcs7: blob);
    }

    /// <summary>
    /// الگوریتم و مقدار هش را از داده‌ی <c>SpcIndirectDataContent</c> می‌خواند؛ الگوریتم ناشناخته <c>null</c> می‌دهد.
    /// </summary>
    private static (HashAlgorithmName Algorithm, byte[] Hash)? ReadIndirectDigest(byte[] der)
    {
        var envelope = new AsnReader(der, AsnEncodingRules.BER);
        AsnReader inner = envelope.ReadSequence();
        // Content may arrive wrapped in an extra outer SEQUENCE or unwrapped; the reader restarts
        // on the raw bytes when no wrapper is found.
        AsnReader content = envelope.HasData || !inner.PeekTag().HasSameClassAndValue(Asn1Tag.Sequence)
            ? new AsnReader(der, AsnEncodingRules.BER)
            : inner;

        // Skips SpcAttributeTypeAndOptionalValue to reach DigestInfo.
        content.ReadEncodedValue();
        AsnReader idata = content.ReadSequence();
        string oid = idata.ReadSequence().ReadObjectIdentifier();
        byte[] hash = idata.ReadOctetString();

        HashAlgorithmName? algo =
            oid == StringTable.fr() ? HashAlgorithmName.SHA256 :
            oid == StringTable.fS() ? HashAlgorithmName.SHA384 :
            oid == StringTable.fs() ? HashAlgorithmName.SHA512 :
            null;

        return algo is { } name ? (name, hash) : null;
    }

    /// <summary>هش Authenticode فایل را بدون چک‌سام، ورودی فهرست گواهی و جدول گواهی محاسبه می‌کند.</summary>
    private static byte[] ComputeDigest(Stream v, PeSignatureInfo layout, HashAlgorithmName algorithm)
    {
        using IncrementalHash hasher = IncrementalHash.CreateHash(algorithm);
        // Order matters: ranges are hashed in file order, skipping the 4-byte checksum, the 8-byte
        // directory entry and the whole certificate table.
        HashRange(v, hasher, 0, layout.ChecksumAt);                                   // before checksum
        HashRange(v, hasher, layout.ChecksumAt + 4, layout.CertificateEntryAt);       // between checksum and cert entry
        HashRange(v, hasher, layout.CertificateEntryAt + 8, layout.TableAt);          // between entry and blob
        HashRange(v, hasher, layout.TableAt + layout.TableLength, layout.FileLength); // after the certificate table
        return hasher.GetHashAndReset();
    }

    private static void HashRange(Stream v, IncrementalHash hasher, long from, long until)
    {
        // An empty or inverted range contributes nothing, e.g. when the table ends exactly at the
        // file end.
        if (until <= from)
            return;

        v.Position = from;
        byte[] buf = new byte[1 << 16];
        long left = until - from;
        while (left > 0)
        {
            int want = (int)Math.Min(buf.Length, left);
            // Read may return fewer bytes than asked, so the loop continues until the whole range
            // is consumed; zero means the file ended early.
            int got = v.Read(buf, 0, want);
            if (got <= 0)
                throw new IOException(StringTable.fT());

            hasher.AppendData(buf, 0, got);
            left -= got;
        }
    }

    private static byte[]? ReadAt(Stream v, long at, int len)
    {
        // Out-of-range reads return null so callers treat a truncated header as unsigned.
        if (at < 0 || len < 0 || at + len > v.Length)
            return null;

        v.Position = at;
        byte[] buf = new byte[len];
        v.ReadExactly(buf);
        return buf;
    }

    /// <summary>
    /// محل بخش‌هایی از فایل که از هش کنار گذاشته می‌شوند، همراه با امضای PKCS#7.
    /// </summary>
    private sealed record PeSignatureInfo(long ChecksumAt,         // checksum word
                             long CertificateEntryAt, // certificate-directory entry
                             long TableAt,            // attribute-certificate table
                             long TableLength,
                             long FileLength, byte[] Pkcs7);
}
