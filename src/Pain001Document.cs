/*
 * Collects payments for one payer and writes them as an ISO 20022 pain.001 credit transfer
 * initiation XML file. The constructor fixes a timestamp, and its second-level text becomes the
 * message id and the prefix of every batch id and end-to-end id. AddPayment only queues payments.
 * SaveToFile rebuilds the whole Document from the queue through _generateXmlModel, which writes
 * the group header, splits payments into PmtInf batches and builds each transaction with
 * _createOnePayment. The helper methods branch on the payer's PayerBank to choose identifiers,
 * agent data, remittance format and address shape.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using PAIN001;

namespace ISO20022
{
    public class Pain001Document
    {
        private Pain001Document()
        {
        }

        /// <summary>
        /// Keeps the payer and the current local time cut to whole seconds. That one instant is
        /// reused for CreDtTm and every id, so two documents created in the same second get the
        /// same message id.
        /// </summary>
        public Pain001Document(Payer payer)
        {
            this._payer = payer;
            this._now = DateTime.Now;
            // Truncates to whole seconds so CreDtTm carries no fraction and matches the
            // second-level message id.
            this._now = this._now.AddTicks(-(this._now.Ticks % TimeSpan.TicksPerSecond));
        }

        /// <summary>
        /// Twelve digits, two each for the year, month, day, hour, minute and second of _now.
        /// MsgId, each PmtInfId and each EndToEndId all use this value.
        /// </summary>
        private string _msgid
        {
            get { return _now.ToString("yyMMddHHmmss"); }
        }

        /// <summary>
        /// The number of queued payments, written as NbOfTxs. In grouped mode it still counts
        /// transactions, not batches.
        /// </summary>
        public int AntalPoster
        {
            get { return this._payments.Count; }
        }

        /// <summary>
        /// Appends without checks, so a Payment added twice is sent twice. Payments added after a
        /// save are included in the next save, because the model is rebuilt each time.
        /// </summary>
        public void AddPayment(Payment payment)
        {
            this._payments.Add(payment);
        }

        /// <summary>
        /// The file is written by XmlSerializer with StreamWriter's default encoding. The writer is
        /// closed even if serialization throws.
        /// </summary>
        public void SaveToFile(string filename)
        {
            // Must run first: it replaces _document with a model built from the payments queued
            // right now.
            this._generateXmlModel();
            var serializer = new XmlSerializer(typeof (Document));
            using (var streamWriter = new StreamWriter(filename))
            {
                serializer.Serialize(streamWriter, this._document);
            }
        }

        /// <summary>
        /// Builds a fresh Document on each call, so repeated saves never pile up batches. The batch
        /// and transaction counters restart at 1 each time.
        /// </summary>
        private void _generateXmlModel()
        {
            _document = new Document();

            _document.CstmrCdtTrfInitn = new CustomerCreditTransferInitiationV03();
            _document.CstmrCdtTrfInitn.GrpHdr = new GroupHeader32();
            _document.CstmrCdtTrfInitn.GrpHdr.MsgId = _msgid; //Grupphuvudets identifierare
            _document.CstmrCdtTrfInitn.GrpHdr.CreDtTm = this._now;
            // NbOfTxs and CtrlSum both come from the whole queue. With no payments they become "0"
            // and "0.00".
            _document.CstmrCdtTrfInitn.GrpHdr.NbOfTxs = AntalPoster.ToString();
            // The sum of each Payment.Belopp, already net of credit notes, formatted with a dot
            // and two decimals: 100 and 25.5 give "125.50".
            _document.CstmrCdtTrfInitn.GrpHdr.CtrlSum = this._payments.Sum(x => x.Belopp).ToString("0.00", CultureInfo.InvariantCulture);

            // The initiating party id depends on the bank. Lansforsakringar sends the 12-digit
            // organisation number with no scheme name. Swedbank sends the agreement number under
            // scheme "BANK". Every other bank sends SignerId under "CUST", and Payer keeps a given
            // SignerId only for Nordea, so other banks send "0000000000".
            var orgId = new OrganisationIdentification4
            {
                Othr =
                    new[]
                    {
                        new GenericOrganisationIdentification1
                        {
                            Id =
                                this._payer.PayerBank == PayerBankEnum.Lansforsakringar
                                    ? this._payer.Organisationsnummer12
                                    : _payer.PayerBank == PayerBankEnum.Swedbank
                                        ? _payer.AgreementNumber
                                        : this._payer.SignerId,
                            SchmeNm =
                                this._payer.PayerBank != PayerBankEnum.Lansforsakringar
                                    ? new OrganisationIdentificationSchemeName1Choice()
                                    {
                                        Item = _payer.PayerBank == PayerBankEnum.Swedbank ? "BANK" : "CUST",
                                        ItemElementName = ItemChoiceType.Cd
                                    }
                                    : null,
                        }
                    }
            };
            _document.CstmrCdtTrfInitn.GrpHdr.InitgPty = new PartyIdentification32 {Id = new Party6Choice {Item = orgId}};

            var paymentsBatchModels = new List<PaymentInstructionInformation3>();
            // Skapa betalningsbatcher
            var betnr = 1; // Betalningsnumret
            // Grouped mode, used for a DanskeBank payer with KonteraPerBetalning off, makes one
            // batch per payment date and payment method. Batches are ordered by date, and ties
            // keep first-added order. Example: A on day 2, B on day 1 and C on day 2, all TRF,
            // give batch 1 = {B as betnr 1} and batch 2 = {A as 2, C as 3}. Numbering therefore
            // follows batch order rather than the order payments were added.
            if (this._payer.SamdebiteraPerBetaldag)
            {
                var pmtInfNr = 1; // løpnr för PmtInfId
                foreach (
                    var paymentGroup in
                        this._payments.GroupBy(x => new {x.Betaldatum.Date, PmtMtdISO = x.PaymentMethodISO})
                            .OrderBy(x => x.Key.Date))
                {
                    var creditTransferTransactionInformation10s = new List<CreditTransferTransactionInformation10>();
                    foreach (var payment in paymentGroup)
                    {
                        creditTransferTransactionInformation10s.Add(this._createOnePayment(betnr, payment));
                        betnr++;
                    }
                    // The batch gets only the date part, whereas the ungrouped path passes
                    // Betaldatum with its time.
                    paymentsBatchModels.Add(this._createPaymentBatchModel(paymentGroup.Key.Date,
                        creditTransferTransactionInformation10s.ToArray(), paymentGroup.Key.PmtMtdISO, pmtInfNr));
                    pmtInfNr++;
                }
            }
            else
            {
                // Ungrouped mode makes each payment its own batch in the order added, so pmtInfNr
                // and betnr advance together and stay equal.
                var pmtInfNr = 1; // PmtInfId
                foreach (var payment in this._payments)
                {
                    paymentsBatchModels.Add(this._createPaymentBatchModel(payment.Betaldatum,
                        new[] {this._createOnePayment(betnr, payment)}, payment.PaymentMethodISO, pmtInfNr));
                    betnr++;
                    pmtInfNr++;
                }
            }

            this._document.CstmrCdtTrfInitn.PmtInf = paymentsBatchModels.ToArray();
        }

        /// <summary>
        /// Builds one CdtTrfTxInf. For EgenReferens "R1" and betnr 3 it gives InstrId "R1-3" and
        /// EndToEndId "R1(&lt;msgid&gt;-3)". The amount is Payment.Belopp in the payment's currency
        /// and the remittance part comes from _remittanceInfo. The creditor account comes from
        /// _account, where a non-empty TillIban takes precedence over the giro number.
        /// </summary>
        private CreditTransferTransactionInformation10 _createOnePayment(int betnr, Payment payment)
        {
            var creditTransferTransactionInformation10 = new CreditTransferTransactionInformation10
            {
                PmtId = new PaymentIdentification1
                {
                    InstrId = payment.EgenReferens +
                              string.Format("-{0}", betnr),
                    EndToEndId =
                        string.Format("{0}({1}-{2})", payment.EgenReferens, this._msgid, betnr)
                },
                Amt = new AmountType3Choice()
                {
                    Item = new ActiveOrHistoricCurrencyAndAmount
                    {
                        Ccy = payment.Valuta,
                        Value = payment.Belopp.ToString("0.00", CultureInfo.InvariantCulture)
                    }
                },
                RmtInf = this._remittanceInfo(payment),
                Cdtr = new PartyIdentification32()
                {
                    Nm = payment.TillName,
                    PstlAdr = this._pstlAdr(payment.TillPostCode, payment.TillTownName, payment.Country)
                }
            };

            // Betalningsmottagare
            creditTransferTransactionInformation10.CdtrAcct = this._account(payment.TillIban, payment.TillGirokontonr,
                payment.TillGirokontoTypISO, payment.Valuta);
            // A Nordea payer sends no creditor agent. For other banks the agent is set only for
            // Bankgiro or Plusgiro recipients, as decided by TillGirokontoTypISO; any other
            // account type leaves CdtrAgt empty.
            if (this._payer.PayerBank != PayerBankEnum.Nordea)
            {
                if (payment.TillBg || payment.TillPg)
                {
                    creditTransferTransactionInformation10.CdtrAgt = new BranchAndFinancialInstitutionIdentification4
                    {
                        FinInstnId = new FinancialInstitutionIdentification7
                        {
                            ClrSysMmbId = new ClearingSystemMemberIdentification2
                            {
                                ClrSysId = new ClearingSystemIdentification2Choice
                                {
                                    Item = "SESBA",
                                    ItemElementName = ItemChoiceType2.Cd
                                },
                                // betalning till PG-konto 9960, till BG-konto 9900
                                MmbId = payment.TillBg ? "9900" : "9960"
                            }
                        }
                    };
                }
            }
            return creditTransferTransactionInformation10;
        }

        /// <summary>
        /// Wraps transactions into one PmtInf batch. PmtInfId is the msgid plus pmtInfNr, so it
        /// stays unique within a file only if callers number batches distinctly. BtchBookg carries
        /// SamdebiteraPerBetaldag, but XmlSerializer writes it only when BtchBookgSpecified is
        /// true, which holds only for a DanskeBank payer. The debtor account always uses SEK, and
        /// BGNR is written as a code only for DanskeBank.
        /// </summary>
        private PaymentInstructionInformation3 _createPaymentBatchModel(DateTime betdat,
            CreditTransferTransactionInformation10[] payments, PaymentMethod3Code pmtMtd, int pmtInfNr)
        {
            var paymentInstructionInformation3 = new PaymentInstructionInformation3
            {
                PmtInfId = string.Format("{0}-{1}", _msgid, pmtInfNr), // inom en fil måste id vara unikt
                PmtMtd = pmtMtd,
                PmtTpInf = new PaymentTypeInformation19
                {
                    InstrPrty = Priority2Code.NORM,
                    InstrPrtySpecified = true,
                    SvcLvl = new ServiceLevel8Choice
                    {
                        Item = "NURG",
                        ItemElementName = ItemChoiceType4.Cd
                    },
                    CtgyPurp = new CategoryPurpose1Choice
                    {
                        Item = "SUPP",
                        ItemElementName = ItemChoiceType6.Cd
                    }
                },
                BtchBookg = this._payer.SamdebiteraPerBetaldag,
                BtchBookgSpecified = this._payer.PayerBank == PayerBankEnum.DanskeBank,
                ReqdExctnDt = betdat,
                Dbtr = new PartyIdentification32()
                {
                    Nm = this._payer.FrånName,
                    PstlAdr = this._pstlAdr(this._payer.FrånPostCode, this._payer.FrånTownName, this._payer.FrånCountry)
                },
                DbtrAcct = this._account(null, this._payer.FrånGirokontonr, this._payer.FrånGirokontoTypISO, "SEK",
                    this._payer.PayerBank == PayerBankEnum.DanskeBank),
                DbtrAgt = this._dbtrAgt(),
                CdtTrfTxInf = payments
            };

            // Every bank except Swedbank also gets a debtor id. Lansforsakringar uses
            // Organisationsnummer12 without a scheme name; the others use AgreementNumber under
            // scheme "BANK".
            if (this._payer.PayerBank != PayerBankEnum.Swedbank)
            {
                paymentInstructionInformation3.Dbtr.Id = new Party6Choice
                {
                    Item = new OrganisationIdentification4
                    {
                        Othr = new[]
                        {
                            new GenericOrganisationIdentification1
                            {
                                Id =
                                    this._payer.PayerBank == PayerBankEnum.Lansforsakringar
                                        ? this._payer.Organisationsnummer12
                                        : this._payer.AgreementNumber,
                                SchmeNm =
                                    this._payer.PayerBank != PayerBankEnum.Lansforsakringar
                                        ? new OrganisationIdentificationSchemeName1Choice
                                        {
                                            Item = "BANK",
                                            ItemElementName = ItemChoiceType.Cd
                                        }
                                        : null,
                            }
                        }
                    }
                };
            }

            return paymentInstructionInformation3;
        }

        private RemittanceInformation5 _remittanceInfo(Payment payment)
        {
            // Free text is used only when at least one reference is negative and the payer is
            // either SEB paying a Plusgiro account or Lansforsakringar. Because && binds tighter
            // than ||, the Plusgiro test applies to SEB only. The text is cut to 70 characters for
            // Lansforsakringar and 140 for SEB.
            if (payment.HarNågonBetrefFörKvittning)
            {
                // Om någon fakturaref är kredit, dvs KVITTENS: använd istället ustrd och returnera tidigt
                if (this._payer.PayerBank == PayerBankEnum.SEB && payment.TillPg ||
                    this._payer.PayerBank == PayerBankEnum.Lansforsakringar)
                {
                    var maxLängd = _payer.PayerBank == PayerBankEnum.Lansforsakringar ? 70 : 140;
                    return new RemittanceInformation5
                    {
                        Ustrd = new[] {payment.HämtaBetrefFakturorSomText(maxLängd)}
                    };
                }
            }

            // skapa strukturerad referensinformation, en rad per faktura
            var structuredRemittanceInformation7s = new List<StructuredRemittanceInformation7>();
            // Otherwise each FakturaRef becomes one structured entry, in list order.
            foreach (var fakturaRef in payment.BetrefFakturor)
            {
                structuredRemittanceInformation7s.Add(new StructuredRemittanceInformation7
                {
                    RfrdDocInf = new[]
                    {
                        new ReferredDocumentInformation3
                        {
                            // A zero or positive amount is an invoice (CINV) with RmtdAmt. A
                            // negative amount is a credit note (CREN) with its absolute value in
                            // CdtNoteAmt, so -50 gives CREN and "50.00". Only one of the two
                            // amounts is set per entry, and both use SEK regardless of
                            // Payment.Valuta.
                            Tp = new ReferredDocumentType2
                            {
                                CdOrPrtry = new ReferredDocumentType1Choice
                                {
                                    // Referensdokumentets typkod
                                    // CINV = faktura
                                    // CREN = kreditnota
                                    Item = fakturaRef.Belopp >= 0
                                        ? DocumentType5Code.CINV
                                        : DocumentType5Code.CREN
                                }
                            },
                            Nb = fakturaRef.FakturanrEllerOcr
                        }
                    },
                    RfrdDocAmt = new RemittanceAmount1
                    {
                        RmtdAmt =
                            fakturaRef.Belopp < 0
                                ? null
                                : new ActiveOrHistoricCurrencyAndAmount
                                {
                                    Ccy = "SEK",
                                    Value = fakturaRef.Belopp.ToString("0.00", CultureInfo.InvariantCulture)
                                },
                        CdtNoteAmt =
                            fakturaRef.Belopp >= 0
                                ? null
                                : new ActiveOrHistoricCurrencyAndAmount
                                {
                                    Ccy = "SEK",
                                    Value = (-fakturaRef.Belopp).ToString("0.00", CultureInfo.InvariantCulture)
                                }
                    }
                });
            }

            return new RemittanceInformation5
            {
                Strd = structuredRemittanceInformation7s.ToArray()
            };
        }

        /// <summary>
        /// Builds a CashAccount16 with the given currency. A non-empty iban is used as is, and the
        /// giro fields are ignored. Otherwise the giro number goes into a generic id whose scheme
        /// is girokontoTypISO. "BBAN" is tagged as a code, "BGNR" is a code only when bgnrSomKod is
        /// true, and any other type, or "BGNR" without the flag, is proprietary.
        /// </summary>
        private CashAccount16 _account(string iban, string giroKontonr, string girokontoTypISO, string currency = "SEK",
            bool bgnrSomKod = false)
        {
            var genericAccountIdentification1 = (girokontoTypISO == "BBAN" || girokontoTypISO == "BGNR")
                ? new GenericAccountIdentification1
                {
                    Id = giroKontonr,
                    SchmeNm = new AccountSchemeName1Choice()
                    {
                        Item = girokontoTypISO,
                        ItemElementName =
                            girokontoTypISO == "BBAN" || bgnrSomKod
                                ? ItemChoiceType7.Cd
                                : ItemChoiceType7.Prtry
                    }
                }
                : new GenericAccountIdentification1
                {
                    Id = giroKontonr,
                    SchmeNm = new AccountSchemeName1Choice() {Item = girokontoTypISO, ItemElementName = ItemChoiceType7.Prtry}
                };

            var cashAccount16 = !String.IsNullOrEmpty(iban)
                ? new CashAccount16 { Id = new AccountIdentification4Choice { Item = iban } }
                : new CashAccount16 {Id = new AccountIdentification4Choice {Item = genericAccountIdentification1}};
            cashAccount16.Ccy = currency;
            return cashAccount16;
        }

        /// <summary>
        /// Sets the debtor agent per bank. SEB gets a clearing-system member id instead of a BIC,
        /// and Lansforsakringar gets a BIC only. The other banks get a BIC plus country "SE",
        /// except Swedbank, which omits the address. PayerBankBic throws for a bank value it does
        /// not list, so such a payer fails here during save.
        /// </summary>
        private BranchAndFinancialInstitutionIdentification4 _dbtrAgt()
        {
            if (_payer.PayerBank == PayerBankEnum.SEB)
            {
                return new BranchAndFinancialInstitutionIdentification4()
                {
                    FinInstnId = new FinancialInstitutionIdentification7()
                    {
                        ClrSysMmbId = new ClearingSystemMemberIdentification2()
                        {
                            ClrSysId = new ClearingSystemIdentification2Choice()
                            {
                                Item = "SESBA",
                                ItemElementName = ItemChoiceType2.Cd
                            },
                            MmbId = "9900" // 9900 = BG, 9960 = PG
                        }
                    }
                };
            }
            else if (_payer.PayerBank == PayerBankEnum.Lansforsakringar)
            {
                return new BranchAndFinancialInstitutionIdentification4()
                {
                    FinInstnId = new FinancialInstitutionIdentification7
                    {
                        BIC = _payer.PayerBankBic
                    }
                };
            }
            else
            {
                return new BranchAndFinancialInstitutionIdentification4()
                {
                    FinInstnId = new FinancialInstitutionIdentification7
                    {
                        BIC = _payer.PayerBankBic,
                        PstlAdr = this._payer.PayerBank != PayerBankEnum.Swedbank
                            ? new PostalAddress6
                            {
                                Ctry = "SE"
                            }
                            : null
                    }
                };
            }
        }

        /// <summary>
        /// Shapes a postal address for the payer's bank. A postcode is kept only when a non-blank
        /// town is also given. Swedbank always gets an address and uses OrtSaknas when the town is
        /// blank. Handelsbanken, DanskeBank and Lansforsakringar get null without a town, and all
        /// other banks get only the country. Example: town " " with postcode "12345" gives Swedbank
        /// TwnNm OrtSaknas and no PstCd.
        /// </summary>
        private PostalAddress6 _pstlAdr(string postCode, string townName, string country)
        {
            bool harOrt = !String.IsNullOrWhiteSpace(townName);
            string cd = harOrt && !String.IsNullOrWhiteSpace(postCode) ? postCode : null;
            switch (_payer.PayerBank)
            {
                case PayerBankEnum.Swedbank:
                    return new PostalAddress6
                    {
                        PstCd = cd,
                        TwnNm = harOrt ? townName : Pain001Document.OrtSaknas,
                        Ctry = country
                    };
                case PayerBankEnum.Handelsbanken:
                case PayerBankEnum.DanskeBank:
                case PayerBankEnum.Lansforsakringar:
                    if (!harOrt) return null;
                    return new PostalAddress6
                    {
                        PstCd = cd,
                        TwnNm = townName,
                        Ctry = country
                    };
                default:
                    return new PostalAddress6 {Ctry = country};
            }
        }

        /// <summary>
        /// Fallback town name written for Swedbank payers when the town is blank.
        /// </summary>
        public const string OrtSaknas = "Uppgift om ort saknas";

        /// <summary>
        /// Fixed at construction and never updated, so every save of this instance reuses the same
        /// timestamp and ids.
        /// </summary>
        private DateTime _now;
        private Payer _payer;
        /// <summary>
        /// Rebuilt by every SaveToFile call.
        /// </summary>
        private Document _document;

        /// <summary>
        /// Keeps payments in the order they were added; the ungrouped path emits batches in this
        /// order.
        /// </summary>
        private readonly List<Payment> _payments = new List<Payment>();
    }
}
