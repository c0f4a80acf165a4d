/*
 * Reads localized strings from the resources embedded in this assembly under the base name
 * "XbrlConverter.Assertion" and formats them into messages. The static constructor creates the
 * single shared ResourceManager before either method first runs. GetName returns the string for a
 * key in the current UI culture, and BuildMessage uses that string as a format pattern.
 */
using System.Resources;
using System.Text;
namespace XbrlConverter.Assertion
{
    // Справочная информация по распределению ресурсов и другие интересные темы можно получить по указанным ниже ссылкам.
    // * http://msdn.microsoft.com/library/en-us/cpguide/html/cpconpackageresourcedatainsatelliteassembly.asp
    // * http://msdn.microsoft.com/library/en-us/cpguide/html/cpconprovidingdefaultresourcesforapplication.asp
    // * http://msdn.microsoft.com/library/en-us/cpref/html/frlrfSystemGlobalizationCultureInfoClassTopic.asp
    internal class AssemblyResources
    {
        private static System.Resources.ResourceManager staticResourceManager;
        static AssemblyResources()
        {
            staticResourceManager = new System.Resources.ResourceManager("XbrlConverter.Assertion", typeof(AssemblyResources).Assembly);
        }

        public static string GetName(string Key)
        {
            return staticResourceManager.GetString(Key);
        }

        public static string BuildMessage(string Key, params object[] Parameters)
        {
            StringBuilder sb = new StringBuilder();
            // A missing key gives a null pattern, which makes AppendFormat throw; the pattern
            // "File {0} not found" with argument "a.xsd" gives "File a.xsd not found".
            string message = GetName(Key);
            sb.AppendFormat(message, Parameters);
            return sb.ToString();
        }
    }
}
