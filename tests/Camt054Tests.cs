/*
 * Exercises Camt054Reader through xUnit, using a camt054.xml fixture in the test output directory
 * and small documents that Read writes to a temporary file. Read wraps the given entries in one
 * notification for account 9912346 and lets the group header and namespace be overridden. Between
 * them the tests cover the fields read from a full file, the fallback of amounts and indicators
 * from transaction to entry, the order of skip reasons, and the conditions that raise
 * Camt054Exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using ISO20022.Camt054;
using Xunit;

namespace ISO20022.Tests
{
    public class Camt054Tests
    {
        // Reads a camt.054.001.02 notification of one account holding the given entries.
        private static Camt054File Read(string entries, string grpHdr = "<MsgId>M1</MsgId><CreDtTm>2026-12-10T08:30:00</CreDtTm>",
            string ns = "urn:iso:std:iso:20022:tech:xsd:camt.054.001.02")
        {
            // The temporary file is deleted in finally, so it is removed even when ReadFile throws
            // inside an Assert.Throws.
            var file = Path.GetTempFileName();
            File.WriteAllText(file, $"<Document xmlns='{ns}'><BkToCstmrDbtCdtNtfctn><GrpHdr>{grpHdr}</GrpHdr>" +
                $"<Ntfctn><Acct><Id><Othr><Id>9912346</Id></Othr></Id></Acct>{entries}</Ntfctn></BkToCstmrDbtCdtNtfctn></Document>");
            try
            {
                return Camt054Reader.ReadFile(file);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ReadFile_ReadsNotification()
        {
            var file = Camt054Reader.ReadFile(Path.Combine(AppContext.BaseDirectory, "camt054.xml"));

            Assert.Equal("camt.054.001.02", file.Version);
            Assert.Equal("MSG-2026-1210", file.MessageId);
            Assert.Equal(new DateTime(2026, 12, 10, 8, 30, 0), file.CreationDate);
            // Number 6 is missing because that transaction is skipped, as the last assertions
            // check; payment numbers and skip numbers share one sequence.
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 7 }, file.Payments.Select(p => p.SequenceNumber));
            // The -50 is a DBIT amount, which the reader stores negated.
            Assert.Equal(new[] { 100m, 200m, 1250.50m, 800m, -50m, 10m }, file.Payments.Select(p => p.Amount));
            Assert.Equal(new[] { "T1", "E1" }, file.Payments.Take(2).Select(p => p.BankReference));
            Assert.Equal(new[] { "7001" }, file.Payments[0].References);
            Assert.Equal(new[] { "4455667788" }, file.Payments[2].References);
            var fakturor = file.Payments[3];
            Assert.Equal(new[] { "Betalning", "F1001", "F1002" }, fakturor.References);
            Assert.Equal(new[] { "Kund AB", "Storgatan 1", "111 22 Stockholm" }, fakturor.NameLines);
            Assert.Equal(new DateTime(2026, 12, 10), fakturor.BookingDate);
            Assert.Equal(new DateTime(2026, 12, 9), file.Payments[0].BookingDate);
            Assert.True(file.Payments[4].IsDeduction);
            Assert.Empty(file.Payments[4].References);
            Assert.Empty(file.Payments[4].NameLines);
            Assert.Null(file.Payments[5].BookingDate);
            Assert.Equal(6, file.SkippedTransactions.Single().SequenceNumber);
            // Two receiving accounts are expected, one given as Othr/Id and one as IBAN.
            Assert.Equal(new[] { "9912346", "SE4550000000058398257466" }, file.ReceivingGiroNumbers);
            // The expected total is the sum of the payments: 100 + 200 + 1250.50 + 800 - 50 + 10 =
            // 2310.50.
            Assert.Equal(2310.50m, file.TotalAmount);
        }

        [Fact]
        public void AmountAndIndicator_FallBackFromTransactionToEntry()
        {
            var file = Read(
                // The transaction's own amount and indicator come before the entry's.
                "<Ntry><Amt>999</Amt><CdtDbtInd>CRDT</CdtDbtInd><Sts>BOOK</Sts><NtryDtls><TxDtls><Amt>40</Amt><CdtDbtInd>DBIT</CdtDbtInd>" +
                "</TxDtls></NtryDtls></Ntry>" +
                // An entry's only transaction takes the entry's amount; later versions' Sts/Cd reads too.
                "<Ntry><Amt>25.50</Amt><CdtDbtInd>CRDT</CdtDbtInd><Sts><Cd>BOOK</Cd></Sts><NtryDtls><TxDtls/></NtryDtls></Ntry>" +
                // Two transactions without amounts don't share the entry's.
                "<Ntry><Amt>70</Amt><CdtDbtInd>CRDT</CdtDbtInd><Sts>BOOK</Sts><NtryDtls><TxDtls/><TxDtls/></NtryDtls></Ntry>");

            // The first entry gives -40 from its TxDtls DBIT 40, ignoring the entry's 999 CRDT.
            // The second entry's single empty TxDtls takes 25.50, giving a total of -14.50.
            Assert.Equal(new[] { -40m, 25.50m }, file.Payments.Select(p => p.Amount));
            Assert.True(file.Payments[0].IsDeduction);
            Assert.False(file.Payments[1].IsDeduction);
            Assert.Equal(-14.50m, file.TotalAmount);
            // The third entry's two amountless transactions take numbers 3 and 4, and both are
            // skipped.
            Assert.Equal(new[] { 3, 4 }, file.SkippedTransactions.Select(s => s.SequenceNumber));
        }

        [Fact]
        public void SkipReasons()
        {
            // None of these entries has NtryDtls, so each is one transaction. In turn they fail on
            // status PDNG, on the unreadable amount "x", and on the missing indicator; only the
            // fourth becomes a payment.
            var file = Read("<Ntry><Amt>1</Amt><CdtDbtInd>CRDT</CdtDbtInd><Sts>PDNG</Sts></Ntry>" +
                            "<Ntry><Amt>x</Amt><CdtDbtInd>CRDT</CdtDbtInd><Sts>BOOK</Sts></Ntry>" +
                            "<Ntry><Amt>1</Amt><Sts>BOOK</Sts></Ntry>" +
                            "<Ntry><Amt>1</Amt><CdtDbtInd>CRDT</CdtDbtInd><Sts>BOOK</Sts></Ntry>");

            Assert.Equal(4, file.Payments.Single().SequenceNumber);
            Assert.Equal(new[]
            {
                "Posten är inte bokförd (status PDNG).", "Beloppet saknas eller kan inte läsas.",
                "Uppgift om kredit eller debet (CRDT/DBIT) saknas."
            }, file.SkippedTransactions.Select(s => s.Reason));
        }

        [Fact]
        public void ReadFile_ThrowsCamt054Exception()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "inte xml");
            // Content that is not XML surfaces as Camt054Exception, with the original XmlException
            // kept as its inner exception.
            var notXml = Assert.Throws<Camt054Exception>(() => Camt054Reader.ReadFile(file));
            File.Delete(file);
            Assert.IsType<XmlException>(notXml.InnerException);
            // A pain.001 namespace fails the camt.054.001 namespace check.
            Assert.Throws<Camt054Exception>(() => Read("", ns: "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03"));
            // A group header without MsgId is rejected even though its creation time is valid.
            Assert.Throws<Camt054Exception>(() => Read("", grpHdr: "<CreDtTm>2026-12-10T08:30:00</CreDtTm>"));
        }
    }
}
