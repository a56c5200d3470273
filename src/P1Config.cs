/*
 * Supplies fixed device identifier values and player number 1 to the shared DeviceConfig logic.
 */
namespace CaldeMex
{
    class P1Config : DeviceConfig
    {
        public override int DEV_VID
        {
            get { return 0x04D8; }
        }
        public override int DEV_PID
        {
            get { return 0xEA4B; }
        }

        public override int PlayerNumber
        {
            get { return 1; }
        }
    }
}
