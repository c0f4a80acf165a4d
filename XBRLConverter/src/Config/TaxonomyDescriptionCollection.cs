using System;
using System.Collections.Generic;
using System.Linq;
using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.Configuration;

namespace XBRLConverter.Config
{
    /// <summary>
    /// Коллекция описаний версий таксономий
    /// </summary>
    [ConfigurationCollection(typeof(TaxonomyDescription), AddItemName = "TaxonomyDescription")]
    public class TaxonomyDescriptionCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// Called by the configuration system for each TaxonomyDescription item it reads, and by
        /// Add when it is given null.
        /// </summary>
        protected override ConfigurationElement CreateNewElement()
        {
            return new TaxonomyDescription();
        }
        protected override object GetElementKey(ConfigurationElement element)
        {
            // Version is the key, so BaseRemove and keyed lookups find an entry by its version
            // number alone.
            return ((TaxonomyDescription)element).Version;
        }
        /// <summary>
        /// Добавляет в коллекцию описаний таксономий
        /// </summary>
        /// <param name="cfg">Описание таксономии.</param>
        /// <returns>Добавленная конфигурационная запись. Дочерний класс усеченной коллекции</returns>
        public TaxonomyDescription Add(TaxonomyDescription cfg)
        {
            // A null argument adds a new element with default values, which has Version 0.
            if (cfg == null)
                cfg = (TaxonomyDescription)CreateNewElement();
            this.BaseAdd(cfg);
            return cfg;
        }
        /// <summary>
        /// Удаляет из конфигурационной коллекции описание версии таксономии.
        /// </summary>
        /// <param name="cfg">Конфигурационная запись. класса TaxonomyDescription</param>
        public void Remove(TaxonomyDescription cfg)
        {
            // Removes by key, so any entry with the same Version is removed. cfg must not be null.
            this.BaseRemove(cfg.Version);
        }
        public TaxonomyDescription GetUnitInfo(int key)
        {
            // Searches in stored order. Returns null when nothing matches, and SingleOrDefault
            // throws if two entries share the key.
            return this.OfType<TaxonomyDescription>().Where(svc => svc.Version == key).SingleOrDefault();
        }
        public TaxonomyDescription this[int idx]
        {
            get
            {
                // The index is the stored position, not the sorted order that ToCollection
                // returns.
                return (TaxonomyDescription)BaseGet(idx);
            }
        }
        /// <summary>
        /// Возвращает описание таксономии помеченной как актуальная
        /// </summary>
        /// <returns>Определенная таксономия</returns>
        public TaxonomyDescription GetActual()
        {
            ObservableCollection<TaxonomyDescription> taxonomies = ToCollection();
            // Searches the sorted list, so if several entries are marked Actual, the one with the
            // earliest DateBegin wins. Returns null if none is marked.
            TaxonomyDescription actualTaxonomy = taxonomies.FirstOrDefault(p => p.Actual == true);
            return actualTaxonomy;
        }
        /// <summary>
        /// Преобразует коллекцию в ObservableCollection
        /// </summary>
        public ObservableCollection<TaxonomyDescription> ToCollection()
        {
            List<TaxonomyDescription> arr = new List<TaxonomyDescription>();
            for (int i = 0; i < this.Count; i++)
            {
                arr.Add((TaxonomyDescription)BaseGet(i));
            }
            // Sorts with CompareTo: by DateBegin, then by Version.
            arr.Sort();
            // A new collection is built on every call, so adding to or removing from it does not
            // change the configuration.
            ObservableCollection<TaxonomyDescription> c = new ObservableCollection<TaxonomyDescription>(arr);
            return c;
        }
        /// <summary>
        /// Получает таксономию по её номеру
        /// </summary>
        /// <param name="ver">Номер таксономии</param>
        public TaxonomyDescription ByVersion(int ver)
        {
            // Sorts the whole collection before searching, so when versions repeat, the earliest
            // by DateBegin is returned.
            return ToCollection().FirstOrDefault(p => p.Version == ver);
        }
    }
}
