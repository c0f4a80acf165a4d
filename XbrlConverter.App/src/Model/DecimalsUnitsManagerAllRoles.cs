/*
 * Stores decimals and unit settings on the package, then applies them to every fact of its
 * instance.
 */
using XbrlConverter.Services;

namespace XbrlConverter.Model
{
    public class DecimalsUnitsManagerAllRoles : DecimalsUnitsManager
    {
        private IDataService data;

        public DecimalsUnitsManagerAllRoles(IDataService data)
        {
            this.data = data;
        }

        public override void ChangeDecimalsAndUnit(DecimalsUnitsParameters parameters)
        {
            data.Package.SetDecimalsUnitsParameters(parameters);
            // Resolved once and reused for every monetary fact.
            var u = GetUnit(data, parameters);
            foreach (var fact in data.Package.XBRLInstance.Facts)
            {
                ChangeFactDecimalsAndUnit(data, fact, parameters, u);
            }
        }
    }
}
