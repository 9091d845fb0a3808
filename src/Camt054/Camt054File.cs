/*
 * Holds the header values of a camt.054 message together with its payments and skipped
 * transactions. Only code in the same assembly can create it, and the constructor copies both
 * lists into read-only wrappers, so later changes to the caller's lists do not show here.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ISO20022.Camt054
{
    public class Camt054File
    {
        internal Camt054File(string version, string messageId, DateTime creationDate,
            IList<Camt054Payment> payments, IList<Camt054SkippedTransaction> skippedTransactions)
        {
            this.Version = version;
            this.MessageId = messageId;
            this.CreationDate = creationDate;
            this.Payments = new List<Camt054Payment>(payments).AsReadOnly();
            this.SkippedTransactions = new List<Camt054SkippedTransaction>(skippedTransactions).AsReadOnly();
        }

        public string Version { get; }
        public string MessageId { get; }
        public DateTime CreationDate { get; }
        public IReadOnlyList<Camt054Payment> Payments { get; }
        public IReadOnlyList<Camt054SkippedTransaction> SkippedTransactions { get; }
        /// <summary>
        /// Recomputed on each access as the distinct receiving giro numbers across Payments.
        /// </summary>
        public IReadOnlyList<string> ReceivingGiroNumbers => this.Payments.Select(p => p.ReceivingGiroNumber).Distinct().ToList().AsReadOnly();
        /// <summary>
        /// A plain sum of Amount. IsDeduction does not change the sign, and with no payments the
        /// total is 0.
        /// </summary>
        public decimal TotalAmount => this.Payments.Sum(p => p.Amount);
    }
}
