/*
 * Wraps the function module IXVIVAN_GIS_TA_COT_RFC in one typed method that passes six strings as
 * import parameters and four typed tables by name to SAPInvoke. Each row type gives its SAP field
 * names to the SAPStructure base constructor, and its property reads and writes through the same
 * name.
 */
using System.Collections.Generic;
using SAP.Connector;

namespace ProxyCOT
{
    /// <summary>
    /// Proxy de la RFC IXVIVAN_GIS_TA_COT_RFC (lineas de la interface COT)
    /// </summary>
    public class SAPProxy : SAPClient
    {
        public void Ixvivan_Gis_Ta_Cot_Rfc(string Fecha, string P_Vkorg, string Rntrega_P, string Rntrega_V, string V_Vkorg, string W_Vkorg,
            ref LIKPUKTable E_Vbeln, ref LIKPTable Xblnr, ref LIKPUKTable I_Vbeln, ref IXVIVAN_GIS_TA_COT_INTERFACE_LINETable Result)
        {
            // The dictionary keys must match the module's parameter and table names exactly. The
            // tables go in as the caller's own objects, so rows the call adds show up in them even
            // though no ref argument is reassigned.
            SAPInvoke("IXVIVAN_GIS_TA_COT_RFC",
                new Dictionary<string, string>
                {
                    { "FECHA", Fecha }, { "P_VKORG", P_Vkorg }, { "RNTREGA_P", Rntrega_P },
                    { "RNTREGA_V", Rntrega_V }, { "V_VKORG", V_Vkorg }, { "W_VKORG", W_Vkorg }
                },
                new Dictionary<string, SAPTable>
                {
                    { "E_VBELN", E_Vbeln }, { "XBLNR", Xblnr }, { "I_VBELN", I_Vbeln }, { "RESULT", Result }
                });
        }
    }

    public class LIKPUK : SAPStructure
    {
        /// <summary>
        /// The name given to the base constructor must equal the one the property uses. The indexer
        /// looks fields up only among the names given here.
        /// </summary>
        public LIKPUK() : base("VBELN") { }

        public string Vbeln
        {
            get { return (string)this["VBELN"]; }
            set { this["VBELN"] = value; }
        }
    }

    public class LIKPUKTable : SAPTable<LIKPUK> { }

    public class LIKP : SAPStructure
    {
        public LIKP() : base("XBLNR") { }

        public string Xblnr
        {
            get { return (string)this["XBLNR"]; }
            set { this["XBLNR"] = value; }
        }
    }

    public class LIKPTable : SAPTable<LIKP> { }

    public class IXVIVAN_GIS_TA_COT_INTERFACE_LINE : SAPStructure
    {
        /// <summary>
        /// This row type has a single LINEA field that holds a whole interface line, and it has no
        /// property, so callers read the line through the string indexer.
        /// </summary>
        public IXVIVAN_GIS_TA_COT_INTERFACE_LINE() : base("LINEA") { }
    }

    public class IXVIVAN_GIS_TA_COT_INTERFACE_LINETable : SAPTable<IXVIVAN_GIS_TA_COT_INTERFACE_LINE> { }
}
