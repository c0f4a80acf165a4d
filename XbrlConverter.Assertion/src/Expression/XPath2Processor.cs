/*
 * Hands out one shared Saxon Processor, wrapped in an object that is created lazily the first time
 * Instance is read.
 */
using Saxon.Api;

namespace XbrlConverter.Assertion.Expression
{
    public class XPath2Processor : IProcessor
    {
        static XPath2Processor _instance = null;
        Processor _processor = null;

        /// <summary>
        /// The first read builds the object, and every later read returns that same object.
        /// </summary>
        public static XPath2Processor Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new XPath2Processor();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Private, so Instance is the only way to obtain one.
        /// </summary>
        XPath2Processor()
        {
            _processor = new Processor();
        }

        public Processor Processor
        {
            get { return _processor; }
        }   
     
    }
}
