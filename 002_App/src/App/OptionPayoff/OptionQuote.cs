/*
 * Holds one option quote as formatted strings (pricing, greeks, breakeven, market activity and
 * status), plus an optional decimal change and a dictionary of named decimal values, with value
 * equality, a copy method and a text dump. The public constructor fills thirteen fields from its
 * arguments and sets the other six strings to a shared table placeholder. Those six, ChangeValue
 * and Numbers can only be supplied later through init accessors in an object initializer. Equals,
 * GetHashCode, the copy constructor and PrintMembers each walk the same twenty-one fields. A field
 * added to one of them and not the others would let equal quotes hash differently or print or copy
 * incompletely. None is a shared instance built entirely from table entries.
 */
using Localization;
using System;
using System.Collections.Generic;
namespace App.OptionPayoff
{
    /// <summary>
    /// Sealed, so EqualityContract is always this type and Equals never has to allow for a derived
    /// class with extra fields.
    /// </summary>
    sealed class OptionQuote : IEquatable<OptionQuote>
    {
        /// <summary>
        /// Every string field holds text exactly as passed in; nothing here parses, trims or checks
        /// it, so a null is accepted and flows into equality, hashing and ToString.
        /// </summary>
        readonly string _ticker;
        readonly string _theoretical;
        readonly string _delta;
        readonly string _gamma;
        readonly string _theta;
        readonly string _vega;
        readonly string _breakeven;
        readonly string _breakevenDistance;
        readonly string _intrinsic;
        readonly string _timeValue;
        readonly string _volume;
        readonly string _status;
        readonly string _last;
        /// <summary>
        /// These six are not constructor parameters; the constructor gives each the same
        /// placeholder entry, and only an init accessor can replace it.
        /// </summary>
        readonly string _valueTraded;
        readonly string _average5;
        readonly string _bidQuantity;
        readonly string _askQuantity;
        readonly string _openInterest;
        readonly string _change;
        /// <summary>
        /// The constructor never assigns this, so it stays null unless an object initializer
        /// supplies a value.
        /// </summary>
        readonly decimal? _changeValue;
        /// <summary>
        /// The constructor gives each instance its own empty Dictionary, but the init accessor
        /// accepts any implementation, and Clone shares this reference rather than copying the
        /// entries.
        /// </summary>
        readonly IReadOnlyDictionary<string, decimal?> _numbers;
        public OptionQuote(
            string ticker,
            string theoretical,
            string delta,
            string gamma,
            string theta,
            string vega,
            string breakeven,
            string breakevenDistance,
            string intrinsic,
            string timeValue,
            string volume = "—",
            string status = "",
            string last = "—")
        {
            _ticker = ticker;
            _theoretical = theoretical;
            _delta = delta;
            _gamma = gamma;
            _theta = theta;
            _vega = vega;
            _breakeven = breakeven;
            _breakevenDistance = breakevenDistance;
            _intrinsic = intrinsic;
            _timeValue = timeValue;
            // The optional volume, status and last parameters fall back to string literals,
            // whereas None passes table entries for all three.
            _volume = volume;
            _status = status;
            _last = last;
            // An object initializer runs after this body, so any market-activity values given
            // there overwrite these placeholders.
            _valueTraded = StringTable.StringEntry329();
            _average5 = StringTable.StringEntry329();
            _bidQuantity = StringTable.StringEntry329();
            _askQuantity = StringTable.StringEntry329();
            _openInterest = StringTable.StringEntry329();
            _change = StringTable.StringEntry329();
            // A fresh dictionary per call means two separately constructed quotes never share a
            // Numbers object, which decides their equality below.
            _numbers = new Dictionary<string, decimal?>();
        }
        /// <summary>
        /// Non-virtual and fixed to this type; it is the first term in both GetHashCode and Equals.
        /// </summary>
        Type EqualityContract => typeof(OptionQuote);
        /// <summary>
        /// Each init accessor writes the readonly backing field, which C# permits only during
        /// construction or an object initializer, so values cannot change once the object is built.
        /// </summary>
        public string Ticker
        {
            get => _ticker;
            init => _ticker = value;
        }
        public string Theoretical
        {
            get => _theoretical;
            init => _theoretical = value;
        }
        public string Delta
        {
            get => _delta;
            init => _delta = value;
        }
        public string Gamma
        {
            get => _gamma;
            init => _gamma = value;
        }
        public string Theta
        {
            get => _theta;
            init => _theta = value;
        }
        public string Vega
        {
            get => _vega;
            init => _vega = value;
        }
        public string Breakeven
        {
            get => _breakeven;
            init => _breakeven = value;
        }
        public string BreakevenDistance
        {
            get => _breakevenDistance;
            init => _breakevenDistance = value;
        }
        public string Intrinsic
        {
            get => _intrinsic;
            init => _intrinsic = value;
        }
        public string TimeValue
        {
            get => _timeValue;
            init => _timeValue = value;
        }
        public string Volume
        {
            get => _volume;
            init => _volume = value;
        }
        public string Status
        {
            get => _status;
            init => _status = value;
        }
        public string Last
        {
            get => _last;
            init => _last = value;
        }
        /// <summary>
        /// Computed on every read by ordinal, case-sensitive comparison of Status with a table
        /// entry; it is not stored, so it takes no part in equality or hashing, and a Status
        /// differing only in case or spacing yields false.
        /// </summary>
        public bool InTheMoney => Status == StringTable.StringEntry900();
        public string ValueTraded
        {
            get => _valueTraded;
            init => _valueTraded = value;
        }
        public string Average5
        {
            get => _average5;
            init => _average5 = value;
        }
        public string BidQuantity
        {
            get => _bidQuantity;
            init => _bidQuantity = value;
        }
        public string AskQuantity
        {
            get => _askQuantity;
            init => _askQuantity = value;
        }
        public string OpenInterest
        {
            get => _openInterest;
            init => _openInterest = value;
        }
        public string Change
        {
            get => _change;
            init => _change = value;
        }
        public decimal? ChangeValue
        {
            get => _changeValue;
            init => _changeValue = value;
        }
        public IReadOnlyDictionary<string, decimal?> Numbers
        {
            get => _numbers;
            init => _numbers = value;
        }
        /// <summary>
        /// Writes two table entries, the member list, then a space and a closing brace;
        /// PrintMembers always returns true, so the space is always written.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.Append(StringTable.StringEntry901());
            builder.Append(StringTable.StringEntry248());
            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }
        /// <summary>
        /// Appends a table-entry label followed by each property's value, in declaration order,
        /// including the computed InTheMoney.
        /// </summary>
        bool PrintMembers(System.Text.StringBuilder builder)
        {
            // Throws InsufficientExecutionStackException when the stack is nearly exhausted rather
            // than letting the appends overflow it.
            System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append(StringTable.StringEntry902());
            builder.Append(Ticker);
            builder.Append(StringTable.StringEntry903());
            builder.Append(Theoretical);
            builder.Append(StringTable.StringEntry904());
            builder.Append(Delta);
            builder.Append(StringTable.StringEntry905());
            builder.Append(this.Gamma);
            builder.Append(StringTable.StringEntry906());
            builder.Append(this.Theta);
            builder.Append(StringTable.StringEntry907());
            builder.Append(this.Vega);
            builder.Append(StringTable.StringEntry908());
            builder.Append(this.Breakeven);
            builder.Append(StringTable.StringEntry909());
            builder.Append(this.BreakevenDistance);
            builder.Append(StringTable.StringEntry910());
            builder.Append(this.Intrinsic);
            builder.Append(StringTable.StringEntry911());
            builder.Append(this.TimeValue);
            builder.Append(StringTable.StringEntry912());
            builder.Append(this.Volume);
            builder.Append(StringTable.StringEntry913());
            builder.Append(this.Status);
            builder.Append(StringTable.StringEntry914());
            builder.Append(this.Last);
            builder.Append(StringTable.StringEntry915());
            // bool.ToString writes True or False.
            builder.Append(this.InTheMoney.ToString());
            builder.Append(StringTable.StringEntry916());
            builder.Append(ValueTraded);
            builder.Append(StringTable.StringEntry917());
            builder.Append(Average5);
            builder.Append(StringTable.StringEntry918());
            builder.Append(this.BidQuantity);
            builder.Append(StringTable.StringEntry919());
            builder.Append(this.AskQuantity);
            builder.Append(StringTable.StringEntry920());
            builder.Append(this.OpenInterest);
            builder.Append(StringTable.StringEntry921());
            builder.Append(this.Change);
            builder.Append(StringTable.StringEntry922());
            // Nullable ToString returns an empty string for null, so a missing ChangeValue leaves
            // its label followed directly by the next label.
            builder.Append(this.ChangeValue.ToString());
            builder.Append(StringTable.StringEntry923());
            // Append(object) calls the dictionary's ToString; for the Dictionary the constructor
            // creates, that is the type name, so the entries themselves are not written.
            builder.Append(this.Numbers);
            return true;
        }
        /// <summary>
        /// Defined through == so the two operators always agree.
        /// </summary>
        public static bool operator !=(OptionQuote left, OptionQuote right)
        {
            return !(left == right);
        }
        public static bool operator ==(OptionQuote left, OptionQuote right)
        {
            // Two nulls are equal through ReferenceEquals; a null left with a non-null right fails
            // the null check and gives false; otherwise the typed Equals decides and handles a
            // null right itself.
            return object.ReferenceEquals(left, right) || left is not null && left.Equals(right);
        }
        /// <summary>
        /// Starts from the type's hash, then for each field multiplies the running value by
        /// -1521134295 and adds that field's hash, so order matters: swapping the Delta and Gamma
        /// values changes the result. Null fields hash to 0 through EqualityComparer.Default, and
        /// the products overflow int and wrap in the default unchecked context.
        /// </summary>
        public override int GetHashCode()
        {
            return ((((((((((((((((((((EqualityComparer<Type>.Default.GetHashCode(this.EqualityContract)
                * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._ticker))
                * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._theoretical))
                * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._delta))
                * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._gamma))
                * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._theta))
                * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._vega))
                * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._breakeven))
                * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._breakevenDistance))
                * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._intrinsic))
                * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._timeValue))
                * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._volume))
                * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._status))
                * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._last))
                * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._valueTraded))
                * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._average5))
                * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._bidQuantity))
                * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._askQuantity))
                * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._openInterest))
                * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._change))
                * -1521134295 + EqualityComparer<decimal?>.Default.GetHashCode(this._changeValue))
                * -1521134295 + EqualityComparer<IReadOnlyDictionary<string, decimal?>>.Default.GetHashCode(this._numbers);
        }
        /// <summary>
        /// The as cast turns any argument that is not an OptionQuote into null, which the typed
        /// overload reports as unequal.
        /// </summary>
        public override bool Equals(object? obj)
        {
            return Equals(obj as OptionQuote);
        }
        /// <summary>
        /// Compares the same fields in the same order as GetHashCode and stops at the first
        /// mismatch. Strings compare ordinally and case-sensitively. Numbers uses the dictionary's
        /// own Equals, which for Dictionary is reference identity. So two constructor-built quotes
        /// with identical text are unequal, while a Clone equals its source because it shares the
        /// dictionary.
        /// </summary>
        public bool Equals(OptionQuote? other)
        {
            return object.ReferenceEquals(this, other) ||
                (
                    other is not null &&
                    this.EqualityContract == other.EqualityContract &&
                    EqualityComparer<string>.Default.Equals(this._ticker, other._ticker) &&
                    EqualityComparer<string>.Default.Equals(this._theoretical, other._theoretical) &&
                    EqualityComparer<string>.Default.Equals(this._delta, other._delta) &&
                    EqualityComparer<string>.Default.Equals(this._gamma, other._gamma) &&
                    EqualityComparer<string>.Default.Equals(this._theta, other._theta) &&
                    EqualityComparer<string>.Default.Equals(this._vega, other._vega) &&
                    EqualityComparer<string>.Default.Equals(this._breakeven, other._breakeven) &&
                    EqualityComparer<string>.Default.Equals(this._breakevenDistance, other._breakevenDistance) &&
                    EqualityComparer<string>.Default.Equals(this._intrinsic, other._intrinsic) &&
                    EqualityComparer<string>.Default.Equals(this._timeValue, other._timeValue) &&
                    EqualityComparer<string>.Default.Equals(this._volume, other._volume) &&
                    EqualityComparer<string>.Default.Equals(this._status, other._status) &&
                    EqualityComparer<string>.Default.Equals(this._last, other._last) &&
                    EqualityComparer<string>.Default.Equals(this._valueTraded, other._valueTraded) &&
                    EqualityComparer<string>.Default.Equals(this._average5, other._average5) &&
                    EqualityComparer<string>.Default.Equals(this._bidQuantity, other._bidQuantity) &&
                    EqualityComparer<string>.Default.Equals(this._askQuantity, other._askQuantity) &&
                    EqualityComparer<string>.Default.Equals(this._openInterest, other._openInterest) &&
                    EqualityComparer<string>.Default.Equals(this._change, other._change) &&
                    EqualityComparer<decimal?>.Default.Equals(this._changeValue, other._changeValue) &&
                    EqualityComparer<IReadOnlyDictionary<string, decimal?>>.Default.Equals(this._numbers, other._numbers)
                );
        }
        /// <summary>
        /// Shallow copy through the private constructor; every field, including the Numbers
        /// reference, is copied as-is.
        /// </summary>
        public OptionQuote Clone()
        {
            return new OptionQuote(this);
        }
        /// <summary>
        /// Copies backing fields directly and skips the public constructor's placeholders, so the
        /// copy keeps any values that were set through init accessors.
        /// </summary>
        private OptionQuote(OptionQuote original)
        {
            _ticker = original._ticker;
            _theoretical = original._theoretical;
            _delta = original._delta;
            _gamma = original._gamma;
            _theta = original._theta;
            _vega = original._vega;
            _breakeven = original._breakeven;
            _breakevenDistance = original._breakevenDistance;
            _intrinsic = original._intrinsic;
            _timeValue = original._timeValue;
            _volume = original._volume;
            _status = original._status;
            _last = original._last;
            _valueTraded = original._valueTraded;
            _average5 = original._average5;
            _bidQuantity = original._bidQuantity;
            _askQuantity = original._askQuantity;
            _openInterest = original._openInterest;
            _change = original._change;
            _changeValue = original._changeValue;
            _numbers = original._numbers;
        }
        /// <summary>
        /// Yields only the thirteen constructor parameters in constructor order; the six
        /// market-activity strings, ChangeValue, Numbers and InTheMoney are left out.
        /// </summary>
        public void Deconstruct(
            out string ticker,
            out string theoretical,
            out string delta,
            out string gamma,
            out string theta,
            out string vega,
            out string breakeven,
            out string breakevenDistance,
            out string intrinsic,
            out string timeValue,
            out string volume,
            out string status,
            out string last)
        {
            ticker = Ticker;
            theoretical = Theoretical;
            delta = Delta;
            gamma = Gamma;
            theta = Theta;
            vega = Vega;
            breakeven = Breakeven;
            breakevenDistance = BreakevenDistance;
            intrinsic = Intrinsic;
            timeValue = TimeValue;
            volume = Volume;
            status = Status;
            last = Last;
        }
        /// <summary>
        /// One shared instance in which every argument is the same placeholder entry except status,
        /// which takes a separate entry. The remaining fields get the constructor's defaults and it
        /// holds its own empty dictionary, so only a reference to None itself or a Clone of it
        /// compares equal to it.
        /// </summary>
        public static readonly OptionQuote None = new OptionQuote(
            StringTable.StringEntry329(),
            StringTable.StringEntry329(),
            StringTable.StringEntry329(),
            StringTable.StringEntry329(),
            StringTable.StringEntry329(),
            StringTable.StringEntry329(),
            StringTable.StringEntry329(),
            StringTable.StringEntry329(),
            StringTable.StringEntry329(),
            StringTable.StringEntry329(),
            StringTable.StringEntry329(),
            StringTable.StringEntry171(),
            StringTable.StringEntry329());
    }
}
