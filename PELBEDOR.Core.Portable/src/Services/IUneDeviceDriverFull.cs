/*
 * Declares the full UNE device driver contract, adding to the admin and regular driver contracts a
 * channel connection, token or PIN authentication, disconnection, a service-strategy write and a
 * setup beep, plus an operating system enum.
 */
using MELTAZA.LANLEBEX.DeviceRemoting.Authentication;
using MELTAZA.LANLEBEX.DeviceRemoting.Channel;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace PELBEDOR.Core.Portable.Services
{
    public interface IUneDeviceDriverFull :IUneAdminDeviceDriver, IUneDeviceDriver
    {
        bool IsSimpleAuthenticated { get; }

        IChannel Channel { get; }

        Task ConnectAsync(Channel bluetoothChannel);

        Task<AuthenticationResult> SendTokenAsync(byte[] token);

        Task DisconnectAsync();

        Task<AuthenticationResult> SendPinAsync(string btPin);

        Task<bool> WriteServiceStrategy(byte rule, TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken));

        Task<bool> BeepForSetup(TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken));
    }

    /// <summary>
    /// OsUnkown is declared first, so it has value 0 and is what an uninitialized OperatingSystem
    /// field holds.
    /// </summary>
    public enum OperatingSystem
    {
        OsUnkown,
        OsAndroid,
        OsiOS,
        OsWinPhone,
        OsWinRt,
        OsUwp,
        OsmacOS
    }
}
