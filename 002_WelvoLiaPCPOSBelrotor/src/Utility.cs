using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace WelvoLia.PCPOS.Belrotor
{
    internal static class Utility
    {
        private static readonly HttpClient WebClient = new HttpClient();
        private static readonly PersianCalendar Persian = new PersianCalendar();

        /// <summary>
        /// Packs a digit string two digits a byte, the first digit in the high nibble. An odd count
        /// gets a 0 nibble at the start when padLeft is true, else at the end.
        /// </summary>
        internal static byte[] ConvertToBinaryCodedDecimal(bool padLeft, string digits)
        {
            if (digits.Any(c => c < '0' || c > '9'))
                throw new FormatException("Only digits can be packed as BCD.");
            if (digits.Length % 2 != 0)
                digits = padLeft ? "0" + digits : digits + "0";
            var bcd = new byte[digits.Length / 2];
            for (int i = 0; i < bcd.Length; i++)
                bcd[i] = (byte)(((digits[2 * i] - '0') << 4) | (digits[2 * i + 1] - '0'));
            return bcd;
        }

        internal static void LogPcPos(Exception exception)
        {
            Trace.TraceError(exception.ToString());
        }

        /// <summary>
        /// POSTs the JSON to the web service and deserializes its answer.
        /// </summary>
        internal static T RequestPcPosWebService<T>(string url, string json)
        {
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            using (var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = content })
            using (var response = WebClient.Send(request))
            using (var reader = new StreamReader(response.Content.ReadAsStream(), Encoding.UTF8))
            {
                response.EnsureSuccessStatusCode();
                return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
            }
        }

        internal static string GetPersianPcDate()
        {
            return PersianDate(DateTime.Now);
        }

        internal static string GetPersianPcTime()
        {
            return DateTime.Now.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads the bytes as little-endian Int16 values, two bytes each.
        /// </summary>
        internal static short[] ByteArrayToInt16Array(byte[] bytes)
        {
            var words = new short[bytes.Length / 2];
            for (int i = 0; i < words.Length; i++)
                words[i] = BinaryPrimitives.ReadInt16LittleEndian(bytes.AsSpan(2 * i, 2));
            return words;
        }

        /// <summary>
        /// Turns the terminal's date (year, month, day of week, day, hour, minute, second,
        /// millisecond) into the Solar Hijri date and time, formatted like the PC pair.
        /// </summary>
        internal static PosDateTime GetPersianPosDate(short[] words)
        {
            var dateTime = new DateTime(words[0], words[1], words[3], words[4], words[5], words[6]);
            return new PosDateTime()
            {
                Date = PersianDate(dateTime),
                Time = dateTime.ToString("HH:mm:ss", CultureInfo.InvariantCulture),
            };
        }

        /// <summary>
        /// Drops items whose JSON form equals that of an earlier item.
        /// </summary>
        internal static IEnumerable<T> Distinct<T>(IEnumerable<T> items)
        {
            return items.GroupBy(item => JsonConvert.SerializeObject(item)).Select(group => group.First());
        }

        private static string PersianDate(DateTime dateTime)
        {
            return string.Format("{0:0000}/{1:00}/{2:00}", Persian.GetYear(dateTime), Persian.GetMonth(dateTime), Persian.GetDayOfMonth(dateTime));
        }
    }

    internal static class Logger
    {
        internal static void Info(string message)
        {
            Trace.TraceInformation(message);
        }
    }
}
