// Stand-in for LibUsbDotNet, which the package registry does not serve: the members that src/ calls,
// doing their work through libusb-1.0 (libusb-1.0.so.0).
using System;
using LibUsbDotNet.Info;
using LibUsbDotNet.Main;

namespace LibUsbDotNet
{
    public interface IUsbDevice
    {
        bool SetConfiguration(byte config);
        bool ClaimInterface(int interfaceID);
    }

    /// <summary>
    /// One open device handle. libusb is initialised on the first open and shut down by Exit.
    /// </summary>
    public class UsbDevice : IUsbDevice
    {
        static IntPtr context;
        IntPtr handle;

        UsbDevice(IntPtr handle)
        {
            this.handle = handle;
        }

        /// <summary>
        /// Returns null when no device with the finder's vendor and product id is there.
        /// </summary>
        public static UsbDevice OpenUsbDevice(UsbDeviceFinder finder)
        {
            if (context == IntPtr.Zero && LibUsb.libusb_init(out context) != 0)
                return null;
            IntPtr handle = LibUsb.libusb_open_device_with_vid_pid(context, (ushort)finder.Vid, (ushort)finder.Pid);
            return handle == IntPtr.Zero ? null : new UsbDevice(handle);
        }

        /// <summary>
        /// Shuts libusb down; handles still open are given up with it.
        /// </summary>
        public static void Exit()
        {
            if (context != IntPtr.Zero)
                LibUsb.libusb_exit(context);
            context = IntPtr.Zero;
        }

        public bool SetConfiguration(byte config)
        {
            return LibUsb.libusb_set_configuration(handle, config) == 0;
        }

        public bool ClaimInterface(int interfaceID)
        {
            return LibUsb.libusb_claim_interface(handle, interfaceID) == 0;
        }

        public void Close()
        {
            if (handle != IntPtr.Zero && context != IntPtr.Zero)
                LibUsb.libusb_close(handle);
            handle = IntPtr.Zero;
        }

        public UsbEndpointReader OpenEndpointReader(ReadEndpointID readEndpointID)
        {
            return new UsbEndpointReader(this, (byte)readEndpointID);
        }

        public UsbEndpointWriter OpenEndpointWriter(WriteEndpointID writeEndpointID)
        {
            return new UsbEndpointWriter(this, (byte)writeEndpointID);
        }

        /// <summary>
        /// Returns libusb's error code, 0 on success; transferLength is what was moved either way.
        /// </summary>
        internal int Transfer(byte endpoint, byte[] buffer, int timeout, out int transferLength)
        {
            return LibUsb.libusb_bulk_transfer(handle, endpoint, buffer, buffer.Length, out transferLength, (uint)timeout);
        }
    }

    /// <summary>
    /// One endpoint of an open device.
    /// </summary>
    public abstract class UsbEndpointBase
    {
        readonly UsbDevice device;
        readonly byte endpoint;

        internal UsbEndpointBase(UsbDevice device, byte endpoint)
        {
            this.device = device;
            this.endpoint = endpoint;
        }

        protected int Transfer(byte[] buffer, int timeout, out int transferLength)
        {
            return device.Transfer(endpoint, buffer, timeout, out transferLength);
        }

        /// <summary>
        /// Transfers are not buffered here, so there is nothing to flush.
        /// </summary>
        public void Flush()
        {
        }
    }

    public class UsbEndpointReader : UsbEndpointBase
    {
        internal UsbEndpointReader(UsbDevice device, byte endpoint) : base(device, endpoint)
        {
        }

        public int Read(byte[] buffer, int timeout, out int transferLength)
        {
            return Transfer(buffer, timeout, out transferLength);
        }

        /// <summary>
        /// Reads and drops whatever the device still has queued.
        /// </summary>
        public void ReadFlush()
        {
            byte[] buffer = new byte[64];
            int length;
            while (Read(buffer, 10, out length) == 0 && length > 0)
            {
            }
        }
    }

    public class UsbEndpointWriter : UsbEndpointBase
    {
        internal UsbEndpointWriter(UsbDevice device, byte endpoint) : base(device, endpoint)
        {
        }

        public int Write(byte[] buffer, int timeout, out int transferLength)
        {
            return Transfer(buffer, timeout, out transferLength);
        }
    }
}
