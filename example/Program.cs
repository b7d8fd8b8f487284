// Plays the host's part, as the README tells.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CamBam.CAD;
using CamBam.UI;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            CamBamUI ui = new CamBamUI();
            CambamPlugin.Plugin.InitPlugin(ui);
            // Each line becomes one polyline. Words are "x,y" points, and a word holding a single
            // number becomes the tag instead. A word that is not a number makes Parse throw.
            foreach (string line in File.ReadAllLines(args[0]))
            {
                Polyline polyline = new Polyline();
                foreach (string word in line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    double[] xy = word.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                    if (xy.Length == 1)
                        polyline.Tag = word;
                    else
                        polyline.Add(xy[0], xy[1], 0);
                }
                ui.ActiveView.CADFile.Add(polyline);
            }
            // This selects everything on the first layer, which is where the polylines above were
            // added.
            ui.ActiveView.SelectedEntities = ui.ActiveView.CADFile.Layers[0].Entities.ToArray();

            // Streamlines must be the first plug-in menu. args[1] names a solver item, and First
            // throws if no item has that text.
            ToolStripMenuItem menu = (ToolStripMenuItem)ui.Menus.mnuPlugins.DropDownItems[0];
            menu.DropDownItems.Cast<ToolStripItem>().First(item => item.Text == args[1]).PerformClick();

            foreach (Layer layer in ui.ActiveView.CADFile.Layers)
            {
                Console.WriteLine($"Layer {layer.Name}: {layer.Entities.Count} polylines");
                // The cast throws if a layer holds anything but polylines.
                foreach (Polyline polyline in layer.Entities)
                    Console.WriteLine(string.Join(" ", polyline.Points.Select(item => FormattableString.Invariant($"{item.Point.X:0.##},{item.Point.Y:0.##}"))));
            }
        }
    }
}
