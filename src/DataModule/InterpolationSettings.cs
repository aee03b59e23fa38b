namespace LANNOLOR.Flooding.DataModule
{
    using LANNOLOR.Flooding.Interface.DataModule;
    using LANNOLOR.PFS;
    using System;
    using System.Collections.Generic;

    public class InterpolationOptionDef : IInterpolationOptionDef
    {
        /// <summary>
        /// Exponent of the inverse-distance weights.
        /// </summary>
        public double Power { get; set; } = 2.0;

        public void Save(IntPtr pfsFile)
        {
            PFSDllWrapper.pfsAddSection(pfsFile, "INTERPOLATION_OPTION");
            PFSDllWrapper.pfsAddKeyword(pfsFile, "Power", Power);
            PFSDllWrapper.pfsEndSection(pfsFile);
        }
    }

    public class PrioritizeDataOption : IPrioritizeDataOption
    {
        public bool Prioritize { get; set; }

        public void Save(IntPtr pfsFile)
        {
            PFSDllWrapper.pfsAddSection(pfsFile, "PRIORITIZE_DATA");
            PFSDllWrapper.pfsAddKeyword(pfsFile, "Prioritize", Prioritize ? 1 : 0);
            PFSDllWrapper.pfsEndSection(pfsFile);
        }
    }

    /// <summary>
    /// A text file of "x y z" lines.
    /// </summary>
    public class ScatterDataFile : IScatterDataFile
    {
        public string Path { get; set; }

        public string Projection { get; set; }

        public int XYUnit { get; set; }

        public int ZUnit { get; set; }

        public string GetPath()
        {
            return Path;
        }

        /// <summary>
        /// The projection is held as one string, so fullText gives no other form.
        /// </summary>
        public string GetProjection(bool fullText)
        {
            return Projection;
        }
    }

    public class ScatterDataFileList : List<IScatterDataFile>, IScatterDataFileList
    {
    }
}
