using System.Threading.Tasks;
using LorroTro.App.Data.Entities;

namespace LorroTro.App.Core.Base
{
    /// <summary>
    ///  Provides an entity model for modifying <see cref="GroupEntity"/> settings.
    /// </summary>
    public class EditGroupSettingModel : BaseModel
    {
        /// <summary>
        ///   Gets the actual group.
        /// </summary>
        public GroupEntity Group { get; }

        /// <summary>
        ///   Synchronizes the settings with the server.
        /// </summary>
        public async void Save()
        {
            // Because this is async void, callers cannot await the save or observe its exceptions.
            await AppCore.AppClient.Groups.SaveGroupSettingsAsync(Group.Settings).ConfigureAwait(false);
        }

        public EditGroupSettingModel(GroupEntity group)
        {
            // The group is kept as given, and Save sends its Settings object.
            Group = group;
        }
    }
}
