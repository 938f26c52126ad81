namespace BELVEMEX.AI.Licensing;

using System.Buffers.Binary;
using System.Text;

public sealed record LicenseData
{
    /// <summary>The serial the machine code comes back with.</summary>
    public required ulong Id { get; init; }
    public required string Customer { get; init; }
    public required LicensePlan Plan { get; init; }
    public required DateTimeOffset IssuedUtc { get; init; }
    public required DateTimeOffset ExpiresUtc { get; init; }
    public required Version UpdatesUntil { get; init; }
    public required DeviceIdentity Device { get; init; }
    public required int MinimumHardwareMatches { get; init; }
    /// <summary>The product the key unlocks. A payload that begins with the format version is the Lens layout as it always was; anything else names the product.</summary>
    public LicenseProduct Product { get; init; } = LicenseProduct.Lens;
    /// <summary>The display id — the serial's 8 bytes, big-endian, in Crockford's characters (<c>docs/spec.md</c> §3.2).</summary>
    public string IdText => LicenseCodec.IdText(Id);
}

public static class LicenseCodec
{
    /// <summary>1 Oct 2026 00:00:00 UTC — every date in a license is days from here.</summary>
    public static readonly DateTimeOffset Epoch = new(2026, 10, 1, 0, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// The text a license travels as — <c>&lt;prefix&gt;-{payload and signature}</c>, Crockford base32,
    /// lowercase in, uppercase out (<c>docs/spec.md</c> §3.3). The prefix is the product's:
    /// <see cref="LicenseProduct.LicensePrefix"/>. A key typed into a box that knows another type is
    /// no key (§8 262), and <see cref="Split"/> returns null for a type it does not know.
    /// </summary>
    public const string TextPrefix = "LENSLIC1";
    public const int MaxTextLength = 1024;

    private const byte FormatVersion = 1;
    /// <summary>
    /// 1+8+1+4+4+2+37+1+1 = 59: version, id, plan, issued, expires, updates major and minor, device
    /// block, hardware count, customer length.
    /// </summary>
    private const int FixedLength = 59;            // v1, up to and including the length byte
    public const int MaxCustomerBytes = 32;        // a format fact, not a policy
    private static readonly UTF8Encoding StrictUtf8 = new(false, throwOnInvalidBytes: true);

    /// <summary>
    /// Every expiry must be exactly the issue time plus these days. For example, TwelveMonths needs
    /// expires = issued + 31,536,000 seconds, or the reader rejects the key.
    /// </summary>
    public static int Days(LicensePlan plan) => plan switch
    {
        LicensePlan.Trial => 7,
        LicensePlan.OneMonth => 30,
        LicensePlan.ThreeMonths => 90,
        LicensePlan.TwelveMonths => 365,
        _ => throw new ArgumentOutOfRangeException(nameof(plan)),
    };

    /// <summary>8 bytes, big-endian, in Crockford's 13 characters (<c>docs/spec.md</c> §3.2).</summary>
    public static string IdText(ulong id)
    {
        // 64 bits at 5 bits a character take 13 characters.
        var bytes = new byte[8];
        BinaryPrimitives.WriteUInt64BigEndian(bytes, id);
        return Crockford.Encode(bytes);
    }

    public static ulong? ParseId(string? text)
    {
        // Surrounding spaces are ignored. Null, or text that does not decode to exactly 8 bytes,
        // gives null.
        var bytes = text is not null ? Crockford.Decode(text.Trim(), byteCount: 8) : null;
        return bytes is null ? null : BinaryPrimitives.ReadUInt64BigEndian(bytes);
    }

    /// <summary>Why the customer name cannot be put in a key, or null when it can. Count UTF-8 bytes, not characters — a 12-character Persian name is 24 bytes.</summary>
    public static string? CustomerProblem(string customer)
    {
        // The checks run in order, and the first problem found is the one returned. Only a name
        // passing all of them is measured.
        if (string.IsNullOrEmpty(customer)) return "the customer name is empty";
        if (customer.Trim() != customer) return "the customer name starts or ends with a space";
        if (customer.Any(char.IsControl)) return "the customer name has a control character";
        int bytes;
        // A lone surrogate makes the strict encoder throw. Such a name cannot be written, so it is
        // reported instead.
        try { bytes = StrictUtf8.GetByteCount(customer); }
        catch (EncoderFallbackException) { return "the customer name is not valid text"; }
        return bytes > MaxCustomerBytes
            ? $"the customer name is {bytes} bytes; at most {MaxCustomerBytes}"
            : null;
    }

    // Lens — unchanged since the first key a customer was sent (docs/spec.md §3.2): version:1, id:8, plan:u8, issued:u32,
    // expires:u32, updates major/minor:u8x2, device:37, hardware count:u8, length:u8, customer —
    // every other product the same layout behind its own format version and its product id byte (§3.3).
    public static byte[] Payload(LicenseData license)
    {
        if (license.Product.TagsPayload)
        {
            // A tagged payload is the Lens layout with the single version byte swapped for two
            // bytes, the product's version then its id. It is therefore one byte longer than the
            // Lens payload.
            var inner = Payload(license with { Product = LicenseProduct.Lens });
            var tagged = new byte[2 + inner.Length - 1];
            tagged[0] = license.Product.FormatVersion;
            tagged[1] = license.Product.Id;
            inner.AsSpan(1).CopyTo(tagged.AsSpan(2));
            // The round trip catches anything the layout cannot hold, such as a name the rules
            // refuse or an expiry not derived from the plan.
            if (ReadPayload(tagged) != license)
                throw new ArgumentException("the license breaks a format rule", nameof(license));
            return tagged;
        }
        var check = CustomerProblem(license.Customer);
        if (check is not null) throw new ArgumentException(check, nameof(license));
        var customer = StrictUtf8.GetBytes(license.Customer);
        // The total length is 59 plus the customer's UTF-8 bytes, between 60 and 91.
        var bytes = new byte[FixedLength + customer.Length];
        bytes[0] = FormatVersion;
        BinaryPrimitives.WriteUInt64BigEndian(bytes.AsSpan(1), license.Id);
        bytes[9] = (byte)license.Plan;
        // Seconds only, cast to 32 bits. Sub-second parts, or a time out of the uint range, read
        // back differently and fail the check below.
        BinaryPrimitives.WriteUInt32BigEndian(bytes.AsSpan(10), (uint)license.IssuedUtc.ToUnixTimeSeconds());
        BinaryPrimitives.WriteUInt32BigEndian(bytes.AsSpan(14), (uint)license.ExpiresUtc.ToUnixTimeSeconds());
        // A major or minor above 255, or a Version carrying a build number, does not read back
        // equal and is refused.
        bytes[18] = (byte)license.UpdatesUntil.Major;
        bytes[19] = (byte)license.UpdatesUntil.Minor;
        license.Device.Block.CopyTo(bytes.AsSpan(20));
        bytes[57] = (byte)license.MinimumHardwareMatches;
        bytes[58] = (byte)customer.Length;
        customer.CopyTo(bytes, FixedLength);
        // What the writer stamps is what the reader keeps (§8 258): the issue time the days are
        // measured from. A time the format cannot keep cannot go on a key.
        if (ReadPayload(bytes) != license) throw new ArgumentException("the license breaks a format rule", nameof(license));
        return bytes;
    }

    public static LicenseData? ReadPayload(ReadOnlySpan<byte> payload)
    {
        var product = ProductOf(payload);
        if (product is null) return null;
        if (!product.TagsPayload) return ReadLensLayout(payload);
        // This rebuilds the Lens layout by putting version 1 back in place of the two header
        // bytes, so one reader validates every product.
        var inner = new byte[1 + payload.Length - 2];
        inner[0] = FormatVersion;
        payload[2..].CopyTo(inner.AsSpan(1));
        var license = ReadLensLayout(inner);
        return license is null ? null : license with { Product = product };
    }

    /// <summary>The product a payload is the layout of — Lens when it begins with its version byte, else by the id the second byte names.</summary>
    public static LicenseProduct? ProductOf(ReadOnlySpan<byte> payload)
    {
        // A payload that starts with 1 is always Lens. Tagged products have versions of 2 or more,
        // so the first byte alone keeps the two apart.
        if (payload.Length < 2) return null;
        if (payload[0] == FormatVersion) return LicenseProduct.Lens;
        var product = LicenseProduct.FromId(payload[1]);
        // The id must name a tagged product, and the first byte must be that product's own
        // version. Otherwise the payload names no product.
        return product is { TagsPayload: true } && payload[0] == product.FormatVersion ? product : null;
    }

    private static LicenseData? ReadLensLayout(ReadOnlySpan<byte> payload)
    {
        // The customer length must be 1 to 32 and must account for every remaining byte, so
        // trailing bytes make the key invalid.
        if (payload.Length <= FixedLength || payload[0] != FormatVersion) return null;
        int customerLength = payload[58];
        if (customerLength is < 1 or > MaxCustomerBytes || payload.Length != FixedLength + customerLength) return null;
        var plan = (LicensePlan)payload[9];
        if (!Enum.IsDefined(plan)) return null;
        long issued = BinaryPrimitives.ReadUInt32BigEndian(payload[10..]);
        long expires = BinaryPrimitives.ReadUInt32BigEndian(payload[14..]);
        // An issue time before the epoch is refused, as is an expiry not derived exactly from the
        // plan.
        if (issued < Epoch.ToUnixTimeSeconds() || expires != issued + Days(plan) * 86_400L) return null;
        var device = DeviceIdentity.FromBlock(payload[20..57]);
        int required = payload[57];
        // A key cannot demand more hardware matches than its device block records.
        if (device is null || required > device.HardwareCount) return null;
        string customer;
        try { customer = StrictUtf8.GetString(payload[FixedLength..]); }
        catch (DecoderFallbackException) { return null; }
        // The decoded name must pass the same rules the writer applied, so a key never yields a
        // name that could not have been issued.
        if (CustomerProblem(customer) is not null) return null;
        return new LicenseData
        {
            Id = BinaryPrimitives.ReadUInt64BigEndian(payload[1..]),
            Customer = customer,
            Plan = plan,
            IssuedUtc = DateTimeOffset.FromUnixTimeSeconds(issued),
            ExpiresUtc = DateTimeOffset.FromUnixTimeSeconds(expires),
            UpdatesUntil = new Version(payload[18], payload[19]),
            Device = device,
            MinimumHardwareMatches = required,
        };
    }

    /// <summary>The bytes the product's key is signed over — its own domain, then the payload (<c>docs/spec.md</c> §3.3).</summary>
    public static byte[] SignedMessage(ReadOnlySpan<byte> payload)
    {
        var product = ProductOf(payload)
            ?? throw new ArgumentException("the payload names no product", nameof(payload));
        // Each product signs under its own domain, so a signature over one product's payload does
        // not verify for another product's payload.
        var domain = product.LicenseDomain.Span;
        var message = new byte[domain.Length + payload.Length];
        domain.CopyTo(message);
        payload.CopyTo(message.AsSpan(domain.Length));
        return message;
    }

    public static string Format(ReadOnlySpan<byte> payload, ReadOnlySpan<byte> signature)
    {
        // Only a signature of exactly P256.SignatureLength is accepted, because Split finds the
        // signature by cutting that many bytes off the end.
        if (signature.Length != P256.SignatureLength) throw new ArgumentException("not a P-256 signature", nameof(signature));
        var product = ProductOf(payload)
            ?? throw new ArgumentException("the payload names no product", nameof(payload));
        var bytes = new byte[payload.Length + signature.Length];
        payload.CopyTo(bytes);
        signature.CopyTo(bytes.AsSpan(payload.Length));
        return product.LicensePrefix + "-" + Crockford.Group(Crockford.Encode(bytes), 8);
    }

    /// <summary>(payload, signature) from a license text (§3.3) — or null when the text is not one of ours at all.</summary>
    public static (byte[] Payload, byte[] Signature)? Split(string? text)
    {
        // Null becomes empty text, which matches no prefix and gives null.
        var trimmed = text?.Trim() ?? "";
        if (trimmed.Length > MaxTextLength) return null;
        // The prefix names the product the text claims to be for. A text whose prefix names a
        // product this library does not know is none of ours, and says so rather than failing oddly.
        var product = LicenseProduct.All.FirstOrDefault(
            p => trimmed.StartsWith(p.LicensePrefix, StringComparison.OrdinalIgnoreCase));
        if (product is null) return null;
        var bytes = Crockford.Decode(trimmed[product.LicensePrefix.Length..]);
        // The decoded bytes must exceed 59 plus the signature, which leaves at least one customer
        // byte.
        if (bytes is null || bytes.Length <= FixedLength + P256.SignatureLength) return null;
        var cut = bytes.Length - P256.SignatureLength;
        // A key for another product under this one's prefix is no key (§8 262).
        if (ProductOf(bytes.AsSpan(0, cut)) != product) return null;
        return (bytes[..cut], bytes[cut..]);
    }
}
