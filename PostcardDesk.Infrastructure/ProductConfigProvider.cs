using PostcardDesk.Core.Product;

namespace PostcardDesk.Infrastructure;

/// <summary>Données constantes du produit : adresses d'achat et du serveur de licences, essai, prix, appareils.</summary>
public class ProductConfigProvider : IProductConfigProvider
{
    // No public key: the first commit holds none, so no licence token verifies.
    private static readonly ProductConfig Config = new(
        PurchaseUrl: "https://postcarddesk.example/buy",
        TrialDays: 30,
        Price: 29.90m,
        MaxDevices: 3,
        LicenseServerUrl: "https://licence.postcarddesk.example/api",
        LicensePublicKey: []);

    public ProductConfig Get() => Config;
}
