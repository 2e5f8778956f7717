/*
 * Shows the starter pack product in its widget. IsDeclined is reset to false on each show and set
 * true only by the dismiss button, not by other ways of dismissing.
 */
using UnityEngine;

public class PopupStarterPack : PopupBase
{
    [SerializeField] private WidgetProductPack m_widget_starter_pack;
        
    public bool IsDeclined { get; private set; }

    public void on_dismiss_click()
    {
        IsDeclined = true;
        
        dismiss();
    }

    protected override void on_show_start()
    {
        base.on_show_start();

        IsDeclined = false;

        m_widget_starter_pack.populate(StarterPack.Product);
    }
}
