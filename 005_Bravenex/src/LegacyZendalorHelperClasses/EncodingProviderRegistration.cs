/*
 * Registers the code-pages encoding provider in the static constructor. Calling the empty
 * EnsureRegistered makes that constructor run.
 */
using System.Text;

namespace Bravenex.LegacyZendalorHelperClasses
{
    public static class EncodingProviderRegistration
    {
        static EncodingProviderRegistration()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public static void EnsureRegistered()
        {
            // This method is intentionally left empty.
        }
    }
}
