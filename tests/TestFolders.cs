// InterpolationCore keeps its state in static fields and the installation root is a process-wide
// setting, so no two tests run at the same time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace LANNOLOR.Mesh.EditingModule.Tests
{
    using LANNOLOR.DHIfl;
    using System;
    using System.IO;
    using System.Threading;
    using Xunit;

    internal static class TestFolders
    {
        public static string Create()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A new folder that is the installation root, with the engine stand-in and the test
        /// engine engine.sh in its bin/.
        /// </summary>
        public static string CreateInstallation()
        {
            string root = Create();
            string bin = Directory.CreateDirectory(Path.Combine(root, "bin")).FullName;
            foreach (var file in new[] { "MEInterpolation.exe", "LANNOLOR.Stubs.dll", "engine.sh" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(bin, file));
            }
            Environment.SetEnvironmentVariable(LANNOLORConfigFiles.InstallationRootVariable, root);
            return root;
        }

        /// <summary>
        /// The values are read on the launcher's monitor thread when the engine has written its
        /// output; the launcher removes the progress file after that.
        /// </summary>
        public static void WaitForValues(string input)
        {
            Assert.True(SpinWait.SpinUntil(() => File.Exists(Path.ChangeExtension(input, "output")) && !File.Exists(Path.ChangeExtension(input, "._spi_")), 60000));
        }
    }
}
