/*
 * Builds a PFS input file for the interpolation engine from a mesh or grid setup, starts the
 * engine in the background, and copies the interpolated values back into the mesh nodes or grid
 * bathymetry when it finishes. All state is static and shared. WriteInputFile records the input
 * path that InterpolateMesh and InterpolateGrid need, so it must run first, and those methods
 * choose the single target that ReadOutput fills. ReadOutput is called from StatusCB on the
 * launcher's monitor thread when SimEnd is raised. It reads the .output file next to the input and
 * then clears the target. Starting a second run before the first ends overwrites the shared target
 * and output path.
 */
namespace LANNOLOR.Mesh.EditingModule
{
    using LANNOLOR.DHIfl;
    using LANNOLOR.Flooding.DataModule.Grid;
    using LANNOLOR.Flooding.DataModule.Mesh.MeshData;
    using LANNOLOR.Flooding.DataModule.Mesh.MeshDefinitionData;
    using LANNOLOR.Flooding.Interface.DataModule;
    using LANNOLOR.PFS;
    using System;
    using System.IO;
    using System.Globalization;

    public static class InterpolationCore
    {
        /// <summary>
        /// This is the last written input path, set by WriteInputFile. The engine's .input setup
        /// path and the .output path are both derived from it.
        /// </summary>
        private static string _interpolationInput;
        private static string _interpolationOutput;
        /// <summary>
        /// At most one of _mesh and _grid is non-null at a time, and ReadOutput fills whichever is
        /// set, checking the mesh first.
        /// </summary>
        private static IMeshTopoData _mesh = null;
        private static IGridTopoData _grid = null;

        public static void InterpolateMesh(IMeshTopoData meshData)
        {
            // The launcher only starts if a file with the .input extension exists. The path given
            // to WriteInputFile should therefore end in .input, as MeshEditingManager's default
            // does; otherwise the launcher looks for a different file.
            var engine = new LannolorEngineSimpleLauncher(Path.ChangeExtension(_interpolationInput, "input"), "MEInterpolation.exe");

            _interpolationOutput = Path.ChangeExtension(_interpolationInput, "output");

            _mesh = meshData;
            _grid = null;

            engine.EngineRTInfoCB += LogMessageCB;
            engine.EngineStatusCB += StatusCB;
            // Start returns at once. StatusCB calls ReadOutput when the process exits, whether it
            // finished or was killed.
            engine.Start();
        }

