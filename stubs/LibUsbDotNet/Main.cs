// Stand-in for LibUsbDotNet, which the package registry does not serve: the members that src/ calls,
// doing their work through libusb-1.0 (libusb-1.0.so.0).
using System;
using System.Runtime.InteropServices;

namespace LibUsbDotNet.Main
{
    public class UsbDeviceFinder
    {
        public int Vid { get; private set; }
        public int Pid { get; private set; }

        public UsbDeviceFinder(int vid, int pid)
        {
            Vid = vid;
            Pid = pid;
        }
    }

    public enum ReadEndpointID : byte
    {
        Ep03 = 0x83
    }

    public enum WriteEndpointID : byte
    {
        Ep04 = 0x04
    }
}

// DeviceConfig.cs imports LibUsbDotNet.Info; the libusb calls live here so that namespace exists.
namespace LibUsbDotNet.Info
{
    static class LibUsb
    {
        const string Library = "libusb-1.0.so.0";

        [DllImport(Library)]
        internal static extern int libusb_init(out IntPtr context);

        [DllImport(Library)]
        internal static extern IntPtr libusb_open_device_with_vid_pid(IntPtr context, ushort vendorId, ushort productId);

        [DllImport(Library)]
        internal static extern int libusb_set_configuration(IntPtr handle, int configuration);

        [DllImport(Library)]
        internal static extern int libusb_claim_interface(IntPtr handle, int interfaceNumber);

        [DllImport(Library)]
        internal static extern int libusb_bulk_transfer(IntPtr handle, byte endpoint, byte[] data, int length, out int transferred, uint timeout);

        [DllImport(Library)]
        internal static extern void libusb_close(IntPtr handle);

        [DllImport(Library)]
        internal static extern void libusb_exit(IntPtr context);
    }
}
