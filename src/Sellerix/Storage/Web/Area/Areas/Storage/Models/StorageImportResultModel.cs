/*
 * Carries the one message shown after a storage import.
 */
namespace Sellerix.Storage.Web.Area.Areas.Storage.Models;

public class StorageImportResultModel
{
    public string Message { get; set; }
}
