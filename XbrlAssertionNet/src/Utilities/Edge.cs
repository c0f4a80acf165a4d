/*
 * Immutable directed link from one Vertex to another, holding the source and destination passed to
 * the constructor and exposing both read-only.
 */
namespace XbrlAssertionNet.Utilities
{
    public class Edge
    {
        private Vertex destination;
        private Vertex source;


        public Edge(Vertex s, Vertex d)
        {
            this.source = s;
            this.destination = d;
        }

        public Vertex Destination { get => destination; }
        public Vertex Source { get => source; }
    }
}
