/*
 * Holds one relationship network, keyed by a four-string tuple, with its arcs and its distinct
 * locators, and offers two cycle checks. HasDirectedCycle runs a topological sort over each
 * locator's outgoing arcs. HasCycle runs a depth-first search that ignores arc direction. Both
 * find arc endpoints by label among distinctLocators, so an endpoint whose label is not in that
 * list is ignored.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace XbrlConverter.Assertion.Linkbase
{
    public class NetworkGraph
    {
        private static readonly ILog log = LogManager.GetLogger
            (MethodBase.GetCurrentMethod().DeclaringType);

        private Tuple<string, string, string, string> tupleNG;
        private HashSet<Arc> networkRelationships;
        private List<Locator> distinctLocators;
        private bool[] marked;
        private Locator[] arcTo; 
        /// <summary>
        /// cycle is only assigned and never reset, so once a search has set it, later HasCycle
        /// calls on this graph also return true.
        /// </summary>
        private Stack<Locator> cycle;

        public Tuple<string, string, string, string> TupleNG { get => tupleNG; set => tupleNG = value; }
        public HashSet<Arc> NetworkRelationships { get => networkRelationships; set => networkRelationships = value; }
        public List<Locator> DistinctLocators { get => distinctLocators; set => distinctLocators = value; }

        internal NetworkGraph(Tuple<string, string, string, string> tuple, HashSet<Arc> network, List<Locator> locators) {
            log.Debug("Creating a network graph: " + tuple.ToString() + " arcs count: " + network.Count());
            tupleNG = tuple;
            networkRelationships = network;
            distinctLocators = locators;
        }

        public bool HasDirectedCycle()
        {
            //topological sorting of our DAG
            if(distinctLocators == null || distinctLocators.Count == 0)
            {
                return false;
            }
            foreach(Locator locator in distinctLocators)
            {
                // InDegree lives on the shared Locator objects, so it is zeroed first to discard
                // counts left by an earlier call.
                locator.InDegree = 0;
            }

            foreach (Locator locator in distinctLocators)
            {
                foreach (Arc arc in locator.OutArcs)
                {
                    // The count goes to the listed locator with that label, which is the first
                    // match, not necessarily the arc's own ToLocator object.
                    var locFound = GetLocator(arc.ToLocator.Label);
                    if (locFound != null)
                    {
                        locFound.InDegree++;
                    }
                }
            }

            Queue<Locator> queue = new Queue<Locator>();
            foreach (Locator locator in distinctLocators)
            {
                if (locator.InDegree == 0)
                {
                    queue.Enqueue(locator);
                }
            }
            
            // When the list is not empty and no locator has in-degree zero, every node has a
            // predecessor, so there must be a cycle.
            if(queue.Count == 0)
            {
                return true;
            }

            long n = 0;
            while (queue.Count != 0)
            {
                Locator locator = queue.Dequeue();
                foreach(Arc arc in locator.OutArcs)
                {
                    var locFound = GetLocator(arc.ToLocator.Label);
                    if (locFound != null)
                    {
                        locFound.InDegree--;
                        if (locFound.InDegree == 0)
                        {
                            queue.Enqueue(locFound);
                        }
                    }
                }
                n++;
            }
            // Each dequeued locator adds one to n, and a locator on a cycle is never dequeued. For
            // example, with A→B, B→A and a separate C, only C is dequeued, so n is 1, not 3, and
            // the method returns true.
            if (n != distinctLocators.Count)
            {
                return true;
            }
            return false;
        }

        public bool HasCycle()
        {
            if (distinctLocators == null || distinctLocators.Count == 0)
            {
                return false;
            }
            // Both arrays are indexed by position in distinctLocators. IndexOf compares with
            // Locator.Equals, so equal locators share the first matching slot.
            marked = new bool[distinctLocators.Count];
            arcTo = new Locator[distinctLocators.Count];
            foreach (Locator locator in distinctLocators)
            {
                if (!marked[distinctLocators.IndexOf(locator)])
                {
                    Dfs(distinctLocators, null, locator);
                }
            }
            return cycle != null;
        }

        /// <summary>
        /// u is the node the search came from and v is the current node. It is called once for each
        /// locator still unmarked.
        /// </summary>
        private void Dfs(List<Locator> locators, Locator u, Locator v)
        {
            int pointer = distinctLocators.IndexOf(v);
            marked[pointer] = true;
            foreach (Locator w in Adj(v))
            {
                // Once a cycle is recorded, the remaining neighbors are not explored.
                if (cycle != null)
                {
                    return;
                }
                else if (!marked[distinctLocators.IndexOf(w)])
                {
                    arcTo[distinctLocators.IndexOf(w)] = v;
                    Dfs(distinctLocators, v, w);
                }
                else if (u != null && w != u)
                {
                    cycle = new Stack<Locator>();
                    cycle.Push(w);
                    cycle.Push(u);
                }
            }
        }
        
        /// <summary>
        /// Targets of outgoing arcs and sources of incoming arcs are merged, which makes the graph
        /// undirected. A locator may appear more than once.
        /// </summary>
        public virtual List<Locator> Adj(Locator loc)
        {
            List<Locator> locs = new List<Locator>();
            foreach(Arc arc in loc.OutArcs)
            {
                var locFound = GetLocator(arc.ToLocator.Label);
                if (locFound != null)
                {
                    locs.Add(locFound);
                }
            }
            foreach (Arc arc in loc.InArcs)
            {
                var locFound = GetLocator(arc.FromLocator.Label);
                if (locFound != null)
                {
                    locs.Add(locFound);
                }
            }
            return locs;
        }

        /// <summary>
        /// This is a linear scan that returns the first locator with an equal label, or null when
        /// there is none, so each call costs time proportional to the list size.
        /// </summary>
        private Locator GetLocator(string label)
        {
            var locators = this.distinctLocators;
            foreach(Locator locator in locators)
            {
                if (locator.Label.Equals(label))
                {
                    return locator;
                }
            }
            return null;
        }


    }
}
