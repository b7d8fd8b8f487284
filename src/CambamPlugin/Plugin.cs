/*
 * Adds a Streamlines submenu under the host's Plugins menu with one item for each SolverType
 * value, and each click runs the streamline drawing with that solver. Run splits the selected
 * polylines into the box that Stream.StreamlineBoxParse accepts and the obstacles, which are all
 * the rest. If no box was accepted, it logs a hint and stops. Otherwise a modal ProgressDialog is
 * shown while a background task solves the panel strengths and then draws, unless the run was
 * cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using CamBam;
using CamBam.CAD;
using CamBam.UI;
using CamBam.Util;
using CambamPlugin.UI;
using Streamlines.Calculators;
using Streamlines.Entities;

namespace CambamPlugin
{
    /// <summary>
    /// The plug-in's start: a Streamlines menu with one item a solver.
    /// </summary>
    public class Plugin
    {
        public static void InitPlugin(CamBamUI ui)
        {
            ToolStripMenuItem menu = new ToolStripMenuItem("Streamlines");
            foreach (SolverType solver in Enum.GetValues(typeof(SolverType)))
            {
                // The delegate captures the loop variable solver, and C# gives a foreach variable
                // a fresh copy on each pass, so each item runs its own solver.
                menu.DropDownItems.Add(solver.ToString(), null, delegate { Run(ui, solver); });
            }
            ui.Menus.mnuPlugins.DropDownItems.Add(menu);
        }

        /// <summary>
        /// Draws streamlines through the selected tagged box around the other selected polylines.
        /// </summary>
        private static void Run(CamBamUI ui, SolverType solver)
        {
            Stream stream = new Stream();
            List<Polyline> obstacles = new List<Polyline>();
            bool hasBox = false;
            foreach (Polyline polyline in ui.ActiveView.SelectedEntities.OfType<Polyline>())
            {
                if (stream.StreamlineBoxParse(polyline))
                    hasBox = true;
                else
                    obstacles.Add(polyline);
            }
            // Nothing is computed or drawn without a box, so a selection of obstacles alone only
            // logs this message.
            if (!hasBox)
            {
                ThisApplication.AddLogMessage(TextTranslation.Translate("Select a rectangle whose tag is the number of streamlines.\n"));
                return;
            }

            ProgressDialog dialog = new ProgressDialog();
            // The run starts once the dialog is shown, off its thread, and closes it when it ends.
            dialog.Shown += delegate
            {
                Task.Run(() =>
                {
                    try
                    {
                        PanelMethodCalculator pmc = new PanelMethodCalculator(obstacles, stream.Velocity, solver);
                        pmc.Solve(dialog);
                        // Solve returns early on Cancel and leaves the strengths partly solved, so
                        // drawing is skipped then.
                        if (!dialog.Token.IsCancellationRequested)
                            stream.DrawStreamlines(pmc, ui, dialog);
                    }
                    catch (Exception ex)
                    {
                        ThisApplication.AddLogMessage(ex.Message);
                    }
                    // Close must run on the dialog's thread, so it is queued there. Because it
                    // comes after the try and catch, the dialog also closes after an exception.
                    dialog.BeginInvoke((MethodInvoker)dialog.Close);
                });
            };
            // ShowDialog blocks until the task closes the dialog, so a menu click returns only
            // once the run has ended. The tests and the example rely on this.
            dialog.ShowDialog();
        }
    }
}
