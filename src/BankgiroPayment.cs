/*
 * Payment to a Bankgiro account. It tags the recipient account with scheme "BGNR" and payment
 * method TRF, which makes TillBg true.
 */
using System;
using System.Collections.Generic;
using PAIN001;

namespace ISO20022
{
    public class BankgiroPayment : Payment
    {
        /// <summary>
        /// Single-invoice form that wraps the reference in a one-entry list.
        /// </summary>
        public BankgiroPayment(string egenReferens, string tillBankgiroKontonr, string tillName, DateTime betaldatum,
            string fakturanrEllerOcr, decimal belopp)
            : this(egenReferens, tillBankgiroKontonr, tillName, betaldatum,
                new List<FakturaRef> { new FakturaRef(fakturanrEllerOcr, belopp) })
        {
        }

        public BankgiroPayment(string egenReferens, string tillBankgiroKontonr, string tillName, DateTime betaldatum,
            List<FakturaRef> betrefFakturor) : 
            base(egenReferens, tillBankgiroKontonr, tillName, betaldatum, betrefFakturor)
        {
            // Both constructors end here, so these values are set only after the base checks have
            // passed.
            this.TillGirokontoTypISO = "BGNR";
            this.PaymentMethodISO = PaymentMethod3Code.TRF;
        }
    }
}
