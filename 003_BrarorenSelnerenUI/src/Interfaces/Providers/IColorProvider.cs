/*
 * Supplies brushes that mark a value as edited or not edited.
 */
using System.Windows.Media;

namespace Braroren.Selneren.UI.Interfaces.Providers
{
    public interface IColorProvider
    {
        Brush GetBrushForValueEdited();
        Brush GetBrushForValueNotEdited();
    }
}
