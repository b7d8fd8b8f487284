using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CamBam.CAD;
using CambamPlugin.UI;
using Streamlines.Entities;

namespace Streamlines.Calculators
{
    /// <summary>
    /// Potential flow around closed obstacles by constant-strength source panels (Hess-Smith):
    /// each outline's consecutive points, the last back to the first, are its panels.
    /// </summary>
    public class PanelMethodCalculator
    {
        private const double tolerance = 1e-9;
        private const int maxIterations = 1000;
        private static int solvedCount;

        public string SolvedID;
        private Vector2D FreeStream;
        private SolverType Solver;
        private List<Vector2D> PanelStart = new List<Vector2D>();
        private List<Vector2D> PanelEnd = new List<Vector2D>();
        private List<Vector2D> Normal = new List<Vector2D>();
        private double[] Strength;

        public PanelMethodCalculator(List<Polyline> obstacles, Vector2D freeStream, SolverType solver)
        {
            FreeStream = freeStream;
            Solver = solver;
            SolvedID = solver + " " + Interlocked.Increment(ref solvedCount);
            foreach (Polyline obstacle in obstacles)
            {
                List<Vector2D> points = obstacle.Points.Select(item => new Vector2D(item.Point.X, item.Point.Y)).ToList();
                points.Add(points[0]);
                double area = 0;
                for (int i = 1; i < points.Count; i++)
                    area += points[i - 1].X * points[i].Y - points[i].X * points[i - 1].Y;
                for (int i = 1; i < points.Count; i++)
                {
                    Vector2D edge = points[i] - points[i - 1];
                    PanelStart.Add(points[i - 1]);
                    PanelEnd.Add(points[i]);
                    // A counter-clockwise outline (positive area) has the outside on its right.
                    Normal.Add(Math.Sign(area) / edge.Norm() * new Vector2D(edge.Y, -edge.X));
                }
            }
            Strength = new double[PanelStart.Count];
        }

        /// <summary>
        /// Finds the panel strengths that let no flow through any panel's midpoint.
        /// </summary>
        public void Solve(ProgressDialog dialog)
        {
            int n = Strength.Length;
            double[,] influence = new double[n, n];
            for (int i = 0; i < n; i++)
            {
                if (dialog.Token.IsCancellationRequested)
                    return;
                dialog.UpdateProgress(50 * i / n, "Panel influences");
                Vector2D middle = 0.5 * (PanelStart[i] + PanelEnd[i]);
                for (int j = 0; j < n; j++)
                {
                    // A panel's own source gives half its strength through its outer side.
                    influence[i, j] = i == j ? 0.5 : Dot(Induced(j, middle), Normal[i]);
                }
            }
            for (int iteration = 0; iteration < maxIterations; iteration++)
            {
                if (dialog.Token.IsCancellationRequested)
                    return;
                dialog.UpdateProgress(50 + 10 * iteration / maxIterations, "Solving");
                // Jacobi reads only the last iteration's strengths, Gauss-Seidel the newest.
                double[] previous = Solver == SolverType.Jacobi ? (double[])Strength.Clone() : Strength;
                double change = 0;
                for (int i = 0; i < n; i++)
                {
                    double sum = -Dot(FreeStream, Normal[i]);
                    for (int j = 0; j < n; j++)
                    {
                        if (j != i)
                            sum -= influence[i, j] * previous[j];
                    }
                    double next = sum / influence[i, i];
                    change = Math.Max(change, Math.Abs(next - Strength[i]));
                    Strength[i] = next;
                }
                if (change < tolerance)
                    break;
            }
        }

        /// <summary>
        /// The free stream plus the velocity that every panel induces at p.
        /// </summary>
        public Vector2D StreamVelocityXY(Vector2D p)
        {
            Vector2D velocity = FreeStream;
            for (int j = 0; j < Strength.Length; j++)
                velocity = velocity + Strength[j] * Induced(j, p);
            return velocity;
        }

        /// <summary>
        /// Velocity at p from panel j at unit source strength.
        /// </summary>
        private Vector2D Induced(int j, Vector2D p)
        {
            Vector2D a = PanelStart[j];
            Vector2D b = PanelEnd[j];
            double length = (b - a).Norm();
            Vector2D tangent = (b - a) / length;
            Vector2D left = new Vector2D(-tangent.Y, tangent.X);
            double x = Dot(p - a, tangent);
            double y = Dot(p - a, left);
            double along = Math.Log((p - a).Norm() / (p - b).Norm());
            double across = Math.Atan2(y, x - length) - Math.Atan2(y, x);
            return (along * tangent + across * left) / (2 * Math.PI);
        }

        private static double Dot(Vector2D u, Vector2D v)
        {
            return u.X * v.X + u.Y * v.Y;
        }
    }
}
