// Stand-in for CamBam's user interface (CamBam.UI): one view and the plug-in menu, nothing drawn.
using System.Windows.Forms;
using CamBam.CAD;

namespace CamBam.UI
{
    public class CamBamUI
    {
        public ViewProjection ActiveView = new ViewProjection();
        public MainMenus Menus = new MainMenus();
    }

    public class MainMenus
    {
        public ToolStripMenuItem mnuPlugins = new ToolStripMenuItem("Plugins");
    }

    public class ViewProjection
    {
        public CADFile CADFile = new CADFile();
        public Entity[] SelectedEntities = new Entity[0];

        public void ZoomToFit()
        {
        }

        public void RefreshView()
        {
        }
    }
}
