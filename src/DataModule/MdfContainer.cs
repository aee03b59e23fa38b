/*
 * Holds the inputs of one mesh run, with every option object and list created at construction so a
 * new container can be filled in place, as the example does. Per InterpolationInputTests, X0 and
 * Y1 land in DATA_AREA as x0 and y1, and MapProj lands there as UTMZone.
 */
namespace LANNOLOR.Flooding.DataModule
{
    using LANNOLOR.Flooding.DataModule.Mesh.MeshData;
    using LANNOLOR.Flooding.DataModule.Mesh.MeshDefinitionData;
    using LANNOLOR.Flooding.Interface.DataModule;

    public class MdfContainer : IMdfContainer
    {
        public IMeshTopoData MeshTopoData { get; set; } = new MeshTopoData();

        public IMeshDefinition MeshDefinition { get; set; } = new MeshDefinition();

        public IInterpolationOptionDef InterpolationOptionDef { get; set; } = new InterpolationOptionDef();

        public IPrioritizeDataOption PrioritizedDataOption { get; set; } = new PrioritizeDataOption();

        public IScatterDataFileList ScatterDataFileList { get; set; } = new ScatterDataFileList();

        public bool InterpolateUsingStringData { get; set; }

        public bool IsMeshLoaded { get; set; }

        public double X0 { get; set; }

        public double Y0 { get; set; }

        public double X1 { get; set; }

        public double Y1 { get; set; }

        public string MapProj { get; set; }
    }
}
