/*
 * Same as the first player's config except for the product identifier and player number 2.
 */
namespace CaldeMex
{
    class P2Config : DeviceConfig
    {
        public override int DEV_VID
        {
            get { return 0x04D8; }
        }
        public override int DEV_PID
        {
            get { return 0xEA4A; }
        }

        public override int PlayerNumber
        {
            get { return 2; }
        }
    }
}
