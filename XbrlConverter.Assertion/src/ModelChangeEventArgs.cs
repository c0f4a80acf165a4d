/*
 * Carries a single text message describing a model change; the private parameterless constructor
 * makes callers supply one.
 */
using XbrlConverter.Assertion.Taxonomy;
using XbrlConverter.Assertion.Instance;
namespace XbrlConverter.Assertion
{
    public class ModelChangeEventArgs
    {
        public string Message;
        
        private ModelChangeEventArgs() {
        }

        public ModelChangeEventArgs( string message )
        {
            Message = message;
        }
        
    }
}
