/*
 * Turns a tagged four-corner polyline into a streamline seeding box and draws flow streamlines
 * across it as CAD polylines. StreamlineBoxParse must run first: it fills StreamlineBox,
 * NumberOfStreamlines and Velocity, which the other members read. DrawStreamlines then seeds
 * evenly spaced start points along the left edge and steps each one forward in parallel with
 * pmc.StreamVelocityXY until it crosses the right edge. Each path is thinned with Douglas-Peucker
 * and added to a new active layer, while progress is reported from 60 to 90 percent and the dialog
 * token can cancel tracing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CamBam.CAD;
using CambamPlugin.UI;
using Streamlines.Calculators;


namespace Streamlines.Entities
{ 
    public class Stream 
    {
        #region Globals
        /// <summary>
        /// Set by StreamlineBoxParse to the unit direction of the bottom edge.
        /// </summary>
        public Vector2D Velocity;
        
        private Vector2D[] StreamlineBox = new Vector2D[4];  // bottom - right - top - left order
        /// <summary>
        /// Read from the polyline tag and raised to at least 3, so StreamlineStart never divides by
        /// zero.
        /// </summary>
        private int NumberOfStreamlines;
        /// <summary>
        /// Counts parsed boxes whose tag gave a positive count; a value above 1 triggers the
        /// warning in DrawStreamlines.
        /// </summary>
        private int StreamBoxCounter;
        private const double simplificationTolerance = 0.01;
        #endregion

        #region Parallel

        public void DrawStreamlines(PanelMethodCalculator pmc, CamBam.UI.CamBamUI ui, ProgressDialog dialog)
        {
            // Calculate streamline step size
            double step = (StreamlineBox[1] - StreamlineBox[0]).Norm() / 400;

            // Shared by the worker threads and changed only through Interlocked.Increment.
            int completedCount = 0;
            
            if (StreamBoxCounter > 1)
            {
                CamBam.ThisApplication.AddLogMessage(CamBam.Util.TextTranslation.Translate("Multiples StreamBox found, using the last one.\n"));
            }

            // The layer is named by pmc.SolvedID and activated before any Add call below.
            Layer l = ui.ActiveView.CADFile.CreateLayer(pmc.SolvedID);
            ui.ActiveView.CADFile.SetActiveLayer(pmc.SolvedID);
            l.Color = System.Drawing.Color.DodgerBlue;


            // ConcurrentBag lets worker threads add without locks; its enumeration order is
            // unspecified, so polylines reach the file in no fixed order.
            ConcurrentBag<Polyline> polylines = new ConcurrentBag<Polyline>();

            dialog.UpdateProgress(60, "********************************");
            // Each index traces one streamline independently; shared state is touched only through
            // the bag and the counter.
            Parallel.For(0, NumberOfStreamlines, i =>
            {
                // Each thread produces the points of a specific streamline
                List<Vector2D> pts = new List<Vector2D>();
                
                // Index 0 starts at StreamlineBox[0] and the last index at StreamlineBox[3].
                Vector2D currentPoint = StreamlineStart(i);
                // Counts integration steps; with counter++ % 7 the points after steps 1, 8, 15 and
                // so on are kept, and the seed point itself is never stored.
                int counter = 0;
                while (!IsPastRightEdge(currentPoint))
                {
                    // A cancelled trace returns before adding its polyline, so only finished
                    // streamlines are kept.
                    if (dialog.Token.IsCancellationRequested)
                    {
                        return;  // Exit gracefully
                    }
                    // Explicit Euler step: the distance moved is step times the local speed, so
                    // faster flow gives longer steps; e.g. a bottom edge of length 100 gives step
                    // 0.25.
                    currentPoint = currentPoint + step * pmc.StreamVelocityXY(currentPoint);
                    
                    // Keep every 7th point to keep the list manageable
                    if (counter++ % 7 == 0)
                        pts.Add(currentPoint);
                }
                // Keep the point past the right edge.
                pts.Add(currentPoint);

                // Points closer than 0.01 drawing units to the chord between kept neighbours are
                // dropped.
                var simplified = DouglasPeuckerSimplify(pts, simplificationTolerance);

                Polyline polyline = new Polyline();

                foreach (Vector2D point in simplified)
                {
                    polyline.Add(point.X, point.Y, 0);
                }

                polylines.Add(polyline);

                // Update progress (throttled)
                Interlocked.Increment(ref completedCount);
                // Only every tenth index reports, which limits cross-thread UI calls.
                if (i % 10 == 0)
                {
                    // Maps completion onto 60 to 90 percent; e.g. 50 of 100 done gives 60 + 1500 /
                    // 100 = 75.
                    int percent = 60 + (completedCount * 30) / NumberOfStreamlines;
                    
                    // Worker threads don't touch the dialog directly; the update is marshalled
                    // through Invoke.
                    dialog?.Invoke((System.Windows.Forms.MethodInvoker)delegate {
                        dialog.UpdateProgress(percent, 
                            $"Processing Streamline {completedCount} / {NumberOfStreamlines}");
                    });
                }
            });
            // Entities are added on the calling thread after Parallel.For has returned.
            foreach (Polyline polyline in polylines)
            {
                ui.ActiveView.CADFile.Add(polyline);
            }
            // On cancel, finished streamlines stay in the file but the view isn't zoomed or
            // refreshed.
            if (dialog.Token.IsCancellationRequested)
            {
                return;
            }

            ui.ActiveView.ZoomToFit();
            ui.ActiveView.RefreshView();
        }


        /// <summary>
        /// Apply Douglas-Peucker simplification to a list of points.
        /// </summary>
        public List<Vector2D> DouglasPeuckerSimplify(List<Vector2D> points, double tolerance)
        {
            // Fewer than three points cannot lose any, so a copy is returned; null yields an empty
            // list.
            if (points == null || points.Count < 3)
                return points == null ? new List<Vector2D>() : new List<Vector2D>(points);

            // Always keep the first and last points
            int firstIndex = 0;
            int lastIndex = points.Count - 1;
            
            List<int> indicesToKeep = new List<int> { firstIndex, lastIndex };
            
            // The recursion appends indices in discovery order, not sorted order, hence the Sort
            // below; each added index lies strictly between its range ends, so no index repeats.
            DouglasPeuckerRecursive(points, firstIndex, lastIndex, tolerance, indicesToKeep);
            
            // Sort indices and build simplified list
            indicesToKeep.Sort();
            List<Vector2D> simplified = new List<Vector2D>();
            foreach (int idx in indicesToKeep)
                simplified.Add(points[idx]);
            
            return simplified;
        }

        /// <summary>
        /// Recursive Douglas-Peucker algorithm.
        /// </summary>
        private void DouglasPeuckerRecursive(List<Vector2D> points, 
            int firstIndex, int lastIndex, 
            double tolerance, List<int> indicesToKeep)
        {
            // Find point with maximum perpendicular distance
            double maxDistance = 0;
            int maxIndex = 0;
            
            // Only interior points are tested; adjacent indices leave maxDistance at 0 and end the
            // recursion.
            for (int i = firstIndex + 1; i < lastIndex; i++)
            {
                double distance = PerpendicularDistance(
                    points[firstIndex], 
                    points[lastIndex], 
                    points[i]
                );
                
                // The strict comparison keeps the earliest point on ties.
                if (distance > maxDistance)
                {
                    maxDistance = distance;
                    maxIndex = i;
                }
            }
            
            // If max distance > tolerance, recursively simplify both halves
            if (maxDistance > tolerance)
            {
                indicesToKeep.Add(maxIndex);
                // Both halves share maxIndex as an endpoint.
                DouglasPeuckerRecursive(points, firstIndex, maxIndex, tolerance, indicesToKeep);
                DouglasPeuckerRecursive(points, maxIndex, lastIndex, tolerance, indicesToKeep);
            }
        }

        /// <summary>
        /// Calculate perpendicular distance from point to line segment.
        /// </summary>
        private double PerpendicularDistance(Vector2D pt1, Vector2D pt2, Vector2D pt)
        {
            // Returns |cross(pt2 - pt1, pt - pt1)| / |pt2 - pt1|, the distance to the infinite
            // line through pt1 and pt2; e.g. pt1 (0,0), pt2 (4,0), pt (2,3) gives |0 - 12 + 0 - 0|
            // / 4 = 3.
            double dx = pt2.X - pt1.X;
            double dy = pt2.Y - pt1.Y;
            
            // Handle degenerate case: line segment is a single point
            if (dx == 0 && dy == 0)
            {
                return (pt - pt1).Norm();
            }
            
            // Perpendicular distance formula
            double numerator = Math.Abs(dy * pt.X - dx * pt.Y + pt2.X * pt1.Y - pt2.Y * pt1.X);
            double denominator = Math.Sqrt(dx * dx + dy * dy);
            
            return numerator / denominator;
        }
        #endregion
        
        #region StreamlineUtilities
        private Vector2D StreamlineStart(int OrderOfStreamline)
        {
            Vector2D origin = StreamlineBox[0];
            // NumberOfStreamlines is at least 3, so the divisor is at least 2; e.g. box0 (0,0),
            // box3 (0,4) and 3 streamlines give starts (0,0), (0,2), (0,4).
            Vector2D spacing = (StreamlineBox[3] - origin) / (NumberOfStreamlines - 1);
            
            return origin + OrderOfStreamline * spacing;
        }

        private bool IsPastRightEdge(Vector2D point)
        {
            // Sign of the cross product of (point - box1) and (box2 - box1); with box1 (10,0),
            // box2 (10,5) and point (11,2), 1*5 > 2*0 gives true, while a point exactly on the
            // edge gives false.
            return ((point - StreamlineBox[1]).X * (StreamlineBox[2] - StreamlineBox[1]).Y >
                (point - StreamlineBox[1]).Y * (StreamlineBox[2] - StreamlineBox[1]).X);

        }

        public bool StreamlineBoxParse(Polyline polyrectangle)
        {
            if (polyrectangle.Tag != null)
            {
                // int.Parse throws on a non-numeric tag; a null Tag makes the method return false
                // instead.
                NumberOfStreamlines = int.Parse(polyrectangle.Tag);
                // Zero or negative counts don't count as a box but are still raised to 3 below.
                if (NumberOfStreamlines > 0) StreamBoxCounter++;
                if (NumberOfStreamlines < 3) NumberOfStreamlines = 3;
                // Only the first converted polyline's first four points are read, in the bottom,
                // right, top, left order StreamlineBox expects.
                Polyline[] polylines = polyrectangle.ConvertToPolylines(true);
                for (int i = 0; i < 4; i++)
                {
                    StreamlineBox[i].X = polylines[0].Points[i].Point.X;
                    StreamlineBox[i].Y = polylines[0].Points[i].Point.Y;
                }

                // Unit vector along the bottom edge; e.g. box0 (0,0) and box1 (3,4) give (0.6,
                // 0.8).
                Velocity = (StreamlineBox[1] - StreamlineBox[0]) / (StreamlineBox[1] - StreamlineBox[0]).Norm();
                return true;
            }
            else return false;
        }
        #endregion
    }
}
