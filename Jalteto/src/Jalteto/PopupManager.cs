/*
 * Closes a popup from inside its own content: the extension method climbs exactly three Grid
 * parents above the given element and, when the next parent is a PopupCotainer, calls its Close;
 * any other nesting or a null parent leaves everything unchanged.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalteto
{
    public static class PopupManager
    {
        public static void CloseMeAsPopup(this FrameworkElement popupContent)
        {
            Grid fromGrid = popupContent.Parent as Grid;
            if (fromGrid != null)
            {
                Grid fromGrid2 = fromGrid.Parent as Grid;
                if (fromGrid2 != null)
                {
                    Grid fromGrid3 = fromGrid2.Parent as Grid;
                    if (fromGrid3 != null)
                    {
                        PopupCotainer cotainer = fromGrid3.Parent as PopupCotainer;
                        if (cotainer!=null)
                        {
                            cotainer.Close();
                        }
                    }
                }
            }
        }
    }
}
