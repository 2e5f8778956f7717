/*
 * Empty FlyoffPlayerResource subclass; FlyoffManager uses it for premium-currency popup flyoffs.
 */
using UnityEngine;

public class FlyoffPopupCurrencyPremium00 : FlyoffPlayerResource
{
}
