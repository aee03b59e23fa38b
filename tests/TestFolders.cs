namespace LANNOLOR.Mesh.EditingModule.Tests
{
    using System.IO;

    internal static class TestFolders
    {
        public static string Create()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
