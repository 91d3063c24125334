/*
 * Builds the dashboard tiles: it registers two converters in the view's resources and supplies a
 * wrap panel and an item template for tile lists. Each tile is a button that stacks a rounded
 * cover image, a title and a place line, all bound to the item's properties. The template reads
 * the PathToBitmap converter from Resources when it builds each tile, so AddTileResources must run
 * first.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Media;
using PostcardDesk.App.Converters;

namespace PostcardDesk.App.Views
{
    public partial class DashboardView : UserControl
    {
        private void AddTileResources()
        {
            Resources["PathToBitmap"] = new PathToBitmapConverter();
            Resources["StringToBrush"] = new StringToBrushConverter();
        }

        /// <summary>
        /// Tiles wrap onto new rows instead of forming one column.
        /// </summary>
        private static ITemplate<Panel> CreateRecentTilePanel()
        {
            return new FuncTemplate<Panel>(() => new WrapPanel());
        }

        private IDataTemplate CreateRecentTileTemplate()
        {
            return CreateTileTemplate(null);
        }

        /// <summary>
        /// The same template serves discover cards and recent postcards; only the command name
        /// differs. Without a command name the click goes to OnRecentClicked.
        /// </summary>
        private IDataTemplate CreateTileTemplate(string? commandName)
        {
            // The item parameter is not used; every value comes from bindings against the tile's
            // DataContext.
            return new FuncDataTemplate<object>((item, _) =>
            {
                var button = new Button();
                button.Classes.Add("tile");
                if (commandName is null)
                {
                    button.Click += OnRecentClicked;
                }
                else
                {
                    // The command is looked up on the DataContext of the nearest ItemsControl
                    // ancestor, so it comes from the list's view model rather than from the item.
                    button.Bind(Button.CommandProperty, new Binding("DataContext." + commandName)
                    {
                        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                        {
                            AncestorType = typeof(ItemsControl)
                        }
                    });
                    // A path-less binding passes the item itself as the command parameter.
                    button.Bind(Button.CommandParameterProperty, new Binding());
                }

                var panel = new StackPanel
                {
                    Spacing = 6
                };
                button.Content = panel;

                var cover = new Border
                {
                    Height = 92,
                    CornerRadius = new CornerRadius(8, 8, 8, 8),
                    ClipToBounds = true
                };
                // A resource observable keeps the cover's brush in step if the BackgroundBrush
                // resource changes later.
                cover.Bind(Border.BackgroundProperty, cover.GetResourceObservable("BackgroundBrush"));

                var image = new Image
                {
                    Stretch = Stretch.UniformToFill
                };
                // The path string goes through the PathToBitmap converter registered in
                // AddTileResources to produce the image source.
                image.Bind(Image.SourceProperty, new Binding("ThumbnailPath")
                {
                    Converter = Resources["PathToBitmap"] as IValueConverter
                });
                cover.Child = image;
                panel.Children.Add(cover);

                var name = new TextBlock
                {
                    FontSize = 12,
                    FontWeight = FontWeight.SemiBold,
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                name.Bind(TextBlock.TextProperty, new Binding("Title"));
                panel.Children.Add(name);

                var meta = new TextBlock
                {
                    FontSize = 11,
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                // The "muted" class lets styles give the place line a different look from the
                // title.
                meta.Classes.Add("muted");
                meta.Bind(TextBlock.TextProperty, new Binding("Place"));
                panel.Children.Add(meta);

                return button;
            });
        }
    }
}
