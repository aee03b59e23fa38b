// Stand-in for the interpolation engine MEInterpolation.exe. Started as the launcher starts it
// (extra arguments, then the setup file's name, in the setup file's folder), it reads the input
// file with the PFS stand-in and gives each node the inverse-distance-weighted value of all
// scatter points. It reports to <setup>.log and <setup>._spi_, ends without output when
// <setup>._kill_ appears, and writes <setup>.output in the layout that
// InterpolationCore.ReadOutput reads.
namespace LANNOLOR.MEInterpolation
{
    using LANNOLOR.PFS;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    public static class Program
    {
        private const int MaxNodeCount = 100;

        public static int Main(string[] args)
        {
            string setup = args[args.Length - 1];
            string log = Path.ChangeExtension(setup, ".log");
            File.AppendAllText(log, "MEInterpolation " + string.Join(" ", args) + Environment.NewLine);

            IntPtr input = PFSDllWrapper.pfsLoadFile(setup, true);
            if (input == IntPtr.Zero)
            {
                File.AppendAllText(log, "Cannot read " + setup + Environment.NewLine);
                return 1;
            }

            var points = new List<double[]>();
            IntPtr scatterFiles = PFSDllWrapper.pfsSectionByNameNum(PFSDllWrapper.pfsTargetByNameNum(input, "MESH_EDITOR_SCATTERDATAFILE_SETTINGS", 1), "MESH_EDITOR_SCATTERDATAFILE", 1);
            string file;
            for (int f = 1; (file = PFSDllWrapper.pfsGetKeywordParam<string>(scatterFiles, "SCATTER_DATA_I", f, 1, null)) != null; f++)
            {
                foreach (var line in File.ReadAllLines(file))
                {
                    var xyz = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (xyz.Length >= 3)
                        points.Add(xyz.Take(3).Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray());
                }
            }

            IntPtr data = PFSDllWrapper.pfsTargetByNameNum(input, "MEINTERPOLATION_DATA", 1);
            double power = PFSDllWrapper.pfsGetKeywordParam(PFSDllWrapper.pfsSectionByNameNum(data, "INTERPOLATION_OPTION", 1), "Power", 1, 1, 2.0);
            IntPtr nodes = PFSDllWrapper.pfsSectionByNameNum(data, "NODES", 1);
            int nodeCount = PFSDllWrapper.pfsGetKeywordParam(nodes, "Node_Count", 1, 1, 0);
            File.AppendAllText(log, string.Format("{0} nodes, {1} scatter points{2}", nodeCount, points.Count, Environment.NewLine));

            var values = new string[nodeCount];
            for (int n = 0; n < nodeCount; n++)
            {
                if (File.Exists(Path.ChangeExtension(setup, "._kill_")))
                {
                    File.AppendAllText(log, "Stopped" + Environment.NewLine);
                    return 1;
                }
                double x = PFSDllWrapper.pfsGetKeywordParam(nodes, "Node", n + 1, 1, 0.0);
                double y = PFSDllWrapper.pfsGetKeywordParam(nodes, "Node", n + 1, 2, 0.0);
                values[n] = InverseDistance(points, x, y, power).ToString("R", CultureInfo.InvariantCulture);
                File.AppendAllText(Path.ChangeExtension(setup, "._spi_"), (n + 1) * 100 / nodeCount + Environment.NewLine);
            }
            PFSDllWrapper.pfsClose(ref input);

            IntPtr output = PFSDllWrapper.pfsCreate();
            PFSDllWrapper.pfsAddTarget(output, "MEINTERPOLATION_DATA");
            PFSDllWrapper.pfsAddSection(output, "MESH");
            PFSDllWrapper.pfsAddKeyword(output, "Node_Count", nodeCount);
            PFSDllWrapper.pfsAddKeyword(output, "Max_Node_Count", MaxNodeCount);
            for (int k = 0; k * MaxNodeCount < nodeCount; k++)
            {
                PFSDllWrapper.pfsAddKeyword(output, "Nodes_" + (k + 1), string.Join(" ", values.Skip(k * MaxNodeCount).Take(MaxNodeCount)));
            }
            PFSDllWrapper.pfsEndSection(output);
            PFSDllWrapper.pfsEndSection(output);
            PFSDllWrapper.pfsWrite(output, Path.ChangeExtension(setup, ".output"));
            PFSDllWrapper.pfsClose(ref output);
            File.AppendAllText(log, "Done" + Environment.NewLine);
            return 0;
        }

        /// <summary>
        /// A node on a scatter point takes that point's value.
        /// </summary>
        private static double InverseDistance(List<double[]> points, double x, double y, double power)
        {
            double weights = 0, sum = 0;
            foreach (var p in points)
            {
                double distance = Math.Sqrt((p[0] - x) * (p[0] - x) + (p[1] - y) * (p[1] - y));
                if (distance == 0)
                    return p[2];
                double weight = 1 / Math.Pow(distance, power);
                weights += weight;
                sum += weight * p[2];
            }
            return sum / weights;
        }
    }
}
