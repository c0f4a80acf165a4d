/*
 * Dependency-graph node with its incoming and outgoing edges and its integer weights.
 * CalculateWeight adds the vertex's own myWeight to the computed weights of its out-edge targets
 * and caches the sum. Graph.DependencyResolve uses that sum to visit children heaviest first.
 */
using System.Collections.Generic;
using XbrlConverter.Assertion.Taxonomy;
using XbrlConverter.Assertion.XbrlDimension;

namespace XbrlConverter.Assertion.Utilities
{
    public class Vertex
    {
        public string name;
        public LinkedList<Edge> outEdges;
        public LinkedList<Edge> inEdges;
        public int inDegree;
        public int degree;
        public int weight;
        public int myWeight;
        bool weightIsCalculated;

        public Vertex(string nm)
        {
            name = nm;
            outEdges = new LinkedList<Edge>();
            inEdges = new LinkedList<Edge>();
            inDegree = 0;
            degree = 0;
        }

        internal int CalculateWeight()
        {
            // Once computed, the cached weight is returned even if edges are added later. With
            // myWeight A=1, B=2, C=3 and edges A to B, B to C and A to C, C gives 3, B gives 5,
            // and A gives 1+5+3=9.
            if (weightIsCalculated) return weight;

            weight = myWeight;
            foreach (Edge e in this.outEdges)
                weight += e.destination.CalculateWeight();
            weightIsCalculated = true;
            return weight;
        }
    }
}
