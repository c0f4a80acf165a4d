using System.Collections.Generic;
using System.Xml;
using XBRLConverter.Instance;

namespace XBRLConverter.Services
{
    /// <summary>
    /// Ключ ячейки
    /// </summary>
    public class SyncCellKey
    {
        /// <summary>
        /// Создание экземпляра ключа
        /// </summary>
        /// <param name="xBRLInstanceContext">Контекст ячейки</param>
        /// <param name="xBRLInstanceConcept">Показатель ячейки</param>
        public SyncCellKey(Instance.Context xBRLInstanceContext, XmlQualifiedName xBRLInstanceConcept)
        {
            // The key captures the context and concept once, and they cannot be set from outside,
            // so the key does not change while it is stored in a dictionary.
            XBRLInstanceContext = xBRLInstanceContext;
            XBRLInstanceConcept = xBRLInstanceConcept;
        }

        /// <summary>
        /// Создание экземпляра ключа на основании значения, которое его использует
        /// </summary>
        /// <param name="value">Значение, на основании которого будет создан экземпляр ключа</param>
        public SyncCellKey(ISyncValue value)
        {
            // This is a snapshot of the cell's binding. If the cell's context or concept changes
            // after RegisterCell, DeregisterCell builds a different key and misses the old entry,
            // unless the new pair is equal to the old one.
            XBRLInstanceContext = value.XBRLInstanceContext;
            XBRLInstanceConcept = value.XBRLInstanceConcept;
        }

        /// <summary>
        /// Контекст ячейки
        /// </summary>
        public Instance.Context XBRLInstanceContext { get; private set; }

        /// <summary>
        /// Показатель ячейки
        /// </summary>
        public XmlQualifiedName XBRLInstanceConcept { get; private set; }

        /// <summary>
        /// Сравнение ключа с другим ключом
        /// </summary>
        /// <param name="obj">Ключ, с которым следует произвести сравнение</param>
        /// <returns>Если ключи равны, вернет True</returns>
        public override bool Equals(object obj)
        {
            // Keys are equal when both the context and the concept are equal by their default
            // comparers. A null in the same place on both sides counts as equal.
            var key = obj as SyncCellKey;
            return key != null &&
                   EqualityComparer<Instance.Context>.Default.Equals(XBRLInstanceContext, key.XBRLInstanceContext) &&
                   EqualityComparer<XmlQualifiedName>.Default.Equals(XBRLInstanceConcept, key.XBRLInstanceConcept);
        }

        /// <summary>
        /// Получение хэша для ключа
        /// </summary>
        /// <returns>Возвращает целочисленное значение</returns>
        public override int GetHashCode()
        {
            // The hash combines the same two parts that Equals compares, so equal keys hash
            // equally. The products wrap on overflow in the default unchecked context, and a null
            // part contributes 0.
            var hashCode = 1046037207;
            hashCode = hashCode * -1521134295 + EqualityComparer<Instance.Context>.Default.GetHashCode(XBRLInstanceContext);
            hashCode = hashCode * -1521134295 + EqualityComparer<XmlQualifiedName>.Default.GetHashCode(XBRLInstanceConcept);
            return hashCode;
        }
    }


    /// <summary>
    /// Пустышка сервиса синхронизации ячеек
    /// </summary>
    public class DummyCellSyncService : ICellSyncService
    {
        /// <summary>
        /// Пустышка метода Deregister
        /// </summary>
        /// <param name="obj"></param>
        public void DeregisterCell(ISyncValue obj)
        {
        }

        /// <summary>
        /// Пустышка метода Register
        /// </summary>
        /// <param name="obj"></param>
        public void RegisterCell(ISyncValue obj)
        {
        }

        /// <summary>
        /// Пустышка метода Sync
        /// </summary>
        public void SyncValue(ISyncValue value)
        {
        }
    }

    /// <summary>
    /// Keeps cells that show the same fact, meaning the same context and concept, in step. A value
    /// set in one cell is pushed to every other live cell with that key. Cells are held only
    /// through weak references, so this service never keeps a cell alive.
    /// </summary>
    public class CellSyncService : BaseService, ICellSyncService
    {
        /// <summary>
        /// Карта соотвествия ключей привязок ячеекм и самих ячеек
        /// </summary>
        private Dictionary<SyncCellKey, HashSet<System.WeakReference>> dictCellsByContext = new Dictionary<SyncCellKey, HashSet<System.WeakReference>>();

        /// <summary>
        /// Метод возвращает ссылку на набор ячеек по привязке
        /// </summary>
        /// <param name="key">Привязка</param>
        /// <returns>Набор ячеек</returns>
        private HashSet<System.WeakReference> getCellsByKey(SyncCellKey key)
        {
            HashSet<System.WeakReference> result;  // Ссылка на набор ячеек

            // Пытаемся получить
            if (!dictCellsByContext.TryGetValue(key, out result))
            {
                // Набора ячеек не найдено - возвращаем пустой набор
                result = new HashSet<System.WeakReference>();
            }

            // For an unknown key, the empty set returned here is not stored. Removals from it have
            // no effect, and lookups never add keys.
            return result;
        }

