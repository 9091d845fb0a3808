using System.Globalization;

namespace ISO20022
{
    /// <summary>
    /// One invoice or credit note reference of a payment. A negative amount is a credit note.
    /// </summary>
    public class FakturaRef
    {
        public FakturaRef(string fakturanrEllerOcr, decimal belopp)
        {
            this.FakturanrEllerOcr = fakturanrEllerOcr;
            this.Belopp = belopp;
        }

        public string FakturanrEllerOcr { get; }
        public decimal Belopp { get; }

        /// <summary>
        /// The number and the signed amount, e.g. "1001 1500.00" or "K55 -200.00".
        /// </summary>
        public override string ToString()
        {
            return this.FakturanrEllerOcr + " " + this.Belopp.ToString("0.00", CultureInfo.InvariantCulture);
        }
    }
}
