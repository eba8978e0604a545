using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using LorroTro.App.Core.Base;
using LorroTro.App.Data.Entities;

namespace LorroTro.App.Core.Models
{
    /// <summary>
    /// Group card: on while any of its items is on, online while any of its devices is; toggling
    /// switches the whole group.
    /// </summary>
    public class GroupModel : ToggleableModel<GroupEntity>
    {
        public override byte[] Image => Entity.Settings.Image;

        public override bool IsOnline => Entity.Items.Any(i => i.Device?.IsOnline == true);

        public override string Name => Entity.Name;

        public override bool ToggleState => Entity.Items.Any(i => i.Characteristic?.ValueAsBool() == true);

        private void Entity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Name comes from the group and Image from its settings, both handled here.
            OnPropertyChanged(e.PropertyName);
        }

        private void Characteristic_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(ToggleState));
            OnPropertyChanged(nameof(ToggleStateColor));
        }

        public override Task ToggleEntityAsync(bool state)
        {
            return AppCore.AppClient.Groups.ControlGroupAsync(Entity, state);
        }

        public GroupModel(GroupEntity entity) : base(entity)
        {
            Entity.PropertyChanged += Entity_PropertyChanged;
            Entity.Settings.PropertyChanged += Entity_PropertyChanged;

            foreach (var item in Entity.Items.Where(i => i.Characteristic != null))
            {
                item.Characteristic.PropertyChanged += Characteristic_PropertyChanged;
            }
        }
    }
}
