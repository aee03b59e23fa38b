namespace LANNOLOR.Flooding.DataModule.Grid
{
    using LANNOLOR.Flooding.DataModule.Mesh.MeshData;
    using LANNOLOR.Flooding.Interface.DataModule;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;

    public class GridContainer : IGridContainer
    {
        public IGridTopoData GridTopoData { get; set; }

        public IGridDefinition GridDefinition { get; set; } = new GridDefinition();
    }

    public class GridDefinition : IGridDefinition
    {
        public IList<PointF> WorkArea { get; set; } = new List<PointF>();

        public string MapProj { get; set; }
    }

    /// <summary>
    /// A regular grid of NumI by NumJ points from (X0, Y0) with spacing Dx, Dy. Point (i, j) has
    /// index j * NumI + i in BathymetryValues.
    /// </summary>
    public class GridTopoData : IGridTopoData
    {
        public GridTopoData(double x0, double y0, double dx, double dy, int numI, int numJ)
        {
            X0 = x0;
            Y0 = y0;
            Dx = dx;
            Dy = dy;
            NumI = numI;
            BathymetryValues = new float[numI * numJ];
        }

        public double X0 { get; private set; }

        public double Y0 { get; private set; }

        public double Dx { get; private set; }

        public double Dy { get; private set; }

        public int NumI { get; private set; }

        public float[] BathymetryValues { get; private set; }

        public float BathyMinValue { get; set; }

        public float BathyMaxValue { get; set; }

        public bool IsEmpty
        {
            get { return BathymetryValues.Length == 0; }
        }

        /// <summary>
        /// Writes the point positions in the index order of BathymetryValues.
        /// </summary>
        public void ToString(IntPtr pfsFile)
        {
            MeshTopoData.WriteNodes(pfsFile, Enumerable.Range(0, BathymetryValues.Length)
                .Select(k => new[] { X0 + k % NumI * Dx, Y0 + k / NumI * Dy }).ToList());
        }
    }
}
