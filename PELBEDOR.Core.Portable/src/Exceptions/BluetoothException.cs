/*
 * Exception for Bluetooth failures whose three constructors pass the message and inner exception
 * through to Exception.
 */
using System;

namespace PELBEDOR.Core.Portable.Exceptions
{
    public class BluetoothException : Exception
    {
        public BluetoothException()
        {
        }

        public BluetoothException(string message)
            : base(message)
        {
        }

        public BluetoothException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
