/*
 * Plain data record that GrowthyWrapper.sendPurchase fills, setting os and market from the
 * platform, and then serializes to JSON.
 */
using UnityEngine;

public class PurchaseInfo 
{

    public string market;
    public int os; // it set automatically
    public string productId;
    public string productName;
    public double price;
    public string currency;
    public string region;
    public string mid;

    public PurchaseInfo()
    {
    }
}
