using System.Collections.Generic;

namespace WelvoLia.PCPOS.MideFen.MessageEngine
{
    /// <summary>
    /// Numbered fields held as text: numeric fields as their digits, binary fields as hex.
    /// </summary>
    public class ISOComponent
    {
        protected SortedDictionary<int, string> fields = new SortedDictionary<int, string>();

        /// <summary>
        /// A null value removes the field.
        /// </summary>
        public void set(int fldno, string value)
        {
            if (value == null)
                fields.Remove(fldno);
            else
                fields[fldno] = value;
        }

        public void unset(int fldno)
        {
            fields.Remove(fldno);
        }

        public bool hasField(int fldno)
        {
            return fields.ContainsKey(fldno);
        }

        /// <summary>
        /// Null when the field is absent.
        /// </summary>
        public string getString(int fldno)
        {
            return fields.TryGetValue(fldno, out string value) ? value : null;
        }

        /// <summary>
        /// The field numbers present, in ascending order.
        /// </summary>
        public IEnumerable<int> getFieldNumbers()
        {
            return fields.Keys;
        }
    }
}
