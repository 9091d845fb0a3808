/*
 * With exactly two arguments, either reads a camt.054 notification and prints each payment, each
 * skipped transaction, the receiving giro numbers and the total, or builds a pain.001 document for
 * the bank named by the first argument and saves it. The document holds one bankgiro payment and
 * one plusgiro payment, both dated tomorrow. The exit code is 2 for wrong usage, 1 for an
 * unreadable file or unknown bank, and 0 on success.
 */
using System;
using ISO20022;
using ISO20022.Camt054;

// A short caller of the library: "BANK OUT.xml" writes a pain.001 file, "read FILE.xml" reads a
// camt.054 notification.
if (args.Length != 2)
{
    Console.Error.WriteLine("Usage: example BANK OUT.xml | example read FILE.xml");
    return 2;
}

if (args[0] == "read")
{
    try
    {
        var file = Camt054Reader.ReadFile(args[1]);
        Console.WriteLine($"Message {file.MessageId}");
        foreach (var payment in file.Payments)
            Console.WriteLine($"{payment.SequenceNumber}: {payment.Amount:0.00}{(payment.IsDeduction ? " (deduction)" : "")}" +
                              $" references: {string.Join(", ", payment.References)} name: {string.Join(", ", payment.NameLines)}");
        foreach (var skipped in file.SkippedTransactions)
            Console.WriteLine($"{skipped.SequenceNumber}: skipped, {skipped.Reason}");
        Console.WriteLine($"Receiving giro numbers: {string.Join(", ", file.ReceivingGiroNumbers)}");
        Console.WriteLine($"Total: {file.TotalAmount:0.00}");
        return 0;
    }
    catch (Camt054Exception e)
    {
        Console.Error.WriteLine(e.Message);
        return 1;
    }
}

// The string overload of Enum.IsDefined matches member names exactly and case-sensitively, so
// "nordea" or a number such as "3" is rejected here.
if (!Enum.IsDefined(typeof(PayerBankEnum), args[0]))
{
    Console.Error.WriteLine($"Okänd bank: {args[0]}");
    return 1;
}

var payer = new Payer((PayerBankEnum) Enum.Parse(typeof(PayerBankEnum), args[0]), "5555-5555", "Företaget AB",
    organisationsnummer: "556677-8899");
var document = new Pain001Document(payer);
var betaldatum = DateTime.Today.AddDays(1);
document.AddPayment(new BankgiroPayment("Order-1", "123-4567", "Leverantör AB", betaldatum, "1001", 1500m));
var plusgiro = new PlusgiroPayment("Order-2", "12 34 56-7", "Annan AB", betaldatum, "2001", 800m);
// Per the library's tests, a credit note lowers the instructed amount, so this payment's InstdAmt
// becomes 800 - 200 = 600.
plusgiro.AddFakturaref("K55", -200m);
document.AddPayment(plusgiro);
document.SaveToFile(args[1]);
Console.WriteLine($"{document.AntalPoster} payments written to {args[1]}");
return 0;
