using LorroTro.App.Core.Base;

namespace LorroTro.App.Core.Models
{
    /// <summary>
    /// One drop-down item: the label shown and the payload the selection stands for.
    /// </summary>
    public class SpinnerModel : BaseModel
    {
        public object Data { get; set; }

        public string Text { get; set; }

        public override string ToString() => Text;
    }
}
