using Sellerix.Storage.Branching.Interfaces;

namespace Sellerix.Storage.Web.Area.Areas.Storage.Services;

/// <summary>
/// Сервис для обновления и предоставления DAL репозиториям списка пользователей
/// </summary>

internal class ApplicationUserBranchRolesService : IApplicationUserBranchRolesService
{
	#region Members

	/// <summary>
	/// Сервис пользователей
	/// </summary>
	private Authorization.Web.Logic.Core.Services.UserService userService;

	/// <summary>
	/// Сервис репозитория веток хранилища
	/// </summary>
	private IStorageBranchRepositoryService storageBranchRepositoryService;

	#endregion

	#region Constructors

	/// <summary>
	/// Конструктор класса
	/// </summary>
	public ApplicationUserBranchRolesService(Authorization.Web.Logic.Core.Services.UserService userService, IStorageBranchRepositoryService storageBranchRepositoryService)
	{
		this.userService = userService;
		this.storageBranchRepositoryService = storageBranchRepositoryService;
	}

	#endregion

	#region Methods

	/// <summary>
	/// Обновляет список пользователей приложения в хранилище веток
	/// </summary>
	/// <param name="cancellationToken">Токен отмены</param>
	public Task UpdateApplicationUserBranchRolesAsync(CancellationToken cancellationToken)
	{
		// ToList runs the user query now, before the async call, so the repository gets a finished
		// list and not a lazy sequence. The same list is taken on every call; no filtering happens
		// here.
		var listUserData = userService.GetUsers().Select(x => (x.Id, x.UserName)).ToList();

		// The repository task is returned, not awaited, so its errors surface only to the caller
		// that awaits it.
		return storageBranchRepositoryService.UpdateApplicationUserBranchRolesAsync(listUserData, cancellationToken);
	}

	#endregion
}
