/*
 * Reads appSettings values on each call; MinFingerRegister throws ArgumentNullException for a
 * missing entry and FormatException for a value that is not an integer.
 */
using System.Configuration;

namespace SelveVik.Classes
{
    public static class CommonManager
    {
        public static string TCAdmission()
        {
            return ConfigurationManager.AppSettings["TCAdmission"];
        }

        public static string ErrEligibleTax()
        {
            return ConfigurationManager.AppSettings["ErrEligibleTax"];
        }

        public static int MinFingerRegister()
        {
            return int.Parse(ConfigurationManager.AppSettings["MinFingerRegister"]);
        }
    }
}
