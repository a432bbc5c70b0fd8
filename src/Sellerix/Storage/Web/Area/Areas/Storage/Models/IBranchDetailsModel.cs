using System;
using Sellerix.Storage.DAL.Models;

namespace Sellerix.Storage.Web.Area.Areas.Storage.Models
{
    /// <summary>
    /// Интерфейс модели деталей ветки
    /// </summary>
    interface IBranchDetailsModel
    {
        /// <summary>
        /// Идентификатор текущей ветки
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Время удаления ветки
        /// </summary>
        int? DeletedTimestamp { get; }

        /// <summary>
        /// Признак доступа к редактированию текущей ветки
        /// </summary>
        bool CanEdit { get; set; }

        /// <summary>
        /// Признак доступа к удалению текущей ветки
        /// </summary>
        bool CanDelete { get; set; }

        /// <summary>
        /// Признак доступа к просмотру текущей ветки
        /// </summary>
        bool CanView { get; set; }

        /// <summary>
        /// Признака того, что ветка является основной
        /// </summary>
        bool IsMainBranch { get; }

        /// <summary>
        /// Type of branch
        /// </summary>
        BranchType BranchType { get; }
    }
}
