/*
 * Declares an object that receives its settings as a single Configuration instance.
 */
namespace WelvoLia.PCPOS.MideFen.RenvolioLogger
{
    public interface Configurable
    {
        void setConfiguration(Configuration cfg);
    }
}
