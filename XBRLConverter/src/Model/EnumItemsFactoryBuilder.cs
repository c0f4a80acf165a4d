/*
 * Caches one enum item collection per enum linkrole so that concepts sharing a linkrole get the
 * same instance. The first request for a role creates an EnumItemsCollection, passes it to the
 * data service's builder, and stores it; later requests return the stored object. The cache is
 * emptied when the mediator reports PackageSetNull, and on Dispose, which also unsubscribes from
 * the mediator.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Practices.ServiceLocation;
using XBRLConverter.Semantic;
using XBRLConverter.Services;
using XBRLConverter.Taxonomy;
using XBRLConverter.Xbrl_Handle;

namespace XBRLConverter.Model
{
    public class EnumItemsFactoryBuilder : IEnumItemsFactory, IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so both services are resolved before
        /// the constructor subscribes to the mediator.
        /// </summary>
        protected IDataService _data = ServiceLocator.Current.GetInstance<IDataService>();
        protected IMediatorService _mediator = ServiceLocator.Current.GetInstance<IMediatorService>();

        /// <summary>
        /// Keyed by the concept's EnumLinkrole with the default case-sensitive ordinal string
        /// comparison.
        /// </summary>
        private Dictionary<string, IEnumItems> _items = new Dictionary<string, IEnumItems>();
        private ObservableCollection<DomainElement> _emptyItemsCollection = new ObservableCollection<DomainElement>();

        public EnumItemsFactoryBuilder()
        {
            _mediator.NotifyEvent += ProcessMediatorNotifications;
        }

        public ObservableCollection<DomainElement> EmptyItemsCollection => _emptyItemsCollection;

        

        /// <summary>
        /// A null concept or null linkrole throws ArgumentNullException, and an empty linkrole
        /// throws ArgumentException.
        /// </summary>
        public IEnumItems GetEnumItems(IConcept concept)
        {
            if (concept == null) 
                throw new ArgumentNullException();
            var enumRole = concept.EnumLinkrole;

            if (enumRole == null) 
                throw new ArgumentNullException();
            if (enumRole.Equals(string.Empty)) 
                throw new ArgumentException("Передано пустое значение параметра enumRole");

            IEnumItems value = null;

            _items.TryGetValue(enumRole, out value);
            if (value != null) return value;

            // The builder fills a collection only when its role is first requested or after the
            // cache has been cleared.
            var newCol = new EnumItemsCollection {EnumRole = enumRole};                
            _data.Builder.SetEnumItems(newCol);
            _items.Add(enumRole, newCol);
            return newCol;
        }

        public void Clear()
        {
            _items.Clear();
        }
        public void Dispose()
        {
            Clear();
            _mediator.NotifyEvent -= ProcessMediatorNotifications;
        }

        protected virtual void ProcessMediatorNotifications(MessageType messageType, object messageData)
        {
                // Every other message type is ignored.
                if (messageType == MessageType.PackageSetNull)
                    Clear();
        }

    }
}
