// Stand-in for the ad and billing plug-ins behind PluginManager and ModuleManager. Billing is not
// rebuilt: it answers unpaid (no ads removed, nothing bought). Only a test's own call to
// AnswerPaidForTests makes it answer paid. EnterModule prints that the module was entered and
// whether ads would show.
using System;
using System.Collections.Generic;
using UnityEngine;

public class PluginManager
{
    public static PluginManager Instance { get; } = new PluginManager();

    bool answersPaid;
    readonly HashSet<string> bought = new HashSet<string>();

    /// <summary>Raised with the product id when a purchase goes through.</summary>
    public event Action<string> OnPurchaseSuccess;

    public bool IsAdRemovedByIAP => bought.Count > 0;

    public void Purchase(string productId)
    {
        if (!answersPaid)
        {
            EngineLoop.Print($"purchase {productId}: not paid");
            return;
        }
        bought.Add(productId);
        EngineLoop.Print($"purchase {productId}: paid");
        OnPurchaseSuccess?.Invoke(productId);
    }

    /// <summary>For tests only: forgets what was bought, then answers paid (or unpaid).</summary>
    public static void AnswerPaidForTests(bool paid)
    {
        Instance.answersPaid = paid;
        Instance.bought.Clear();
    }
}

public class ModuleManager
{
    public static ModuleManager Instance { get; } = new ModuleManager();

    public void EnterModule(string module, bool showAds) =>
        EngineLoop.Print($"module {module} entered, ads {(showAds ? "shown" : "removed")}");
}
