/*
 * Loads an XML file and accepts it only as a Document in a camt.054.001 namespace holding
 * BkToCstmrDbtCdtNtfctn, a group header id and a readable creation time, throwing Camt054Exception
 * otherwise. It then walks every Ntfctn, every Ntry in it, and every TxDtls in the entry, treating
 * the entry itself as the transaction when it has none, and numbers each transaction in that
 * order. A transaction that is booked and has a readable amount and a CRDT or DBIT indicator
 * becomes a Camt054Payment. Any other transaction becomes a Camt054SkippedTransaction with the
 * first failing reason. Find resolves paths of local names in the element's own namespace, so
 * every camt.054.001 version is read the same way.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace ISO20022.Camt054
{
    /// <summary>
    /// Reads a camt.054 incoming payment notification of any camt.054.001.NN version. Elements are
    /// found by local name within the document's namespace.
    /// </summary>
    public static class Camt054Reader
    {
        /// <summary>
        /// The version passed to Camt054File is the namespace after this prefix, for example
        /// "camt.054.001.02".
        /// </summary>
        private const string NamespacePrefix = "urn:iso:std:iso:20022:tech:xsd:";

        // The references of a transaction: RmtInf/Ustrd, Strd/CdtrRefInf/Ref and Strd/RfrdDocInf/Nb.
        private static readonly string[] ReferencePaths = { "RmtInf/Ustrd", "CdtrRefInf/Ref", "RfrdDocInf/Nb" };

        public static Camt054File ReadFile(string filename)
        {
            XDocument document;
            try
            {
                // Only XmlException is wrapped, so file-system errors such as a missing file reach
                // the caller unchanged.
                document = XDocument.Load(filename);
            }
            catch (XmlException e)
            {
                throw new Camt054Exception("Filen är inte en läsbar XML-fil.", e);
            }

            var root = document.Root;
            // Find uses the root's namespace, so the child is searched for before the root's name
            // and namespace are checked; the test that follows rejects the file either way.
            var notification = Find(root, "BkToCstmrDbtCdtNtfctn");
            if (root.Name.LocalName != "Document" || notification == null ||
                !root.Name.NamespaceName.StartsWith(NamespacePrefix + "camt.054.001."))
                throw new Camt054Exception("Filen är inte en camt.054-avisering.");

            // Casting a missing element to string yields null, which is then treated the same as
            // an empty id.
            var messageId = (string) Find(notification, "GrpHdr", "MsgId");
            if (string.IsNullOrWhiteSpace(messageId))
                throw new Camt054Exception("Meddelandets id (GrpHdr/MsgId) saknas.");
            var creationDate = ParseDate(Find(notification, "GrpHdr", "CreDtTm"));
            if (creationDate == null)
                throw new Camt054Exception("Meddelandets skapandetid (GrpHdr/CreDtTm) saknas eller kan inte läsas.");

            var payments = new List<Camt054Payment>();
            var skippedTransactions = new List<Camt054SkippedTransaction>();
            // The counter runs across all notifications and entries and counts skipped
            // transactions too, so payment and skip numbers together form one sequence starting at
            // 1.
            var sequenceNumber = 0;
            foreach (var ntfctn in notification.Elements(root.Name.Namespace + "Ntfctn"))
            {
                // Othr/Id is preferred over IBAN; null when the account has neither. The value is
                // shared by every payment in this Ntfctn.
                var receivingGiroNumber = (string) Find(ntfctn, "Acct", "Id", "Othr", "Id") ??
                                          (string) Find(ntfctn, "Acct", "Id", "IBAN");
                foreach (var ntry in ntfctn.Elements(root.Name.Namespace + "Ntry"))
                {
                    // An entry without transaction details is one transaction of its own.
                    var transactions = ntry.Elements(root.Name.Namespace + "NtryDtls")
                        .Elements(root.Name.Namespace + "TxDtls").DefaultIfEmpty().ToList();
                    // Later versions put the status code in Sts/Cd; the element's text covers both.
                    var status = ((string) Find(ntry, "Sts"))?.Trim();
                    // When an entry has no TxDtls, DefaultIfEmpty gives one null tx. Find(null, …)
                    // returns null, so the amount and indicator then come from the entry.
                    foreach (var tx in transactions)
                    {
                        // The counter is incremented before any check, so a skipped transaction
                        // still uses up a number.
                        sequenceNumber++;
                        // The amount is taken from AmtDtls/TxAmt/Amt first, then from the
                        // transaction's Amt. The entry's Amt is used only when the entry has a
                        // single transaction, so two TxDtls without amounts are both skipped
                        // rather than both given the entry total.
                        var amountElement = Find(tx, "AmtDtls", "TxAmt", "Amt") ?? Find(tx, "Amt") ??
                                            (transactions.Count == 1 ? Find(ntry, "Amt") : null);
                        decimal amount;
                        // The transaction's indicator wins over the entry's; for example, a DBIT
                        // in TxDtls under a CRDT entry gives a deduction.
                        var indicator = (string) Find(tx, "CdtDbtInd") ?? (string) Find(ntry, "CdtDbtInd");
                        string reason = null;
                        // The checks run in this order (status, then amount, then indicator), and
                        // only the first failure is recorded as the reason.
                        if (status != "BOOK")
                            reason = string.Format("Posten är inte bokförd (status {0}).", status ?? "saknas");
                        else if (amountElement == null || !decimal.TryParse(amountElement.Value.Trim(),
                                     NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out amount))
                            reason = "Beloppet saknas eller kan inte läsas.";
                        else if (indicator != "CRDT" && indicator != "DBIT")
                            reason = "Uppgift om kredit eller debet (CRDT/DBIT) saknas.";
                        else
                        {
                            // A debit is stored negated, so a DBIT amount of 50 becomes -50 and
                            // lowers the file total.
                            var isDeduction = indicator == "DBIT";
                            // Dt is tried before DtTm, and .Date drops any time of day; the
                            // booking date is null when neither is present or readable.
                            var bookingDate = ParseDate(Find(ntry, "BookgDt", "Dt") ?? Find(ntry, "BookgDt", "DtTm"));
                            payments.Add(new Camt054Payment(sequenceNumber, isDeduction ? -amount : amount,
                                isDeduction, receivingGiroNumber, bookingDate?.Date,
                                Texts(Find(tx, "RmtInf"), e => ReferencePaths.Contains(e.Parent.Name.LocalName + "/" + e.Name.LocalName)),
                                Texts(Find(tx, "RltdPties", "Dbtr"), e => e.Name.LocalName == "Nm" || e.Name.LocalName == "AdrLine"),
                                (string) Find(tx, "Refs", "AcctSvcrRef") ?? (string) Find(ntry, "AcctSvcrRef")));
                            // The continue keeps a stored payment from also reaching the skipped
                            // list below.
                            continue;
                        }
                        skippedTransactions.Add(new Camt054SkippedTransaction(sequenceNumber, reason));
                    }
                }
            }

            return new Camt054File(root.Name.NamespaceName.Substring(NamespacePrefix.Length), messageId,
                creationDate.Value, payments, skippedTransactions);
        }

        /// <summary>
        /// Follows the path of local names in the element's namespace. Null when any step is missing.
        /// </summary>
        private static XElement Find(XElement element, params string[] path)
        {
            // Each step searches the namespace of the current element. Once a step is missing, the
            // ?. operator carries null through the remaining steps.
            foreach (var name in path)
                element = element?.Element(element.Name.Namespace + name);
            return element;
        }

        /// <summary>
        /// The text of the selected elements under the element, in document order.
        /// </summary>
        private static List<string> Texts(XElement element, Func<XElement, bool> selected)
        {
            // A missing parent gives an empty list rather than null, so payments always have
            // reference and name lists.
            return element == null
                ? new List<string>()
                : element.Descendants().Where(selected).Select(e => e.Value).ToList();
        }

        /// <summary>
        /// The date and time as written in the file, or null when it is missing or unreadable.
        /// </summary>
        private static DateTime? ParseDate(XElement element)
        {
            DateTimeOffset value;
            // DateTimeOffset.DateTime keeps the clock time as written and drops the offset, so
            // "2026-12-10T08:30:00+01:00" gives 08:30.
            return element != null && DateTimeOffset.TryParse(element.Value.Trim(), CultureInfo.InvariantCulture,
                DateTimeStyles.None, out value)
                ? value.DateTime
                : (DateTime?) null;
        }
    }
}
