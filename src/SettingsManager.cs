/*
 * Builds a fixed list of device options, each a SingleSetting tied to an EEPROM address and
 * offering numbered choices with display labels. The list is filled once in the constructor. It
 * holds startup animation, light behavior, idle animation and idle time, in that order, at
 * addresses 0x03, 0x02, 0x04 and 0x05.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using LibUsbDotNet;
using LibUsbDotNet.Main;

namespace CaldeMex {
    public class SettingsManager {

        public List<SingleSetting> AllSettings = new List<SingleSetting>();


        public SettingsManager()
        {
            LoadStaticSettings();
        }

        private void LoadStaticSettings()
        {
            // Clearing first means a repeated call rebuilds the list instead of appending
            // duplicates.
            AllSettings.Clear();
            // Each option sits at its own EEPROM address; the dictionary key, not the label, is
            // the value that identifies a choice.
            var light = new SingleSetting()
            {
                Name = "Light Behavior",
                Type = SingleSetting.SettingType.Selection,
                Description = "Set the priority of the lighting information going to the stac",
                EepromAddress = 0x02
            };
            light.AddSetting(0, "Off (No Lights)");
            light.AddSetting(1, "Player Reactive Lights Only");
            light.AddSetting(2, "Game Lights Only");
            light.AddSetting(3, "Game Lights Take Priority");
            light.AddSetting(4, "Both");
            var start = new SingleSetting()
            {
                Name = "Startup Animation",
                Type = SingleSetting.SettingType.Selection,
                Description = "Sets how the startup animation lights behave.",
                EepromAddress = 0x03
            };
            start.AddSetting(0, "Off");
            start.AddSetting(1, "Count Up");
            start.AddSetting(2, "Count Down");
            start.AddSetting(3, "Code");
            start.AddSetting(4, "Flash");
            var idle = new SingleSetting()
            {
                Name = "Idle Animation",
                Type = SingleSetting.SettingType.Selection,
                Description = "Sets and animation when the user is idle",
                EepromAddress = 0x04
            };
            idle.AddSetting(0, "Off");
            idle.AddSetting(1, "Pulse");
            idle.AddSetting(2, "Up");
            idle.AddSetting(3, "Down");
            idle.AddSetting(4, "Random Panel");
            var time = new SingleSetting()
            {
                Name = "Idle Time",
                Type = SingleSetting.SettingType.Selection,
                Description = "Sets when the device believes the user to be idle",
                EepromAddress = 0x05
            };
            // Keys equal the minute counts in the labels, e.g. 120 for "2hour"; as byte constants,
            // every key must stay at or below 255 to compile.
            time.AddSetting(1, "1min");
            time.AddSetting(5, "5min");
            time.AddSetting(15, "15min");
            time.AddSetting(30, "30min");
            time.AddSetting(60, "1hour");
            time.AddSetting(120, "2hour");
            time.AddSetting(180, "3hour");


            // List order differs from build order, so "Startup Animation" comes first.
            AllSettings.Add(start);
            AllSettings.Add(light);
            AllSettings.Add(idle);
            AllSettings.Add(time);

        }

    }
}