        public static void InterpolateGrid(IGridTopoData gridTopoData)
        {
            var engine = new LannolorEngineSimpleLauncher(Path.ChangeExtension(_interpolationInput, "input"), "MEInterpolation.exe");

            _interpolationOutput = Path.ChangeExtension(_interpolationInput, "output");

            // Clearing _mesh is required here, because ReadOutput checks _mesh before _grid.
            _mesh = null;
            _grid = gridTopoData;

            engine.EngineRTInfoCB += LogMessageCB;
            engine.EngineStatusCB += StatusCB;
            engine.Start();
        }
        /// <summary>
        /// Each call writes the whole setup: scatter file settings, then output options, then the
        /// MEINTERPOLATION_DATA target. That target holds the data area, priority and interpolation
        /// options, breaker lines, optional polygons and the mesh topology. Any old .output file is
        /// deleted before saving to filename.
        /// </summary>
        public static void WriteInputFile(string filename, IMdfContainer mdfContainer)
        {
            IInterpolationOptionDef interpolationOption = mdfContainer.InterpolationOptionDef;

            IntPtr pfsFile = PFSDllWrapper.pfsCreate();
            // The target opened here is closed by the second pfsEndSection after the loop; the
            // first one closes the section.
            PFSDllWrapper.pfsAddTarget(pfsFile, "MESH_EDITOR_SCATTERDATAFILE_SETTINGS");
            PFSDllWrapper.pfsAddSection(pfsFile, "MESH_EDITOR_SCATTERDATAFILE");
            for (int i = 0; i < mdfContainer.ScatterDataFileList.Count; i++)
            {
                IScatterDataFile datafile = mdfContainer.ScatterDataFileList[i];
                // Each scatter file becomes one SCATTER_DATA_I keyword carrying its path,
                // projection, XY unit and Z unit, in that order.
                PFSDllWrapper.pfsAddKeyword(pfsFile, "SCATTER_DATA_I");
                PFSDllWrapper.pfsAddFilename(pfsFile, datafile.GetPath());
                PFSDllWrapper.pfsAddString(pfsFile, datafile.GetProjection(false));
                PFSDllWrapper.pfsAddInt(pfsFile, datafile.XYUnit);
                PFSDllWrapper.pfsAddInt(pfsFile, datafile.ZUnit);
            }

            PFSDllWrapper.pfsEndSection(pfsFile);
            PFSDllWrapper.pfsEndSection(pfsFile);

            PFSDllWrapper.pfsAddTarget(pfsFile, "MESH_OUTPUT");
            // These two keywords are fixed and do not depend on the container.
            PFSDllWrapper.pfsAddKeyword(pfsFile, "Write_Mesh_File", 1);
            PFSDllWrapper.pfsAddKeyword(pfsFile, "Mesh_Filename", "MEInterpolation.mesh");
            PFSDllWrapper.pfsEndSection(pfsFile);

            PFSDllWrapper.pfsAddTarget(pfsFile, "MEINTERPOLATION_DATA");
            // The version keyword is 600 when interpolating from string data and 500 otherwise.
            // The grid overload always writes 600.
            if (!mdfContainer.InterpolateUsingStringData)
            {
                PFSDllWrapper.pfsAddKeyword(pfsFile, "version", 500);
            }
            else
            {
                PFSDllWrapper.pfsAddKeyword(pfsFile, "version", 600);
            }
            PFSDllWrapper.pfsAddSection(pfsFile, "DATA_AREA");
            PFSDllWrapper.pfsAddKeyword(pfsFile, "x0", mdfContainer.X0);
            PFSDllWrapper.pfsAddKeyword(pfsFile, "y0", mdfContainer.Y0);
            PFSDllWrapper.pfsAddKeyword(pfsFile, "x1", mdfContainer.X1);
            PFSDllWrapper.pfsAddKeyword(pfsFile, "y1", mdfContainer.Y1);
            PFSDllWrapper.pfsAddKeyword(pfsFile, "UTMZone", mdfContainer.MapProj);
            PFSDllWrapper.pfsEndSection(pfsFile);

            // These calls run while the MEINTERPOLATION_DATA target is still open, so whatever
            // they add ends up inside it, after DATA_AREA.
            mdfContainer.PrioritizedDataOption.Save(pfsFile);
            interpolationOption.Save(pfsFile);

            // An empty BREAKER_LINES section is always written.
            PFSDllWrapper.pfsAddSection(pfsFile, "BREAKER_LINES");
            PFSDllWrapper.pfsEndSection(pfsFile);

            // Polygon data is written only when no mesh is loaded.
            if (!mdfContainer.IsMeshLoaded)
            {
                PFSDllWrapper.pfsAddSection(pfsFile, "POLYGONS");
                PFSDllWrapper.pfsAddKeyword(pfsFile, "Data", ((PolygonIdentifierList)mdfContainer.MeshDefinition.PolygonIdentifiers).InterpolationToString());
                PFSDllWrapper.pfsEndSection(pfsFile);
            }  

            // Any exception while writing the topology is swallowed. The input file is then
            // written without whatever failed to be added.
            try
            {
                (mdfContainer.MeshTopoData as MeshTopoData).ToString(pfsFile);
            }
            catch
            {
            }

            // Closes the MEINTERPOLATION_DATA target.
            PFSDllWrapper.pfsEndSection(pfsFile);

            // Recorded for InterpolateMesh and InterpolateGrid, which derive the engine setup path
            // and the .output path from it.
            _interpolationInput = filename;

            // Delete output file if it exist
            string outputFile = Path.ChangeExtension(filename, "output");
            // Removing the old output first means ReadOutput cannot pick up results from an
            // earlier run if the engine writes none.
            try
            {
                if (File.Exists(outputFile))
                {
                    File.Delete(outputFile);
                }

                PFSDllWrapper.pfsWrite(pfsFile, filename);
            }
            finally
            {
                // The PFS handle is released even when deleting or writing fails.
                PFSDllWrapper.pfsClose(ref pfsFile);
            }
        }

