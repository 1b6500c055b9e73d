/// <summary>
/// Language indices as AssetBundleManager.SetNewLanguage reads them: 0 loads the "en" bundles.
/// </summary>
public enum _language
{
    English = 0
}
