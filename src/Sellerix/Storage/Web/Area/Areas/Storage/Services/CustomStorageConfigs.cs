namespace Sellerix.Storage.Web.Area.Areas.Storage.Services;

/// <summary>
/// Storage settings bound from the host's configuration section "CustomStorageConfigs".
/// </summary>
public class CustomStorageConfigs
{
    public string GoogleApplicationName { get; set; }

    /// <summary>
    /// Address of the Google services; empty keeps Google's own.
    /// </summary>
    public string GoogleBaseUri { get; set; }

    public string StorageDocName { get; set; }

    public string LocalizationDocName { get; set; }
}
