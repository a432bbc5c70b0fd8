/*
 * Holds posted upload files, a required branch id and an error message.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Http;

namespace Sellerix.Storage.Web.Area.Areas.Storage.Models
{
    public class StorageImportFilesModel
    {
        /// <summary>
        /// Stays null until model binding or a caller assigns it.
        /// </summary>
        public IFormFile[] UploadFiles { get; set; } = null!;

        [Required]
        public int BranchId { get; set; }

        public string ErrorMessage { get; set; } = null!;
    }
}
