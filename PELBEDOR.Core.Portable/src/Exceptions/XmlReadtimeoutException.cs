/*
 * Exception with a fixed message that reports a timeout while reading the XML or slider files.
 */
using System;

namespace PELBEDOR.Core.Portable.Exceptions
{
    public class XmlReadtimeoutException : Exception
    {
        public XmlReadtimeoutException() : base("Timeout beim lesen der xml oder slider files")
        {
        }
    }
}
