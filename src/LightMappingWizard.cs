/*
 * Walks the user through pressing each panel in turn and records which input index the pad reports
 * for each. The constructor lays out one hidden label per panel name, shows only the first, and
 * subscribes to the pad state's change notices. Each notice while the window is visible takes the
 * first pressed index into the next mapping slot and reveals the next prompt. Once every slot is
 * filled, the mapping goes to the PlayerDataPair and DoneMapping is raised.
 */
using System;
using System.Collections.Generic;
using Eto.Forms;
using Eto.Drawing;
using System.ComponentModel;


namespace CaldeMex
{
    class LightMappingWizard : Form
    {
        public PlayerDataPair localPlayerDataPair { get; set; }
        TableLayout workingLayout;

        List<Label> allLabels = new List<Label>();

        string pressString = "Press: ";
        string[] FourPanelStrings = new string[] { "Up", "Down", "Left", "Right" };
        string[] FivePanelStrings = new string[] { "Up Left", "Up Right", "Center", "Down Left", "Down Right" };
        int currentPanelIndex = 0;

        int targetPanelIndex;
        /// <summary>
        /// mapping[i] holds the input index pressed for the i-th panel name in the active list.
        /// </summary>
        int[] mapping;


        #region Constructor, etc...
        public LightMappingWizard(PlayerDataPair pdp)
        {
            localPlayerDataPair = pdp;
            Title = "Pad Mapper";
            Resizable = true;
            ClientSize = new Size(250, 100);
            workingLayout = new TableLayout
            {
                Spacing = new Size(5, 5),
                Padding = new Padding(10, 10, 10, 10),
            };
            
            SetupFourPanel();

            Content = workingLayout;


            pdp.state.PropertyChanged += Ps_PropertyChanged;
            // Unsubscribing on close keeps the pad state from calling into a closed window.
            Closed += (sender, e) => pdp.state.PropertyChanged -= Ps_PropertyChanged;
        }
        #endregion


        public void SetupFourPanel()
        {
            targetPanelIndex = FourPanelStrings.Length;
            AddStringsToTable(FourPanelStrings);
            mapping = new int[FourPanelStrings.Length];

        }

        public void SetupFivePanel()
        {
            targetPanelIndex = FivePanelStrings.Length;
            AddStringsToTable(FivePanelStrings);
            mapping = new int[FivePanelStrings.Length];
        }

        /// <summary>
        /// Rebuilds the table with one label per panel name; the array must be non-empty, since the
        /// first label is shown straight away.
        /// </summary>
        void AddStringsToTable(string[] array)
        {
            workingLayout.Rows.Clear();
            allLabels.Clear();
            foreach (var mappingLabel in array)
            {
                var newLabel = new Label { Text = pressString + mappingLabel, Visible = false };
                newLabel.TextAlignment = TextAlignment.Center;
                newLabel.Font = new Eto.Drawing.Font(FontFamilies.Serif, 25);
                allLabels.Add(newLabel);
                workingLayout.Rows.Add(new TableRow(new TableCell(newLabel)));
            }
            allLabels[0].Visible = true;
        }

        private void Ps_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(this.Visible)
            {
                var index = localPlayerDataPair.state.FirstPressedIndex;


                if(currentPanelIndex < mapping.Length)
                {
                    // Only indices above zero count as a press.
                    if(index > 0)
                    {
                        // Rejects the index taken in the previous step, so a panel still held down
                        // does not fill two slots in a row. For example, if index 3 was taken for
                        // Up and is still held when the next change arrives, Down keeps waiting.
                        if (currentPanelIndex == 0 ||
                            (currentPanelIndex > 0 && index != mapping[currentPanelIndex - 1] )
                            )
                        {
                            mapping[currentPanelIndex] = index;
                            allLabels[currentPanelIndex].Visible = false;
                            currentPanelIndex += 1;
                        }
                    }
                }
                if (currentPanelIndex == mapping.Length)
                {
                    // The label count tells which layout is active and so which setter takes the
                    // mapping.
                    if (allLabels.Count == FourPanelStrings.Length)
                    {
                        localPlayerDataPair.setFourPanelMapping(mapping[0], mapping[1], mapping[2], mapping[3]);
                    }
                    else if(allLabels.Count == FivePanelStrings.Length)
                    {
                        localPlayerDataPair.setFivePanelMapping(mapping[0], mapping[1], mapping[2], mapping[3], mapping[4]);
                    }
                    DoneMapping?.Invoke(this, null);
                    
                }
                else
                {
                    allLabels[currentPanelIndex].Visible = true;
                }
            }

        }

        public event EventHandler<EventArgs> DoneMapping;


        
    }
}
