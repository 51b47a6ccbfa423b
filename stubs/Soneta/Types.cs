// Part of the enova365 stand-in (stubs/Soneta): the plain value types of Soneta.Types. Not the real ones.
using System;

namespace Soneta.Types
{
    public readonly record struct Date
    {
        internal readonly DateTime Dzien;

        Date(DateTime dzien) { Dzien = dzien.Date; }

        public static Date Today => new Date(DateTime.Today);

        public static explicit operator Date(DateTime dzien) => new Date(dzien);

        public static bool operator >=(Date a, Date b) => a.Dzien >= b.Dzien;

        public static bool operator <=(Date a, Date b) => a.Dzien <= b.Dzien;

        public override string ToString() => Dzien.ToString("yyyy-MM-dd");
    }

    public class FromTo
    {
        public FromTo(Date from, Date to)
        {
            From = from;
            To = to;
        }

        public Date From { get; }
        public Date To { get; }
    }

    public readonly record struct Currency(decimal Value, string Symbol)
    {
        public Currency(double value, string symbol) : this((decimal)value, symbol) { }

        public static Currency operator +(Currency a, Currency b) => new Currency(a.Value + b.Value, a.Symbol);

        public static explicit operator Currency(decimal value) => new Currency(value, "PLN");
    }

    public readonly record struct Percent(decimal Value)
    {
        public static readonly Percent Zero = new Percent(0m);
    }
}
