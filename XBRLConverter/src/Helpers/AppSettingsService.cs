/*
 * Exposes three filter file names. Each get reads the application's default settings again, so a
 * changed setting is seen on the next read.
 */
namespace XBRLConverter.Helpers
{
    public class AppSettingsService
    {
        public string CustomFilterFileName {
            get {
                return Properties.Settings.Default.CustomFilterFileName;
            }
        }

        public string DefaultFilterFileName
        {
            get {
                return Properties.Settings.Default.DefaultFilterFileName;
            }
        }

        public string CustomTmpFilterFileName
        {
            get
            {
                return Properties.Settings.Default.CustomTmpFilterFileName;
            }
        }
    }
    

}
