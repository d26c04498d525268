using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;

namespace Clipper2Lib
{
    public static class ClipperUtils
    {
        // The plane of the first planar polyline, or Plane.Unset when none is planar.
        public static Plane PlanePolyline(List<Curve> polylines, double? tolerance)
        {
            foreach (var polyline in polylines)
            {
                if (polyline.TryGetPlane(out Plane plane, tolerance ?? RhinoMath.ZeroTolerance))
                    return plane;
            }
            return Plane.Unset;
        }
    }
}
