/*
 * Caches one enum item collection per role string. On a cache miss, GetEnumItems creates an
 * EnumItemsCollection, has the data service's Builder fill it, then stores it so later calls with
 * the same role get the same instance. A mediator PackageSetNull notification empties the cache,
 * and Dispose empties it and detaches from the mediator. Both services come from the service
 * locator while fields initialize, so the locator must be configured before construction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using XBRLConverter.Services;
using XBRLConverter.Xbrl_Handle;

namespace XBRLConverter.Model
{
    public class EnumItemsFactory : IEnumItemsFactory, IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so _mediator is already set when the
        /// constructor subscribes to it.
        /// </summary>
        protected IDataService _data = Microsoft.Practices.ServiceLocation.ServiceLocator.Current.GetInstance<IDataService>();
        protected IMediatorService _mediator = Microsoft.Practices.ServiceLocation.ServiceLocator.Current.GetInstance<IMediatorService>();

        /// <summary>
        /// Кеширование значений типизированных измерений
        /// </summary>
        private Dictionary<string, IEnumItems> _items = new Dictionary<string, IEnumItems>();

        private ObservableCollection<DomainElement> _emptyItemsCollection = new ObservableCollection<DomainElement>();
        public ObservableCollection<DomainElement> EmptyItemsCollection
        {
            get { return _emptyItemsCollection; }
        }

        /// <summary>
        /// Инициализация 
        /// </summary>
        public EnumItemsFactory()
        {
            // The mediator keeps this factory referenced until Dispose removes the handler.
            _mediator.NotifyEvent += ProcessMediatorNotifications;
        }

        /// <summary>
        /// Вернуть кешированную или создать типизированную коллецию
        /// </summary>
        /// <param name="enumRole">роль типизированного измерения</param>
        /// <returns>коллекция описателей типизированного измерения</returns>
        public IEnumItems GetEnumItems(string enumRole)
        {
            if (enumRole == null) throw new ArgumentNullException();
            if (enumRole.Equals(String.Empty)) throw new ArgumentException("Передано пустое значение параметра enumRole");

            IEnumItems items = null;
            // TryGetValue leaves items null on a miss, which the next line relies on.
            _items.TryGetValue(enumRole, out items);
            if (items != null) return (items);    // пытаемся вернуть из кеша

            EnumItemsCollection newItems = new EnumItemsCollection()
            {
                EnumRole = enumRole,
            };                                    // Создаем и кешируем
            // The collection is filled before it is cached. If SetEnumItems throws, nothing is
            // stored, and the next call for this role tries again.
            _data.Builder.SetEnumItems(newItems);
            _items.Add(enumRole, (IEnumItems)newItems);

            return (newItems);
        }

        /// <summary>
        /// Очистка кэша типизированных измерений
        /// </summary>
        public void Clear()
        {
            _items.Clear();
        }

        #region IDisposable
        public void Dispose()
        {
            Clear();
            _mediator.NotifyEvent -= ProcessMediatorNotifications;
        }
        #endregion

        protected virtual void ProcessMediatorNotifications(MessageType messageType, object messageData)
        {
            // All other message types are ignored, so cached collections survive them.
            if (messageType == MessageType.PackageSetNull) Clear();
        }
    }
}