        /// <summary>
        /// Grid version of the method above. It takes options and scatter files as separate
        /// arguments, writes no polygons section and always uses version 600.
        /// </summary>
        public static void WriteInputFile(string filename, IGridContainer gridData, IInterpolationOptionDef interpolationOption, IPrioritizeDataOption prioritizeData, IScatterDataFileList scatterData)
        {
            IntPtr pfsFile = PFSDllWrapper.pfsCreate();
            PFSDllWrapper.pfsAddTarget(pfsFile, "MESH_EDITOR_SCATTERDATAFILE_SETTINGS");
            PFSDllWrapper.pfsAddSection(pfsFile, "MESH_EDITOR_SCATTERDATAFILE");
            for (int i = 0; i < scatterData.Count; i++)
            {
                IScatterDataFile datafile = scatterData[i];
                PFSDllWrapper.pfsAddKeyword(pfsFile, "SCATTER_DATA_I");
                PFSDllWrapper.pfsAddFilename(pfsFile, datafile.GetPath());
                PFSDllWrapper.pfsAddString(pfsFile, datafile.GetProjection(false));
                PFSDllWrapper.pfsAddInt(pfsFile, datafile.XYUnit);
                PFSDllWrapper.pfsAddInt(pfsFile, datafile.ZUnit);
            }

            PFSDllWrapper.pfsEndSection(pfsFile);
            PFSDllWrapper.pfsEndSection(pfsFile);

            PFSDllWrapper.pfsAddTarget(pfsFile, "MESH_OUTPUT");
            PFSDllWrapper.pfsAddKeyword(pfsFile, "Write_Mesh_File", 1);
            PFSDllWrapper.pfsAddKeyword(pfsFile, "Mesh_Filename", "MEInterpolation.mesh");
            PFSDllWrapper.pfsEndSection(pfsFile);

            PFSDllWrapper.pfsAddTarget(pfsFile, "MEINTERPOLATION_DATA");
            PFSDllWrapper.pfsAddKeyword(pfsFile, "version", 600);

            PFSDllWrapper.pfsAddSection(pfsFile, "DATA_AREA");
            // The data area corners are taken from work-area points 0 and 2.
            PFSDllWrapper.pfsAddKeyword(pfsFile, "x0", gridData.GridDefinition.WorkArea[0].X);
            PFSDllWrapper.pfsAddKeyword(pfsFile, "y0", gridData.GridDefinition.WorkArea[0].Y);
            PFSDllWrapper.pfsAddKeyword(pfsFile, "x1", gridData.GridDefinition.WorkArea[2].X);
            PFSDllWrapper.pfsAddKeyword(pfsFile, "y1", gridData.GridDefinition.WorkArea[2].Y);
            PFSDllWrapper.pfsAddKeyword(pfsFile, "UTMZone", gridData.GridDefinition.MapProj);
            PFSDllWrapper.pfsEndSection(pfsFile);

            prioritizeData.Save(pfsFile);
            interpolationOption.Save(pfsFile);

            PFSDllWrapper.pfsAddSection(pfsFile, "BREAKER_LINES");
            PFSDllWrapper.pfsEndSection(pfsFile);

            // As in the mesh overload, failures while writing the grid topology are swallowed.
            try
            {
                (gridData.GridTopoData as GridTopoData).ToString(pfsFile);
            }
            catch
            {
            }

            PFSDllWrapper.pfsEndSection(pfsFile);

            _interpolationInput = filename;

            // Delete output file if it exist
            string outputFile = Path.ChangeExtension(filename, "output");
            try
            {
                if (File.Exists(outputFile))
                {
                    File.Delete(outputFile);
                }

                PFSDllWrapper.pfsWrite(pfsFile, filename);
            }
            finally
            {
                PFSDllWrapper.pfsClose(ref pfsFile);
            }
        }


