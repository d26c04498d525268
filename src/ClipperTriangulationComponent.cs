/*
 * Triangulates planar polylines into a Grasshopper mesh and a list of closed triangle outlines
 * using Clipper2. SolveInstance reads the curves and an optional plane, rejects the whole input if
 * any curve is not a valid polyline, and moves the curves into World XY so Clipper can work on
 * their x and y. It converts them to Clipper paths and triangulates them with the precision field.
 * For a successful result, ConvertTrianglesToGeometry rebuilds the geometry and maps it back onto
 * the plane. The precision is shared state: the context menu edits it and triggers a re-solve, and
 * Read and Write persist it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Collections;
using Rhino.Geometry;
using GH_IO.Serialization;

namespace ClipperTwo
{
    public class ClipperTriangulationComponent : ClipperComponentBase
    {
        public ClipperTriangulationComponent() : base("Clipper2 Triangulation", "C2Tri", "Triangulates polylines into triangular meshes", "Curve", "Clipper2")
        {
        }

        /// <summary>
        /// Precision passed to Clipper2's Triangulate; defaults to 4, and the menu control limits
        /// edits to whole values from 2 to 8.
        /// </summary>
        private int precision = 4;

        /// <summary>
        /// Runs each time the context menu opens, so a fresh NumericUpDown is built and seeded from
        /// the current precision field.
        /// </summary>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            GH_DocumentObject.Menu_AppendSeparator(menu);

            var precisionPanel = new TableLayoutPanel
            {
                ColumnCount = 2,
                AutoSize = true,
                Height = 30,
                Width = 140,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                BackColor = Color.Transparent
            };

            var precisionLabel = new Label()
            {
                Text = "Precision ",
                Width = 60,
                Anchor = AnchorStyles.Right,
            };

            var precisionNumeric = new NumericUpDown
            {
                Minimum = 2,
                Maximum = 8,
                DecimalPlaces = 0,
                Value = precision,
                Increment = 1,
                Width = 60,
                Anchor = AnchorStyles.Left
            };

            precisionPanel.Controls.Add(precisionLabel, 0, 0);
            precisionPanel.Controls.Add(precisionNumeric, 1, 0);

            GH_DocumentObject.Menu_AppendCustomItem(menu, precisionPanel);

            // Handle mouse wheel events
            precisionNumeric.MouseWheel += (sender, e) =>
            {
                ((HandledMouseEventArgs)e).Handled = true;
            };

            // Each change stores the new value and calls ExpireSolution(true), so the outputs are
            // recomputed with the new precision straight away.
            precisionNumeric.ValueChanged += (sender, e) =>
            {
                precision = (int)precisionNumeric.Value;
                ExpireSolution(true);
            };
        }

        /// <summary>
        /// Both inputs are optional; the plane defaults to Plane.Unset, which SolveInstance treats
        /// as a request to derive a plane from the curves.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Polylines", "Pl", "Input polylines to triangulate", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Plane", "Pln", "Plane for triangulation operation", GH_ParamAccess.item, Plane.Unset);

            pManager[0].Optional = true;
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Triangulated mesh", GH_ParamAccess.item);
            pManager.AddCurveParameter("Triangles", "T", "Individual triangle polylines", GH_ParamAccess.list);
            pManager.AddTextParameter("Result", "R", "Triangulation result status", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Curve> inputPolylines = new List<Curve>();
            // Without curves the solve ends quietly, with no message and no outputs.
            if (!DA.GetDataList(0, inputPolylines) || inputPolylines.Count == 0)
                return;

            Plane plane = Plane.Unset;
            DA.GetData(1, ref plane);

            // A single null, invalid or non-polyline curve aborts the whole solve with an error,
            // leaving all outputs empty.
            for (int i = 0; i < inputPolylines.Count; i++)
            {
                Curve? crv = inputPolylines[i];
                if (crv == null || !crv.IsPolyline() || !crv.IsValid)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "All inputs must be valid polylines.");
                    return;
                }
            }

            // Plane.Unset is not valid, so this covers both the default and any invalid supplied
            // plane.
            if (!plane.IsValid)
            {
                plane = Clipper2Lib.ClipperUtils.PlanePolyline(inputPolylines, null);
            }

            // toPlane maps the working plane onto World XY, so the curves lie near z = 0 and only
            // their x and y matter to Clipper; fromPlane is its inverse and is applied to the
            // results.
            Transform toPlane = Transform.PlaneToPlane(plane, Plane.WorldXY);
            Transform fromPlane = Transform.PlaneToPlane(Plane.WorldXY, plane);

            var inputCurves = new List<Curve>(inputPolylines.Count);
            for (int i = 0; i < inputPolylines.Count; i++)
            {
                // The curve is duplicated so that transforming it leaves the caller's input
                // geometry unchanged.
                var crv = inputPolylines[i].DuplicateCurve();
                crv.Transform(toPlane);
                inputCurves.Add(crv);
            }

            var (subject, clip) = Converter.ConvertPolylines(inputCurves);

            // Combine all polygons
            var allPaths = new Clipper2Lib.PathsD();
            // Subject and clip paths are merged into one set, so Triangulate does not treat them
            // differently.
            allPaths.AddRange(subject);
            allPaths.AddRange(clip);

            if (allPaths.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No valid paths to triangulate.");
                return;
            }

            // Perform triangulation
            var result = Clipper2Lib.Clipper.Triangulate(allPaths, precision, out Clipper2Lib.PathsD? trianglePaths, true);
            // The text form of the result is kept for the default branch, which reports any result
            // value not handled explicitly.
            string resultString = result.ToString();
            // Only success writes the mesh and triangle outputs; every other case sets only the
            // status text and a runtime message.
            switch (result)
            {
                case Clipper2Lib.TriangulateResult.success:
                    (Mesh mesh, List<Curve> triangleCurves) = ConvertTrianglesToGeometry(trianglePaths, fromPlane);
                    DA.SetData(0, mesh);
                    DA.SetDataList(1, triangleCurves);
                    DA.SetData(2, "Success");
                    break;

                case Clipper2Lib.TriangulateResult.fail:
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Triangulation failed.");
                    DA.SetData(2, "Failed");
                    break;

                case Clipper2Lib.TriangulateResult.noPolygons:
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No polygons found to triangulate.");
                    DA.SetData(2, "No Polygons");
                    break;

                case Clipper2Lib.TriangulateResult.pathsIntersect:
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Input paths intersect - cannot triangulate.");
                    DA.SetData(2, "Paths Intersect");
                    break;

                default:
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Unknown result: " + resultString);
                    DA.SetData(2, resultString);
                    break;
            }
        }

        /// <summary>
        /// Vertices are shared through a dictionary keyed on exact (x, y) values in World XY. For
        /// example, two triangles sharing the corners (0,0) and (1,0) give 4 mesh vertices instead
        /// of 6. Points that differ only slightly stay separate vertices, and paths without exactly
        /// three points are skipped.
        /// </summary>
        private (Mesh mesh, List<Curve> triangles) ConvertTrianglesToGeometry(Clipper2Lib.PathsD? triangles, Transform transform)
        {
            var mesh = new Mesh();
            var triangleCurves = new List<Curve>();
            var vertexMap = new Dictionary<(double x, double y), int>();


            foreach (var triangle in triangles)
            {
                if (triangle.Count != 3) continue;

                // Capacity 4 holds the three corners plus the repeated first point that closes the
                // outline.
                var triangleCurve = new Polyline(4);
                int[] vertexIndices = new int[3];

                for (int i = 0; i < 3; i++)
                {
                    var p = triangle[i];
                    var pt = new Point3d(p.x, p.y, 0);
                    triangleCurve.Add(pt);
                    var key = (p.x, p.y);

                    if (!vertexMap.TryGetValue(key, out int index))
                    {
                        index = mesh.Vertices.Count;
                        mesh.Vertices.Add(pt);
                        vertexMap[key] = index;
                    }

                    vertexIndices[i] = index;
                }
                triangleCurve.Add(triangleCurve[0]);

                // Each outline is transformed on its own, while mesh vertices stay in XY until
                // after the loop so the dictionary keys keep matching Clipper's coordinates.
                triangleCurve.Transform(transform);
                triangleCurves.Add(new PolylineCurve(triangleCurve));

                mesh.Faces.AddFace(vertexIndices[0], vertexIndices[1], vertexIndices[2]);
            }

            // The mesh is moved back onto the plane before normals are computed, so the normals
            // follow the plane's orientation.
            mesh.Transform(transform);
            mesh.Normals.ComputeNormals();
            // Compact removes any vertices that no face references.
            mesh.Compact();

            return (mesh, triangleCurves);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.cliptri;
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        /// <summary>
        /// This Guid identifies the component in saved documents, so changing it breaks reopening
        /// existing files.
        /// </summary>
        public override Guid ComponentGuid => new Guid("A00210FD-4097-4E15-9432-87D2DB3193A1");

        public override bool Read(GH_IReader reader)
        {
            // Files saved without the key keep the default precision of 4.
            if (reader.ItemExists("Precision")) precision = reader.GetInt32("Precision");
            return base.Read(reader);
        }

        public override bool Write(GH_IWriter writer)
        {
            // The key must match the one Read looks for, or the stored precision will not be
            // restored.
            writer.SetInt32("Precision", precision);
            return base.Write(writer);
        }
    }
}
