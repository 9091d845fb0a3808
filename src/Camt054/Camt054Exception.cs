/*
 * Exception for camt.054 handling; both constructors pass the message and inner exception straight
 * to Exception.
 */
using System;

namespace ISO20022.Camt054
{
    [Serializable]
    public class Camt054Exception : Exception
    {
        public Camt054Exception(string message) : base(message)
        {
        }

        public Camt054Exception(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
