/*
 * Keeps a catalog of units read from Config/UnitsFullList.xml beside the executing assembly, and
 * moves single units between that catalog and the unit list of the package open in the main view
 * model. Each move also adds the unit to, or removes it from, the package's XBRL instance and
 * reports the change through the mediator. The package is looked up through the service locator on
 * each access, so ListUnitsSelect is null while no package is open. SaveObj writes the catalog
 * back to the file that LoadObj reads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using XBRLConverter.Infrastructure;
using XBRLConverter.Instance;
using Microsoft.Practices.ServiceLocation;
using XBRLConverter.Services;

namespace XBRLConverter.Model
{
    [Serializable]
    public class listUnits
    {
        protected IMediatorService _mediator = ServiceLocator.Current.GetInstance<IMediatorService>();
        private ObservableCollection<Unit> _listUnitsAll;

        #region Properties
        public ObservableCollection<Unit> ListUnitsAll
        {
            // Created on first read, so a fresh instance never exposes a null catalog.
            get => _listUnitsAll ?? (_listUnitsAll = new ObservableCollection<Unit>());
            set => this._listUnitsAll = value;
        }


        public ObservableCollection<Unit> ListUnitsSelect
        {
            get
            {
                return Package == null ? null : Package.Units;

            }
        }
        #endregion

        #region Методы

        /// <summary>
        /// Returns an empty catalog when the file does not exist.
        /// </summary>
        public static listUnits LoadObj(PackageModel _pM)
        {
            var exePath = Assembly.GetExecutingAssembly().Location;
            var fullPath = Path.Combine(Path.GetDirectoryName(exePath), @"Config", "UnitsFullList.xml");
            if (File.Exists(fullPath))
            {
                var formatter = new XmlSerializer(typeof(listUnits));
                using (var stream = new FileStream(fullPath, FileMode.Open, FileAccess.Read))
                {
                    var reader = XmlReader.Create(stream);
                    var newPP = (listUnits)formatter.Deserialize(reader);
                    return newPP;
                }
            }
            else
                return new listUnits();
        }

        /// <summary>
        /// With flAddPackage true the unit moves from the catalog into the package, and with false
        /// it moves back. The XBRL instance is checked by the unit's Measure, and the mediator is
        /// notified only when a unit is actually added or removed.
        /// </summary>
        public void UnitsGo(Unit u, bool flAddPackage, bool IsAutoCreate = false)
        {
            var _source = flAddPackage ? ListUnitsAll : ListUnitsSelect;
            var _target = flAddPackage ? ListUnitsSelect : ListUnitsAll;

            if (flAddPackage)
            {
                // Manual additions first call SetRubUnitForNull on the main view model, and
                // automatic ones skip it.
                if (!IsAutoCreate)
                    ServiceLocator.Current.GetInstance<IMainViewModel>().SetRubUnitForNull();
                if (!Package.XBRLInstance.Units.Contains(u.Measure))
                {
                    Package.XBRLInstance.Units.Add(u);
                    _mediator.Notify(MessageType.PackageUnitCreated, null);
                }
            }
            else
            {
                if (Package.XBRLInstance.Units.Contains(u.Measure))
                {
                    Package.XBRLInstance.Units.Remove(u.Measure);
                    _mediator.Notify(MessageType.PackageUnitDeleted, null);
                }
            }
            // The source entry is matched by Measure, not by reference, and only the first match
            // is moved.
            var uCount = _source.Where(f => f.Measure == u.Measure);
            if (uCount.Count() > 0)
            {
                var result = _source.Where(f => f.Measure == u.Measure).First();
                if (result != null)
                {
                    _source.Remove(result);
                    // Finds the first target item whose Id is not less than the moved Id under
                    // culture-sensitive comparison, so a sorted target stays sorted. With target
                    // Ids A and C and moved Id B, A gives i=1, C stops the loop, and B is inserted
                    // at index 1. If every Id is smaller, the unit is appended.
                    var i = 0;
                    foreach (var item in _target)
                    {
                        if (string.Compare(item.Id, result.Id) >= 0)
                            break;
                        else
                            i++;
                    }
                    _target.Insert(i, result);
                }
            }
        }

        //Сохранение объекта
        public void SaveObj()
        {
            var exePath = Assembly.GetExecutingAssembly().Location;
            // The list is written to the same file that LoadObj reads, so saved changes are read
            // back by LoadObj.
            var fullPath = Path.Combine(Path.GetDirectoryName(exePath), @"Config", "UnitsFullList.xml");
            var formatter = new XmlSerializer(typeof(listUnits));
            // FileMode.Create replaces any existing file.
            using (var stream = new FileStream(fullPath, FileMode.Create, FileAccess.Write))
            {
                formatter.Serialize(stream, this);
            }
        }
        #endregion

        #region Вспомогательные
        /// <summary>
        /// Not cached, so it always reflects the package currently held by the main view model, or
        /// null if there is none.
        /// </summary>
        public PackageModel Package
        { 
            get
            {
                IMainViewModel mainViewModel = ServiceLocator.Current.GetInstance<IMainViewModel>();
                if (mainViewModel != null)
                    if (mainViewModel.Package != null)
                        return mainViewModel.Package;
                return null;
            }
        }
        #endregion
    }
}
