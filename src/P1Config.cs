namespace CaldeMex
{
    /// <summary>
    /// Player 1 pad, matched by this USB VID/PID pair.
    /// </summary>
    class P1Config : DeviceConfig
    {
        public override int DEV_VID
        {
            get { return 1240; }
        }
        public override int DEV_PID
        {
            get { return 59979; }
        }

        public override int PlayerNumber
        {
            get { return 1; }
        }
    }
}
