/*
 * Describes the paying party and its bank. Identifiers are normalised at construction, and
 * bank-specific values are derived from PayerBank: account scheme, BIC, a 12-digit organisation
 * number and whether payments are grouped per payment date. Pain001Document reads all of these
 * when it builds a file.
 */
using System;
using System.Linq;

namespace ISO20022
{
    public class Payer
    {
        private Payer()
        {
        }

        /// <summary>
        /// Casts the int straight to PayerBankEnum without a range check. An unlisted value is
        /// accepted here and only fails later, when PayerBankBic throws.
        /// </summary>
        public Payer(int T_BSETTYP, string frånGirokontonr, string payerName = "???", string signerId = "0000000000",
            string agreementNumber = "0000000000", string organisationsnummer = "", bool konteraPerBetalning = true)
            : this((PayerBankEnum) T_BSETTYP, frånGirokontonr, payerName, signerId, agreementNumber, organisationsnummer,
                konteraPerBetalning)
        {
        }

        public Payer(PayerBankEnum payerBank, string frånGirokontonr, string payerName = "???",
            string signerId = "0000000000", string agreementNumber = "0000000000", string organisationsnummer = "",
            bool konteraPerBetalning = true)
        {
            PayerBank = payerBank;
            FrånGirokontonr = frånGirokontonr;
            FrånName = payerName;
            // SignerId is kept only for Nordea. For every other bank, and for a blank Nordea
            // value, it ends up as "0000000000" through the check below.
            SignerId = payerBank == PayerBankEnum.Nordea ? signerId : "";
            AgreementNumber = agreementNumber;
            // Keeps digits only, so "12-34 56" becomes "123456", and null gives an empty string.
            Organisationsnummer = new string((organisationsnummer ?? "").Where(char.IsDigit).ToArray());
            KonteraPerBetalning = konteraPerBetalning;

            if (string.IsNullOrWhiteSpace(this.SignerId)) this.SignerId = "0000000000";
            if (string.IsNullOrWhiteSpace(this.AgreementNumber)) this.AgreementNumber = "0000000000";
        }

        public PayerBankEnum PayerBank { get; }

        public string FrånGirokontonr { get; }
        public string FrånName { get; }
        public string FrånStreetName { get; }
        public string FrånPostCode { get; }
        public string FrånTownName { get; }
        public string SignerId { get; }
        public string AgreementNumber { get; }
        public string Organisationsnummer { get; }
        public bool KonteraPerBetalning { get; }

        /// <summary>
        /// Nordea payers use the "BBAN" scheme and every other bank uses "BGNR". Pain001Document
        /// passes this value to _account for the debtor account.
        /// </summary>
        public string FrånGirokontoTypISO => PayerBank == PayerBankEnum.Nordea ? "BBAN" : "BGNR";

        public bool FrånPg => PayerBank == PayerBankEnum.Nordea;

        public bool FrånBg => !FrånPg;

        public string FrånCountry { get; } = "SE";

        /// <summary>
        /// Maps each listed bank to its BIC; any other enum value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public string PayerBankBic
        {
            get
            {
                switch (PayerBank)
                {
                    case PayerBankEnum.Nordea: // Nordea
                        return "NDEASESS";
                    case PayerBankEnum.DanskeBank:
                        return "DABASESX";
                    case PayerBankEnum.SEB:
                        return "ESSESESS";
                    case PayerBankEnum.Handelsbanken:
                        return "HANDSESS";
                    case PayerBankEnum.Swedbank:
                        return "SWEDSESS";
                    case PayerBankEnum.Lansforsakringar:
                        return "ELLFSESS";
                    default:
                        throw new ArgumentOutOfRangeException("PayerBank", PayerBank,
                            "Den här typen av bank hanteras inte.");
                }
            }
        }

        /// <summary>
        /// Adds a two-digit prefix to a ten-digit number and returns any other length unchanged. If
        /// digits 3 and 4 are 20 or more, the prefix is "16", so "1234567890" gives "161234567890".
        /// Otherwise the prefix is "20" when the first two digits are at most the current two-digit
        /// year, and "19" when they are above it. Parsing cannot fail, because the constructor
        /// keeps digits only.
        /// </summary>
        public string Organisationsnummer12
        {
            get
            {
                string nr = Organisationsnummer;
                if (nr.Length != 10)
                    return nr;
                var month = int.Parse(nr.Substring(2, 2));
                var prefix = month >= 20 ? "16" : (int.Parse(nr.Substring(0, 2)) <= (DateTime.Today.Year % 100) ? "20" : "19");
                return prefix + nr;
            }
        }

        /// <summary>
        /// Samdebitera per betaldag om betalarens bank är Danske Bank och betalaren inte har valt att kontera per betalning
        /// </summary>
        public bool SamdebiteraPerBetaldag => PayerBank == PayerBankEnum.DanskeBank && !KonteraPerBetalning;
    }
}
