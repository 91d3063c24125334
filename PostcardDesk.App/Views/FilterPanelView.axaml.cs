using Avalonia.Controls;

namespace PostcardDesk.App.Views;

/// <summary>
/// 高级筛选展开区：
/// 顶行：当前筛选摘要 + 重置按钮
/// 主行：四个常用下拉 + 展开“更多”按钮
/// 展开区：年份范围 / 更多下拉维度
/// 收藏字段区：来源 / 价格 / 排序 / 使用·书写·邮票三态
/// 布尔勾选：Favorite/Duplicate/ForSale/ForTrade/待鉴定
/// </summary>
public partial class FilterPanelView : UserControl
{
    public FilterPanelView()
    {
        // Loads the XAML layout; its compiled bindings expect a FilterPanelViewModel as
        // DataContext.
        InitializeComponent();
    }
}
