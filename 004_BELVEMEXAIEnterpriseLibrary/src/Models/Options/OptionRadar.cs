/*
 * Holds strategy advice: a message plus picks, each with a kind, first-choice flag and note.
 */
using System.Collections.Generic;

namespace BELVEMEX.AI.Enterprise.Library.Models.Options
{
    public sealed record RadarPick(OptionStrategyKind Kind, bool IsFirstChoice, string Note);

    public sealed record RadarAdvice(IReadOnlyList<RadarPick> Picks, string Message);
}
