/*
 * Read-only record of one payment entry in a camt.054 message, built only inside the assembly.
 * References and NameLines are copied into read-only lists, so later changes to the caller's lists
 * are not seen.
 */
using System;
using System.Collections.Generic;

namespace ISO20022.Camt054
{
    public class Camt054Payment
    {
        /// <summary>
        /// A null references or nameLines argument throws ArgumentNullException from the List
        /// constructor; the other values are stored unchanged.
        /// </summary>
        internal Camt054Payment(int sequenceNumber, decimal amount, bool isDeduction, string receivingGiroNumber, DateTime? bookingDate, IList<string> references, IList<string> nameLines, string bankReference)
        {
            this.SequenceNumber = sequenceNumber;
            this.Amount = amount;
            this.IsDeduction = isDeduction;
            this.ReceivingGiroNumber = receivingGiroNumber;
            this.BookingDate = bookingDate;
            this.References = new List<string>(references).AsReadOnly();
            this.NameLines = new List<string>(nameLines).AsReadOnly();
            this.BankReference = bankReference;
        }

        public int SequenceNumber { get; }
        public decimal Amount { get; }
        public bool IsDeduction { get; }
        public string ReceivingGiroNumber { get; }
        public DateTime? BookingDate { get; }
        public IReadOnlyList<string> References { get; }
        public IReadOnlyList<string> NameLines { get; }
        public string BankReference { get; }
    }
}
