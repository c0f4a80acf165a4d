using System;
using System.Collections.Generic;
using System.Linq;
/**
* Class Graph:
* adds vertices to the graph and then resolve it
*/

namespace XbrlConverter.Assertion.Utilities
{
    public class Graph
    {
        List<Vertex> vertexCollect; //(Vertex) : The answer (list of resolved dependencies in the correct order)

        public List<Vertex> VertexCollect
        {
            get { return vertexCollect; }
            set { vertexCollect = value; }
        }
      
        public Graph()
        {
            vertexCollect = new List<Vertex>();
        }

        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public List<Vertex> vertices()
        {
            return vertexCollect;
        }

        public void addVertex(Vertex v)
        {
            vertexCollect.Add(v);
        }

        /// <summary>
        /// Vertices are found by name with nested scans. An unknown From or To adds no edge, and
        /// calling twice adds a second edge. Names are expected to be unique.
        /// </summary>
        public void addEdge(String From, String To)
        {
            Vertex v = null;
            Edge e = null;
            foreach (Vertex vert in vertexCollect)
            {
                if (vert.name.Equals(From))
                {
                    // search vertex from
                    foreach (Vertex vertTo in vertexCollect)
                    {
                        if (vertTo.name.Equals(To))
                        {
                            // search vertex to
                            v = vertTo;
                            e = new Edge(vert, v);  // create edge
                            v.inEdges.AddLast(e);  //asign edge
                        }
                    }
                    if (e != null)
                        vert.outEdges.AddLast(e);   // in first vertex
                }
            }
        }

        // Get Neighbours or Adjacent vertices associated with all Edges in graph.
        public virtual List<Vertex> adj(Vertex v)
        {
            List<Vertex> v1 = new List<Vertex>();

            foreach (Edge el in v.outEdges)
            {
                v1.Add(el.destination);
            }
            foreach (Edge el in v.inEdges)
            {
                v1.Add(el.source);
            }
            return v1;
        }

        public long size()
        {
            return vertexCollect.Count;
        }

        //depends on a list  
        //first he resolves any dependencies for the first item in the list. 
        //Then adds all. Then removes them from the list of unresolved.
        public void DependencyResolve(Vertex currentVertex, ref List<Vertex> resolved, ref List<Vertex> unresolved, bool shouldSort)
        {
            unresolved.Add(currentVertex);

            // Children are visited by descending weight, so CalculateWeight should run first.
            // Otherwise all weights are 0 and the stable sort keeps edge order. For example, with
            // myWeight 1 each, A→B, A→C and B→C give C=1, B=2, A=4 and resolve to [C, B, A].
            foreach (var childVertex in currentVertex.outEdges.Select(v => v.destination).ToList().OrderByDescending(v => v.weight).ToList())
            {
                // A child already resolved through another path is skipped, so shared dependencies
                // appear once.
                if (!resolved.Contains(childVertex))
                {
                    if (unresolved.Contains(childVertex))
                    {
                        throw new XbrlException("Обнаружена циклическая зависимость: " + currentVertex.name + " --> " + childVertex.name);
                    }
                    DependencyResolve(childVertex, ref resolved, ref unresolved, shouldSort);
                }
            }

            resolved.Add(currentVertex);
            unresolved.Remove(currentVertex);
        }

        //This function returns a Queue that consists of all the vertices that have indegree zero.
        //It takes the time complexity of O(V + E).
        public Queue<Vertex> GetVerticesInDegreeZero()
        {
            // Counts are reset first so that repeated calls do not accumulate. Duplicate edges
            // count twice.
            foreach (var vertex in vertices()) vertex.inDegree = 0;
            foreach (var vertex in vertices())
            {
                foreach (Edge edge in vertex.outEdges)
                {
                    Vertex tempVertex = edge.destination;
                    if (tempVertex != null)
                    {
                        tempVertex.inDegree++;
                    }
                }
            }

            // The queue follows vertexCollect order. An empty queue on a non-empty graph means
            // every vertex has an incoming edge.
            Queue<Vertex> que = new Queue<Vertex>();
            foreach (Vertex vertex in vertices())
            {
                if (vertex.inDegree == 0)
                {
                    que.Enqueue(vertex);
                }
            }

            return que;
        }
    }
}
