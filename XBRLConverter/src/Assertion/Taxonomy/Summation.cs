/*
 * Holds one summation concept's locator, the network graph it was found in, and the locators of
 * the concepts that contribute to it. The list starts empty and grows only through
 * AddContributingConceptLocator.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using XBRLConverter.Assertion.Linkbase;

namespace XBRLConverter.Assertion.Taxonomy
{
    public class Summation
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public Locator SummationLocator { get; private set; }
        public NetworkGraph NetworkGraphSummation { get; private set; }
        public List<Locator> ContributingLocators { get; private set; }

        internal Summation(NetworkGraph ng, Locator summationLocator)
        {
            log.Debug("Creating Summation:" + summationLocator.Label);
            this.NetworkGraphSummation = ng;
            this.SummationLocator = summationLocator;
            this.ContributingLocators = new List<Locator>();
        }

        internal void AddContributingConceptLocator(Locator contributingLocator)
        {
            // The check uses the list's equality test, so a locator that is already present is
            // ignored and each contributor appears once.
            if (!this.ContributingLocators.Contains(contributingLocator))
            {
                this.ContributingLocators.Add(contributingLocator);
            }
        }
    }
}
