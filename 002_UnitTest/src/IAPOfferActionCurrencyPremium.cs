using UnityEngine;

[IAPOfferActionName("CurrencyPremium")]
public class IAPOfferActionCurrencyPremium : IAPOfferActionConsumable
{
    [SerializeField] private int m_amount;

    public override bool initialize(string val)
    {
        int amount = 0;
        if (!int.TryParse(val, out amount) || amount <= 0)
        {
            Debug.LogWarning(name + " was given an invalid value: " + val);
            return false;
        }
      
        m_amount = amount;

        return true;
    }

    public override void unlock_from_purchase()
    {
        if (m_amount > 0)
        {
            #if UNITY_IOS
            Main.UserData.AddCurrencyPremiumPurchased(m_amount);
            Analytics.AppsFlyer.LogPurchase();
            #endif
        }
    }
    public override int get_num_consumables()
    {
        return m_amount;
    }
}
