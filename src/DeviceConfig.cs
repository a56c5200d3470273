/*
 * Talks to one pad over a USB config interface. TryOpen finds the device by vendor and product ID,
 * claims interface 2, opens endpoints 3 and 4, and confirms contact by asking for a version
 * string. Every command then goes through SendCmd, which sends a two-byte header plus payload and
 * reads back one reply whose header must echo the opcode. Opening and each send-and-receive run
 * under USBLock, and a failed or empty read sets Connected to false, which raises
 * DeviceDisconnected and clears Version. Property change notices are posted to the UI thread,
 * while the connect and disconnect events fire on the calling thread.
 */
using System;
using System.Linq;
using System.Text;

using LibUsbDotNet;
using LibUsbDotNet.Info;
using LibUsbDotNet.Main;
using Eto.Forms;
using Eto.Drawing;
using System.ComponentModel;
using System.Runtime.CompilerServices;


namespace CaldeMex
{
    /// <summary>
    /// Base for one pad's config channel; each subclass supplies the USB IDs and player number. All
    /// transfers are serialized on USBLock, and each instance keeps its own open handle.
    /// </summary>
    public abstract class DeviceConfig:INotifyPropertyChanged
    {


        public abstract int DEV_VID { get; }
        public abstract int DEV_PID { get; }

        /// <summary>
        /// Guards opening and each write-then-read pair so one command cannot read another's reply;
        /// Monitor locks are reentrant, so TryOpen can call SendCmd while already holding it.
        /// </summary>
        readonly object USBLock = new object();

        public UsbDevice UsbDevice;

        public static UsbDeviceFinder UsbDeviceFinder;
        UsbEndpointReader ConfigReader;
        UsbEndpointWriter ConfigWriter;

        /// <summary>
        /// First byte of every outgoing message; the second byte is the opcode.
        /// </summary>
        static readonly byte DEVICE_CONFIG_START_WORD = 0x1D;
        /// <summary>
        /// A reply is accepted only when its first byte equals this and its second byte echoes the
        /// sent opcode.
        /// </summary>
        static readonly byte DEVICE_CONFIG_OK_WORD = 0x0A;
        /// <summary>
        /// Size of the receive buffer, so a reply holds at most 29 bytes, 27 of them payload.
        /// </summary>
        static readonly int DEVICE_MAX_MSG_SIZE = 0x1D;
        static readonly int DEVICE_HEADER_LEN = 2;

        /// <summary>
        /// Values run from 0 in declaration order and go out as the second message byte, so
        /// CONFIG_EEPROM_READ is 3 and CONFIG_EEPROM_WRITE is 4.
        /// </summary>
        public enum DevConfigCmd : byte
        {
            CONFIG_RESET = 0,
            CONFIG_GET_INFO,
            CONFIG_SENDTO_BOOTLOADER,
            CONFIG_EEPROM_READ,
            CONFIG_EEPROM_WRITE,
            CONFIG_GET_INPUTSTATE,
            CONFIG_SET_LIGHTS,
            CONFIG_SET_TO_DEFAULTS,
            CONFIG_MAXOPCODES
        }

        #region Public Accessors

        public abstract int PlayerNumber { get; }

        #endregion

        #region Private Fields
        bool local_Connected;
        public bool Connected
        {
            get
            {
                return local_Connected;
            }
            private set
            {
                // Events and notifications fire only on a real change, so repeated failures raise
                // DeviceDisconnected once.
                if(local_Connected != value)
                {
                    local_Connected = value;
                    OnPropertyChanged();
                    if(value)
                    {
                        DeviceConnected?.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                        DeviceDisconnected?.Invoke(this, EventArgs.Empty);
                        // Clearing Version on disconnect keeps an old version string from showing;
                        // this posts its own change notice.
                        Version = "";
                    }

                }
                
            }
        }


        string local_Version = "";
        public string Version
        {
            get
            {
                return local_Version;
            }
            private set
            {
                if (local_Version != value)
                {
                    local_Version = value;
                    OnPropertyChanged();
                }
            }
        }
        #endregion
        


        /// <summary>
        /// Decodes the reply payload with the platform default encoding and treats any NUL
        /// character as an invalid reply, returning null.
        /// </summary>
        string extractVersionString(byte[] array)
        {


            string interpretedMessage = Encoding.Default.GetString(array);
            if (!interpretedMessage.Contains('\0'))
            {
                return interpretedMessage;
            }

            return null;
        }

        /// <summary>
        /// Returns null when the command gets no valid reply or the payload holds a NUL.
        /// </summary>
        string GetVersion(DevConfigCmd cmd)
        {
            string versionString = null;
            byte[] Message = SendCmd(cmd);
            if (Message != null)
            {
                versionString = extractVersionString(Message);
            }
            return versionString;
        }

        /// <summary>
        /// return true if we can actually make contact with the device
        /// </summary>
        /// <returns></returns>
        public bool GetVersion()
        {
            bool foundVersion = false;

            // The info request is sent twice and only the second reply decides the result.
            var versionString = GetVersion(DevConfigCmd.CONFIG_GET_INFO);
            versionString = GetVersion(DevConfigCmd.CONFIG_GET_INFO);

            if (versionString != null)
            {
                Version = versionString;
                foundVersion = true;
            }
            return foundVersion;
        }

