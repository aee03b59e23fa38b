/*
 * Tests for MeshEditingManager's interpolation. Mesh interpolation should copy scatter values into
 * the mesh nodes, grid interpolation should fill the bathymetry and its minimum and maximum, and
 * an empty mesh or grid should produce no input file. Each test makes a fresh installation root,
 * writes a scatter file, runs the manager and waits for the engine's output before checking the
 * data.
 */
namespace LANNOLOR.Mesh.EditingModule.Tests
{
    using LANNOLOR.Flooding.DataModule;
    using LANNOLOR.Flooding.DataModule.Grid;
    using LANNOLOR.Flooding.DataModule.Mesh.MeshData;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using Xunit;

    public class MeshEditingManagerTests
    {
        /// <summary>
        /// Writes the lines as points.xyz under root and adds that path as the container's only
        /// scatter file; each line is "x y z".
        /// </summary>
        private static MdfContainer Container(string root, params string[] scatterLines)
        {
            string scatter = Path.Combine(root, "points.xyz");
            File.WriteAllLines(scatter, scatterLines);
            var mdf = new MdfContainer();
            ((ScatterDataFileList)mdf.ScatterDataFileList).Add(new ScatterDataFile { Path = scatter });
            return mdf;
        }

        [Fact]
        public void InterpolateMeshWithNoPathPutsTheScatterValuesIntoTheNodes()
        {
            string root = TestFolders.CreateInstallation();
            // More nodes than one Nodes_ keyword of the engine's output holds.
            var mdf = Container(root, Enumerable.Range(0, 150).Select(k => k + " 0 " + (k + 1)).ToArray());
            var mesh = (MeshTopoData)mdf.MeshTopoData;
            for (int k = 0; k < 150; k++)
            {
                // Keys fall from 1000 to 851 while x rises, so key order and position order
                // differ; the node at x = 3 should end with z = 4.
                mesh.Nodes.Add(1000 - k, new MeshNode(k, 0));
            }
            // With no path given, the input file is written to the working directory, which is why
            // the test waits on MEInterpolation.input in root.
            Environment.CurrentDirectory = root;

            new MeshEditingManager { MdfContainer = mdf }.InterpolateMesh();

            TestFolders.WaitForValues(Path.Combine(root, "MEInterpolation.input"));
            Assert.All(mesh.Nodes.Values, node => Assert.Equal(node.X + 1, node.Z));
        }

        [Fact]
        public void InterpolateGridSetsBathymetryMinimumAndMaximum()
        {
            string root = TestFolders.CreateInstallation();
            var grid = new GridTopoData(0, 5, 1, 1, 3, 1);
            var gridContainer = new GridContainer { GridTopoData = grid };
            ((GridDefinition)gridContainer.GridDefinition).WorkArea = new List<PointF> { new PointF(0, 5), new PointF(2, 5), new PointF(2, 5) };
            string input = Path.Combine(root, "grid.input");

            new MeshEditingManager { MdfContainer = Container(root, "0 5 1", "2 5 3"), GridContainer = gridContainer }.InterpolateGrid(input);

            TestFolders.WaitForValues(input);
            // The two scatter values are 1 and 3, so the expected cells are 1, 2 and 3, with
            // minimum 1 and maximum 3.
            Assert.Equal(new[] { 1f, 2f, 3f }, grid.BathymetryValues);
            Assert.Equal(1f, grid.BathyMinValue);
            Assert.Equal(3f, grid.BathyMaxValue);
        }

        [Fact]
        public void EmptyMeshOrGridWritesNoInputFile()
        {
            string root = TestFolders.CreateInstallation();
            var manager = new MeshEditingManager
            {
                MdfContainer = new MdfContainer(),
                GridContainer = new GridContainer { GridTopoData = new GridTopoData(0, 0, 1, 1, 0, 0) },
            };

            manager.InterpolateMesh(Path.Combine(root, "mesh.input"));
            manager.InterpolateGrid(Path.Combine(root, "grid.input"));

            // Directory.GetFiles lists only the top-level files, so the bin folder with the engine
            // copies does not count.
            Assert.Empty(Directory.GetFiles(root));
        }
    }
}
