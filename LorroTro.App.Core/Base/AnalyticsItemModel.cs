/*
 * Base for analytics items; both hooks are no-ops for subclasses.
 */
namespace LorroTro.App.Core.Base
{
	public class AnalyticsItemModel : BaseModel
	{
		public virtual void OnDevicesUpdated() { }
		public virtual void OnItemClick() { }
	}
}
