namespace XbrlConverter.Model
{
    /// <summary>
    /// Directed edge of Graph from source to destination (the form of XbrlConverter.Assertion's
    /// Edge, over this namespace's Vertex).
    /// </summary>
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
