/*
 * Directed edge from a source vertex to a destination vertex; Graph.addEdge stores each edge in
 * the edge lists of both endpoints.
 */
namespace XbrlConverter.Assertion.Utilities
{
    public class Edge
    {
        public Vertex destination;
        public Vertex source;

        public Edge(Vertex s, Vertex d)
        {
            source = s;
            destination = d;
        }
    }
}
