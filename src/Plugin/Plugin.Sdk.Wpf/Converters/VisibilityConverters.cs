/*
 * ReactiveUI binding converters from bool to Visibility. The abstract base holds the two results,
 * and each subclass only picks them in its constructor. GetAffinityForObjects gives 10 for exactly
 * bool to Visibility and 0 for every other pair, so ReactiveUI uses them only for that pair.
 */
using System;
using System.Windows;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.Converters
{
    public abstract class BoolToVisibilityConverter : IBindingTypeConverter
    {
        private readonly Visibility _whenTrue;
        private readonly Visibility _whenFalse;

        protected BoolToVisibilityConverter(Visibility whenTrue, Visibility whenFalse)
        {
            _whenTrue = whenTrue;
            _whenFalse = whenFalse;
        }

        public int GetAffinityForObjects(Type fromType, Type toType) =>
            fromType == typeof(bool) && toType == typeof(Visibility) ? 10 : 0;

        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            // Anything but a boxed true, including null, gives the false result, and the
            // conversion always reports success; for example, TrueToHiddenConverter turns null
            // into Visible.
            result = from is true ? _whenTrue : _whenFalse;
            return true;
        }
    }

    /// <summary>true: visible; false: collapsed.</summary>
    public class TrueToVisibleConverter : BoolToVisibilityConverter
    {
        public TrueToVisibleConverter() : base(Visibility.Visible, Visibility.Collapsed)
        {
        }
    }

    /// <summary>true: hidden; false: visible.</summary>
    public class TrueToHiddenConverter : BoolToVisibilityConverter
    {
        /// <summary>
        /// Hidden, unlike Collapsed, keeps the element's space in the layout, so nothing around it
        /// moves when it hides.
        /// </summary>
        public TrueToHiddenConverter() : base(Visibility.Hidden, Visibility.Visible)
        {
        }
    }
}
