/*
 * Declares the views the editing code works through. Nearly every member is get-only; node Z, the
 * grid's value array and its minimum and maximum are where the example reads results after a run.
 * Option objects write themselves through Save into a parameter file that is already open, given
 * its handle.
 */
namespace LANNOLOR.Flooding.Interface.DataModule
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;

    public interface IMdfContainer
    {
        IMeshTopoData MeshTopoData { get; }

        IMeshDefinition MeshDefinition { get; }

        IInterpolationOptionDef InterpolationOptionDef { get; }

        IPrioritizeDataOption PrioritizedDataOption { get; }

        IScatterDataFileList ScatterDataFileList { get; }

        bool InterpolateUsingStringData { get; }

        bool IsMeshLoaded { get; }

        double X0 { get; }

        double Y0 { get; }

        double X1 { get; }

        double Y1 { get; }

        string MapProj { get; }
    }

    public interface IMeshDefinition
    {
        IEnumerable PolygonIdentifiers { get; }
    }

    public interface IGridContainer
    {
        IGridTopoData GridTopoData { get; }

        IGridDefinition GridDefinition { get; }
    }

    public interface IGridDefinition
    {
        /// <summary>
        /// Points 0 and 2 are opposite corners of the work area.
        /// </summary>
        IList<PointF> WorkArea { get; }

        string MapProj { get; }
    }

    public interface IMeshTopoData
    {
        bool IsEmpty { get; }

        IDictionary<int, IMeshNode> Nodes { get; }
    }

    public interface IMeshNode
    {
        double X { get; }

        double Y { get; }

        float Z { get; set; }
    }

    public interface IGridTopoData
    {
        bool IsEmpty { get; }

        /// <summary>
        /// The property is get-only, but the array's elements can still be written; a length of 0
        /// is what GridTopoData.IsEmpty tests.
        /// </summary>
        float[] BathymetryValues { get; }

        float BathyMinValue { get; set; }

        float BathyMaxValue { get; set; }
    }

    public interface IInterpolationOptionDef
    {
        void Save(IntPtr pfsFile);
    }

    public interface IPrioritizeDataOption
    {
        void Save(IntPtr pfsFile);
    }

    public interface IScatterDataFileList
    {
        /// <summary>
        /// Count and the indexer are the only access, so the list is walked by index from 0.
        /// </summary>
        int Count { get; }

        IScatterDataFile this[int index] { get; }
    }

    public interface IScatterDataFile
    {
        int XYUnit { get; }

        int ZUnit { get; }

        string GetPath();

        string GetProjection(bool fullText);
    }
}
