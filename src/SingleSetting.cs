/*
 * Describes one device option: its EEPROM address, kind, current choice and a map from choice byte
 * to label.
 */
using System;
using System.Collections.Generic;

namespace CaldeMex
{
    public class SingleSetting
    {
        public enum SettingType
        {
            Number,
            Boolean,
            Selection
        }
        public string Name { get; set; }
        public string Description { get; set; }
        public SettingType Type { get; set; }
        public Byte EepromAddress { get; set; }
        public Byte CurrentSelection { get; set; }
        public Dictionary<Byte, String> AllSettings { get; private set; }

        public SingleSetting()
        {
            AllSettings = new Dictionary<byte, String>();
        }

        public void AddSetting(Byte b, String n)
        {
            // Dictionary.Add throws ArgumentException if the byte key is already present.
            AllSettings.Add(b, n);
        }

    }
}
