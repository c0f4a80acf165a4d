/*
 * A value that can sync from another ISyncValue and exposes its XBRL context, text value and
 * concept name.
 */
using XbrlConverter.Instance;

namespace XbrlConverter.Services
{
    public interface ISyncValue
    {
        void SyncValue(ISyncValue value);
        Context XBRLInstanceContext { get; }

        string XBRLInstanceValue { get; }

        System.Xml.XmlQualifiedName XBRLInstanceConcept { get; }

    }
}
