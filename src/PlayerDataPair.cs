/*
 * Pairs a device config with its pad state and a 3x3 grid that places button numbers at panel
 * positions, row by row from the top. The grid starts as the all-zero default and is replaced only
 * through setPadMapping, either directly or through the four-panel or five-panel helpers, which
 * fill a layout and pass it on.
 */
namespace CaldeMex
{
    public class PlayerDataPair
    {
        public static int GRID_SIZE = 3;
        public static int[][] defaultPadMappingNone = 
        {
            new int[] { 0, 0, 0 },
            new int[] { 0, 0, 0 },
            new int[] { 0, 0, 0 }
        };
        /// <summary>
        /// Cross layout: 1 top, 3 left, 4 right, 2 bottom; setFourPanelMapping(1, 2, 3, 4) builds
        /// the same grid.
        /// </summary>
        public static int[][] defaultPadMappingFourPanel =
        {
            new int[] { 0, 1, 0 },
            new int[] { 3, 0, 4 },
            new int[] { 0, 2, 0 }
        };
        public static int[][] defaultPadMappingFivePanel =
        {
            new int[] { 1, 0, 2 },
            new int[] { 0, 3, 0 },
            new int[] { 4, 0, 5 }
        };

        /// <summary>
        /// Holds the array passed in, not a copy; before any valid mapping it is the shared static
        /// all-zero grid.
        /// </summary>
        public int[][] padMappingInt { get; private set; }

        public DeviceConfig config { get; set; } 
        public PadState state { get; set; }
        public bool IsMapped { get; set; }

        public PlayerDataPair(DeviceConfig c, PadState ps)
        {

            config = c;
            state = ps;
            padMappingInt = defaultPadMappingNone;
            IsMapped = false;
        }

        public void setFourPanelMapping(int up, int down, int left, int right)
        {
            // Fresh int arrays are zeroed, so every cell not assigned below stays 0.
            int[][] output = { new int[GRID_SIZE], new int[GRID_SIZE], new int[GRID_SIZE] };
            output[0][1] = up;
            output[1][0] = left;
            output[1][2] = right;
            output[2][1] = down;
            setPadMapping(output);
        }

        public void setFivePanelMapping(int ul, int ur, int c, int ll, int lr)
        {
            int[][] output = { new int[GRID_SIZE], new int[GRID_SIZE], new int[GRID_SIZE] };
            output[0][0] = ul;
            output[0][2] = ur;
            output[1][1] = c;
            output[2][0] = ll;
            output[2][2] = lr;
            setPadMapping(output);
        }

        /// <summary>
        /// Accepts only a non-null grid of exactly three rows of three; anything else is ignored
        /// silently, keeping the old mapping and IsMapped. Cell values are not checked.
        /// </summary>
        public void setPadMapping(int[][] newMapping)
        {
            bool validGrid = true;
          if(newMapping != null)
            {
                if(newMapping.Length == GRID_SIZE)
                {
                    for(var i = 0; i < GRID_SIZE; i++)
                    {
                        // A null row throws NullReferenceException here instead of being rejected.
                        if (newMapping[i].Length != GRID_SIZE)
                        {
                            validGrid = false;
                        }
                    }
                }
                else
                {
                    validGrid = false;
                }
            }
            else
            {
                validGrid = false;
            }

            //Save it me cap'n
            if(validGrid)
            {
                // IsMapped becomes true only here, so a failed call never marks the pair as
                // mapped.
                padMappingInt = newMapping;
                IsMapped = true;
            }
            
        }
    }
}
