/*
 * Base for one outgoing payment to one recipient account, covering one or more invoice references.
 * The constructor validates the reference list and cleans the account number. Subclasses set the
 * account scheme and payment method, and TillBg and TillPg are derived from the scheme. Belopp and
 * the remittance text are computed from the references on every read, so later AddFakturaref calls
 * change both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PAIN001;

namespace ISO20022
{
    public class Payment
    {
        private Payment()
        {
        }

        protected Payment(string egenReferens, string tillGirokontonr, string tillName, DateTime betaldatum,
            string fakturanrEllerOcr,
            decimal belopp)
            : this(egenReferens, tillGirokontonr, tillName, betaldatum,
                new List<FakturaRef> { new FakturaRef(fakturanrEllerOcr, belopp) })
        {
        }

        protected Payment(string egenReferens, string tillGirokontonr, string tillName, DateTime betaldatum,
            List<FakturaRef> betrefFakturor)
        {
            // The first reference must be zero or positive. Later entries, including those added
            // through AddFakturaref, are not checked.
            if (betrefFakturor == null) throw new ArgumentNullException("betrefFakturor");
            if (betrefFakturor.Count == 0)
                throw new ArgumentException("Listan med fakturareferenser får inte vara tom.", "betrefFakturor");
            if (betrefFakturor[0].Belopp < 0)
                throw new ArgumentException(
                    "Listan med fakturareferenser måste innehålla minst en (debet-)faktura och den första referensen i listan måste vara en debet-faktura.",
                    "betrefFakturor");
            this.EgenReferens = egenReferens;
            // Strips spaces and hyphens, so "123-45 67" is stored as "1234567"; a null number
            // fails at Replace.
            this.TillGirokontonr = tillGirokontonr.Replace(" ", "").Replace("-", "").Trim();
            this.TillName = tillName;
            this.Betaldatum = betaldatum;
            // Stores the caller's list itself, so any later changes the caller makes to it are
            // seen here.
            this.BetrefFakturor = betrefFakturor;
        }

        public string EgenReferens { get; protected set; }

        public string TillBic { get; }

        public string TillIban { get; }

        public string TillGirokontoTypISO { get; protected set; }

        public string TillGirokontonr { get; protected set; }
        public string TillName { get; protected set; } = "???";
        public string TillStreetName { get; }
        public string TillPostCode { get; set; }
        public string TillTownName { get; set; }

        public DateTime Betaldatum { get; protected set; }
        public PaymentMethod3Code PaymentMethodISO { get; protected set; }
        public string Valuta { get; } = "SEK";
        public string Country { get; } = "SE";

        public List<FakturaRef> BetrefFakturor { get; protected set; } = new List<FakturaRef>();

        public bool TillBg => TillGirokontoTypISO == "BGNR";

        public bool TillPg => TillGirokontoTypISO == "BBAN";

        /// <summary>
        /// True when any reference is negative, meaning a credit to offset. This is what switches
        /// _remittanceInfo to free text for some banks.
        /// </summary>
        public bool HarNågonBetrefFörKvittning
        {
            get { return BetrefFakturor.Any(x => x.Belopp < 0); }
        }

        public string BetrefFakturorSomText => this.HämtaBetrefFakturorSomText(140);

        /// <summary>
        /// Joins each reference's ToString with ", ". When the result is longer than maxLängd, it
        /// keeps maxLängd minus 9 characters and appends "... m.fl.", so 70 gives 61 characters
        /// plus the suffix. Truncation needs maxLängd to be at least 9.
        /// </summary>
        public string HämtaBetrefFakturorSomText(int maxLängd)
        {
            var fak = from x in BetrefFakturor select x.ToString();
            var fakturorSomText = string.Join(", ", fak);
            if (fakturorSomText.Length > maxLängd)
            {
                string endString = "... m.fl.";
                fakturorSomText = fakturorSomText.Substring(0, maxLängd - endString.Length) + endString;
            }
            return fakturorSomText;
        }

        /// <summary>
        /// The net sum of all references, with negative credits included: 500 and -120 give 380.
        /// </summary>
        public decimal Belopp => BetrefFakturor.Sum(x => x.Belopp);

        public void AddFakturaref(string fakturanrEllerOcr, decimal belopp)
        {
            this.BetrefFakturor.Add(new FakturaRef(fakturanrEllerOcr, belopp));
        }
    }
}
