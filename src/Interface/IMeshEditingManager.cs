namespace LANNOLOR.Flooding.Interface
{
    using LANNOLOR.Flooding.Interface.DataModule;

    public interface IMeshEditingManager
    {
        IMdfContainer MdfContainer { get; set; }

        IGridContainer GridContainer { get; set; }

        void InterpolateMesh(string interplationPath = null);

        void InterpolateGrid(string interplationPath = null);
    }
}
