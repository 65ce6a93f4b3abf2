/*
 * A cut action named by its id. Its icon is the embedded image built from that id; for example, id
 * "x" loads "DraveBex.Resources.Images.MatActTool.x.png".
 */
using Xamarin.Forms;

namespace DraveBex.Models.MatActTool
{
    public class CutAction
    {
        public string Name { get; }
        public ImageSource Image { get; }

        public string CutActionID { get; }

        public CutAction(string id)
        {
            CutActionID = id;
            Name = id;
            Image = ImageSource.FromResource("DraveBex.Resources.Images.MatActTool." + id + ".png", typeof(CutAction).Assembly);
        }
        public override string ToString() => Name;
    }
}
