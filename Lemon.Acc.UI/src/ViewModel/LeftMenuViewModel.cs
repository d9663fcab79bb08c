/*
 * Builds the left navigation panel from the menu tree that IMenuService returns. Each top-level
 * item becomes a Button with a template built in code, showing an icon and a title. Items that
 * have children also get a popup of sub-buttons, which opens on hover. Every button runs ClickCmd
 * with its node as the parameter, so ClickCmd has to be set before the menu is built;
 * MainWindowViewModel points it at ContentViewModel.NewTabCommand.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Lemon.Acc.Metadata;
using Lemon.Acc.Service;
using Lemon.Core.Client.Configure;
using Lemon.Core.Client.Container;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Lemon.Acc.UI.ViewModel
{
    public class LeftMenuViewModel : ViewModelBase
    {
        private IMenuService _menuService;
        public ICommand ClickCmd { get; set; }
        public LMMenu RootMenuItem { get; private set; }

        private StackPanel _menuContent;

        public LeftMenuViewModel()
        {
            _menuService = LMContainer.Instance.Resolve<IMenuService>();
        }

        /// <summary>
        /// Loads the menu (fetched again when reload is set) and builds its buttons into the
        /// window's menu panel, which later loads reuse.
        /// </summary>
        public async Task LoadMenu(StackPanel menuContent = null, bool reload = false)
        {
            // The first call must pass a panel, because CreateMenuItem clears it.
            _menuContent = menuContent ?? _menuContent;
            // The tree is stored in RootMenuItem, which MainWindowViewModel.FindNode searches.
            RootMenuItem = reload ? await _menuService.LoadMenuAsync() : await _menuService.GetMenuAsync();
            CreateMenuItem(RootMenuItem, _menuContent);
        }
        /// <summary>
        /// Only the root's children become buttons, and only their direct children become popup
        /// entries; deeper levels are not drawn.
        /// </summary>
        private void CreateMenuItem(LMMenu lmitem, StackPanel menuContent)
        {
            // Clearing first makes a reload replace the buttons instead of adding a second set.
            menuContent.Children.Clear();
            // Base URL for the menu icons, read from the ServerConfig entry acc.mainDomainUrl.
            var domainLemonUrl = LMContainer.Instance.Resolve<IConfigure>("ServerConfig").Get("acc.mainDomainUrl");
            foreach (var item in lmitem.Children)
            {
                //创建按钮模板
                var button = new Button();
                // ClickCmd is read here, so a later change to the property does not reach buttons
                // that are already built.
                button.Command = ClickCmd;
                button.CommandParameter = item.Node;

                // Each button gets its own visual tree from FrameworkElementFactory objects: a 140
                // by 50 border that holds a grid with an icon and a title.
                var template = new ControlTemplate(typeof(Button));

                //设置模板内容
                var border = new FrameworkElementFactory(typeof(Border));
                template.VisualTree = border;
                border.SetValue(FrameworkElement.WidthProperty, 140.00);
                border.SetValue(FrameworkElement.HeightProperty, 50.00);

                //添加子元素，层次结构
                var main = new FrameworkElementFactory(typeof(Grid));
                border.AppendChild(main);
                // The setters in the triggers below find their targets through the names Grid and
                // Popup.
                main.Name = "Grid";
                // A transparent background, rather than none, keeps the whole grid hit-testable,
                // so the hover trigger fires anywhere in the row.
                main.SetValue(Grid.BackgroundProperty, new BrushConverter().ConvertFromString("#00ffffff"));

                var icon = new FrameworkElementFactory(typeof(Image));
                main.AppendChild(icon);
                icon.Name = "Icon";
                // The icon URL is the base URL, then /Image/App/Default/menuicon_3, then the
                // function id; for id 5 it ends in menuicon_35.png.
                icon.SetValue(Image.SourceProperty, new BitmapImage(new Uri(string.Format("{0}/Image/App/Default/menuicon_3{1}.png", domainLemonUrl, item.Node.FunctionId))));
                icon.SetValue(Image.MarginProperty, new Thickness(16, 0, 0, 0));
                icon.SetValue(Image.WidthProperty, 20.00);
                icon.SetValue(Image.HeightProperty, 20.00);
                icon.SetValue(Image.HorizontalAlignmentProperty, HorizontalAlignment.Left);

                var title = new FrameworkElementFactory(typeof(TextBlock));
                main.AppendChild(title);
                title.Name = "TextBlock";
                title.SetValue(TextBlock.TextProperty, item.Node.FunctionName);
                title.SetValue(TextBlock.ForegroundProperty, new BrushConverter().ConvertFromString("#ffffff"));
                title.SetValue(TextBlock.FontSizeProperty, 16.00);
                title.SetValue(Grid.WidthProperty, 140.00);
                title.SetValue(Grid.HeightProperty, 50.00);
                // A left padding of 46 puts the text past the icon, which spans 16 to 36 from the
                // left.
                title.SetValue(TextBlock.PaddingProperty, new Thickness(46, 14, 0, 0));
                title.SetValue(TextBlock.BackgroundProperty, new BrushConverter().ConvertFromString("#00ffffff"));
                title.SetValue(Grid.VerticalAlignmentProperty, VerticalAlignment.Top);

                // Two triggers on IsMouseOver switch the grid background between #FF44B449 and
                // transparent; for items with children, the popup setters are added to these same
                // triggers below.
                Trigger mouseOver = new Trigger();
                mouseOver.Property = UIElement.IsMouseOverProperty;
                mouseOver.Value = true;
                //这句语句样式定义为表现表现行为，可以在触发行为时，触发对某一个其所对应的控件进行处理，这样下文就能与处理行为匹配上了
                mouseOver.Setters.Add(new Setter(Grid.BackgroundProperty, new BrushConverter().ConvertFromString("#FF44B449"), "Grid"));
                template.Triggers.Add(mouseOver);

                Trigger mouseOut = new Trigger();
                mouseOut.Property = UIElement.IsMouseOverProperty;
                mouseOut.Value = false;
                mouseOut.Setters.Add(new Setter(Grid.BackgroundProperty, new BrushConverter().ConvertFromString("#00ffffff"), "Grid"));
                template.Triggers.Add(mouseOut);

                //如果有子菜单
                if (item.Children.Count > 0)
                {
                    // The popup sits inside the grid and opens to its right; with StaysOpen set,
                    // its IsOpen value is driven by the hover triggers.
                    var popup = new FrameworkElementFactory(typeof(Popup));
                    main.AppendChild(popup);
                    popup.Name = "Popup";
                    popup.SetValue(Popup.PlacementProperty, PlacementMode.Right);
                    popup.SetValue(Popup.IsOpenProperty, false);
                    popup.SetValue(Popup.PopupAnimationProperty, PopupAnimation.Fade);
                    popup.SetValue(Popup.StaysOpenProperty, true);

                    var popupBorder = new FrameworkElementFactory(typeof(Border));
                    popup.AppendChild(popupBorder);
                    popupBorder.Name = "Border";
                    popupBorder.SetValue(Border.BackgroundProperty, new BrushConverter().ConvertFromString("#ffffff"));
                    popupBorder.SetValue(Border.PaddingProperty, new Thickness(10, 10, 0, 10));
                    popupBorder.SetValue(Border.BorderThicknessProperty, new Thickness(0, 1, 1, 1));
                    popupBorder.SetValue(Border.BorderBrushProperty, new BrushConverter().ConvertFromString("#E4E4E4"));

                    var popupItems = new FrameworkElementFactory(typeof(StackPanel));
                    popupBorder.AppendChild(popupItems);

                    foreach (var sub in item.Children)
                    {
                        var subBtn = new FrameworkElementFactory(typeof(Button));
                        popupItems.AppendChild(subBtn);
                        subBtn.SetValue(Button.ContentProperty, sub.Node.FunctionName);
                        subBtn.SetValue(Button.CommandProperty, ClickCmd);
                        subBtn.SetValue(Button.CommandParameterProperty, sub.Node);
                        // Sub-buttons take their look from the application-level resource keyed
                        // Submenu.
                        subBtn.SetValue(Button.StyleProperty, Application.Current.Resources["Submenu"]);
                    }

                    // Hovering the button opens its popup and leaving it closes the popup again.
                    mouseOver.Setters.Add(new Setter(Popup.IsOpenProperty, true, "Popup"));
                    mouseOut.Setters.Add(new Setter(Popup.IsOpenProperty, false, "Popup"));
                }

                button.Template = template;
                menuContent.Children.Add(button);
            }
        }
    }
}
