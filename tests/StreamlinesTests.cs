/*
 * xUnit tests. One checks the panel solution against exact flow around a circle, and the others
 * drive the plug-in through its menu in a stub host. Circle builds a polygon on radius 10 around
 * (50, 25). Host selects a tagged 100 by 50 box and a circle. Click presses a solver's menu item,
 * and the call returns only after the modal run has finished.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CamBam.CAD;
using CamBam.UI;
using CambamPlugin;
using CambamPlugin.UI;
using Streamlines.Calculators;
using Streamlines.Entities;
using Xunit;

public class StreamlinesTests
{
    private static Polyline Circle(int count, int direction)
    {
        Polyline circle = new Polyline();
        for (int k = 0; k < count; k++)
        {
            // A direction of 1 lists the points counter-clockwise and -1 clockwise, so both signs
            // of the area are covered.
            double angle = direction * 2 * Math.PI * k / count;
            circle.Add(50 + 10 * Math.Cos(angle), 25 + 10 * Math.Sin(angle), 0);
        }
        return circle;
    }

    private static CamBamUI Host(string tag, int circlePoints)
    {
        CamBamUI ui = new CamBamUI();
        Plugin.InitPlugin(ui);
        Polyline box = new Polyline { Tag = tag };
        box.Add(0, 0, 0);
        box.Add(100, 0, 0);
        box.Add(100, 50, 0);
        box.Add(0, 50, 0);
        ui.ActiveView.SelectedEntities = new Entity[] { box, Circle(circlePoints, 1) };
        return ui;
    }

    private static void Click(CamBamUI ui, string solver)
    {
        ToolStripMenuItem menu = (ToolStripMenuItem)ui.Menus.mnuPlugins.DropDownItems[0];
        menu.DropDownItems.Cast<ToolStripItem>().First(item => item.Text == solver).PerformClick();
    }

    [Theory]
    [InlineData(SolverType.Jacobi, 1)]
    [InlineData(SolverType.Gauss, -1)]
    public void CircleFlowMatchesTheExactFlow(SolverType solver, int direction)
    {
        PanelMethodCalculator pmc = new PanelMethodCalculator(new List<Polyline> { Circle(64, direction) }, new Vector2D(1, 0), solver);
        pmc.Solve(new ProgressDialog());
        for (int k = 0; k < 64; k++)
        {
            // Panel k runs between angles 2πk/64 and 2π(k+1)/64, so this is the unit normal at its
            // midpoint. The clockwise circle gives the same set of midpoints.
            Vector2D normal = new Vector2D(Math.Cos(Math.PI * (2 * k + 1) / 64), Math.Sin(Math.PI * (2 * k + 1) / 64));
            // A chord's midpoint lies 10·cos(π/64) from the centre, and the extra factor puts the
            // probe just outside it, where no flow may cross.
            Vector2D velocity = pmc.StreamVelocityXY(new Vector2D(50, 25) + 10.00001 * Math.Cos(Math.PI / 64) * normal);
            Assert.InRange(velocity.X * normal.X + velocity.Y * normal.Y, -1e-3, 1e-3);
        }
        // (50, 37) is 12 from the centre, r/R = 1.2, and there the exact speed is 1 + 1/1.44 ≈
        // 1.694. A tolerance of ±3% is allowed.
        Assert.InRange(pmc.StreamVelocityXY(new Vector2D(50, 37)).Norm(), 0.97 * (1 + 1 / 1.44), 1.03 * (1 + 1 / 1.44));
    }

    [Fact]
    public void MenuItemDrawsStreamlinesAroundTheCircleOnANewLayerEachRun()
    {
        CamBamUI ui = Host(null, 32);
        StringWriter log = new StringWriter();
        // The stub log writes to standard output, so redirecting it captures the hint.
        Console.SetOut(log);
        Click(ui, "Gauss");
        Assert.Contains("Select a rectangle", log.ToString());
        Assert.Single(ui.ActiveView.CADFile.Layers);

        ((Polyline)ui.ActiveView.SelectedEntities[0]).Tag = "4";
        Click(ui, "Gauss");
        Click(ui, "Gauss");
        List<Layer> layers = ui.ActiveView.CADFile.Layers;
        // Each successful run adds one layer, so the Default layer plus two runs makes three.
        Assert.Equal(3, layers.Count);
        List<Polyline> lines = layers[1].Entities.Cast<Polyline>().ToList();
        Assert.Equal(4, lines.Count);
        // Every streamline starts at the box's left edge and leaves past its right edge, and at
        // least one bends by more than 1 around the circle.
        Assert.All(lines, line => Assert.True(line.Points[0].Point.X < 1 && line.Points.Last().Point.X > 100));
        Assert.Contains(lines, line => line.Points.Any(item => Math.Abs(item.Point.Y - line.Points[0].Point.Y) > 1));
    }

    [Fact]
    public void CancelStopsTheRun()
    {
        // A 1000-point circle makes 1000 panels, so building the influences takes long enough for
        // the cancel to land. The tag asks for 100 lines.
        CamBamUI ui = Host("100", 1000);
        // This is a Windows Forms timer, so its ticks run only while ShowDialog pumps messages,
        // that is, while the dialog is open.
        Timer timer = new Timer { Interval = 10 };
        timer.Tick += delegate
        {
            foreach (ProgressDialog dialog in Application.OpenForms)
            {
                timer.Stop();
                dialog.Controls.OfType<Button>().Single().PerformClick();
            }
        };
        timer.Start();
        Click(ui, "Jacobi");
        // Fewer than the 100 requested lines shows that the run stopped early.
        Assert.True(ui.ActiveView.CADFile.Layers.Sum(layer => layer.Entities.Count) < 100);
    }
}
