/*
 * Models a directed graph of named vertices in which each vertex weight can be summed over
 * everything reachable below it. Vertices are added first and edges are then added by name, each
 * edge being linked into the source's outEdges and the destination's inEdges.
 * GetVerticesInDegreeZero recounts in-degrees from the out-edges and queues the vertices with
 * none. BFS walks from a start vertex along incoming edges. CalculateWeight caches its total in
 * each vertex, so later changes to myWeight or to edges are not picked up.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace XbrlConverter.Model
{
    //Defines the vertex class which mirrors a concept
    public class Vertex
    {
        public string name;
        public LinkedList<Edge> outEdges;
        public LinkedList<Edge> inEdges;
        /// <summary>
        /// inDegree is rewritten on every GetVerticesInDegreeZero call, so it is only current right
        /// after that call.
        /// </summary>
        public int inDegree;
        public int degree;

        public int weight;
        /// <summary>
        /// myWeight is the vertex's own contribution, while weight holds the total over its
        /// descendants once CalculateWeight has run.
        /// </summary>
        public int myWeight;
        public Vertex(String nm)
        {
            name = nm;
            outEdges = new LinkedList<Edge>();
            inEdges = new LinkedList<Edge>();
            inDegree = 0;
            degree = 0;
        }

        // Calculates the weight for a vertex by adding the vertex's own weight to the weight of all its children (destinations of vertices)
        private bool weightIsCalculated = false;
        /// <summary>
        /// Requires the graph below this vertex to have no cycles, since the cached flag is set
        /// only after the children return. A descendant reached by two paths counts once per path:
        /// with A(1) linked to B(2) and C(3), and B linked to C, the totals are C=3, B=5 and
        /// A=1+5+3=9.
        /// </summary>
        internal int CalculateWeight()
        {
            if (weightIsCalculated) return weight;

            weight = myWeight;

            // calculating the total weight of the vertex
            foreach (Edge e in outEdges)
            {
                weight += e.destination.CalculateWeight();
            }

            weightIsCalculated = true;
            return weight;
        }
    }


    //Graph data structure with a Breadth First Search (BFS) that walks from a vertex along its incoming edges.
    //GetVerticesInDegreeZero() returns the vertices without incoming edges, as the first step of Kahn's algorithm.
    public class Graph
    {
        private List<Vertex> vertexCollect;

        public List<Vertex> VertexCollect { get { return vertexCollect; } set { vertexCollect = value; } }

        public Graph()
        {
            vertexCollect = new List<Vertex>();
        }

        public List<Vertex> vertices()
        {
            return vertexCollect;
        }

        public void addVertex(Vertex v)
        {
            vertexCollect.Add(v);
        }

        /// <summary>
        /// Both names are found by linear scans, so each call costs O(n²). If several vertices are
        /// named To, each one gets an edge in its inEdges, but only the last of those edges is
        /// added to the source's outEdges.
        /// </summary>
        public void addEdge(String From, String To)
        {
            Edge nEdge = null;
            foreach (Vertex d in vertexCollect)
            {
                if (d.name.Equals(From))
                {
                    foreach (Vertex v in vertexCollect)
                    {
                        if (v.name.Equals(To))
                        {
                            nEdge = new Edge(d, v);
                            v.inEdges.AddLast(nEdge);
                        }
                    }
                    // When no vertex is named To, no edge is appended here.
                    if (nEdge != null)
                        d.outEdges.AddLast(nEdge);
                }
            }
        }

        /// <summary>
        /// Returns neighbours in both directions, so a vertex linked both ways appears twice.
        /// </summary>
        public virtual LinkedList<Vertex> adj(Vertex v)
        {
            var adj_ = new LinkedList<Vertex>();
            foreach (Edge e in v.outEdges)
            {
                adj_.AddLast(e.destination);
            }
            foreach (Edge e in v.inEdges)
            {
                adj_.AddLast(e.source);
            }
            return adj_;
        }

        public virtual LinkedList<Vertex> adjOut(Vertex v)
        {
            var adj_ = new LinkedList<Vertex>();
            foreach (Edge e in v.outEdges)
            {
                adj_.AddLast(e.destination);
            }
            return adj_;
        }

        public virtual LinkedList<Vertex> adjIn(Vertex v)
        {
            var adj_ = new LinkedList<Vertex>();
            foreach (Edge e in v.inEdges)
            {
                adj_.AddLast(e.source);
            }
            return adj_;
        }

        public long size()
        {
            return this.vertexCollect.Count;
        }

        /// <summary>
        /// The reset makes repeated calls agree. For edges A→B and B→C, B and C get in-degree 1 and
        /// only A is queued. Roots come out in vertexCollect order.
        /// </summary>
        public Queue<Vertex> GetVerticesInDegreeZero()  // Kahn algoritm
        {
            foreach (Vertex v in vertices())

            {
                v.inDegree = 0;
            }
            foreach (Vertex v in vertices())
            {
                foreach (Edge e in v.outEdges)
                {
                    Vertex dest = e.destination;
                    if (dest != null)
                    {
                        dest.inDegree++;
                    }
                }
            }
            Queue<Vertex> ret = new Queue<Vertex>();
            foreach (Vertex v in vertices())
            {
                if (v.inDegree == 0)
                {
                    ret.Enqueue(v);
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns the start vertex followed by every vertex with a path to it, nearest first. The
        /// visited set keeps each vertex to one entry, even when there are cycles.
        /// </summary>
        public LinkedList<Vertex> BFS(Vertex startVertex)
        {
            var visitedSet = new HashSet<Vertex>();
            var nextQueue = new Queue<Vertex>();

            visitedSet.Add(startVertex);
            nextQueue.Enqueue(startVertex);

            var retList = new LinkedList<Vertex>();
            while (nextQueue.Any())
            {
                var nextItem = nextQueue.Dequeue();
                retList.AddLast(nextItem);

                foreach (var currentNeighbor in adjIn(nextItem))
                {
                    if (!visitedSet.Contains(currentNeighbor))
                    {
                        visitedSet.Add(currentNeighbor);
                        nextQueue.Enqueue(currentNeighbor);
                    }
                }
            }
            return retList;
        }
    }
}
