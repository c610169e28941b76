/*
 * Turns the POS reply text into a typed result. It keeps the raw text and parses it as JSON, and
 * when the root is an object it copies known property names, matched case-insensitively, onto
 * string properties. ReturnCode is stored as an integer. Names it does not know are ignored, and
 * when a name repeats the later value wins. A root that is not an object yields a result with only
 * Raw set, while malformed JSON becomes an InvalidOperationException that wraps the parser error.
 */
using System;
using System.Globalization;
using System.Text.Json;

namespace WelvoLia.PCPOS.BehPardakht
{
    public sealed class NewMellatResponse
    {
        /// <summary>
        /// Private, so instances come only from Parse.
        /// </summary>
        private NewMellatResponse(string raw)
        {
            Raw = raw;
        }

        public string Raw { get; }

        /// <summary>
        /// Stays null when the field is missing or not a plain integer, for example "abc" or 100.5.
        /// </summary>
        public int? ReturnCode { get; private set; }

        public string? ReasonCode { get; private set; }

        public string? Pan { get; private set; }

        public string? AccountNumber { get; private set; }

        public string? SerialTransaction { get; private set; }

        public string? TraceNumber { get; private set; }

        public string? TerminalNumber { get; private set; }

        public string? TransactionDate { get; private set; }

        public string? TransactionTime { get; private set; }

        public string? Amount { get; private set; }

        public string? PcId { get; private set; }

        public string? RequestId { get; private set; }

        /// <summary>
        /// The response object is created before parsing so that Raw is kept even when the root is
        /// not an object.
        /// </summary>
        public static NewMellatResponse Parse(string payload)
        {
            var response = new NewMellatResponse(payload);

            try
            {
                using var json = JsonDocument.Parse(payload);
                var root = json.RootElement;

                if (root.ValueKind != JsonValueKind.Object)
                {
                    return response;
                }

                foreach (var property in root.EnumerateObject())
                {
                    var value = ReadValueAsString(property.Value);
                    // Trimming lets a key written as " Amount " still match Amount.
                    var name = property.Name?.Trim() ?? string.Empty;

                    if (name.Equals("ReturnCode", StringComparison.OrdinalIgnoreCase))
                    {
                        // Both "ReturnCode":"100" and "ReturnCode":100 give 100, because numbers
                        // arrive as their raw text; a form such as 1e2 fails NumberStyles.Integer,
                        // and ReturnCode is left unchanged.
                        if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var code))
                        {
                            response.ReturnCode = code;
                        }
                    }
                    else if (name.Equals("ReasonCode", StringComparison.OrdinalIgnoreCase))
                    {
                        response.ReasonCode = value;
                    }
                    else if (name.Equals("PAN", StringComparison.OrdinalIgnoreCase))
                    {
                        response.Pan = value;
                    }
                    else if (name.Equals("AccountNo", StringComparison.OrdinalIgnoreCase))
                    {
                        response.AccountNumber = value;
                    }
                    else if (name.Equals("SerialTransaction", StringComparison.OrdinalIgnoreCase))
                    {
                        response.SerialTransaction = value;
                    }
                    else if (name.Equals("TraceNumber", StringComparison.OrdinalIgnoreCase))
                    {
                        response.TraceNumber = value;
                    }
                    else if (name.Equals("TerminalNo", StringComparison.OrdinalIgnoreCase))
                    {
                        response.TerminalNumber = value;
                    }
                    else if (name.Equals("TransactionDate", StringComparison.OrdinalIgnoreCase))
                    {
                        response.TransactionDate = value;
                    }
                    else if (name.Equals("TransactionTime", StringComparison.OrdinalIgnoreCase))
                    {
                        response.TransactionTime = value;
                    }
                    else if (name.Equals("Amount", StringComparison.OrdinalIgnoreCase))
                    {
                        response.Amount = value;
                    }
                    else if (name.Equals("PcID", StringComparison.OrdinalIgnoreCase))
                    {
                        response.PcId = value;
                    }
                    else if (name.Equals("RequestId", StringComparison.OrdinalIgnoreCase))
                    {
                        response.RequestId = value;
                    }
                }
            }
            catch (JsonException ex)
            {
                throw new InvalidOperationException("Invalid response payload received from Mellat POS.", ex);
            }

            return response;
        }

        /// <summary>
        /// Every kind maps to a string, so the assigned properties are never null once a field is
        /// present: JSON null becomes an empty string, numbers keep their written form such as
        /// "1.50", booleans become lowercase words, and objects or arrays stay as raw JSON text.
        /// </summary>
        private static string? ReadValueAsString(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.String:
                    return element.GetString() ?? string.Empty;
                case JsonValueKind.Number:
                    return element.GetRawText();
                case JsonValueKind.True:
                    return "true";
                case JsonValueKind.False:
                    return "false";
                case JsonValueKind.Null:
                case JsonValueKind.Undefined:
                    return string.Empty;
                default:
                    return element.GetRawText();
            }
        }
    }
}
