/*
 * A graph vertex identified by a qualified name, holding its incoming and outgoing edge lists and
 * its weights; CalculateWeight adds its own weight to the weights reachable through outgoing edges
 * and caches the total.
 */
using System.Xml;

namespace XbrlAssertionNet.Utilities
{
    /// <summary>
    /// Вершина графа
    /// </summary>
    public class Vertex
    {
        private XmlQualifiedName name; // имя вершины
        private LinkedList<Edge> outEdges; // исходящие ребра
        private LinkedList<Edge> inEdges; // входящие ребра
        /// <summary>
        /// Filled by Graph.GetVerticesInDegreeZero, which resets it and counts it again on each
        /// call.
        /// </summary>
        private int inDegree; // количество входящих ребер
        private int degree;
        private int weight; // вес вершины вместе с достижимыми вершинами
        private int myWeight; // собственный вес вершины
        private bool weightIsCalculated;

        public Vertex(XmlQualifiedName nm)
        {
            name = nm;
            outEdges = new LinkedList<Edge>();
            inEdges = new LinkedList<Edge>();
            inDegree = 0;
            degree = 0;
        }

        // вычисляет вес вершины как сумму собственного веса и весов вершин по исходящим ребрам
        public int CalculateWeight()
        {
            // Memoized, so SetMyWeight calls after the first calculation do not change the result.
            // A successor reached along two paths is counted twice: with A(1) to B(2) and C(3),
            // and both to D(4), D=4, B=6, C=7 and A=1+6+7=14. The flag is set only after the
            // recursion returns, so outgoing edges must form no cycle.
            if (weightIsCalculated)
                return weight;

            weight = myWeight;
            foreach (Edge edge in outEdges)
                weight += edge.Destination.CalculateWeight();

            weightIsCalculated = true;
            return weight;
        }

        public XmlQualifiedName Name
        {
            get { return name; }
        }

        public LinkedList<Edge> OutEdges
        {
            get { return outEdges; }
        }

        public LinkedList<Edge> InEdges
        {
            get { return inEdges; }
        }

        public int getInDegree()
        {
            return inDegree;
        }

        public int getDegree()
        {
            return degree;
        }

        public int getWeight()
        {
            return weight;
        }

        public int getMyWeight()
        {
            return myWeight;
        }

        public void SetInDegree(int inDegree)
        {
            this.inDegree = inDegree;
        }

        public void SetMyWeight(int myWeight)
        {
            this.myWeight = myWeight;
        }
    }
}
