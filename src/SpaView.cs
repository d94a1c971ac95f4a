/*
 * Base for the pages, holding the main window they call to switch pages or resync.
 */
using System.Windows.Controls;

namespace Petti
{
    public class SpaView : UserControl
    {
        protected readonly MainWindow MainWindow;

        protected SpaView(MainWindow mainWindow)
        {
            MainWindow = mainWindow;
        }
    }
}
