/*
 * Exercises Pain001Document and Payer through xUnit. Save adds the given payments in order, writes
 * the document to a temporary file and reloads it as an XDocument. At and Leaves then read the
 * result by element paths in the pain.001.001.03 namespace. The tests check schema validity for
 * each bank, a table of bank-specific element choices, grouping of payments by payment date,
 * structured versus free-text invoice references, constructor argument checks, Payer built from an
 * integer, and the 12-digit organisation number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Schema;
using ISO20022;
using Xunit;

namespace ISO20022.Tests
{
    public class Pain001Tests
    {
        private static readonly XNamespace N = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03";
        /// <summary>
        /// These are two consecutive days with Dag1 the earlier, so date grouping and ordering can
        /// be observed.
        /// </summary>
        private static readonly DateTime Dag1 = new DateTime(2027, 1, 5);
        private static readonly DateTime Dag2 = new DateTime(2027, 1, 6);

        /// <summary>
        /// konteraPerBetalning defaults to true here; passing false enables the grouping checked in
        /// the Danske Bank test.
        /// </summary>
        private static Payer NyPayer(PayerBankEnum bank, bool konteraPerBetalning = true)
        {
            return new Payer(bank, "5555-5555", "Företaget AB", "1234567890", "AG123", "556677-8899",
                konteraPerBetalning);
        }

        private static XDocument Save(Payer payer, params Payment[] payments)
        {
            var document = new Pain001Document(payer);
            foreach (var payment in payments) document.AddPayment(payment);
            var file = Path.GetTempFileName();
            document.SaveToFile(file);
            var xml = XDocument.Load(file);
            File.Delete(file);
            return xml;
        }

        // The text at a path of element names, or null when the path is missing.
        private static string At(XContainer element, string path)
        {
            // Each step uses ?. so a missing element yields null, and the returned Value
            // concatenates all text below the last element.
            foreach (var name in path.Split('/'))
                element = element?.Element(N + name);
            return (element as XElement)?.Value;
        }

        // The texts of an element's innermost elements joined with '|', or "-" when it is missing.
        private static string Leaves(XElement element)
        {
            // Leaves returns "-" for a missing element and an empty string for an element with no
            // leaves, so the two cases stay distinguishable in the expectations.
            return element == null
                ? "-"
                : string.Join("|", element.Descendants().Where(e => !e.HasElements).Select(e => e.Value));
        }

        private static PlusgiroPayment MedKreditnota(string egenReferens, DateTime dag)
        {
            // The 1500 invoice minus the -200 credit note yields an instructed amount of 1300.00.
            var payment = new PlusgiroPayment(egenReferens, "12 34 56-7", "PG AB", dag, "1001", 1500m);
            payment.AddFakturaref("K55", -200m);
            return payment;
        }

        [Fact]
        public void SaveToFile_WritesASchemaValidFileForEveryBank()
        {
            var schemas = new XmlSchemaSet();
            // The loop climbs parent directories from the test output directory until it finds
            // shared/pain.001.001.03.xsd.
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); schemas.Count == 0; dir = dir.Parent)
            {
                var path = Path.Combine(dir.FullName, "shared", "pain.001.001.03.xsd");
                if (File.Exists(path)) schemas.Add(null, path);
            }
            foreach (PayerBankEnum bank in Enum.GetValues(typeof(PayerBankEnum)))
            {
                var bankgiro = new BankgiroPayment("REF1", "123-4567", "Mottagare AB", Dag1, "1001", 1500m)
                    { TillPostCode = "11122", TillTownName = "Stockholm" };
                var xml = Save(NyPayer(bank), bankgiro, MedKreditnota("REF2", Dag2));
                var errors = new List<string>();
                // Because a handler is given, validation problems are collected as messages
                // instead of thrown, and each message is tagged with the bank.
                xml.Validate(schemas, (sender, e) => errors.Add(bank + ": " + e.Message));
                Assert.Empty(errors);
                Assert.Equal(new[] { "1500.00", "1300.00" },
                    xml.Descendants(N + "InstdAmt").Select(e => e.Value).ToArray());
            }
        }

        /// <summary>
        /// The columns are, in order: InitgPty leaves, Dbtr/Id leaves, DbtrAgt leaves, the bankgiro
        /// creditor's clearing MmbId or "-", the DbtrAcct scheme as element:value, the BtchBookg
        /// text or null when absent, and the creditor address leaves with and without a town.
        /// </summary>
        [Theory]
        [InlineData(PayerBankEnum.Nordea, "1234567890|CUST", "AG123|BANK", "NDEASESS|SE", "-", "Cd:BBAN", null, "SE", "SE")]
        [InlineData(PayerBankEnum.DanskeBank, "0000000000|CUST", "AG123|BANK", "DABASESX|SE", "9900", "Cd:BGNR", "false",
            "11122|Stockholm|SE", "-")]
        [InlineData(PayerBankEnum.SEB, "0000000000|CUST", "AG123|BANK", "SESBA|9900", "9900", "Prtry:BGNR", null, "SE", "SE")]
        [InlineData(PayerBankEnum.Handelsbanken, "0000000000|CUST", "AG123|BANK", "HANDSESS|SE", "9900", "Prtry:BGNR", null,
            "11122|Stockholm|SE", "-")]
        [InlineData(PayerBankEnum.Swedbank, "AG123|BANK", "-", "SWEDSESS", "9900", "Prtry:BGNR", null,
            "11122|Stockholm|SE", Pain001Document.OrtSaknas + "|SE")]
        [InlineData(PayerBankEnum.Lansforsakringar, "165566778899", "165566778899", "ELLFSESS", "9900", "Prtry:BGNR", null,
            "11122|Stockholm|SE", "-")]
        public void BankChoices(PayerBankEnum bank, string initgPty, string dbtrId, string dbtrAgt, string bgCdtrAgt,
            string dbtrAcct, string btchBookg, string adressMedOrt, string adressUtanOrt)
        {
            var medOrt = new BankgiroPayment("REF1", "123-4567", "Mottagare AB", Dag1, "1001", 1500m)
                { TillPostCode = "11122", TillTownName = "Stockholm" };
            // This creditor has a postcode but no town. The expectation is either no PstlAdr at
            // all ("-") or, for Swedbank, the constant Pain001Document.OrtSaknas followed by SE.
            var utanOrt = new PlusgiroPayment("REF2", "12 34 56-7", "PG AB", Dag1, "1002", 10m) { TillPostCode = "11122" };
            var xml = Save(NyPayer(bank), medOrt, utanOrt);
            var pmtInf = xml.Descendants(N + "PmtInf").ToList();
            var transactions = xml.Descendants(N + "CdtTrfTxInf").ToList();

            Assert.Equal(initgPty, Leaves(xml.Descendants(N + "InitgPty").Single()));
            Assert.Equal(dbtrId, Leaves(pmtInf[0].Element(N + "Dbtr").Element(N + "Id")));
            Assert.Equal(dbtrAgt, Leaves(pmtInf[0].Element(N + "DbtrAgt")));
            Assert.Equal(bgCdtrAgt, At(transactions[0], "CdtrAgt/FinInstnId/ClrSysMmbId/MmbId") ?? "-");
            // The plusgiro creditor carries 9960 whenever the bankgiro one carries a clearing
            // member id; for Nordea neither does.
            Assert.Equal(bgCdtrAgt == "-" ? "-" : "9960",
                At(transactions[1], "CdtrAgt/FinInstnId/ClrSysMmbId/MmbId") ?? "-");
            // Single() requires exactly one SchmeNm under DbtrAcct, holding exactly one Cd or
            // Prtry child.
            var schmeNm = pmtInf[0].Element(N + "DbtrAcct").Descendants(N + "SchmeNm").Single().Elements().Single();
            Assert.Equal(dbtrAcct, schmeNm.Name.LocalName + ":" + schmeNm.Value);
            Assert.Equal("BGNR", At(transactions[0], "CdtrAcct/Id/Othr/SchmeNm/Prtry"));
            // The bankgiro number is written without its hyphen: "123-4567" becomes "1234567".
            Assert.Equal("1234567", At(transactions[0], "CdtrAcct/Id/Othr/Id"));
            Assert.Equal("BBAN", At(transactions[1], "CdtrAcct/Id/Othr/SchmeNm/Cd"));
            Assert.Equal(btchBookg, At(pmtInf[0], "BtchBookg"));
            Assert.Equal(adressMedOrt, Leaves(transactions[0].Element(N + "Cdtr").Element(N + "PstlAdr")));
            Assert.Equal(adressUtanOrt, Leaves(transactions[1].Element(N + "Cdtr").Element(N + "PstlAdr")));
        }

        [Fact]
        public void DanskeBank_SamdebiterarPerBetaldag()
        {
            // The payments are added with dates Dag2, Dag1, Dag2, Dag1; with konteraPerBetalning
            // false they should be grouped by date.
            var xml = Save(NyPayer(PayerBankEnum.DanskeBank, konteraPerBetalning: false),
                new BankgiroPayment("A", "1234567", "A AB", Dag2, "1", 100m),
                new PlusgiroPayment("B", "1234567", "B AB", Dag1, "2", 200m),
                new BankgiroPayment("C", "1234567", "C AB", Dag2, "3", 300m),
                MedKreditnota("D", Dag1));
            var msgId = At(xml.Root, "CstmrCdtTrfInitn/GrpHdr/MsgId");
            var pmtInf = xml.Descendants(N + "PmtInf").ToList();

            Assert.Equal("4", At(xml.Root, "CstmrCdtTrfInitn/GrpHdr/NbOfTxs"));
            // The control sum is 100 + 200 + 300 + 1300 (the credit-noted payment) = 1900.00.
            Assert.Equal("1900.00", At(xml.Root, "CstmrCdtTrfInitn/GrpHdr/CtrlSum"));
            Assert.Equal(2, pmtInf.Count);
            Assert.Equal(new[] { msgId + "-1", msgId + "-2" }, pmtInf.Select(p => At(p, "PmtInfId")));
            // Each date gets one PmtInf, in ascending date order, with ids numbered from the
            // message id.
            Assert.Equal(new[] { "2027-01-05", "2027-01-06" }, pmtInf.Select(p => At(p, "ReqdExctnDt")));
            Assert.All(pmtInf, p => Assert.Equal("true", At(p, "BtchBookg")));
            // InstrId is the payment's own reference plus a running number in output order, so the
            // Dag1 payments B and D come before the Dag2 payments A and C.
            Assert.Equal(new[] { "B-1", "D-2", "A-3", "C-4" },
                xml.Descendants(N + "InstrId").Select(e => e.Value));
            // The EndToEndId is the own reference followed by its PmtInfId in parentheses.
            Assert.Equal($"B({msgId}-1)", xml.Descendants(N + "EndToEndId").First().Value);

            // Without joint debiting every payment gets its own PmtInf, in the order added.
            xml = Save(NyPayer(PayerBankEnum.DanskeBank), new BankgiroPayment("A", "1234567", "A AB", Dag2, "1", 100m),
                new PlusgiroPayment("B", "1234567", "B AB", Dag1, "2", 200m));
            Assert.Equal(new[] { "false", "false" }, xml.Descendants(N + "BtchBookg").Select(e => e.Value));
            Assert.Equal(new[] { "A-1", "B-2" }, xml.Descendants(N + "InstrId").Select(e => e.Value));
        }

        [Fact]
        public void Kreditnotor()
        {
            // Structured: one line per reference, credit notes as CREN with a positive CdtNoteAmt.
            var strd = Save(NyPayer(PayerBankEnum.Handelsbanken), MedKreditnota("REF", Dag1))
                .Descendants(N + "Strd").ToList();
            // Each reference gets its own Strd. The invoice carries CINV with RmtdAmt 1500.00, and
            // the credit note carries CREN with a positive CdtNoteAmt of 200.00.
            Assert.Equal(new[] { "CINV|1001|1500.00|-", "CREN|K55|-|200.00" }, strd.Select(s => string.Join("|",
                At(s, "RfrdDocInf/Tp/CdOrPrtry/Cd"), At(s, "RfrdDocInf/Nb"),
                At(s, "RfrdDocAmt/RmtdAmt") ?? "-", At(s, "RfrdDocAmt/CdtNoteAmt") ?? "-")));

            // SEB to plusgiro gets the unstructured text, at most 140 characters.
            var xml = Save(NyPayer(PayerBankEnum.SEB), MedKreditnota("REF", Dag1));
            // In the free text, each reference is "number amount", the references are joined by ",
            // ", and the credit note keeps its minus sign.
            Assert.Equal("1001 1500.00, K55 -200.00", At(xml.Descendants(N + "RmtInf").Single(), "Ustrd"));
            Assert.Empty(xml.Descendants(N + "Strd"));
            var lång = MedKreditnota("REF", Dag1);
            // Twenty more references make the text exceed 140 characters, so it is expected to be
            // cut to exactly 140 and to end in "... m.fl.".
            for (var i = 0; i < 20; i++) lång.AddFakturaref("F" + i, 10m);
            var ustrd = Save(NyPayer(PayerBankEnum.SEB), lång).Descendants(N + "Ustrd").Single().Value;
            Assert.Equal(140, ustrd.Length);
            Assert.EndsWith("... m.fl.", ustrd);
            Assert.StartsWith("1001 1500.00, K55 -200.00, F0 10.00", ustrd);
            // Länsförsäkringar is expected to write the same references as a single Ustrd of 70
            // characters.
            Assert.Equal(70, Save(NyPayer(PayerBankEnum.Lansforsakringar), lång).Descendants(N + "Ustrd").Single().Value.Length);

            // SEB to bankgiro keeps the structured lines.
            var bankgiro = new BankgiroPayment("REF", "1234567", "BG AB", Dag1, "1001", 1500m);
            bankgiro.AddFakturaref("K55", -200m);
            xml = Save(NyPayer(PayerBankEnum.SEB), bankgiro);
            Assert.Empty(xml.Descendants(N + "Ustrd"));
            Assert.Equal(2, xml.Descendants(N + "Strd").Count());
        }

        [Fact]
        public void Payment_RejectsEmptyListAndLeadingCreditNote()
        {
            // A payment needs at least one reference, so an empty list throws.
            Assert.Throws<ArgumentException>(() =>
                new BankgiroPayment("REF", "1234567", "BG AB", Dag1, new List<FakturaRef>()));
            // A payment whose first reference is a credit note (a negative amount) throws.
            Assert.Throws<ArgumentException>(() =>
                new PlusgiroPayment("REF", "1234567", "PG AB", Dag1, "K55", -200m));
        }

        [Fact]
        public void Payer_FromInteger()
        {
            // A Payer can be built from an integer bank code. A code outside the known banks, such
            // as 7, is accepted by the constructor and throws only when PayerBankBic is read.
            Assert.Equal("ESSESESS", new Payer(3, "5555-5555").PayerBankBic);
            var okänd = new Payer(7, "5555-5555");
            Assert.Throws<ArgumentOutOfRangeException>(() => okänd.PayerBankBic);
        }

        [Fact]
        public void Organisationsnummer12()
        {
            // The expected results: "556677-8899" gives "165566778899", "850101-1234" gives
            // "198501011234", "1201011234" gives "201201011234", and the 5-digit "12345" is
            // returned as given.
            Assert.Equal("165566778899", NyPayer(PayerBankEnum.SEB).Organisationsnummer12);
            Assert.Equal("198501011234", new Payer(PayerBankEnum.SEB, "1", organisationsnummer: "850101-1234").Organisationsnummer12);
            Assert.Equal("201201011234", new Payer(PayerBankEnum.SEB, "1", organisationsnummer: "1201011234").Organisationsnummer12);
            Assert.Equal("12345", new Payer(PayerBankEnum.SEB, "1", organisationsnummer: "12345").Organisationsnummer12);
        }
    }
}
