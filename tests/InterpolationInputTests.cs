/*
 * Checks that InterpolationCore.WriteInputFile turns an MdfContainer into a parameter file the PFS
 * reader can walk. The test writes the container, loads the result back and looks up each expected
 * keyword by section and position. One row leaves both flags off and the other turns both on; each
 * row checks the version number and whether the polygon data is there.
 */
namespace LANNOLOR.Mesh.EditingModule.Tests
{
    using LANNOLOR.Flooding.DataModule;
    using LANNOLOR.Flooding.DataModule.Mesh.MeshData;
    using LANNOLOR.Flooding.DataModule.Mesh.MeshDefinitionData;
    using LANNOLOR.PFS;
    using System;
    using System.IO;
    using Xunit;

    /// <summary>
    /// Tests in one xUnit collection never run at the same time.
    /// </summary>
    [Collection("InterpolationCore")]
    public class InterpolationInputTests
    {
        [Theory]
        [InlineData(false, false, 500)]
        [InlineData(true, true, 600)]
        public void WriteInputFileWritesScatterFilesDataAreaVersionAndPolygonsOnlyWithoutMesh(bool stringData, bool meshLoaded, int version)
        {
            string folder = TestFolders.Create();
            string input = Path.Combine(folder, "run.input");
            // A stale output file is planted so the test can show that writing the input deletes
            // it.
            File.WriteAllText(Path.Combine(folder, "run.output"), "old");
            var mesh = new MeshTopoData();
            mesh.Nodes.Add(1, new MeshNode(1.5, 2.5));
            // Id 7 at (3, 4) gives the string "1 7 3 4": the count, then id, x and y.
            var polygons = new PolygonIdentifierList { new PolygonIdentifier { Id = 7, X = 3, Y = 4 } };
            var mdf = new MdfContainer
            {
                MeshTopoData = mesh,
                MeshDefinition = new MeshDefinition { PolygonIdentifiers = polygons },
                InterpolateUsingStringData = stringData,
                IsMeshLoaded = meshLoaded,
                X0 = 10, Y0 = 20, X1 = 30, Y1 = 40, MapProj = "UTM-32",
            };
            ((ScatterDataFileList)mdf.ScatterDataFileList).Add(new ScatterDataFile { Path = "a.xyz", Projection = "UTM-32", XYUnit = 1000, ZUnit = 1001 });

            InterpolationCore.WriteInputFile(input, mdf);

            Assert.False(File.Exists(Path.Combine(folder, "run.output")));
            IntPtr pfs = PFSDllWrapper.pfsLoadFile(input, true);
            IntPtr scatter = PFSDllWrapper.pfsSectionByNameNum(PFSDllWrapper.pfsTargetByNameNum(pfs, "MESH_EDITOR_SCATTERDATAFILE_SETTINGS", 1), "MESH_EDITOR_SCATTERDATAFILE", 1);
            Assert.Equal("a.xyz", PFSDllWrapper.pfsGetKeywordParam(scatter, "SCATTER_DATA_I", 1, 1, ""));
            Assert.Equal("UTM-32", PFSDllWrapper.pfsGetKeywordParam(scatter, "SCATTER_DATA_I", 1, 2, ""));
            // Parameter 4 holds the ZUnit, 1001.
            Assert.Equal(1001, PFSDllWrapper.pfsGetKeywordParam(scatter, "SCATTER_DATA_I", 1, 4, 0));
            IntPtr data = PFSDllWrapper.pfsTargetByNameNum(pfs, "MEINTERPOLATION_DATA", 1);
            Assert.Equal(version, PFSDllWrapper.pfsGetKeywordParam(data, "version", 1, 1, 0));
            IntPtr area = PFSDllWrapper.pfsSectionByNameNum(data, "DATA_AREA", 1);
            Assert.Equal(10.0, PFSDllWrapper.pfsGetKeywordParam(area, "x0", 1, 1, 0.0));
            Assert.Equal(40.0, PFSDllWrapper.pfsGetKeywordParam(area, "y1", 1, 1, 0.0));
            Assert.Equal("UTM-32", PFSDllWrapper.pfsGetKeywordParam(area, "UTMZone", 1, 1, ""));
            IntPtr polygonSection = PFSDllWrapper.pfsSectionByNameNum(data, "POLYGONS", 1);
            // Without a loaded mesh the POLYGONS section holds Data "1 7 3 4"; with one, no Data
            // keyword is found and the null default comes back.
            Assert.Equal(meshLoaded ? null : "1 7 3 4", PFSDllWrapper.pfsGetKeywordParam<string>(polygonSection, "Data", 1, 1, null));
            IntPtr nodes = PFSDllWrapper.pfsSectionByNameNum(data, "NODES", 1);
            // Parameter 2 of the first Node keyword is the node's y, 2.5, since x is written
            // first.
            Assert.Equal(2.5, PFSDllWrapper.pfsGetKeywordParam(nodes, "Node", 1, 2, 0.0));
            PFSDllWrapper.pfsClose(ref pfs);
        }
    }
}