        /// <summary>
        /// Reads the engine's .output file and copies the values into the pending mesh or grid. The
        /// values sit in keywords Nodes_1, Nodes_2, ... of the MESH section, each holding up to
        /// Max_Node_Count numbers separated by spaces. nodePerLineIndex counts the values taken
        /// from the current keyword, and the next keyword is fetched when it reaches
        /// Max_Node_Count.
        /// </summary>
        private static void ReadOutput()
        {
            IntPtr pfs = IntPtr.Zero;
            try
            {
                pfs = PFSDllWrapper.pfsLoadFile(_interpolationOutput, true);

                var targetHandle = PFSDllWrapper.pfsTargetByNameNum(pfs, "MEINTERPOLATION_DATA", 1);
                // A missing target or section leaves the mesh or grid untouched.
                if (targetHandle == IntPtr.Zero)
                    return;

                IntPtr sectionHandle = PFSDllWrapper.pfsSectionByNameNum(targetHandle, "MESH", 1);
                if (sectionHandle == IntPtr.Zero)
                    return;

                int nodeCount = PFSDllWrapper.pfsGetKeywordParam<int>(sectionHandle, "Node_Count", 1, 1, 0);
                int maxNodeCount = PFSDllWrapper.pfsGetKeywordParam<int>(sectionHandle, "Max_Node_Count", 1, 1, 0);

                int nodeKW = 0;
                // Starting at maxNodeCount makes the first iteration load Nodes_1. For example,
                // with Max_Node_Count 3 and 7 nodes, Nodes_1 supplies nodes 1–3, Nodes_2 nodes 4–6
                // and Nodes_3 node 7.
                int nodePerLineIndex = maxNodeCount;
                int nodePerKWIndex = 0;
                string[] strValues = null;

                if (_mesh != null)
                {
                    // Values are assigned in the enumeration order of _mesh.Nodes. Node_Count is
                    // not used on this path.
                    foreach (var meshNode in _mesh.Nodes)
                    {
                        IMeshNode node = meshNode.Value;
                        if (nodePerLineIndex == maxNodeCount)
                        {
                            nodeKW++;
                            string key = string.Format("Nodes_{0}", nodeKW);
                            string vals = PFSDllWrapper.pfsGetKeywordParam<string>(sectionHandle, key, 1, 1, "");
                            nodePerLineIndex = 0;
                            strValues = vals.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            nodePerKWIndex = 0;
                        }
                        nodePerLineIndex++;

                        float value;
                        // A value that fails to parse becomes 0. Parsing uses the invariant
                        // culture, so '.' is the decimal separator.
                        node.Z = float.TryParse(strValues[nodePerKWIndex++], NumberStyles.Any, CultureInfo.InvariantCulture, out value) ? value : 0.0f;
                    }
                }
                else if (_grid != null)
                {
                    // The minimum and maximum of the new bathymetry are tracked while filling.
                    // With a Node_Count of 0 they stay at float.MaxValue and float.MinValue.
                    float bathyMinValue = float.MaxValue;
                    float bathyMaxValue = float.MinValue;

                    for (int i = 0; i < nodeCount; i++)
                    {
                        if (nodePerLineIndex == maxNodeCount)
                        {
                            nodeKW++;
                            string key = string.Format("Nodes_{0}", nodeKW);
                            string vals = PFSDllWrapper.pfsGetKeywordParam<string>(sectionHandle, key, 1, 1, "");
                            nodePerLineIndex = 0;
                            strValues = vals.Split(new [] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            nodePerKWIndex = 0;
                        }
                        nodePerLineIndex++;

                        float value;
                        // Grid values go by index, from 0 to Node_Count-1, into BathymetryValues.
                        _grid.BathymetryValues[i] = float.TryParse(strValues[nodePerKWIndex++], NumberStyles.Any, CultureInfo.InvariantCulture, out value) ? value : 0.0f;

                        float bathy = _grid.BathymetryValues[i];
                        if (bathy > bathyMaxValue)
                            bathyMaxValue = bathy;
                        if (bathy < bathyMinValue)
                            bathyMinValue = bathy;

                    }

                    _grid.BathyMinValue = bathyMinValue;
                    _grid.BathyMaxValue = bathyMaxValue;
                }
            }
            finally
            {
                // The handle is closed on every exit path, including the early returns.
                if (pfs != IntPtr.Zero)
                {
                    PFSDllWrapper.pfsClose(ref pfs);
                }
            }

            // This is reached only after a complete read. The early returns, and any exception,
            // leave _mesh and _grid set.
            _mesh = null;
            _grid = null;
        }

        /// <summary>
        /// Log and progress updates from the engine are received and discarded.
        /// </summary>
        public static void LogMessageCB(LannolorEngineSimpleLauncher.EngineRTInfoType type, string[] sa)
        {
        }

        /// <summary>
        /// Runs on the launcher's monitor thread. Only SimEnd triggers reading the results;
        /// SimStart is ignored.
        /// </summary>
        public static void StatusCB(LannolorEngineSimpleLauncher.EngineStatusType type)
        {
            switch (type)
            {
                case LannolorEngineSimpleLauncher.EngineStatusType.SimEnd:
                    ReadOutput();
                    break;
            }
        }
    }
}
