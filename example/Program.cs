// Does Grasshopper's part for the component: builds it, gives it the polylines of a file, runs
// its solution and prints what it gives.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ClipperTwo;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Rhino.Geometry;

Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
var component = new ClipperTriangulationComponent();
Console.WriteLine($"{component.Name} ({component.NickName}) in {component.Category} > {component.SubCategory}");

double[] Numbers(string text) => text.Split(',').Select(double.Parse).ToArray();
string? Option(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();

if (Option("--plane") is string planeText)
{
    var v = Numbers(planeText);
    component.Params.Input[1].Data[0] = new Plane(new Point3d(v[0], v[1], v[2]), new Vector3d(v[3], v[4], v[5]));
}

// One polyline a line, its points as x,y,z separated by spaces.
foreach (var line in File.ReadAllLines(args[0]).Where(l => l.Trim().Length > 0))
{
    var points = line.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).Select(Numbers);
    component.Params.Input[0].Data.Add(new PolylineCurve(points.Select(c => new Point3d(c[0], c[1], c[2]))));
}

// As on opening a document, its saved values go to Read before the solution.
var doc = Option("--doc");
var chunk = new GH_Chunk();
if (File.Exists(doc))
{
    foreach (var entry in File.ReadAllLines(doc).Select(l => l.Split('=')))
        chunk.SetInt32(entry[0], int.Parse(entry[1]));
    component.Read(chunk);
}

// As a user does, the Precision box of the context menu is set.
if (Option("--precision") is string precision)
{
    var menu = new ToolStripDropDown();
    component.AppendAdditionalMenuItems(menu);
    menu.Items.OfType<ToolStripControlHost>().SelectMany(h => h.Control.Controls.OfType<NumericUpDown>()).First().Value = int.Parse(precision);
}

component.ComputeData();
foreach (GH_RuntimeMessageLevel level in Enum.GetValues(typeof(GH_RuntimeMessageLevel)))
{
    foreach (var message in component.RuntimeMessages(level))
        Console.WriteLine($"{level}: {message}");
}
foreach (var result in component.Params.Output[2].Data)
    Console.WriteLine($"Result: {result}");
foreach (var mesh in component.Params.Output[0].Data.OfType<Mesh>())
    Console.WriteLine($"Mesh: {mesh.Vertices.Count} vertices, {mesh.Faces.Count} faces");
foreach (var triangle in component.Params.Output[1].Data.OfType<PolylineCurve>())
    Console.WriteLine("Triangle: " + string.Join("  ", Enumerable.Range(0, 3).Select(triangle.Point)));

// As on saving, Write fills a chunk that goes to the file.
if (doc != null)
{
    chunk = new GH_Chunk();
    component.Write(chunk);
    File.WriteAllLines(doc, chunk.Values.Select(e => $"{e.Key}={e.Value}"));
}
