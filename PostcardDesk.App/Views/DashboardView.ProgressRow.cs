/*
 * Builds one dashboard progress row: a header with a trimmed label on the left and a count on the
 * right, stacked above a progress bar. The static template calls the builder once per item, and
 * the bindings resolve against that item as the row's DataContext. Brushes are looked up as
 * resources from each text block, so they follow theme changes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Media;

namespace PostcardDesk.App.Views
{
    public partial class DashboardView : UserControl
    {
        /// <summary>
        /// Each item gets a fresh row bound to that item, which must offer Label, Count and
        /// Percent.
        /// </summary>
        public static readonly FuncDataTemplate<object> ProgressRowTemplate =
            new FuncDataTemplate<object>((_, _) => BuildProgressRow());

        private static Control BuildProgressRow()
        {
            var row = new StackPanel
            {
                Margin = new Thickness(0, 3, 0, 3),
                Spacing = 3
            };

            // The star column gives the label the leftover width, so long labels trim, while the
            // Auto column fits the count.
            var header = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto")
            };

            var label = new TextBlock
            {
                FontSize = 11.5,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            Grid.SetColumn(label, 0);
            label.Bind(TextBlock.TextProperty, new Binding("Label"));
            // The resource observable pushes a new brush whenever the resource changes, rather
            // than reading it once.
            label.Bind(TextBlock.ForegroundProperty, label.GetResourceObservable("TextPrimaryBrush"));
            header.Children.Add(label);

            var value = new TextBlock
            {
                FontSize = 11.5,
                FontWeight = FontWeight.SemiBold
            };
            Grid.SetColumn(value, 1);
            value.Bind(TextBlock.TextProperty, new Binding("Count"));
            value.Bind(TextBlock.ForegroundProperty, value.GetResourceObservable("AccentBrush"));
            header.Children.Add(value);

            row.Children.Add(header);

            var bar = new ProgressBar
            {
                Minimum = 0,
                Maximum = 100
            };
            // The "bar" class lets styles target these bars.
            bar.Classes.Add("bar");
            // Percent is read on the 0 to 100 scale set above, not as a 0 to 1 fraction.
            bar.Bind(ProgressBar.ValueProperty, new Binding("Percent"));
            row.Children.Add(bar);

            return row;
        }
    }
}
