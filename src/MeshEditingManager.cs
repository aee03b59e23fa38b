/*
 * Starts interpolation for the current mesh or grid. Each method does nothing when the topology is
 * missing or empty. Otherwise it writes the input file, by default MEInterpolation.input in the
 * current directory, and starts the engine. Both methods return once the engine has started, and
 * the values are written into the topology later on the engine's monitor thread. Grid
 * interpolation also takes its options and scatter files from MdfContainer, so both containers
 * must be set.
 */
namespace LANNOLOR.Mesh.EditingModule
{
    using LANNOLOR.Flooding.Interface;
    using LANNOLOR.Flooding.Interface.DataModule;
    using System;

    public class MeshEditingManager : IMeshEditingManager
    {
        private IMdfContainer _mdfContainer;
        private IGridContainer _gridContainer;

        public IMdfContainer MdfContainer
        {
            get { return _mdfContainer; }
            set { _mdfContainer = value; }
        }

        public IGridContainer GridContainer
        {
            get { return _gridContainer; }
            set { _gridContainer = value; }
        }

        public void InterpolateMesh(string interpolationPath = null)
        {
            if (_mdfContainer.MeshTopoData == null || _mdfContainer.MeshTopoData.IsEmpty)
                return;

            if (string.IsNullOrEmpty(interpolationPath))
            {
                // The .input extension of this default path is the one the launcher checks for
                // before starting.
                interpolationPath = Environment.CurrentDirectory + "\\MEInterpolation.input";
            }

            InterpolationCore.WriteInputFile(interpolationPath, _mdfContainer);

            InterpolationCore.InterpolateMesh(_mdfContainer.MeshTopoData);
        }

        public void InterpolateGrid(string interpolationPath = null)
        {
            if (_gridContainer.GridTopoData == null || _gridContainer.GridTopoData.IsEmpty)
                return;

            if (string.IsNullOrEmpty(interpolationPath))
            {
                interpolationPath = Environment.CurrentDirectory + "\\MEInterpolation.input";
            }

            InterpolationCore.WriteInputFile(interpolationPath, _gridContainer, _mdfContainer.InterpolationOptionDef, _mdfContainer.PrioritizedDataOption, _mdfContainer.ScatterDataFileList);

            InterpolationCore.InterpolateGrid(_gridContainer.GridTopoData);
        }
    }
}
