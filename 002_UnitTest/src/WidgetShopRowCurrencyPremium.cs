/// <summary>
/// Row used for premium currency groups; all behaviour is inherited from WidgetShopRowBase.
/// </summary>
public class WidgetShopRowCurrencyPremium : WidgetShopRowBase
{
    
}
