/*
 * Builds delegates over SCAN_RESULT values: key selectors that order results by scanObjectType and
 * then by scannedObject, and a filter that picks out results equal on those two fields to a result
 * given at construction.
 */
using LorreTro.Antivirus.Interfaces;
using System;
using System.ServiceModel;


namespace Anti
{
    internal class OrderByPredicate
    {
        /// <summary>
        /// The returned delegate is the primary sort key; CreateThenByPredicate supplies the
        /// secondary key.
        /// </summary>
        public Func<SCAN_RESULT, ScanTraceType> CreateOrderByPredicate() 
        {
            return new Func<SCAN_RESULT, ScanTraceType>(OrderFunction);
        }

        public Func<SCAN_RESULT, string> CreateThenByPredicate()
        {
            return new Func<SCAN_RESULT, string>(ThenByFunction);
        }

        private ScanTraceType OrderFunction(SCAN_RESULT res)
        {
            return res.scanObjectType;
        }

        private string ThenByFunction(SCAN_RESULT res)
        {
            return res.scannedObject;
        }
    }

    internal class WherePredicate
    {
        public WherePredicate(SCAN_RESULT comp)
        { 
            m_comp = comp;
        }

        public Func<SCAN_RESULT, bool> CreatePredicate()
        {
            return new Func<SCAN_RESULT, bool>(WhereFunction);
        }

        /// <summary>
        /// True only when both scanObjectType and scannedObject equal the stored result's; string
        /// == compares ordinally and case-sensitively, and other fields are ignored.
        /// </summary>
        private bool WhereFunction(SCAN_RESULT res)
        {
            SCAN_RESULT comp = m_comp;
            if (res.scanObjectType == comp.scanObjectType && res.scannedObject == comp.scannedObject)
            {
                return true;
            }
            return false;
        }

        private SCAN_RESULT m_comp;
    }
}
