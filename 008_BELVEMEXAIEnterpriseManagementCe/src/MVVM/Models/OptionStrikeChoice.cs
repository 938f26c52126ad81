/*
 * A selectable strike whose ToString returns Text, so item lists that show plain objects display
 * the same label.
 */
using BELVEMEX.AI.Enterprise.Library.Models;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

/// <summary>گزینهٔ قیمت اعمال؛ بدون نام فقط همان عدد نمایش داده می‌شود.</summary>
public sealed class OptionStrikeChoice
{
 public OptionStrikeChoice(decimal strike, bool isAtm = false)
 {
     Strike = strike;
     IsAtm = isAtm;
 }

 public decimal Strike { get; }
 public bool IsAtm { get; }
 public string? Name { get; init; }

 /// <summary>
 /// A blank or whitespace Name is skipped. With a Name and IsAtm set, the label reads
 /// "&lt;strike&gt; · Name · ATM".
 /// </summary>
 public string Text => (string.IsNullOrWhiteSpace(this.Name)
         ? OptionSymbol.FormatStrike(Strike)
         : OptionSymbol.FormatStrike(Strike) + " · " + Name)
     + (this.IsAtm ? " · ATM" : "");

 public override string ToString() => this.Text;
}
