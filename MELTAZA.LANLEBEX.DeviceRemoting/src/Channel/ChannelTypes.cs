using System;

namespace MELTAZA.LANLEBEX.DeviceRemoting.Channel
{
    public enum ChannelStatus
    {
        Stopped,
        Started
    }

    /// <summary>
    /// The new status of the channel's source.
    /// </summary>
    public class ChannelStatusChange
    {
        public DataSourceStatus SourceStatus { get; set; }
    }

    /// <summary>
    /// An error that occurred while a channel's data was handled.
    /// </summary>
    public class ChannelException : Exception
    {
        public IChannel RaisingChannel { get; set; }

        public Exception SourceException { get; set; }

        public override string Message => SourceException?.Message ?? base.Message;
    }

    public enum CompareMethod
    {
        Undefined,
        Equals
    }

    /// <summary>
    /// Selects sources by address and/or advertised name.
    /// </summary>
    public class ChannelFilter
    {
        public string AddressFilter { get; set; }

        public CompareMethod AddressCompareMethod { get; set; }

        public string AdvertisingFilter { get; set; }

        public CompareMethod AdvertisingCompareMethod { get; set; }

        public bool ValidateAddress(string address) => Validate(AddressCompareMethod, AddressFilter, address);

        public bool ValidateAdvertising(string name) => Validate(AdvertisingCompareMethod, AdvertisingFilter, name);

        private static bool Validate(CompareMethod method, string filter, string value) =>
            method == CompareMethod.Equals && string.Equals(filter, value, StringComparison.OrdinalIgnoreCase);
    }
}
