/*
 * Plain container of four strings, a version and three per-platform values, with no change
 * notification, validation or parsing.
 */
using System;

namespace XbrlConverter.Model
{
    /// <summary>
    /// Callers must handle null, since every field starts null until something assigns it and the
    /// setters accept any string unchanged.
    /// </summary>
    public class UpdateSettings
    {

        private string _version;
        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        private string _updateUrlWindows;
        public string UpdateUrlWindows
        {
            get { return _updateUrlWindows; }
            set { _updateUrlWindows = value; }
        } 
        
        private string _updateUrlLinuxDeb;
        public string UpdateUrlLinuxDeb
        {
            get { return _updateUrlLinuxDeb; }
            set { _updateUrlLinuxDeb = value; }
        } 
        
        private string _updateUrlLinuxRpm;
        public string UpdateUrlLinuxRpm
        {
            get { return _updateUrlLinuxRpm; }
            set { _updateUrlLinuxRpm = value; }
        }
    }
}
