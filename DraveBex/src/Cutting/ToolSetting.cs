/*
 * Tracks one tool's chosen material, cut action and tool type, each with a validity flag, as a
 * chain where a later choice depends on the earlier ones. Setting an earlier choice marks the
 * later ones invalid, and every change of a choice clears MaterialSettings.
 */
using DraveBex.Models.MatActTool;

namespace DraveBex.Cutting
{
    public class ToolSetting
    {
        Material material;
        CutAction cutAction;
        ToolType toolType;

        bool isMaterialValid;
        bool isCutActionValid;
        bool isToolTypeValid;

        readonly string toolId;

        public ToolSetting(string toolId)
        {
            this.toolId = toolId;
            Invalidate();
        }

        public Material Material
        {
            get { return material; }
            // A null material resets all flags through Invalidate. A non-null one is valid and
            // leaves the cut action and tool type needing to be chosen again.
            set
            {
                material = value;
                if (material == null)
                {
                    Invalidate();
                    return;
                }

                isMaterialValid = true;
                isCutActionValid = false;
                isToolTypeValid = false;

                MaterialSettings = null;
            }
        }

        public CutAction CutAction
        {
            get { return cutAction; }
            // Invalidates only the tool type downstream; the material flag is left as it is.
            set
            {
                cutAction = value;
                if (cutAction == null)
                    isCutActionValid = false;
                else
                    isCutActionValid = true;

                isToolTypeValid = false;

                MaterialSettings = null;
            }
        }
        public ToolType ToolType
        {
            get { return toolType; }
            set
            {
                toolType = value;
                if (toolType == null)
                    isToolTypeValid = false;
                else
                    isToolTypeValid = true;

                MaterialSettings = null;
            }
        }
        public string ToolId { get { return toolId; } }

        public bool IsMaterialValid
        {
            get { return isMaterialValid; }
            // Can be set true only while a material is held, and false is always accepted. The
            // other two flags follow the same rule.
            set
            {
                if ((material != null) || (value == false))
                    isMaterialValid = value;
            }
        }
        public bool IsCutActionValid
        {
            get { return isCutActionValid; }
            set
            {
                if ((cutAction != null) || (value == false))
                    isCutActionValid = value;
            }
        }
        public bool IsToolTypeValid
        {
            get { return isToolTypeValid; }
            set
            {
                if ((toolType != null) || (value == false))
                    isToolTypeValid = value;
            }
        }

        public MaterialSettings MaterialSettings { get; set; }

        public void Invalidate()
        {
            isMaterialValid = false;
            isCutActionValid = false;
            isToolTypeValid = false;

            MaterialSettings = null;
        }

        /// <summary>
        /// Swaps the material without touching any validity flag, unlike the Material setter, so
        /// the chosen cut action and tool type stay valid.
        /// </summary>
        public void ReplaceMaterial(Material material)
        {
            this.material = material;

            this.MaterialSettings = null;
        }
    }
}
