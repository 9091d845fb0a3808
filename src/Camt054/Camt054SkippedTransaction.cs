namespace ISO20022.Camt054
{
    /// <summary>
    /// A transaction that was not read as a payment, with the reason in Swedish.
    /// </summary>
    public class Camt054SkippedTransaction
    {
        internal Camt054SkippedTransaction(int sequenceNumber, string reason)
        {
            this.SequenceNumber = sequenceNumber;
            this.Reason = reason;
        }

        public int SequenceNumber { get; }
        public string Reason { get; }
    }
}
