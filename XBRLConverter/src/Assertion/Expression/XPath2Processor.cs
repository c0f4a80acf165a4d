/*
 * Holds one lazily created Saxon Processor behind a private constructor. Both expression factories
 * fall back to it when no processor is set on them, so their expressions and contexts share it.
 */
using Saxon.Api;

namespace XBRLConverter.Assertion.Expression {
    public class XPath2Processor : IProcessor {
        private static XPath2Processor _instance;

        public static XPath2Processor Instance {
            get {
                if (_instance == null) {
                    _instance = new XPath2Processor();
                }

                return _instance;
            }
        }

        private XPath2Processor() {
            _processor = new Processor();
        }

        private Processor _processor;
        public Processor Processor {
            get {
                return _processor;
            }
        }
    }
}
