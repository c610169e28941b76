namespace WelvoLia.PCPOS.MideFen.MessageEngine
{
    /// <summary>
    /// A message between the PC and the terminal; field 0 is its message type (MTI).
    /// </summary>
    public class PcPosMsg : ISOComponent
    {
        public PcPosMsg()
        {
        }

        public PcPosMsg(string mti)
        {
            setMTI(mti);
        }

        public void setMTI(string mti)
        {
            set(0, mti);
        }

        public string getMTI()
        {
            return getString(0);
        }
    }
}
