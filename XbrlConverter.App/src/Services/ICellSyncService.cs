/*
 * Registers and deregisters ISyncValue cells and syncs a given value.
 */
namespace XbrlConverter.Services
{
    public interface ICellSyncService
    {
        public void RegisterCell(ISyncValue obj);

        public void DeregisterCell(ISyncValue obj);

        void SyncValue(ISyncValue value);
    }
}
