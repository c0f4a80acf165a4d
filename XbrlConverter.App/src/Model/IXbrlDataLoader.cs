/*
 * Loads data from an IXbrlDataLoaderSource into an Instance, reporting through the information
 * provider; all three option flags default to false.
 */
using XbrlConverter.Model.Load.Instance;

namespace XbrlConverter.Model
{
    public interface IXbrlDataLoader
    {
        void LoadData(Instance.Instance xbrl, IXbrlDataLoaderInformationProvider ip, IXbrlDataLoaderSource source,
            bool overwriteExistingValues = false, bool autoCreatePeriods = false, bool changeIds = false);
    }
}
