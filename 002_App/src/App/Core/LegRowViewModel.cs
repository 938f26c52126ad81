/*
 * Binds one text box to the per-contract margin that a ContractPremiumBook keeps for one symbol.
 * Typed text is parsed by ParseAmount and divided by the factor delegate before it is stored in
 * rial, and RefreshText multiplies the stored rial by the factor to show it again.
 */
using System;
using System.Globalization;
using System.Linq;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;

namespace App.Core
{
    /// One margin box for a sold issue.
    internal sealed class LegRowViewModel : ViewModelBase
    {
        private readonly ContractPremiumBook _book;
        /// <summary>
        /// Display units per rial; it is called at each conversion, so a changed unit takes effect
        /// on the next edit or RefreshText.
        /// </summary>
        private readonly Func<decimal> _factor;
        private string _text = string.Empty;
        private string _detail = string.Empty;
        private string _placeholder = string.Empty;

        public LegRowViewModel(string symbol, string title, ContractPremiumBook book, Func<decimal> factor)
        {
            Symbol = symbol;
            Title = title;
            _book = book;
            _factor = factor;
            RefreshText();
        }

        public string Symbol { get; }
        public string Title { get; }
        public string Tip =>
            global::Localization.StringTable.StringEntry331();
        public string Placeholder
        {
            get => _placeholder;
            set => SetProperty(ref _placeholder, value,
                global::Localization.StringTable.StringEntry332());
        }

        /// The value in the display unit, just as the user types it.
        public string Text
        {
            get => _text;
            set
            {
                // SetProperty returns false when the text is unchanged, so the book is not
                // touched.
                if (!SetProperty(ref _text, value ?? string.Empty, global::Localization.StringTable.StringEntry242())) return;
                decimal? rial = ParseAmount(_text);
                decimal factor = _factor();
                // Unparsable text or a factor of zero or less sends null, which removes the amount
                // from the book while the typed text stays. Example: with factor 10, typing 1,500
                // stores 150.
                _book.SetRial(Symbol, rial.HasValue && factor > 0 ? rial.Value / factor : (decimal?)null);
            }
        }

        public string Detail
        {
            get => _detail;
            set => SetProperty(ref _detail, value,
                global::Localization.StringTable.StringEntry333());
        }

        /// Recomputes the text in the current unit from the remembered rial amount.
        public void RefreshText()
        {
            decimal? rial = _book.GetRial(Symbol);
            // Assigns the field instead of Text, so the rounded value is not written back to the
            // book; midpoints round to even here, so 12.5 shows as 12.
            _text = rial.HasValue
                ? Math.Round(rial.Value * _factor(), 0)
                    .ToString(global::Localization.StringTable.StringEntry328(), CultureInfo.InvariantCulture)
                : string.Empty;
            OnPropertyChanged(global::Localization.StringTable.StringEntry242());
        }

        /// A non-negative amount in the display unit; commas, spaces and Persian digits are allowed.
        public static decimal? ParseAmount(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw)) return null;
            // Both Arabic-Indic digit ranges become ASCII digits and the Arabic decimal separator
            // becomes a point, then separators and spaces are dropped, so "1, 250.5" becomes
            // "1250.5".
            string s = new string(raw.Trim()
                .Select(c => c >= '\u06F0' && c <= '\u06F9' ? (char)('0' + (c - '\u06F0'))
                    : c >= '\u0660' && c <= '\u0669' ? (char)('0' + (c - '\u0660'))
                    : c == '\u066B' ? '.' : c)
                .Where(c => c != ',' && c != ' ' && c != '\u00A0' && c != '\u066C')
                .ToArray());
            // NumberStyles.Number accepts a leading minus, so "-5" parses and is rejected here.
            return decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal v) && v >= 0
                ? v
                : (decimal?)null;
        }
    }
}
