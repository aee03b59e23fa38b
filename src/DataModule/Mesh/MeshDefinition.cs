namespace LANNOLOR.Flooding.DataModule.Mesh.MeshDefinitionData
{
    using LANNOLOR.Flooding.Interface.DataModule;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    public class MeshDefinition : IMeshDefinition
    {
        public IEnumerable PolygonIdentifiers { get; set; } = new PolygonIdentifierList();
    }

    /// <summary>
    /// Marks a polygon by a point inside it.
    /// </summary>
    public class PolygonIdentifier
    {
        public int Id { get; set; }

        public double X { get; set; }

        public double Y { get; set; }
    }

    public class PolygonIdentifierList : List<PolygonIdentifier>
    {
        /// <summary>
        /// The count, then "id x y" for each identifier, separated by spaces.
        /// </summary>
        public string InterpolationToString()
        {
            return string.Join(" ", new[] { Count.ToString(CultureInfo.InvariantCulture) }.Concat(
                this.Select(p => string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", p.Id, p.X, p.Y))));
        }
    }
}
