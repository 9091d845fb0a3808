/*
 * XmlSerializer turns an object graph rooted at Document into pain.001.001.03 XML, writing each
 * property as a child element in declaration order. Reference-typed properties left null are not
 * written. Value-typed properties are always written unless paired with a false …Specified flag.
 * Choice elements are written either from a property typed object, where the runtime type picks
 * the element name, or from a string paired with an enum ItemElementName, where the enum value
 * picks it. Arrays marked with XmlElement become repeated elements with no wrapper.
 */
using System;
using System.Xml.Serialization;

// The XML model of ISO 20022 pain.001.001.03 that XmlSerializer writes. It holds only the types
// and members Pain001Document sets; each class lists its elements in the schema's order.
namespace PAIN001
{
    /// <summary>
    /// The root element takes the class name Document; IsNullable = false means no xsi:nil is
    /// written for it.
    /// </summary>
    [XmlRoot(Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03", IsNullable = false)]
    public class Document
    {
        public CustomerCreditTransferInitiationV03 CstmrCdtTrfInitn { get; set; }
    }

    public class CustomerCreditTransferInitiationV03
    {
        public GroupHeader32 GrpHdr { get; set; }

        /// <summary>
        /// Each array item becomes its own PmtInf element directly under CstmrCdtTrfInitn.
        /// </summary>
        [XmlElement("PmtInf")]
        public PaymentInstructionInformation3[] PmtInf { get; set; }
    }

    public class GroupHeader32
    {
        public string MsgId { get; set; }
        /// <summary>
        /// No DataType is set, so this is written as an xs:dateTime; its DateTimeKind decides
        /// whether an offset or Z is appended.
        /// </summary>
        public DateTime CreDtTm { get; set; }
        /// <summary>
        /// Count and sum are strings, so the caller does the formatting; the tests expect values
        /// such as "4" and "1900.00".
        /// </summary>
        public string NbOfTxs { get; set; }
        public string CtrlSum { get; set; }
        public PartyIdentification32 InitgPty { get; set; }
    }

    public class PartyIdentification32
    {
        public string Nm { get; set; }
        public PostalAddress6 PstlAdr { get; set; }
        public Party6Choice Id { get; set; }
    }

    public class Party6Choice
    {
        /// <summary>
        /// The element name is chosen from the runtime type of Item, and an object of any type
        /// other than OrganisationIdentification4 makes serialization fail.
        /// </summary>
        [XmlElement("OrgId", typeof(OrganisationIdentification4))]
        public object Item { get; set; }
    }

    public class OrganisationIdentification4
    {
        [XmlElement("Othr")]
        public GenericOrganisationIdentification1[] Othr { get; set; }
    }

    public class GenericOrganisationIdentification1
    {
        public string Id { get; set; }
        public OrganisationIdentificationSchemeName1Choice SchmeNm { get; set; }
    }

    public class OrganisationIdentificationSchemeName1Choice
    {
        /// <summary>
        /// Both alternatives are strings, so XmlChoiceIdentifier reads ItemElementName to decide
        /// between writing Cd and Prtry; the enum member names must equal the element names.
        /// </summary>
        [XmlElement("Cd", typeof(string))]
        [XmlElement("Prtry", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item { get; set; }

        /// <summary>
        /// XmlIgnore keeps the selector out of the XML. If it is left unset it is Cd, the enum's
        /// zero value.
        /// </summary>
        [XmlIgnore]
        public ItemChoiceType ItemElementName { get; set; }
    }

    public class PaymentInstructionInformation3
    {
        public string PmtInfId { get; set; }
        public PaymentMethod3Code PmtMtd { get; set; }
        public bool BtchBookg { get; set; }

        [XmlIgnore]
        public bool BtchBookgSpecified { get; set; }

        public PaymentTypeInformation19 PmtTpInf { get; set; }

        /// <summary>
        /// DataType "date" writes only the day, for example "2027-01-05".
        /// </summary>
        [XmlElement(DataType = "date")]
        public DateTime ReqdExctnDt { get; set; }

        public PartyIdentification32 Dbtr { get; set; }
        public CashAccount16 DbtrAcct { get; set; }
        public BranchAndFinancialInstitutionIdentification4 DbtrAgt { get; set; }

        [XmlElement("CdtTrfTxInf")]
        public CreditTransferTransactionInformation10[] CdtTrfTxInf { get; set; }
    }

    public class PaymentTypeInformation19
    {
        public Priority2Code InstrPrty { get; set; }

        [XmlIgnore]
        public bool InstrPrtySpecified { get; set; }

        public ServiceLevel8Choice SvcLvl { get; set; }
        public CategoryPurpose1Choice CtgyPurp { get; set; }
    }

    public class ServiceLevel8Choice
    {
        [XmlElement("Cd", typeof(string))]
        [XmlElement("Prtry", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item { get; set; }

        [XmlIgnore]
        public ItemChoiceType4 ItemElementName { get; set; }
    }

    public class CategoryPurpose1Choice
    {
        [XmlElement("Cd", typeof(string))]
        [XmlElement("Prtry", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item { get; set; }

        [XmlIgnore]
        public ItemChoiceType6 ItemElementName { get; set; }
    }

    public class CashAccount16
    {
        public AccountIdentification4Choice Id { get; set; }
        public string Ccy { get; set; }
    }

    public class AccountIdentification4Choice
    {
        /// <summary>
        /// A string Item is written as IBAN and a GenericAccountIdentification1 Item as Othr.
        /// </summary>
        [XmlElement("IBAN", typeof(string))]
        [XmlElement("Othr", typeof(GenericAccountIdentification1))]
        public object Item { get; set; }
    }

    public class GenericAccountIdentification1
    {
        public string Id { get; set; }
        public AccountSchemeName1Choice SchmeNm { get; set; }
    }

    public class AccountSchemeName1Choice
    {
        [XmlElement("Cd", typeof(string))]
        [XmlElement("Prtry", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item { get; set; }

        [XmlIgnore]
        public ItemChoiceType7 ItemElementName { get; set; }
    }

    public class BranchAndFinancialInstitutionIdentification4
    {
        public FinancialInstitutionIdentification7 FinInstnId { get; set; }
    }

    public class FinancialInstitutionIdentification7
    {
        /// <summary>
        /// BIC, the clearing member and the address are optional; each one left null is omitted.
        /// </summary>
        public string BIC { get; set; }
        public ClearingSystemMemberIdentification2 ClrSysMmbId { get; set; }
        public PostalAddress6 PstlAdr { get; set; }
    }

    public class ClearingSystemMemberIdentification2
    {
        public ClearingSystemIdentification2Choice ClrSysId { get; set; }
        public string MmbId { get; set; }
    }

    public class ClearingSystemIdentification2Choice
    {
        [XmlElement("Cd", typeof(string))]
        [XmlElement("Prtry", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item { get; set; }

        [XmlIgnore]
        public ItemChoiceType2 ItemElementName { get; set; }
    }

    public class PostalAddress6
    {
        /// <summary>
        /// Only the postcode, town and country exist here, and each is written only when it is not
        /// null.
        /// </summary>
        public string PstCd { get; set; }
        public string TwnNm { get; set; }
        public string Ctry { get; set; }
    }

    public class CreditTransferTransactionInformation10
    {
        /// <summary>
        /// Elements are written in this order: PmtId, Amt, CdtrAgt, Cdtr, CdtrAcct, RmtInf.
        /// </summary>
        public PaymentIdentification1 PmtId { get; set; }
        public AmountType3Choice Amt { get; set; }
        public BranchAndFinancialInstitutionIdentification4 CdtrAgt { get; set; }
        public PartyIdentification32 Cdtr { get; set; }
        public CashAccount16 CdtrAcct { get; set; }
        public RemittanceInformation5 RmtInf { get; set; }
    }

    public class PaymentIdentification1
    {
        public string InstrId { get; set; }
        public string EndToEndId { get; set; }
    }

    public class AmountType3Choice
    {
        /// <summary>
        /// The amount choice has a single alternative, so Item must hold an
        /// ActiveOrHistoricCurrencyAndAmount.
        /// </summary>
        [XmlElement("InstdAmt", typeof(ActiveOrHistoricCurrencyAndAmount))]
        public object Item { get; set; }
    }

    public class ActiveOrHistoricCurrencyAndAmount
    {
        /// <summary>
        /// The currency is written as an attribute and the amount as the element's text; because
        /// the text is a string, the caller sets the decimal format, such as "1500.00".
        /// </summary>
        [XmlAttribute]
        public string Ccy { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    public class RemittanceInformation5
    {
        /// <summary>
        /// Every Ustrd line is written before any Strd block because of this declaration order.
        /// </summary>
        [XmlElement("Ustrd")]
        public string[] Ustrd { get; set; }

        [XmlElement("Strd")]
        public StructuredRemittanceInformation7[] Strd { get; set; }
    }

    public class StructuredRemittanceInformation7
    {
        [XmlElement("RfrdDocInf")]
        public ReferredDocumentInformation3[] RfrdDocInf { get; set; }

        public RemittanceAmount1 RfrdDocAmt { get; set; }
    }

    public class ReferredDocumentInformation3
    {
        public ReferredDocumentType2 Tp { get; set; }
        public string Nb { get; set; }
    }

    public class ReferredDocumentType2
    {
        public ReferredDocumentType1Choice CdOrPrtry { get; set; }
    }

    public class ReferredDocumentType1Choice
    {
        /// <summary>
        /// Item must hold a boxed DocumentType5Code, which is written by member name as CINV or
        /// CREN.
        /// </summary>
        [XmlElement("Cd", typeof(DocumentType5Code))]
        public object Item { get; set; }
    }

    public class RemittanceAmount1
    {
        /// <summary>
        /// The tests expect an invoice to fill RmtdAmt and a credit note to fill CdtNoteAmt with a
        /// positive amount.
        /// </summary>
        public ActiveOrHistoricCurrencyAndAmount CdtNoteAmt { get; set; }
        public ActiveOrHistoricCurrencyAndAmount RmtdAmt { get; set; }
    }

    /// <summary>
    /// Enum values are written by their member names, so these single-member enums always produce
    /// TRF and NORM.
    /// </summary>
    public enum PaymentMethod3Code
    {
        TRF
    }

    public enum Priority2Code
    {
        NORM
    }

    public enum DocumentType5Code
    {
        CINV,
        CREN
    }

    /// <summary>
    /// Each choice class has its own selector enum with members Cd and Prtry, matching the element
    /// names it can write.
    /// </summary>
    public enum ItemChoiceType
    {
        Cd,
        Prtry
    }

    public enum ItemChoiceType2
    {
        Cd,
        Prtry
    }

    public enum ItemChoiceType4
    {
        Cd,
        Prtry
    }

    public enum ItemChoiceType6
    {
        Cd,
        Prtry
    }

    public enum ItemChoiceType7
    {
        Cd,
        Prtry
    }
}
