/*
 * Holds the latest four-byte sensor report from a pad and exposes each bit as a read-only bool
 * property for data binding. Bits of byte 0 are the five buttons; bytes 1 to 3 pack four
 * directional sensors per button. SetSensorState takes each new report, compares it with a copy of
 * the previous one, and on any difference raises PropertyChanged for every public property with
 * BTN in its name. Events are posted to the Eto UI thread. A separate five-byte light array is
 * flagged by NewLightState whenever it changes and cleared when it is read through GetLightState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Eto.Forms;
using Eto.Drawing;
namespace CaldeMex
{
    public class PadState : INotifyPropertyChanged
    {
        /// <summary>
        /// Exact length a report must have for SetSensorState to accept it; byte 0 holds the button
        /// bits and bytes 1 to 3 the sensor bits.
        /// </summary>
        const int SENSOR_STATE_SIZE = 4;
        const int TOTAL_LIGHTS = 5;
        public const string BUTTON_PREFIX = "BTN";
        public const string SENSOR_SUFFIX = "_Sensor";
        public const string SENSOR_UP = "_SensorUp";
        public const string SENSOR_DOWN = "_SensorDown";
        public const string SENSOR_LEFT = "_SensorLeft";
        public const string SENSOR_RIGHT = "_SensorRight";

        public const int BUTTON_MAX = 5;
        /// <summary>
        /// Returned by FirstPressedIndex when no single button can be named; real buttons are
        /// numbered 1 to BUTTON_MAX.
        /// </summary>
        public const int BUTTON_INVALID = 0;

        /// <summary>
        /// Copy of the last accepted report, used only to detect change so notifications fire once
        /// per distinct report.
        /// </summary>
        private byte[] PrevSensorState = new byte[SENSOR_STATE_SIZE];
        private byte[] CurrentSensorState = new byte[SENSOR_STATE_SIZE];
        /// <summary>
        /// One byte per light; SetLightIndex writes only 0 or 0xFF, and any nonzero byte reads as
        /// on.
        /// </summary>
        private byte[] CurrentLightState = new byte[TOTAL_LIGHTS];
        /// <summary>
        /// Set true by SetLightIndex when a light actually changes and reset by GetLightState, so a
        /// poller can skip sends when nothing is new.
        /// </summary>
        public bool NewLightState { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public PadState()
        {
            ResetState();
        }

        /// <summary>
        /// Builds the binding name of a button property, e.g. 3 gives "BTN_3"; appending a SENSOR_
        /// constant gives e.g. "BTN_3_SensorUp".
        /// </summary>
        public static string GetPropertyNameFromButtonIndex(int index)
        {
            return string.Format("{0}_{1}", BUTTON_PREFIX, index);
        }


        //Mapping of what the sensor state looks like for each index using binary
        //[Index 0] //00000000
        //[Index 1] //00000000 
        //[Index 2] //00000000
        //[Index 3] //00000000
        public bool BTN_1_SensorUp
        {
            // Bytes 1 to 3 each hold two buttons: the low nibble (bits 0-3) is Up, Down, Left,
            // Right for the odd button, and the high nibble (bits 4-7) the same for the next
            // button.
            get
            {
                return IsBitSet(CurrentSensorState[1], 0); //Index 1, Bit 0
            }
        }
        public bool BTN_1_SensorDown
        {
            get
            {
                return IsBitSet(CurrentSensorState[1], 1); //Index 1, Bit 1
            }
        }
        public bool BTN_1_SensorLeft
        {
            get
            {
                return IsBitSet(CurrentSensorState[1], 2); //Index 1, Bit 2
            }
        }
        public bool BTN_1_SensorRight
        {
            get
            {
                return IsBitSet(CurrentSensorState[1], 3); //Index 1, Bit 3
            }
        }
        public bool BTN_2_SensorUp
        {
            get
            {
                return IsBitSet(CurrentSensorState[1], 4); //Index 1, Bit 4
            }
        }
        public bool BTN_2_SensorDown
        {
            get
            {
                return IsBitSet(CurrentSensorState[1], 5); //Index 1, Bit 5
            }
        }
        public bool BTN_2_SensorLeft
        {
            get
            {
                return IsBitSet(CurrentSensorState[1], 6); //Index 1, Bit 6
            }
        }
        public bool BTN_2_SensorRight
        {
            get
            {
                return IsBitSet(CurrentSensorState[1], 7); //Index 1, Bit 7
            }
        }

        /// <summary>
        /// Byte 2 repeats the byte 1 layout for buttons 3 and 4.
        /// </summary>
        public bool BTN_3_SensorUp
        {
            get
            {
                return IsBitSet(CurrentSensorState[2], 0); //Index 2, Bit 0
            }
        }
        public bool BTN_3_SensorDown
        {
            get
            {
                return IsBitSet(CurrentSensorState[2], 1); //Index 2, Bit 1
            }
        }
        public bool BTN_3_SensorLeft
        {
            get
            {
                return IsBitSet(CurrentSensorState[2], 2); //Index 2, Bit 2
            }
        }
        public bool BTN_3_SensorRight
        {
            get
            {
                return IsBitSet(CurrentSensorState[2], 3); //Index 2, Bit 3
            }
        }
        public bool BTN_4_SensorUp
        {
            get
            {
                return IsBitSet(CurrentSensorState[2], 4); //Index 2, Bit 4
            }
        }
        public bool BTN_4_SensorDown
        {
            get
            {
                return IsBitSet(CurrentSensorState[2], 5); //Index 2, Bit 5
            }
        }
        public bool BTN_4_SensorLeft
        {
            get
            {
                return IsBitSet(CurrentSensorState[2], 6); //Index 2, Bit 6
            }
        }
        public bool BTN_4_SensorRight
        {
            get
            {
                return IsBitSet(CurrentSensorState[2], 7); //Index 2, Bit 7
            }
        }
        /// <summary>
        /// Button 5 uses only the low nibble of byte 3; its bits 4 to 7 are not read by any
        /// property.
        /// </summary>
        public bool BTN_5_SensorUp
        {
            get
            {
                return IsBitSet(CurrentSensorState[3], 0); //Index 3, Bit 0
            }
        }
        public bool BTN_5_SensorDown
        {
            get
            {
                return IsBitSet(CurrentSensorState[3], 1); //Index 3, Bit 1
            }
        }
        public bool BTN_5_SensorLeft
        {
            get
            {
                return IsBitSet(CurrentSensorState[3], 2); //Index 3, Bit 2
            }
        }
        public bool BTN_5_SensorRight
        {
            get
            {
                return IsBitSet(CurrentSensorState[3], 3); //Index 3, Bit 3
            }
        }

        /// <summary>
        /// Byte 0 bits 0 to 4 are the five buttons themselves; bits 5 to 7 are not read.
        /// </summary>
        public bool BTN_1
        {
            get
            {
                return IsBitSet(CurrentSensorState[0], 0); //Index 0, Bit 0
            }
        }
        public bool BTN_2
        {
            get
            {
                return IsBitSet(CurrentSensorState[0], 1); //Index 0, Bit 1
            }
        }
        public bool BTN_3
        {
            get
            {
                return IsBitSet(CurrentSensorState[0], 2); //Index 0, Bit 2
            }
        }
        public bool BTN_4
        {
            get
            {
                return IsBitSet(CurrentSensorState[0], 3); //Index 0, Bit 3
            }
        }
        public bool BTN_5
        {
            get
            {
                return IsBitSet(CurrentSensorState[0], 4); //Index 0, Bit 4
            }
        }
        public int FirstPressedIndex
        {
            get
            {
                // Matches the whole byte, so a value is found only when exactly one button bit is
                // set: 4 (0b00000100) gives 3, but 5 (buttons 1 and 3) or 0 gives BUTTON_INVALID.
                switch (CurrentSensorState[0])
                {
                    case 1:
                        return 1;
                    case 2:
                        return 2;
                    case 4:
                        return 3;
                    case 8:
                        return 4;
                    case 16:
                        return 5;
                    default:
                        return BUTTON_INVALID;
                }
            }

        }

        /// <summary>
        /// Replaces all three arrays with fresh zeroed ones and notifies every BTN property;
        /// NewLightState is left as it was.
        /// </summary>
        public void ResetState()
        {
            CurrentSensorState = new byte[SENSOR_STATE_SIZE];
            CurrentLightState = new byte[TOTAL_LIGHTS];
            PrevSensorState = new byte[SENSOR_STATE_SIZE];
            // Called from the constructor, so the Eto Application instance must already exist when
            // a PadState is created.
            UpdateAllChanged();
        }


        private bool GetLightIndex(int index)
        {
            return CurrentLightState[index] > 0;

        }
        private void SetLightIndex(int index, bool value)
        {
            // Only a real change flips NewLightState and raises the event; writing the same value
            // again does nothing.
            var temp = CurrentLightState[index];
            var newVal = value ? (byte)0xFF : (byte)0;
            if (newVal != temp)
            {
                CurrentLightState[index] = newVal;
                NewLightState = true;
                // Called without a name, so CallerMemberName supplies this method's own name.
                OnPropertyChanged();
            }
        }

        public byte[] GetLightState()
        {
            // Clearing the flag here is what marks the state as consumed; the live array is
            // returned, so later light changes show through it.
            NewLightState = false;
            return CurrentLightState;
        }


        private bool IsBitSet(byte b, int pos)
        {
            // Example: b = 0x12 (00010010), pos 4 masks with 0x10 and gives true; pos 0 masks with
            // 0x01 and gives false.
            return (b & (1 << pos)) != 0;
        }

        public void SetSensorState(byte[] response)
        {
            if (response != null)
            {
                // Null or wrong-length reports are dropped with no error, so the last good state
                // stays current.
                if (response.Length == SENSOR_STATE_SIZE)
                {
                    // Keeps the caller's array itself, while the previous state below is a copy,
                    // so the next comparison is against the values seen now.
                    CurrentSensorState = response;
                    if (!PrevSensorState.SequenceEqual(CurrentSensorState))
                    {
                        UpdateAllChanged();
                        // Copied only after notifying, and only when something differed, so an
                        // unchanged report raises no events.
                        CurrentSensorState.CopyTo(PrevSensorState, 0);
                    }
                }
            }
        }

        public void SyncLightsToButton()
        {
        }



        private void UpdateAllChanged()
            {
            // GetProperties returns public properties only; names without BTN, such as
            // FirstPressedIndex and NewLightState, are not raised here.
            foreach (var prop in typeof(PadState).GetProperties())
            {
                if (prop.Name.Contains(BUTTON_PREFIX))
                {
                    OnPropertyChanged(prop.Name);
                }
            }
        }
        private void OnPropertyChanged([CallerMemberName] string memberName = null)
        {
            // AsyncInvoke queues the raise onto the UI thread and returns at once, so handlers run
            // after this call and may see a newer report.
            Eto.Forms.Application.Instance.AsyncInvoke(() => {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
            });
            
        }

    }
}
