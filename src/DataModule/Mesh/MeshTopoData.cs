namespace LANNOLOR.Flooding.DataModule.Mesh.MeshData
{
    using LANNOLOR.Flooding.Interface.DataModule;
    using LANNOLOR.PFS;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class MeshNode : IMeshNode
    {
        public MeshNode(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; private set; }

        public double Y { get; private set; }

        public float Z { get; set; }
    }

    public class MeshTopoData : IMeshTopoData
    {
        public IDictionary<int, IMeshNode> Nodes { get; } = new Dictionary<int, IMeshNode>();

        public bool IsEmpty
        {
            get { return Nodes.Count == 0; }
        }

        /// <summary>
        /// Writes the node positions in the enumeration order of Nodes, the order in which the
        /// engine's values are read back.
        /// </summary>
        public void ToString(IntPtr pfsFile)
        {
            WriteNodes(pfsFile, Nodes.Values.Select(n => new[] { n.X, n.Y }).ToList());
        }

        /// <summary>
        /// Section NODES: Node_Count, then one Node keyword with x and y for each position.
        /// </summary>
        internal static void WriteNodes(IntPtr pfsFile, ICollection<double[]> positions)
        {
            PFSDllWrapper.pfsAddSection(pfsFile, "NODES");
            PFSDllWrapper.pfsAddKeyword(pfsFile, "Node_Count", positions.Count);
            foreach (var position in positions)
            {
                PFSDllWrapper.pfsAddKeyword(pfsFile, "Node", position[0]);
                PFSDllWrapper.pfsAddDouble(pfsFile, position[1]);
            }
            PFSDllWrapper.pfsEndSection(pfsFile);
        }
    }
}
