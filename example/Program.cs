/*
 * Runs MeshEditingManager on a three-node mesh and then on a three-by-three grid, both filled from
 * scatter.xyz in the program's folder, and prints the values that come back. Both containers are
 * set on the manager before either call. Each interpolation call gets its own input path.
 * WaitForValues then polls the files beside that path until the output exists and the progress
 * file is gone, and only then are the values read. The mesh run is waited for in full before the
 * grid run starts.
 */
namespace LANNOLOR.Mesh.EditingModule.Example
{
    using LANNOLOR.Flooding.DataModule;
    using LANNOLOR.Flooding.DataModule.Grid;
    using LANNOLOR.Flooding.DataModule.Mesh.MeshData;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Threading;

    /// <summary>
    /// Fills a small mesh and a small grid from scatter.xyz through MeshEditingManager and prints
    /// the values.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            // With IsMeshLoaded set, the input carries no POLYGONS data, as
            // InterpolationInputTests checks, so the mesh definition can stay empty.
            var mdf = new MdfContainer { IsMeshLoaded = true };
            ((ScatterDataFileList)mdf.ScatterDataFileList).Add(new ScatterDataFile { Path = Path.Combine(folder, "scatter.xyz") });
            // The cast holds because MdfContainer creates a MeshTopoData by default.
            var mesh = (MeshTopoData)mdf.MeshTopoData;
            mesh.Nodes.Add(1, new MeshNode(0, 0));
            mesh.Nodes.Add(2, new MeshNode(25, 75));
            mesh.Nodes.Add(3, new MeshNode(60, 40));
            // Point k lies at (k % 3 * 50, k / 3 * 50), so index 5 is (100, 50) and the nine
            // points span 0 to 100 on both axes, the corners of WorkArea.
            var grid = new GridTopoData(0, 0, 50, 50, 3, 3);
            var gridContainer = new GridContainer { GridTopoData = grid };
            ((GridDefinition)gridContainer.GridDefinition).WorkArea = new List<PointF> { new PointF(0, 0), new PointF(100, 0), new PointF(100, 100) };
            var manager = new MeshEditingManager { MdfContainer = mdf, GridContainer = gridContainer };

            manager.InterpolateMesh(Path.Combine(folder, "mesh.input"));
            WaitForValues(Path.Combine(folder, "mesh.input"));
            foreach (var node in mesh.Nodes)
            {
                Console.WriteLine("Node {0} at ({1}, {2}): {3}", node.Key, node.Value.X, node.Value.Y, node.Value.Z);
            }

            manager.InterpolateGrid(Path.Combine(folder, "grid.input"));
            WaitForValues(Path.Combine(folder, "grid.input"));
            Console.WriteLine("Grid: {0}; min {1}, max {2}", string.Join(" ", grid.BathymetryValues), grid.BathyMinValue, grid.BathyMaxValue);
        }

        /// <summary>
        /// The values are read on the launcher's monitor thread when the engine has written its
        /// output; the launcher removes the progress file after that.
        /// </summary>
        private static void WaitForValues(string input)
        {
            DateTime deadline = DateTime.Now.AddMinutes(1);
            // Both names come from ChangeExtension on the input path, so mesh.input is waited on
            // through mesh.output and mesh._spi_.
            while (!File.Exists(Path.ChangeExtension(input, "output")) || File.Exists(Path.ChangeExtension(input, "._spi_")))
            {
                if (DateTime.Now > deadline)
                    throw new TimeoutException("The engine gave no values for " + input);
                Thread.Sleep(100);
            }
        }
    }
}
