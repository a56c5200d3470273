/*
 * Builds the main window that shows live sensor state for two player pads, a panel of device
 * settings and a menu of device and mapping commands. The constructor loads and re-saves program
 * settings, hooks the connect and disconnect events, applies any saved pad mappings, builds the
 * layout and then starts one polling thread per player. The threads share a static running flag
 * and one lock around USB reads, open attempts and bootloader commands; each reads input into
 * PadState, which the labels bind to, and sends back changed light state. A device connecting
 * fills the shared settings dropdowns from that device, and Save Settings writes the dropdown
 * values back to each connected device. Mapping changes are saved and the program relaunches
 * itself so the pad grids are rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Eto.Drawing;
using Eto.Forms;
using LibUsbDotNet;
using System.Linq.Expressions;

namespace CaldeMex
{
    public class MainForm : Form
    {
        /// <summary>
        /// Loaded in the constructor; the mapping flags and pad mappings are read from here and
        /// written back by the mapping handlers before a relaunch.
        /// </summary>
        ProgramSettings currentProgramSettings;

        /// <summary>
        /// Each player pairs a device config (connection state and device calls) with a PadState
        /// (sensor and light data the labels bind to); the config subtype fixes the identifiers and
        /// player number.
        /// </summary>
        PlayerDataPair p1 = new PlayerDataPair(new P1Config(), new PadState());
        PlayerDataPair p2 = new PlayerDataPair(new P2Config(), new PadState());
        SettingsManager smSettings = new SettingsManager();
        /// <summary>
        /// Keyed by each setting's EepromAddress, one dropdown per setting; both players share
        /// these dropdowns, and Dictionary.Add throws if two settings have the same address.
        /// </summary>
        Dictionary<byte, DropDown> dUserSettingsDropdown = new Dictionary<byte, DropDown>();

        List<Thread> threadList = new List<Thread>();
        /// <summary>
        /// Static, so every polling thread reads the same flag; it is set true before the threads
        /// start and false to make their loops end.
        /// </summary>
        static bool running;
        object usbLock = new object();

        public MainForm()
        {
            currentProgramSettings = ProgramSettings.LoadSettings();
            currentProgramSettings.SaveSettings(); // write to settings file to make sure all settings are stored there

            p1.config.DeviceConnected += new EventHandler(DeviceConnected);
            p2.config.DeviceConnected += new EventHandler(DeviceConnected);
            p1.config.DeviceDisconnected += new EventHandler(DeviceDisconnected);
            p2.config.DeviceDisconnected += new EventHandler(DeviceDisconnected);

            // Without the flag the pair's mapping is left as constructed, and IsMapped later
            // decides whether the group box shows the pad grid or the pad-type chooser.
            if (currentProgramSettings.isPlayer1Mapped)
                p1.setPadMapping(currentProgramSettings.player1PadMapping);

            if (currentProgramSettings.isPlayer2Mapped)
                p2.setPadMapping(currentProgramSettings.player2PadMapping);

            Title = "stac util";
            ClientSize = new Size(650, 250);

            GroupBox settingsGroupBox = new GroupBox { Text = "Settings" };
            TableLayout settingsPanelLayout = new TableLayout()
            {
                Spacing = new Size(5, 5),
                Padding = new Padding(10, 10, 10, 10)
            };

            // Fills dUserSettingsDropdown before the polling threads start, so a device that
            // connects always finds its dropdowns when its settings are loaded.
            LoadAllSettingsIntoLayout(settingsPanelLayout);

            settingsGroupBox.Content = settingsPanelLayout;

            TableLayout settingsOverallLayout = new TableLayout()
            {
                Rows =
                {
                    new TableRow(
                        new TableCell(settingsGroupBox, true)
                    ),
                    new TableRow(
                        new TableCell(MakeSettingsButtonLayout(), true)
                    ),
                    null
                }
            };

            // One third of the client width, so 650 gives 216 after integer division.
            settingsOverallLayout.Width = ClientSize.Width / 3;

            Scrollable settingsScrollable = new Scrollable
            {
                Content = settingsOverallLayout,
                Border = BorderType.None
            };

            // Three columns scaled equally: player 1 pad, player 2 pad, settings.
            var layout = TableLayout.HorizontalScaled(MakePadGroupBox(p1), MakePadGroupBox(p2), settingsScrollable);

            Content = layout;

            Command quitCommand = new Command { MenuText = "Quit", Shortcut = Application.Instance.CommonModifier | Keys.Q };
            quitCommand.Executed += (sender, e) => ExitApp();

            Command aboutCommand = new Command { MenuText = "About..." };

            aboutCommand.Executed += (sender, e) => new AboutDialog().ShowDialog(this);
            Command bootloaderCommand = new Command { MenuText = "Send to Bootloader" };
            bootloaderCommand.Executed += BootloaderCommand_Executed;
            Command resetSettingsCommand = new Command { MenuText = "Reset Program Settings" };
            resetSettingsCommand.Executed += ResetSettingsCommand_Executed;
            Command defaultDeviceSettingsCommand = new Command { MenuText = "Set Device Defaults" };
            defaultDeviceSettingsCommand.Executed += DeviceDefaultsCommand_Executed;

            Command map4P1 = new Command { MenuText = "Player 1" };
            map4P1.Executed += (sender, e) => SetupMappingForm(p1, false);

            Command map5P1 = new Command { MenuText = "Player 1" };
            map5P1.Executed += (sender, e) => SetupMappingForm(p1, true);

            LightMappingWizard wizard = new LightMappingWizard(p2); // only ensures that the form will load first time
            wizard.DoneMapping += new EventHandler<EventArgs>(Wizard_DoneMapping);

            Command map4P2 = new Command { MenuText = "Player 2" };
            map4P2.Executed += (sender, e) => SetupMappingForm(p2, false);

            Command map5P2 = new Command { MenuText = "Player 2" };
            map5P2.Executed += (sender, e) => SetupMappingForm(p2, true);

            Closing += new EventHandler<System.ComponentModel.CancelEventArgs>(MainForm_Closing);

            Menu = new MenuBar
            {
                Items =
                {
                    new ButtonMenuItem { Text = "&File", Items = { bootloaderCommand, resetSettingsCommand, defaultDeviceSettingsCommand } },
                    new ButtonMenuItem { Text = "Map &4 Panel", Items = { map4P1 , map4P2 } },
                    new ButtonMenuItem { Text = "Map &5 Panel", Items = { map5P1 , map5P2 } }

                },
                QuitItem = quitCommand,
                AboutItem = aboutCommand
            };

            // Started last, after every binding and dropdown exists, so no connect event can run
            // against a half-built window.
            StartPollingThread();
        }
        
        /// <summary>
        /// Stores the built-in four- or five-panel mapping for whichever player the config type
        /// identifies, marks it mapped, then ResetProgram saves and relaunches; a config that is
        /// neither type stores nothing but still relaunches.
        /// </summary>
        private void SetDefaultMapping(PlayerDataPair pdp, bool isFivePanel)
        {
            if (pdp.config is P1Config)
            {
                currentProgramSettings.player1PadMapping = isFivePanel ? PlayerDataPair.defaultPadMappingFivePanel : PlayerDataPair.defaultPadMappingFourPanel;
                currentProgramSettings.isPlayer1Mapped = true;
            }
            else if (pdp.config is P2Config)
            {
                currentProgramSettings.player2PadMapping = isFivePanel ? PlayerDataPair.defaultPadMappingFivePanel : PlayerDataPair.defaultPadMappingFourPanel;
                currentProgramSettings.isPlayer2Mapped = true;
            }

            ResetProgram();
        }

        private void StartPollingThread()
        {

            // The lambdas capture this form's p1, p2 and usbLock, so both threads serialize on the
            // same lock object.
            Thread threadP1 = new Thread(() => ThreadProc(p1, usbLock));
            Thread threadP2 = new Thread(() => ThreadProc(p2, usbLock));

            // Set before Start so neither thread sees false on its first check and exits at once.
            running = true;

            threadP1.Start();
            threadP2.Start();

            threadList.Add(threadP1);
            threadList.Add(threadP2);
        }

        /// <summary>
        /// Clears the flag and blocks the calling thread until every polling thread has ended; a
        /// thread inside its two-second sleep takes up to that long to notice.
        /// </summary>
        private void StopPollingThreads()
        {
            running = false;

            foreach (Thread t in threadList)
                if (t != null)
                    while (t.IsAlive)
                        t.Join(10); // 10 ms timeout
        }

        /// <summary>
        /// Per-player loop: while connected, read input under the lock, update PadState and send
        /// lights only when PadState reports a new light state; while disconnected, clear the state
        /// and try to open the device, sleeping two seconds after a failed try so retries do not
        /// spin.
        /// </summary>
        private static void ThreadProc(PlayerDataPair player, object oUsbLock)
        {
            while (running)
            {
                if (player.config.Connected)
                {
                    byte[] inputState;

                    lock (oUsbLock)
                    {
                        inputState = player.config.GetInputState();
                    }

                    // Only the USB read needs the lock; the state update runs outside it so the
                    // other player's thread is not held up.
                    player.state.SetSensorState(inputState);

                    if (player.state.NewLightState)
                    {
                        player.config.SendLightState(player.state.GetLightState());
                    }
                }
                else
                {
                    player.state.ResetState();

                    lock (oUsbLock)
                    {
                        player.config.TryOpen();
                    }

                    // A successful open skips the sleep, so the next pass starts reading input at
                    // once.
                    if (!player.config.Connected)
                        Thread.Sleep(2000);
                }
            }
        }

        /// <summary>
        /// Builds x =&gt; (object)x.propertyName at run time so bindings can name properties by
        /// string; for "Connected" on DeviceConfig the bool is boxed by the Convert node, and
        /// Expression.Property throws if T has no such property.
        /// </summary>
        public static Expression<Func<T, object>> GetPropertySelector<T>(string propertyName)
        {
            var parameter = Expression.Parameter(typeof(T), "x");
            var body = Expression.Convert(Expression.Property(parameter, propertyName), typeof(object));
            return Expression.Lambda<Func<T, object>>(body, parameter);
        }

        private CheckBox MakeLightCheck(string propName, object dataContext)
        {
            return MakeLightCheck(propName, propName, dataContext);
        }

        private CheckBox MakeLightCheck(string humanName, string propName, object dataContext)
        {
            var c = new CheckBox { Text = humanName };
            // Binds Checked to the PadState property named propName; the DataContext set next
            // supplies the actual object.
            c.BindDataContext(t => t.Checked, Binding.Property<PadState, object>(GetPropertySelector<PadState>(propName)));
            c.DataContext = dataContext;
            return c;
        }

        private Label MakeInputLabel(string propName, object dataContext)
        {
            return MakeInputLabel(propName, propName, dataContext);
        }

        private Label MakeInputLabelBlank(string propName, object dataContext)
        {
            return MakeInputLabel("", propName, dataContext);
        }
        private Label MakeInputLabel(string humanName, string propName, object dataContext)
        {
            var c = new Label { TextAlignment = TextAlignment.Center };
            // The bound value is cast to bool, so propName must name a bool PadState property;
            // true shows green and false dark gray.
            c.BindDataContext(t => t.BackgroundColor, Binding.Property<PadState, object>(GetPropertySelector<PadState>(propName)).Convert((val) => ((bool)val) ? Colors.Green : Colors.DarkGray));
            c.Text = humanName;
            c.DataContext = dataContext;
            c.Width = 5;
            return c;
        }

        /// <summary>
        /// Builds a 3x3 grid for one button: four sensor labels (up, left, right, down) around the
        /// button number, each bound to the button's property name plus a sensor suffix; the
        /// corners stay empty.
        /// </summary>
        private TableLayout MakePanelLayout(PlayerDataPair p, int btnIndex, string checkboxName = "", string lightName = "")
        {
            if (lightName != null && lightName.Length > 0)
                MakeLightCheck(checkboxName, lightName, p.state);

            // Hidden unless the showButtonNumbers program setting is on.
            var num = new Label
            {
                Text = btnIndex.ToString(),
                TextAlignment = TextAlignment.Center,
                Visible = currentProgramSettings.showButtonNumbers
            };

            string propName = PadState.GetPropertyNameFromButtonIndex(btnIndex);

            TableLayout panelTable = new TableLayout()
            {
                Rows =
                {
                    new TableRow(
                        null,
                        new TableCell(MakeInputLabelBlank(propName+PadState.SENSOR_UP, p.state),true), // the true tells it to take up empty space
                        null
                        ),
                    new TableRow(
                        MakeInputLabelBlank(propName+PadState.SENSOR_LEFT, p.state),
                        num,
                        MakeInputLabelBlank(propName+PadState.SENSOR_RIGHT, p.state)
                        ),
                    new TableRow(
                        null,
                        new TableCell(MakeInputLabelBlank(propName+PadState.SENSOR_DOWN, p.state),true),
                        null
                        )
                }
            };
            // All three rows scale so the sensor labels share the height evenly.
            panelTable.Rows[0].ScaleHeight = true;
            panelTable.Rows[1].ScaleHeight = true;
            panelTable.Rows[2].ScaleHeight = true;
            return panelTable;
        }


        /// <summary>
        /// Builds one player's group box: connection label, version label, then either the pad grid
        /// from padMappingInt or the pad-type chooser when no mapping is stored.
        /// </summary>
        private GroupBox MakePadGroupBox(PlayerDataPair p)
        {
            GroupBox gb = new GroupBox() { Text = "Player " + p.config.PlayerNumber + " State" };

            var gbLabel = new Label { TextAlignment = TextAlignment.Center };
            // Both bindings read Connected from p.config, which becomes the DataContext below.
            gbLabel.BindDataContext(t => t.Text, Binding.Property<DeviceConfig, bool>(s => s.Connected).Convert((val) => val ? "Connected" : "Disconnected"));
            gbLabel.BindDataContext(t => t.TextColor, Binding.Property<DeviceConfig, bool>(s => s.Connected).Convert((val) => val ? Colors.Green : SystemColors.DisabledText));
            gbLabel.DataContext = p.config;

            TableLayout panelTable = new TableLayout();

            panelTable.Spacing = new Size(5, 5); // space between cells

            //For each row in the settings array...
            for (int row = 0; row < p.padMappingInt.Length; row++)
            {
                //Create row
                TableRow trow = new TableRow();

                //For each cell in the settings array...
                for (int col = 0; col < p.padMappingInt[row].Length; col++)
                {
                    //Create cell
                    TableCell cell = null;

                    //If the label index is 0, make it blank & blocked
                    if (p.padMappingInt[row][col] == 0 || p.padMappingInt[row][col] > PadState.BUTTON_MAX)
                    {
                        // Index 0 or above BUTTON_MAX leaves an empty cell that still holds its
                        // column, so a row of {0, 3, 0} gives blank, button 3, blank when
                        // BUTTON_MAX is at least 3.
                        cell = null;
                    }
                    else
                    {
                        cell = MakePanelLayout(p, p.padMappingInt[row][col]);
                        // Button cells share the row width evenly.
                        cell.ScaleWidth = true;
                    }

                    //Add cell to row
                    trow.Cells.Add(cell);
                }

                trow.ScaleHeight = true;

                //Add row to table panel (overall GUI)
                panelTable.Rows.Add(trow);
            }

            Label deviceVerLabel = MakeVersionLabel(p, "Version", "");

            GroupBox deviceTypeGroupBox = new GroupBox { Text = "What kind of Pad is this?" };
            TableLayout typePanelLayout = new TableLayout() { Spacing = new Size(5,5) };

            Button btn4Panel = new Button { Text = "4 Panel" };
            // Either button stores the matching default mapping and relaunches through
            // SetDefaultMapping.
            btn4Panel.Click += (sender, e) => SetDefaultMapping(p, false);

            Button btn5Panel = new Button { Text = "5 Panel" };
            btn5Panel.Click += (sender, e) => SetDefaultMapping(p, true);

            typePanelLayout.Rows.Add(TableRow.Scaled(new TableCell(btn4Panel, true), new TableCell(btn5Panel, true)));
            deviceTypeGroupBox.Content = typePanelLayout;

            TableLayout layout = new TableLayout()
            {
                Rows =
                {
                    new TableRow(gbLabel),
                    new TableRow(deviceVerLabel),
                }
             };

            if(p.IsMapped)
                layout.Rows.Add(panelTable);
            else
            {
                // One-way from Connected to Visible with false as both default values, so the
                // chooser shows only while this player's device is connected.
                deviceTypeGroupBox.BindDataContext(t => t.Visible, Binding.Property<DeviceConfig, bool>(s => s.Connected), DualBindingMode.OneWay,false,false);
                deviceTypeGroupBox.DataContext = p.config;
                layout.Rows.Add(deviceTypeGroupBox);
            }

            gb.Content = layout;

            return gb;
        }

        /// <summary>
        /// Binds the label text to the DeviceConfig property named by property; with prefix "" and
        /// a value of 5 the text is " Version: 5", and a null value leaves only " Version: ".
        /// </summary>
        private Label MakeVersionLabel(PlayerDataPair p, string property, string prefix)
        {
            Label versionLabel = new Label
            {
                TextAlignment = TextAlignment.Center
            };
            versionLabel.BindDataContext(t => t.Text,
                    Binding.Property<DeviceConfig, object>(GetPropertySelector<DeviceConfig>(property)).
                            Convert(val => prefix + " Version: " + val?.ToString()));

            // Grays the version text while the device is disconnected.
            versionLabel.BindDataContext(t => t.TextColor, Binding.Property<DeviceConfig, bool>(s => s.Connected).Convert((val) => val ? SystemColors.ControlText : SystemColors.DisabledText));
            versionLabel.DataContext = p.config;

            return versionLabel;
        }


        private TableLayout MakeSettingsButtonLayout()
        {
            Button resetDeviceBtn = new Button { Text = "Restart Device" };
            resetDeviceBtn.Click += ResetDeviceBtn_Click;

            Button saveSettingsBtn = new Button { Text = "Save Settings" };
            saveSettingsBtn.Click += SaveSettingsBtn_Click;

            TableLayout overallLayout = new TableLayout()
            {
                Spacing = new Size(5, 5),
                Padding = new Padding(5),
                Rows =
                {
                    new TableRow(
                        resetDeviceBtn,
                        saveSettingsBtn,
                        null)
                }
            };
            return overallLayout;
        }

        /// <summary>
        /// Does nothing unless the device is connected; otherwise writes every setting whose
        /// dropdown has a byte key selected, then restarts the device once after all writes.
        /// </summary>
        private void SaveSettingsToDevice(DeviceConfig dev)
        {
            if (dev.Connected)
            {
                foreach (SingleSetting s in smSettings.AllSettings)
                {
                    byte settingAddress = s.EepromAddress;
                    byte settingValue = 0;

                    // SelectedKey is the setting key as a string, so "3" writes 3; a dropdown
                    // cleared by a disconnect has no key, TryParse fails and that setting is left
                    // unwritten.
                    if (byte.TryParse(dUserSettingsDropdown[s.EepromAddress].SelectedKey, out settingValue))
                    {
                        dev.SetSetting(settingAddress, settingValue);
                    }
                }

                dev.RestartDevice();
            }
        }

        /// <summary>
        /// One set of dropdowns feeds both calls, so both connected devices receive the same
        /// values.
        /// </summary>
        private void SaveSettingsBtn_Click(object sender, EventArgs e)
        {
            SaveSettingsToDevice(p1.config);
            SaveSettingsToDevice(p2.config);
        }

        private void ResetDeviceBtn_Click(object sender, EventArgs e)
        {
            p1.config.RestartDevice();
            p2.config.RestartDevice();
        }


        private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Console.WriteLine("Closing event.");
            // Polling threads must end before the window goes; this blocks the UI thread until
            // they do.
            StopPollingThreads();
        }

        /// <summary>
        /// Clears every dropdown, whichever device dropped, because the dropdowns are shared by
        /// both players.
        /// </summary>
        private void DeviceDisconnected(object sender, EventArgs e)
        {
            foreach(var kvp in dUserSettingsDropdown)
            {
                // Eto controls must be changed on the UI thread, so each clear is queued with
                // AsyncInvoke.
                Application.Instance.AsyncInvoke(() =>
                {
                    kvp.Value.SelectedIndex = -1;
                });
            }
        }

        public void LoadAllSettingsIntoLayout(TableLayout layout)
        {
            foreach (SingleSetting s in smSettings.AllSettings)
            {
                AddSettingToPanel(layout, s);
            }
        }

        /// <summary>
        /// Each entry of setting.AllSettings becomes an item with the value as text and the key's
        /// string as its key, the form that SaveSettingsToDevice parses back to a byte.
        /// </summary>
        private void AddSettingToPanel(TableLayout layout, SingleSetting setting)
        {
            var label = new Label { Text = setting.Name, ToolTip = setting.Description };
            var dropdown = new DropDown();

            foreach (var kvp in setting.AllSettings)
            {
                dropdown.Items.Add(kvp.Value, kvp.Key.ToString());
            }

            layout.Rows.Add(new TableRow(
                new TableCell(label, false),
                new TableCell(dropdown, false)
            ));

            dUserSettingsDropdown.Add(setting.EepromAddress, dropdown);
        }

        /// <summary>
        /// Shuts down the USB library, closes both devices, closes the window (which raises Closing
        /// and stops the polling threads) and then ends the process with exit code 1.
        /// </summary>
        private void ExitApp()
        {
            UsbDevice.Exit();

            p1.config.CloseDevice();
            p2.config.CloseDevice();

            Close();
            Environment.Exit(1);
        }

        /// <summary>
        /// The wizard is set up and shown only when this player's device is connected; otherwise
        /// the command does nothing, and completion goes to Wizard_DoneMapping.
        /// </summary>
        private void SetupMappingForm(PlayerDataPair pdp, bool isFivePanel)
        {
            LightMappingWizard wizard = new LightMappingWizard(pdp);
            wizard.DoneMapping += new EventHandler<EventArgs>(Wizard_DoneMapping);

            if (pdp.config.Connected)
            {
                if (isFivePanel)
                    wizard.SetupFivePanel();            // Setup 
                else
                    wizard.SetupFourPanel();            // Setup 

                wizard.Show();                          // Show
            }
        }

        /// <summary>
        /// Copies the wizard's mapping into the settings for the matching player, then saves and
        /// relaunches; ResetProgram runs even when the sender is not a wizard.
        /// </summary>
        private void Wizard_DoneMapping(object sender, EventArgs e)
        {
            if (sender is LightMappingWizard)       // We know it's a wizard so we can cast it 
            {
                LightMappingWizard wizard = (LightMappingWizard)sender;

                if (wizard.localPlayerDataPair.config is P1Config)
                {
                    currentProgramSettings.player1PadMapping = wizard.localPlayerDataPair.padMappingInt;
                    currentProgramSettings.isPlayer1Mapped = true;
                }
                else if (wizard.localPlayerDataPair.config is P2Config)
                {
                    currentProgramSettings.player2PadMapping = wizard.localPlayerDataPair.padMappingInt;
                    currentProgramSettings.isPlayer2Mapped = true;
                }
            }

            ResetProgram();
        }

        /// <summary>
        /// Saves first so the new process loads the new mapping, starts a fresh copy of the entry
        /// assembly, then ends this one through ExitApp.
        /// </summary>
        private void ResetProgram()
        {
            currentProgramSettings.SaveSettings();

            System.Diagnostics.Process.Start(System.Reflection.Assembly.GetEntryAssembly().Location);
            ExitApp();
        }

        /// <summary>
        /// Only connected devices are reset to their defaults; the dropdowns are not refreshed
        /// here.
        /// </summary>
        private void DeviceDefaultsCommand_Executed(object sender, EventArgs e)
        {
            if (p1.config.Connected)
            {
                p1.config.ResetToDefaults();
            }

            if (p2.config.Connected)
            {
                p2.config.ResetToDefaults();
            }
        }

        /// <summary>
        /// A null read leaves the dropdown as is; otherwise the value's string becomes the selected
        /// key, so 2 selects the item keyed "2", queued to the UI thread.
        /// </summary>
        public void LoadSettingFromDevice(DeviceConfig device, SingleSetting setting)
        {
            byte? currentVal = device.LoadSetting(setting.EepromAddress);

            if (currentVal != null && dUserSettingsDropdown.ContainsKey(setting.EepromAddress))
            {
                Application.Instance.AsyncInvoke(() =>
                {
                    dUserSettingsDropdown[setting.EepromAddress].SelectedKey = currentVal.ToString();
                });
            }
        }

        public void LoadAllSettingsFromDevice(DeviceConfig device)
        {
            foreach (SingleSetting s in smSettings.AllSettings)
            {
                LoadSettingFromDevice(device, s);
            }
        }

        /// <summary>
        /// Loads from whichever device connected; when both connect, the later load decides what
        /// the shared dropdowns show.
        /// </summary>
        private void DeviceConnected(object sender, EventArgs e)
        {
            if (sender != null && sender is DeviceConfig)
            {
                LoadAllSettingsFromDevice((DeviceConfig)sender);
            }

            return;
        }

        /// <summary>
        /// Replaces the settings with fresh defaults and saves them; the current window keeps its
        /// layout until the next launch.
        /// </summary>
        private void ResetSettingsCommand_Executed(object sender, EventArgs e)
        {
            currentProgramSettings = new ProgramSettings();
            currentProgramSettings.SaveSettings();
        }

        /// <summary>
        /// Held under usbLock so neither polling thread uses a device mid-command.
        /// </summary>
        private void BootloaderCommand_Executed(object sender, EventArgs e)
        {
            lock (usbLock)
            {
                p1.config.SendToBootloader();
                p2.config.SendToBootloader();
            }
        }
    }
}
