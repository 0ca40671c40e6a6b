using System.Collections.Generic;

namespace B1CRBridge
{
    internal static class SystemSettings
    {
        /// <summary>
        /// Sales and purchasing document object types and their table codes: a document's header
        /// table is "O" + code, its line tables are code + line number, e.g. OINV and INV1.
        /// </summary>
        private static readonly Dictionary<int, string> m_objects = new Dictionary<int, string>
        {
            { 13, "INV" },
            { 14, "RIN" },
            { 15, "DLN" },
            { 16, "RDN" },
            { 17, "RDR" },
            { 18, "PCH" },
            { 19, "RPC" },
            { 20, "PDN" },
            { 21, "RPD" },
            { 22, "POR" },
            { 23, "QUT" },
            { 203, "DPI" },
            { 204, "DPO" },
            { 540000006, "PQT" }
        };

        /// <summary>
        /// Document object type to its table code.
        /// </summary>
        internal static Dictionary<int, string> GetObjects()
        {
            return m_objects;
        }
    }
}
