using System.Xml;

namespace XbrlAssertionNet.Utilities
{
    /// <summary>
    /// Объект-граф
    /// </summary>
    public class Graph
    {
        List<Vertex> vertexCollect; // список вершин

        public List<Vertex> VertexCollect { get { return vertexCollect; } }

        public void setVertexCollect(List<Vertex> value)
        {
            vertexCollect = value;
        }

        // конструктор по умолчанию
        public Graph() 
        {
            vertexCollect = new List<Vertex>();
        }

        // возвращает вершины
        public List<Vertex> Vertices
        {
            get { return vertexCollect; }
        }

        /// <summary>
        /// Добавить произвольную вершину
        /// </summary>
        /// <param name="v">вершина для добавления</param>
        public void AddVertex(Vertex v)
        {
            vertexCollect.Add(v);
        }

        // добавляет ребро
        public void AddEdge(XmlQualifiedName from, XmlQualifiedName to)
        {
            // Both loops scan the whole vertex list, so with duplicate names every matching pair
            // gets an edge. When no vertex is named "to", edge stays null and nothing is appended
            // to OutEdges.
            Edge edge = null;
            foreach (Vertex v in vertexCollect)
            {
                if (v.Name.Equals(from))
                {
                    foreach (Vertex n in vertexCollect)
                    {
                        if (n.Name.Equals(to))
                        {
                            // One Edge object is shared by the target's InEdges and the source's
                            // OutEdges. If several targets match, only the last one created is
                            // added to OutEdges.
                            edge = new Edge(v, n);
                            n.InEdges.AddLast(edge);
                        }
                    }
                    if (edge != null)
                        v.OutEdges.AddLast(edge);
                }
            }
        }

        /// <summary>
        /// Возвращает список вершин, к которым можно попасть из заданной движением по ребрам любого направления
        /// </summary>
        /// <param name="v">заданная вершина</param>
        /// <returns>список вершин, к которым можно попасть из заданной движением по ребрам любого направления</returns>
        public LinkedList<Vertex> Adj(Vertex v)
        {
            LinkedList<Vertex> adjVertexCollect = new LinkedList<Vertex>();

            foreach (Edge edge in v.OutEdges)
                adjVertexCollect.AddLast(edge.Destination);
            foreach (Edge edge in v.InEdges)
                adjVertexCollect.AddLast(edge.Source);
            return adjVertexCollect;
        }

        /// <summary>
        /// Возвращает список вершин, к которым можно попасть из заданной движением по ребрам в указанном направлении
        /// </summary>
        /// <param name="v">заданная вершина</param>
        /// <returns>список вершин, к которым можно попасть из заданной движением по ребрам в указанном направлении</returns>
        public LinkedList<Vertex> AdjOut(Vertex v)
        {
            LinkedList<Vertex> adjVertexCollect = new LinkedList<Vertex>();
            foreach (Edge edge in v.OutEdges)
                adjVertexCollect.AddLast(edge.Destination);
            return adjVertexCollect;
        }

        /// <summary>
        /// Возвращает список вершин, из которых есть ребро в заданную вершину
        /// </summary>
        /// <param name="v">заданная вершина</param>
        /// <returns>список вершин, к которым можно попасть из заданной движением по ребрам против указанного направления</returns>
        public LinkedList<Vertex> adjIn(Vertex v)
        {
            LinkedList<Vertex> adjInVertexCollect = new LinkedList<Vertex>();
            foreach (Edge edge in v.InEdges)
                adjInVertexCollect.AddLast(edge.Source);
            return adjInVertexCollect;
        }

        // возвращает количество вершин в графе
        public int Size()
        {
            return vertexCollect.Count;
        }

        // возвращает список вершин, без входящих ребер в произвольном порядке
        public List<Vertex> GetVerticesInDegreeZero()
        {
            // обнуляем все характеристики вершин
            foreach (Vertex nm in Vertices)
                nm.SetInDegree(0);

            // вычисляем степени заходящих в нашу вершину ребер
            foreach (var v in Vertices)
                foreach (var e in v.OutEdges)
                {
                    // Skips edges added when AddEdge found no target vertex.
                    if (e.Destination != null)
                        e.Destination.SetInDegree(e.Destination.getInDegree() + 1);
                }

            // формируем список корневых вершин
            List<Vertex> c = new List<Vertex>();
            foreach (Vertex nm in Vertices)
                if (nm.getInDegree() == 0)
                    c.Add(nm);

            return c; // возвращаем список корневых вершин
        }

        // Поиск в ширину

        /// <summary>
        /// Осуществляет поиск в ширину. 
        /// </summary>
        /// <param name="startVertex">вершина, с которой начинается поиск</param>
        /// <returns>возвращает цепочку вершин, по которым прошел алгоритм поиска в ширину</returns>
        public LinkedList<Vertex> BFS(Vertex startVertex)
        {
            // A vertex is marked when it is queued, not when it is dequeued, so each vertex enters
            // the queue at most once and appears once in the result.
            HashSet<Vertex> pm = new HashSet<Vertex>();
            Queue<Vertex> q = new Queue<Vertex>();
            pm.Add(startVertex); // отметка - середина квадратной скобки
            q.Enqueue(startVertex);
            LinkedList<Vertex> result = new LinkedList<Vertex>();

            while (q.Any())
            {
                Vertex v = q.Dequeue();
                result.AddLast(v);

                // отметить вершину pm. (добавить)
                foreach (Vertex n in adjIn(v))
                {
                    if (pm.Contains(n))
                        continue; // уже отмеченные вершины не ставим в очередь 

                    pm.Add(n);
                    q.Enqueue(n);
                }
            }
            return result;
        }

        // Поиск в глубину

        /// <summary>
        /// Осуществляет поиск в глубину. 
        /// </summary>
        /// <param name="startVertex">вершина, с которой начинается поиск</param>
        /// <returns>возвращает цепочку вершин, по которым прошел алгоритм поиска в глубину</returns>
        public LinkedList<Vertex> DFS(Vertex startVertex)
        {
            HashSet<Vertex> pm = new HashSet<Vertex>(); // множество посещенных вершин
            Stack<Vertex> st = new Stack<Vertex>(); // стек посещенных вершин

            pm.Add(startVertex); // отметка - середина квадратной скобки
            st.Push(startVertex); // помещаем первую вершину в стек

            LinkedList<Vertex> result = new LinkedList<Vertex>(); // список пройденных вершин

            while (st.Any())
            {
                Vertex v = st.Pop(); // выталкиваем вершину из стека
                result.AddLast(v);
                // Vertices are already marked when pushed, so this is a repeat.
                pm.Add(v);

                // помещаем адкацентные непосещенные вершины в стек
                foreach (Vertex n in adjIn(v))
                {
                    if (pm.Contains(n))
                        continue; // уже отмеченные вершины не ставим в стек 
                    pm.Add(n);
                    st.Push(n);
                }
            }
            return result;
        }
    }
}
