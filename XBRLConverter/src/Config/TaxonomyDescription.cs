/*
 * Describes taxonomy versions as elements of an application configuration section, with every
 * value read and written through the ConfigurationElement indexer under its attribute name.
 * TaxonomyDescriptionSection holds the actual version number, an auto-update flag, a URL and the
 * collection of version descriptions. A description counts as installed only when it is marked
 * Complete and its entry_point.xml exists on disk. Descriptions sort by DateBegin and then by
 * Version.
 */
using System;
using System.Configuration;
using System.ComponentModel;
using System.Reflection;
using System.IO;

namespace XBRLConverter.Config
{
    /// <summary>
    /// Класс описания версии таксономии
    /// </summary>
    [ReadOnly(false)]
    public class TaxonomyDescription : ConfigurationElement, IComparable<TaxonomyDescription>
    {
        /// <summary>
        /// Version is the key attribute, so the owning collection identifies and removes elements
        /// by this number.
        /// </summary>
        [ConfigurationProperty("Version", IsRequired = true, IsKey = true, DefaultValue = 0)]
        public int Version
        {
            get { return (int)this["Version"]; }
            set { this["Version"] = value; }
        }
        [ConfigurationProperty("DateBegin", IsRequired = true, IsKey = false, DefaultValue = "2017-01-01T00:00:00")]
        public DateTime DateBegin
        {
            get { return (DateTime)this["DateBegin"]; }
            set { this["DateBegin"] = value; }
        }
        [ConfigurationProperty("DateEnd", IsRequired = true, IsKey = false, DefaultValue = "2017-01-01T00:00:00")]
        public DateTime DateEnd
        {
            get { return (DateTime)this["DateEnd"]; }
            set { this["DateEnd"] = value; }
        }
        [ConfigurationProperty("Comments", IsRequired = true, IsKey = false, DefaultValue = "")]
        public string Comments
        {
            get { return (string)this["Comments"]; }
            set { this["Comments"] = value; }
        }
        [ConfigurationProperty("UserComments", IsRequired = false, IsKey = false, DefaultValue = "")]
        public string UserComments
        {
            get { return (string)this["UserComments"]; }
            set { this["UserComments"] = value; }
        }
        [ConfigurationProperty("Archive", IsRequired = true, IsKey = false, DefaultValue = "")]
        public string Archive
        {
            get { return (string)this["Archive"]; }
            set { this["Archive"] = value; }
        }
        [ConfigurationProperty("Actual", IsRequired = true, IsKey = false, DefaultValue = false)]
        public bool Actual
        {
            get { return (bool)this["Actual"]; }
            set { this["Actual"] = value; }
        }
        [ConfigurationProperty("Complete", IsRequired = true, IsKey = false, DefaultValue = false)]
        public bool Complete
        {
            get { return (bool)this["Complete"]; }
            set { this["Complete"] = value; }
        }

        /// <summary>
        /// Установлена ли таксономия
        /// </summary>
        public bool IsLoaded
        {
            get
            {
                // The Complete flag alone is not enough, because the files on disk are checked
                // again on every read of this property.
                return Complete? HasEntryPoints: false;
            }
        }

        /// <summary>
        /// Имеются ли в наличии необходимые файлы (entry_point.xml) таксономии
        /// </summary>
        public bool HasEntryPoints
        {
            get
            {
                // The path is resolved against the folder of the entry assembly, not the current
                // working directory.
                string entryPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                // For example, Version 5 looks for <exe folder>\Taxonomies\5\entry_point.xml,
                // using the default integer formatting of Version.
                bool hasEntryPoints = File.Exists(Path.Combine(entryPath, "Taxonomies", Version.ToString(), "entry_point.xml"));
                return hasEntryPoints;
            }
        }

        public int CompareTo(TaxonomyDescription other)
        {
            // A null argument counts as smaller, so a list sort places this element after any
            // null.
            if (other == null) return 1;
            int ret = this.DateBegin.CompareTo(other.DateBegin);
            // Versions only decide the order when the start dates are equal. For example, two
            // versions 3 and 4 that both begin on the same day sort as 3, then 4.
            if (ret == 0)
                ret = this.Version.CompareTo(other.Version);
            return ret;
        }
    }

    /// <summary>
    /// Класс, реализующий секцию соответствующую данным по настройкам таксономий
    /// </summary>
    public class TaxonomyDescriptionSection : ConfigurationSection
    {
        /// <summary>
        /// This number is stored apart from each element's Actual flag, and nothing in this class
        /// keeps the two in agreement.
        /// </summary>
        [ConfigurationProperty("ActualVersion", IsRequired = true, IsKey = false, DefaultValue = 0)]
        public int ActualVersion
        {
            get {return (int)this["ActualVersion"]; }
            set { this["ActualVersion"] = value; }
        }
        [ConfigurationProperty("AutoUpdate", IsRequired = true, IsKey = false, DefaultValue = false)]
        public bool AutoUpdate
        {
            get { return (bool)this["AutoUpdate"]; }
            set { this["AutoUpdate"] = value; }
        }
        [ConfigurationProperty("Url", IsRequired = true, IsKey = false, DefaultValue = "http://")]
        public string Url
        {
            get { return (string)this["Url"]; }
            set { this["Url"] = value; }
        }
        [ReadOnly(false)]
        [ConfigurationProperty("TaxonomyDescriptions")]
        public TaxonomyDescriptionCollection TaxonomyDescriptions
        {
            // The property has no setter, so callers change the collection that the configuration
            // system created in place instead of replacing it.
            get { return (TaxonomyDescriptionCollection)this["TaxonomyDescriptions"]; }
        }
    }
}
