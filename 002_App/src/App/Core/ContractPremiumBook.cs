using System;
using System.Collections.Generic;

namespace App.Core
{
    /// Margins of sold positions in rial per contract.
    internal sealed class ContractPremiumBook
    {
        /// <summary>
        /// Keys ignore case, so symbols differing only in letter case share one amount.
        /// </summary>
        private readonly Dictionary<string, decimal> _rialPerContract =
            new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);

        public event Action Changed;

        /// The margin of one issue in rial per contract, or null if nothing has been entered.
        public decimal? GetRial(string symbol)
        {
            if (string.IsNullOrWhiteSpace(symbol) || !_rialPerContract.TryGetValue(symbol, out decimal rial))
                return null;
            return rial;
        }

        /// Remembers it, or forgets it as long as it is not a non-negative amount.
        public void SetRial(string symbol, decimal? rial)
        {
            if (string.IsNullOrWhiteSpace(symbol)) return;
            // A null or negative amount removes the entry; the notice is raised only if something
            // was actually removed.
            if (!rial.HasValue || rial.Value < 0)
            {
                if (_rialPerContract.Remove(symbol))
                    Changed?.Invoke();
                return;
            }
            // Storing an equal value again raises no notice, which keeps the unchanged-text guard
            // in the box from causing needless recomputes.
            bool changed = !_rialPerContract.TryGetValue(symbol, out decimal prev) || prev != rial.Value;
            _rialPerContract[symbol] = rial.Value;
            if (changed)
                Changed?.Invoke();
        }
    }
}
