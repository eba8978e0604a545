/*
 * Declares two client facades: IAppClient exposes the device, group, account and user operation
 * sets, and IBaseAppClient holds the signed-in user and the personalization service.
 */
using LorroTro.App.Client.Operations;

namespace LorroTro.App.Client
{
    public interface IAppClient
    {
        #region Properties

        IDeviceOperations Devices { get; }

        IGroupOperations Groups { get; }

        IAccountOperations Accounts { get; }

        IUserOperations Users { get; }

        #endregion
    }

    public interface IBaseAppClient
    {
        #region Properties

        LorroTro.App.Data.Entities.UserEntity ActiveUser { get; set; }

        LorroTro.App.Client.Personalization.IPersonalizationService PersonalizationService { get; }

        #endregion
    }
}
