/*
 * Declares a property store that is read by name in several forms: a single string, typed single
 * values, arrays, nested Configuration elements, or all properties as key-value pairs. Values can
 * also be written through put.
 */
namespace WelvoLia.PCPOS.MideFen.RenvolioLogger 
{
    using System;
    using System.Collections.Generic;

    public interface Configuration
    {
        string get(string propertyName);

        string[] getAll(string propertyName);

        int[] getInts(string propertyName);

        long[] getLongs(string propertyName);

        Double[] getDoubles(string propertyName);

        bool[] getBooleans(string propertyName);

        string get(string propertyName, string defaultValue);

        /// <summary>
        /// The nullable return type lets an implementation return null for a value that is missing
        /// or unreadable. The overload below takes a default to use instead.
        /// </summary>
        int? getInt(string propertyName);

        int getInt(string propertyName, int defaultValue);

        long? getLong(string propertyName);

        long getLong(string propertyName, long defaultValue);

        double? getDouble(string propertyName);

        double getDouble(string propertyName, double defaultValue);

        bool? getBoolean(string propertyName);

        bool getBoolean(string propertyName, bool defaultValue);

        /// <summary>
        /// Returns an array, so one element name can match several nested configurations.
        /// </summary>
        Configuration[] getElement(string ElementName);

        void put(string name, object value);

        string getProperty(string name);

        KeyValuePair<string, string>[] getProperties();
    }
}
