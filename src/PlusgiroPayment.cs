/*
 * Payment to a Plusgiro account. It sets scheme "BBAN" and method TRF, which makes TillPg true
 * and, for non-Nordea payers, gives clearing member 9960.
 */
using System;
using System.Collections.Generic;
using PAIN001;

namespace ISO20022
{
    public class PlusgiroPayment : Payment
    {
        public PlusgiroPayment(string egenReferens, string tillPlusgiroKontonr, string tillName, DateTime betaldatum,
            string fakturanrEllerOcr, decimal belopp)
            : this(egenReferens, tillPlusgiroKontonr, tillName, betaldatum,
                new List<FakturaRef> { new FakturaRef(fakturanrEllerOcr, belopp) })
        {
        }

        public PlusgiroPayment(string egenReferens, string tillPlusgiroKontonr, string tillName, DateTime betaldatum,
            List<FakturaRef> betrefFakturor):
            base(egenReferens, tillPlusgiroKontonr, tillName, betaldatum, betrefFakturor)
        {
            // Set after the base constructor has validated the references and cleaned the account
            // number.
            this.TillGirokontoTypISO = "BBAN";
            this.PaymentMethodISO = PaymentMethod3Code.TRF;
        }
    }
}
