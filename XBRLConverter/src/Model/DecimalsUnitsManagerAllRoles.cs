/*
 * Applies decimals and unit to every fact in the loaded instance, whatever its table role, after
 * storing the parameters on the package. The unit is resolved once and shared by all monetary
 * facts.
 */
using XBRLConverter.Instance;
using XBRLConverter.Services;
using XBRLConverter.Taxonomy;

namespace XBRLConverter.Model
{
    public class DecimalsUnitsManagerAllRoles : DecimalsUnitsManager
    {
        IDataService data;
        public DecimalsUnitsManagerAllRoles(IDataService data)
        {
            this.data = data;
        }

        public override void ChangeDecimalsAndUnit(DecimalsUnitsParameters parameters)
        {
            data.Package.SetDecimalsUnitsParameters(parameters);
            Unit u = GetUnit(data, parameters);
            foreach (Fact f in data.Package.XBRLInstance.Facts)
            {
                ChangeFactDecimalsAndUnit(data, f, parameters, u);
            }
        }
    }
}
