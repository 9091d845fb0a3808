namespace ISO20022
{
    /// <summary>
    /// The payer's bank. Payer(int T_BSETTYP, ...) casts an integer to it.
    /// </summary>
    public enum PayerBankEnum
    {
        Nordea = 1,
        DanskeBank = 2,
        SEB = 3,
        Handelsbanken = 4,
        Swedbank = 5,
        Lansforsakringar = 6
    }
}
