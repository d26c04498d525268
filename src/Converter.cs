using System.Collections.Generic;
using Clipper2Lib;
using Rhino.Geometry;

namespace ClipperTwo
{
    public static class Converter
    {
        // Each polyline becomes a subject path of its x and y; the clip set stays empty.
        public static (PathsD subject, PathsD clip) ConvertPolylines(List<Curve> curves)
        {
            var subject = new PathsD();
            foreach (var curve in curves)
            {
                if (!curve.TryGetPolyline(out Polyline polyline)) continue;

                // Clipper paths close by themselves, so a closed polyline's repeated end is dropped.
                int count = polyline.IsClosed ? polyline.Count - 1 : polyline.Count;
                var path = new PathD(count);
                for (int i = 0; i < count; i++)
                    path.Add(new PointD(polyline[i].X, polyline[i].Y));
                subject.Add(path);
            }
            return (subject, new PathsD());
        }
    }
}
