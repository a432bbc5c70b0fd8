/*
 * Lists the kinds of background queue; ImportQueue is the only member.
 */
namespace Sellerix.Storage.Web.Area.Areas.Storage.Common;

public enum BackgroundQueueType
{
    ImportQueue
}
