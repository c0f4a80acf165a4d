/*
 * Cells expose their instance context, concept and value through ISyncValue, and ICellSyncService
 * registers such cells and synchronizes a value among them.
 */
using System.Xml;
using XBRLConverter.Instance;

namespace XBRLConverter.Services
{
    public interface ISyncValue
    {
        void SyncValue(ISyncValue value);

        Context XBRLInstanceContext { get; }
        string XBRLInstanceValue { get; }
        XmlQualifiedName XBRLInstanceConcept { get; }
    }

    /// <summary>
    /// Сервис для синхронизации значений в ячейках
    /// </summary>
    public interface ICellSyncService
    {
        void RegisterCell(ISyncValue obj);
        
        void DeregisterCell(ISyncValue obj);

        void SyncValue(ISyncValue value);
    }

}
