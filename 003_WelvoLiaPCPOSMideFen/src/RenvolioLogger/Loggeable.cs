/*
 * Declares dumping an object either to a StreamWriter with an indent, or into a StringBuilder with
 * an indent and a tableName.
 */
namespace WelvoLia.PCPOS.MideFen.RenvolioLogger
{
    using System;
    using System.IO;
    using System.Text;


    public interface Loggeable
    {
        void dump(StreamWriter p, String indent);

        void dump(StringBuilder builder, string indent, string tableName);
    }
}
