/*
 * The path names the engine's input; the example then waits on the .output and ._spi_ files beside
 * it.
 */
namespace LANNOLOR.Flooding.Interface
{
    using LANNOLOR.Flooding.Interface.DataModule;

    public interface IMeshEditingManager
    {
        IMdfContainer MdfContainer { get; set; }

        IGridContainer GridContainer { get; set; }

        void InterpolateMesh(string interpolationPath = null);

        void InterpolateGrid(string interpolationPath = null);
    }
}
