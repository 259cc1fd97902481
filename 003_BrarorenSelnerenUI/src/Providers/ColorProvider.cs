/*
 * Hands out two brushes given at construction: one for values that were edited and one for values
 * that were not.
 */
using System;
using System.Windows.Media;
using Braroren.Selneren.UI.Interfaces.Providers;

namespace Braroren.Selneren.UI.Providers
{
    public class ColorProvider : IColorProvider
    {
        private readonly Brush _isValueEditedBrush;
        private readonly Brush _isValueNotEditedBrush;

        public ColorProvider(Brush isValueEditedBrush, Brush isValueNotEditedBrush)
        {
            // Null brushes are rejected here, so neither getter can return null.
            _isValueEditedBrush = isValueEditedBrush ?? throw new ArgumentNullException(nameof(isValueEditedBrush));
            _isValueNotEditedBrush = isValueNotEditedBrush ?? throw new ArgumentNullException(nameof(isValueNotEditedBrush));
        }

        public Brush GetBrushForValueEdited()
        {
            return _isValueEditedBrush;
        }

        public Brush GetBrushForValueNotEdited()
        {
            return _isValueNotEditedBrush;
        }
    }
}
