/*
 * Controller that keeps the DTS and the instance document it works on. It also holds three
 * switches, for DTS, calculation and formula validation, each true by default.
 */
using XbrlConverter.Assertion.Taxonomy;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Formula;
using XbrlConverter.Assertion.ErrorPrint;
namespace XbrlConverter.Assertion
{
    /// <summary>
    /// This Module used to make Controller component and Model Update
    /// </summary>
    public class XbrlManager : Controller
    {
        private DTS dts;
        private InstanceDocument instance;

        public bool IsValidateDTS = true;
        public bool IsValidateCalculation = true;
        public bool IsValidateFormula = true;

        public XbrlManager(InstanceDocument xbrlInstance)
        {
            
            // A null instance is accepted and leaves both dts and instance null.
            if (xbrlInstance != null)
            {
                this.dts = xbrlInstance.Dts;
                this.instance = xbrlInstance;
            }

        }
   

        /// <summary>
        /// Static logger named after this class.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    }
}