        public bool TryOpen()
        {
            lock (USBLock)
            {
                if (!Connected)
                {
                    try
                    {

                        // Each attempt closes the handle from the last one before opening anew.
                        CloseDevice();
                        // OpenUsbDevice returns null when no matching device is present, in which
                        // case Connected stays false.
                        UsbDevice = UsbDevice.OpenUsbDevice(new UsbDeviceFinder(DEV_VID, DEV_PID));
                        if (UsbDevice != null)
                        {
                            IUsbDevice wholeUsbDevice = UsbDevice as IUsbDevice;
                            if (!ReferenceEquals(wholeUsbDevice, null))
                            {
                                // This is a "whole" USB device. Before it can be used, 
                                // the desired configuration and interface must be selected.

                                // Select config 0
                                wholeUsbDevice.SetConfiguration(0);

                                // Claim interface 2.
                                wholeUsbDevice.ClaimInterface(2);
                            }

                            // Config replies arrive on endpoint 3 and commands go out on endpoint
                            // 4.
                            ConfigReader = UsbDevice.OpenEndpointReader(ReadEndpointID.Ep03);
                            ConfigWriter = UsbDevice.OpenEndpointWriter(WriteEndpointID.Ep04);

                            // Connected is set only after a version reply comes back, so an opened
                            // device that does not answer counts as absent.
                            Connected = GetVersion();
                            if (Connected)
                            {
                                ConfigReader.Flush();
                                ConfigReader.ReadFlush();
                                ConfigWriter.Flush();
                            }

                        }


                    }
                    catch (Exception exception)
                    {
                    }
                }
            }
            return Connected;
        }
        public byte[] GetInputState()
        {
            return SendCmd(DevConfigCmd.CONFIG_GET_INPUTSTATE);
        }

        /// <summary>
        /// Builds [start word, opcode, data...], writes it with a 2 second timeout and reads one
        /// reply with a 5 second timeout. For example SetSetting(5, 1) sends 1D 04 05 01, and a
        /// 3-byte reply 0A 04 xx returns a one-byte array holding xx. Returns null for a mismatched
        /// or short reply or on any exception.
        /// </summary>
        byte[] SendCmd(DevConfigCmd opcode, byte[] data = null)
        {
            byte[] Message;
            byte[] returnedBytes = new byte[DEVICE_MAX_MSG_SIZE];

            lock (USBLock)
            {
                try
                {

                    if (data != null)
                    {
                        Message = new byte[data.Length + DEVICE_HEADER_LEN];
                        Array.Copy(data, 0, Message, DEVICE_HEADER_LEN, data.Length);
                    }
                    else
                    {
                        Message = new byte[DEVICE_HEADER_LEN];
                    }

                    Message[0] = DEVICE_CONFIG_START_WORD;
                    Message[1] = (byte)opcode;

                    int length, readLength = 0;

                    // Send the message out
                    if (!ReferenceEquals(ConfigWriter, null))
                    {
                        ConfigWriter.Write(Message, 2000, out length);
                    }

                    // And receive the response
                    if (!ReferenceEquals(ConfigReader, null))
                    {
                        ConfigReader.Read(returnedBytes, 5000, out readLength);
                    }
                    if ((readLength >= DEVICE_HEADER_LEN) && (returnedBytes[0] == DEVICE_CONFIG_OK_WORD) && (returnedBytes[1] == (byte)opcode))
                    {
                        // Copies only the payload past the header, so a reply of exactly two bytes
                        // yields an empty array rather than null.
                        int returnBufferLength = readLength - DEVICE_HEADER_LEN;
                        var copyOfReceivedMessage = new byte[returnBufferLength];
                        Array.Copy(returnedBytes, DEVICE_HEADER_LEN, copyOfReceivedMessage, 0, returnBufferLength);
                        return copyOfReceivedMessage;
                    }
                    else
                    {
                        // A reply with the wrong header but nonzero length leaves Connected
                        // unchanged; only an empty read counts as a lost device.
                        if (readLength == 0)
                        {
                            Connected = false;
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Any transfer error also marks the device disconnected, so the next TryOpen
                    // will reopen it.
                    Connected = false;
                }

            }
            return null;
        }
        
        public void SendLightState(byte[] state)
        {
            SendCmd(DevConfigCmd.CONFIG_SET_LIGHTS, state);
        }

        public void RestartDevice()
        {
            SendCmd(DevConfigCmd.CONFIG_RESET);
            // The device goes away to restart, so the connection is marked down now rather than
            // waiting for a failed read.
            Connected = false;
        }

        public void ResetToDefaults()
        {
            SendCmd(DevConfigCmd.CONFIG_SET_TO_DEFAULTS);
            // Defaults are applied first and then the device is restarted, which also marks it
            // disconnected.
            RestartDevice();
        }
        public void SendToBootloader()
        {
            SendCmd(DevConfigCmd.CONFIG_SENDTO_BOOTLOADER);
        }
        public void SetSetting(byte addr, byte val)
        {
            SendCmd(DevConfigCmd.CONFIG_EEPROM_WRITE, new byte[] { addr, val });
        }
        /// <summary>
        /// Returns the first payload byte of the EEPROM read reply, or null when no valid reply or
        /// an empty payload comes back.
        /// </summary>
        public byte? LoadSetting(byte addr)
        {
            byte[] response = SendCmd(DevConfigCmd.CONFIG_EEPROM_READ, new byte[] { addr });
            if(response != null &&  response.Length >= 1)
            {
                return response[0];
            }
            return null;
        }
        public void CloseDevice()
        {
            if (UsbDevice != null)
            {
                UsbDevice.Close();
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler DeviceConnected;
        public event EventHandler DeviceDisconnected;

        /// <summary>
        /// Posts the notice to the UI thread through AsyncInvoke, since Connected and Version can
        /// change on whatever thread sent the command.
        /// </summary>
        void OnPropertyChanged([CallerMemberName] string memberName = null)
        {
            Application.Instance.AsyncInvoke(new Action(() =>
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName))
                ));
        }
    }
}
