/*
 * Represents a cutter tool by its id string. The constants list the known ids. Name equals the id,
 * and the capability flags come from substring tests on it. The icon is an embedded image named
 * after the id.
 */
using System;
using Xamarin.Forms;

namespace DraveBex.Models.MatActTool
{
    public class ToolType
    {
        public const string Autoadjust   = "tooltype-autoadjust";
        public const string Deepcut      = "tooltype-deepcut";
        public const string Kraft3       = "tooltype-kraft3";
        public const string Kraft2       = "tooltype-kraft2";
        public const string Rotary       = "tooltype-rotary-blade";
        public const string Pen          = "tooltype-pen2";
        public const string PenHolder    = "tooltype-pen-holder";
        public const string Heatpen      = "tooltype-heatpen";
        public const string Punch        = "tooltype-punch";
        public const string PunchLeather = "tooltype-punch-leather";
        public const string Engrave      = "tooltype-engrave";
        public const string Emboss       = "tooltype-emboss";
        public const string RhinestoneSmall  = "tooltype-rhinestone-small";
        public const string RhinestoneMedium = "tooltype-rhinestone-medium";
        public const string RhinestoneLarge  = "tooltype-rhinestone-large";
        public const string CarveLeather     = "tooltype-carve-leather";

        public string Name { get; }
        public ImageSource Image { get; }

        public string ToolTypeID { get; }
        /// <summary>
        /// Example: "tooltype-kraft3" contains "kraft", so Adjustable, SmartCutBlade and
        /// IsBladeType are all true. "tooltype-deepcut" is Adjustable and a blade but not
        /// SmartCutBlade. "tooltype-pen2" matches none of them. A null Name gives false because of
        /// the "== true" comparison.
        /// </summary>
        public bool Adjustable { get => Name?.Contains("kraft") == true || Name?.Contains("deepcut") == true; }

        public bool SmartCutBlade { get => Name?.Contains("kraft") == true || Name?.Contains("rotary") == true; }

        public bool IsBladeType { get => Name?.Contains("kraft")== true || Name?.Contains("rotary")== true || Name?.Contains("deepcut") == true || Name?.Contains("autoadjust") == true; }

        public ToolType(string id)
        {
            ToolTypeID = id;
            Name = id;
            Image = ImageSource.FromResource("DraveBex.Resources.Images.MatActTool." + id + ".png", typeof(ToolType).Assembly);
        }

        public override string ToString() => Name;
    }
}
