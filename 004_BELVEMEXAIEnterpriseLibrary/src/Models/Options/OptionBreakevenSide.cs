namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

public enum OptionBreakevenSide
{
    /// <summary>
    /// Below the breakeven price — profitable only if the underlying lands on the lower
    /// side. Currently unreachable: every spread builder's short strike always credits premium
    /// back (collects more than it pays for the long side at a flat pay-off across that span),
    /// and every single-contract wing structure pays its max at strike itself — both boundary
    /// cases classify as <see cref="OptionBreakevenSide.At"/>, never
    /// <see cref="OptionBreakevenSide.Below"/>. Kept as a future extension point (e.g. an
    /// inverse iron butterfly); the view relabels the whole entry via
    /// <c>OptionBreakevenSideFarsi.Text</c> when a structure has no lower-side breakeven at all.
    /// </summary>
    Below,
    At,
    Above
}
