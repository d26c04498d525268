/*
 * xUnit tests that drive the triangulation component through the host stub. Each test fills input
 * 0 with polylines, and sometimes sets the plane of input 1, then calls ComputeData. It then
 * checks output 0 (mesh), output 1 (triangles), output 2 (status text) and the runtime messages.
 * Other tests set Precision through the context-menu box and carry it through Read and Write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ClipperTwo;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Xunit;

public class ComponentTests
{
    /// <summary>
    /// Builds a flat polyline at z = 0 from x,y pairs; repeating the first pair closes it.
    /// </summary>
    private static PolylineCurve Polyline(params double[] xy) =>
        new PolylineCurve(Enumerable.Range(0, xy.Length / 2).Select(i => new Point3d(xy[2 * i], xy[2 * i + 1], 0)));

    private static readonly PolylineCurve Square = Polyline(0, 0, 10, 0, 10, 10, 0, 10, 0, 0);
    private static readonly PolylineCurve Hole = Polyline(3, 3, 3, 7, 7, 7, 7, 3, 3, 3);
    /// <summary>
    /// Its x of 10.123456 shows the rounding: four decimals give 10.1235, two give 10.12, and six
    /// leave it unchanged.
    /// </summary>
    private static readonly PolylineCurve Triangle = Polyline(0, 0, 10.123456, 0, 5, 5, 0, 0);

    /// <summary>
    /// A component passed in keeps what was set on it before the curves are appended, such as a
    /// plane or a restored precision.
    /// </summary>
    private static ClipperTriangulationComponent Solve(Curve?[] curves, ClipperTriangulationComponent? component = null)
    {
        component ??= new ClipperTriangulationComponent();
        component.Params.Input[0].Data.AddRange(curves);
        component.ComputeData();
        return component;
    }

    private static List<object?> Output(GH_Component component, int index) => component.Params.Output[index].Data;

    private static IEnumerable<Point3d> Corners(GH_Component component) =>
        Output(component, 1).Cast<PolylineCurve>().SelectMany(t => Enumerable.Range(0, t.PointCount).Select(t.Point));

    private static double LargestX(GH_Component component) => Corners(component).Max(p => p.X);

    private static string Message(GH_Component component, GH_RuntimeMessageLevel level) =>
        Assert.Single(component.RuntimeMessages(level));

    [Fact]
    public void SquareWithHoleGivesEightTriangles()
    {
        var component = Solve(new[] { Square, Hole });

        Assert.Equal("Success", Assert.Single(Output(component, 2)));
        // The square and the hole give 4 + 4 vertices, and a polygon with one hole needs vertices
        // + 2 × holes − 2 = 8 + 2 − 2 = 8 triangles.
        Assert.Equal(8, Output(component, 1).Count);
        var mesh = (Mesh)Output(component, 0)[0]!;
        Assert.Equal((8, 8), (mesh.Vertices.Count, mesh.Faces.Count));
        double area = mesh.Faces.Sum(f =>
            Vector3d.CrossProduct(mesh.Vertices[f.B] - mesh.Vertices[f.A], mesh.Vertices[f.C] - mesh.Vertices[f.A]).Length / 2);
        // The expected area is 10 × 10 − 4 × 4 = 84, checked to six decimals.
        Assert.Equal(84, area, 6);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void OutputsLieOnTheTiltedPlane(bool planeGiven)
    {
        var plane = new Plane(new Point3d(1, 2, 3), new Vector3d(1, 0, 1));
        // Transform changes a curve in place, so copies are moved and the shared Square and Hole
        // stay on WorldXY for the other tests.
        var curves = new[] { Square, Hole }.Select(c => c.DuplicateCurve()).ToArray();
        foreach (var curve in curves) curve.Transform(Transform.PlaneToPlane(Plane.WorldXY, plane));
        var component = new ClipperTriangulationComponent();
        // Without this, input 1 keeps its registered default, and the tilted plane must be found
        // from the curves alone.
        if (planeGiven) component.Params.Input[1].Data[0] = plane;

        Solve(curves, component);

        Assert.Equal(8, Output(component, 1).Count);
        var mesh = (Mesh)Output(component, 0)[0]!;
        foreach (var point in Corners(component).Concat(mesh.Vertices.Select(v => (Point3d)v)))
            Assert.Equal(0, plane.DistanceTo(point), 4);
    }

    [Fact]
    public void BadInputsGiveTheirMessages()
    {
        foreach (var invalid in new Curve?[] { new ArcCurve(new Circle(5)), null })
        {
            // A circle is no polyline and null is no curve; beside a valid square, either must
            // give one error and leave every output empty.
            var component = Solve(new[] { Square, invalid });
            Assert.Equal("All inputs must be valid polylines.", Message(component, GH_RuntimeMessageLevel.Error));
            Assert.All(component.Params.Output, p => Assert.Empty(p.Data));
        }

        var empty = Solve(new Curve[0]);
        Assert.Empty(empty.RuntimeMessages(GH_RuntimeMessageLevel.Error).Concat(empty.RuntimeMessages(GH_RuntimeMessageLevel.Warning)));
        Assert.All(empty.Params.Output, p => Assert.Empty(p.Data));

        // This square spans 5 to 15, so its edges cross the first square's.
        var overlapping = Solve(new[] { Square, Polyline(5, 5, 15, 5, 15, 15, 5, 15, 5, 5) });
        Assert.Equal(("Paths Intersect", "Input paths intersect - cannot triangulate."),
            (Output(overlapping, 2).Single(), Message(overlapping, GH_RuntimeMessageLevel.Error)));

        // An open two-point line gives a warning, not an error.
        var line = Solve(new[] { Polyline(0, 0, 10, 0) });
        Assert.Equal(("No Polygons", "No polygons found to triangulate."),
            (Output(line, 2).Single(), Message(line, GH_RuntimeMessageLevel.Warning)));
    }

    [Fact]
    public void PrecisionBoxRecomputesAtOnce()
    {
        var component = Solve(new[] { Triangle });
        var menu = new ToolStripDropDown();
        component.AppendAdditionalMenuItems(menu);
        var box = menu.Items.OfType<ToolStripControlHost>().SelectMany(h => h.Control.Controls.OfType<NumericUpDown>()).Single();
        Assert.Equal((2, 8, 4), (box.Minimum, box.Maximum, box.Value));
        Assert.Equal(10.1235, LargestX(component), 9);

        // ComputeData isn't called again, so setting the value alone must run the new solution.
        box.Value = 2;

        Assert.Equal(10.12, LargestX(component), 9);
    }

    [Fact]
    public void ReadRestoresWhatWriteSaved()
    {
        // Precision 6 goes in through Read and must come back out of Write into the cleared chunk.
        var chunk = new GH_Chunk { Values = { ["Precision"] = 6 } };
        var saved = new ClipperTriangulationComponent();
        saved.Read(chunk);
        chunk.Values.Clear();
        saved.Write(chunk);

        var restored = new ClipperTriangulationComponent();
        restored.Read(chunk);
        Assert.Equal(10.123456, LargestX(Solve(new[] { Triangle }, restored)), 9);

        var old = new ClipperTriangulationComponent();
        // A chunk without a Precision entry must leave the default of four decimals.
        old.Read(new GH_Chunk());
        Assert.Equal(10.1235, LargestX(Solve(new[] { Triangle }, old)), 9);
    }

    [Fact]
    public void HostShowsNamesIconExposureAndGuid()
    {
        var component = new ClipperTriangulationComponent();

        Assert.Equal(("Clipper2 Triangulation", "C2Tri", "Curve", "Clipper2"), (component.Name, component.NickName, component.Category, component.SubCategory));
        Assert.Equal(new System.Drawing.Size(24, 24), component.Icon_24x24!.Size);
        Assert.Equal(GH_Exposure.secondary, component.Exposure);
        Assert.Equal(new Guid("A00210FD-4097-4E15-9432-87D2DB3193A1"), component.ComponentGuid);
    }
}
