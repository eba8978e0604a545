/*
 * A generic list screen whose only addition is the choose-home title.
 */
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Models;
using LorroTro.App.Core.Properties;

namespace LorroTro.App.Core.ViewModels.iOSOnboarding
{
    public class ChooseHomeViewModel : ListViewModel<GenericListModel>
    {
        public override string Title => Resources.TitleChooseHome;
    }
}
