/*
 * Holds static identification strings for the library: release date, version code and runtime
 * type.
 */
using System;

namespace WelvoLia.PCPOS.BehPardakht
{
    public class Globals
    {
        public Globals()
        {
        }

        public static String DllReleaseDate = "1404/06/18";

        public static String dllVersion = "010442";

        public static String dllType = ".NET";
    }
}