        /// <summary>
        /// Добавление ячейки
        /// </summary>
        /// <param name="value">Значение связываемой ячейки</param>
        private void AddCell(ISyncValue value)
        {
            // Выделяем привязку для ячейки
            SyncCellKey key = new SyncCellKey(value);

            HashSet<System.WeakReference> hs; // Ссылка на хеш-таблицу

            // Пытаемся найти набор ячеек
            if (!dictCellsByContext.TryGetValue(key, out hs))
            {
                // Если и правда не нашли, то создадим пустой набор
                hs = new HashSet<System.WeakReference>();
                // Sets are not removed when they become empty. The map shrinks only on
                // PackageSetNull.
                dictCellsByContext.Add(key, hs);
            }

            // И в набор добавляем слабую ссылку на наше значение. Это нужно, чтобы в случае удаления таблицы, не надо было следить за тем, какие ячейки мы занесли в этот набор
            hs.Add(new System.WeakReference(value));
        }

        /// <summary>
        /// Регистрация ячейки в сервисе синхронизации
        /// </summary>
        /// <param name="value">Ячейка, которую требуется зарегистрировать</param>
        public void RegisterCell(ISyncValue value)
        {
            // WeakReference compares by reference, so the set cannot spot a second reference to
            // the same cell. Deregistering first keeps a cell from being listed, and updated,
            // twice.
            DeregisterCell(value);

            AddCell(value);
        }

        /// <summary>
        /// Синхронизация значений ячеек
        /// </summary>
        /// <param name="value">Значение ячейки - источника изменений. Данная ячейка НЕ будет обновлена</param>
        public void SyncValue(ISyncValue value)
        {
            // Выделяем привязку для ячейки - источника обновления
            SyncCellKey cellKey = new SyncCellKey(value);

            // Получаем все ячейки, имеющих ту же привязку
            HashSet<System.WeakReference> hsCells = getCellsByKey(cellKey);
            // The loop runs over a copy, so it stays valid if a cell's SyncValue call registers or
            // deregisters cells under this key.
            List<System.WeakReference> lstCells = new List<System.WeakReference>(hsCells);

            // Для ячеек, которые "умерли", необходимо исключить их из списка. Данный список накапливается по мере перебора набора ячеек
            HashSet<System.WeakReference> hsRemove = null;

            foreach (System.WeakReference item in lstCells)
            {
                // The check against value below is a reference comparison, so only the source
                // instance itself is skipped.
                ISyncValue isv;


                // Пытаемся получить живую ссылку на ячейку
                if ((isv = item.Target as ISyncValue) != null)
                {
                    // Если ячейка не является источником изменений, устанавливаем ей значение источника
                    if (isv != value)
                        isv.SyncValue(value);
                }
                else
                {
                    // Не получилось - значит, старая ячейка удалена. Нужно не забыть добавить ячейку в список на удаление
                    if (hsRemove == null)
                        hsRemove = new HashSet<System.WeakReference>();

                    hsRemove.Add(item);
                }
            }

            // Проверяем необходимость удаления "старых" ячеек
            if (hsRemove != null)
            {
                // Удаляем в цикле, чтобы не удалить ячейку, на которую сейчас ссылается цикл
                foreach (System.WeakReference item in hsRemove)
                    hsCells.Remove(item);
            }
        }

        /// <summary>
        /// Метод удаления ячейки из сервиса синхронизации
        /// </summary>
        /// <param name="value">Удаляемая ячейка</param>
        public void DeregisterCell(ISyncValue value)
        {
            // Выделяем привязку для ячейки - источника обновления
            SyncCellKey cellKey = new SyncCellKey(value);

            // Получаем все ячейки, имеющих ту же привязку
            HashSet<System.WeakReference> hsOld = getCellsByKey(cellKey);

            // Для ячеек, которые "умерли", необходимо исключить их из списка. Данный список накапливается по мере перебора набора ячеек
            HashSet<System.WeakReference> hsRemove = null;

            // Dead references found here are dropped as well, so deregistering one cell also
            // removes collected cells under the same key.
            foreach (System.WeakReference item in hsOld)
            {
                ISyncValue isv;
                // Пытаемся получить живую ссылку на ячейку
                if ((isv = item.Target as ISyncValue) == null || isv == value)
                {
                    if (hsRemove == null)
                        hsRemove = new HashSet<System.WeakReference>();

                    hsRemove.Add(item);
                }
            }

            // Проверяем необходимость удаления "старых" ячеек
            if (hsRemove != null)
            {
                // Удаляем в цикле, чтобы не удалить ячейку, на которую сейчас ссылается цикл
                foreach (System.WeakReference item in hsRemove) hsOld.Remove(item);
            }
        }

        #region INotifyMe methods
        /// <summary>
        /// Обработка оповещений.
        /// </summary>
        /// <param name="messageType">Тип оповещения</param>
        /// <param name="messageData">Данные в составе оповещения</param>
        public override void ProcessMediatorNotifications(MessageType messageType, object messageData = null)
        {
            switch (messageType)
            {
                case MessageType.PackageSetNull: //При закрытии пакета очищаем карту ячеек
                    // Clearing drops every key, and with them the Context objects of the closed
                    // package that the keys hold.
                    dictCellsByContext.Clear();
                    break;

                default:

                    break;
            }
        }

        #endregion INotifyMe methods
    }
}
