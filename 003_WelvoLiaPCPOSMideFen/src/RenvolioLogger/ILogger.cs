/*
 * Declares a sink that accepts one message string per call.
 */
namespace WelvoLia.PCPOS.MideFen.RenvolioLogger
{
	public interface ILogger
	{
		void LogMessage(string message);
	}
}
