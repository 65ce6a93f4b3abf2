/*
 * Builds cutting jobs and sends them to a Bluetooth cutter, mostly as ASCII command strings. One
 * instance holds the cutter spec, mat, media, tray and two per-tool settings slots. Material,
 * action and tool choices are checked lazily against three embedded JSON tables plus a user
 * material file, and fall back to defaults when a choice does not fit the current cutter. Cut
 * settings are looked up and cached per tool, then turned into header commands. A job optionally
 * starts with RetryRegistration, then StartCutJob sends home, thickness check, headers, blade
 * depth, the queued design chunks per pass, cross cut and footer, and StopCutJob can interrupt it
 * through a shared flag.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Reflection;
using System.Threading.Tasks;
using SkiaSharp;
using Newtonsoft.Json;
using System.IO;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json.Linq;

using DraveBex.Models;
using DraveBex.Models.MatActTool;

using DraveBex.BluetoothLE;
using Microsoft.AppCenter.Analytics;
using System.Text.RegularExpressions;

namespace DraveBex.Cutting
{
    /// <summary>
    /// One instance carries both the user's selection state and the running job's state: myDevice,
    /// runJob and stopJob are shared by the cutting loop, the registration and thickness helpers
    /// and StopCutJob.
    /// </summary>
    public class CutJob
    {
        /// <summary>
        /// These defaults are the fallbacks: the constructor uses the spec ids, and GetMaterial,
        /// GetAction and GetTool prefer these ids when the current choice is not in the valid list.
        /// </summary>
        public const string DefaultMaterialID = "v4_media_Cardstock";
        public const string DefaultCutActionID = "action-cut";
        public const string DefaultToolTypeID = "tooltype-autoadjust";
        public const string DefaultCutterSpecID = "cutter-cameo3";
        public const MatType DefaultCuttingMatID = MatType.Cameo12x12;
        public const MediaType DefaultMediaSpecID = Models.MediaType.p12x12;
        public const TrayType Curio2DefaultTrayID = TrayType.Electrostatic;
        /// <summary>
        /// TOOL1 and TOOL2 index toolSettings and the IPT flags. The command builders add 1, so
        /// index 0 is sent to the cutter as tool 1.
        /// </summary>
        public const int TOOL1 = 0;
        public const int TOOL2 = 1;
        private CutterSpec cutterSpec;
        /// <summary>
        /// Two slots, one per carriage, each caching its material, action, tool type, validity
        /// flags and material settings.
        /// </summary>
        private ToolSetting[] toolSettings;
        /// <summary>
        /// Set by StartCutJob and RetryRegistration. ReadDevice, CheckMediaThickness, ProcessCutJob
        /// and StopCutJob use it, so one of the first two must run before them.
        /// </summary>
        private ISRTBluetoothDevice myDevice;
        private Thread mySendingThread;

        /// <summary>
        /// Holds the result of the most recent send. ProcessCutJob and ReadDevice check it to bail
        /// out with an error or an empty string.
        /// </summary>
        private bool runJob;
        /// <summary>
        /// Set by StopCutJob and checked by ProcessCutJob before each chunk, which then resets it
        /// to false. The cutting loop also reads it to tell a stop from a send failure.
        /// </summary>
        private bool stopJob;
        
        // AutoCrossCut Attr
        private float acc_feedLength;
        private float acc_width;
        private bool acc_on;

        /// <summary>
        /// Copied into every MaterialSettings that getMaterialSettings returns. AutoCrossCut uses
        /// it as both the first and the second cut force.
        /// </summary>
        public int ACCforce
        {
            get; set;
        }

        /// <summary>
        /// One flag per tool, indexed by TOOL1 or TOOL2. Any index outside 0..1 throws
        /// IndexOutOfRangeException in GetIPT and SetIPT.
        /// </summary>
        private bool[] IntelligentPathTracing = new bool[2];

        public bool GetIPT(int toolId)
        {
            return IntelligentPathTracing[toolId];
        }

        public void SetIPT(int toolId, bool val)
        {
            IntelligentPathTracing[toolId] = val;
        }

        public bool IsDesignMirrored
        {
            get;
            set;
        }

        public bool IsAutoCrossCutToggled
        {
            get;
            set;
        }

        public bool UseBinary
        {
            get;
            set;
        }

        /// <summary>
        /// Read only when SetAutoCrossCut runs. Changing it later has no effect on the cross cut
        /// until SetAutoCrossCut is called again.
        /// </summary>
        public float AutoCrossCutFeedLength
        {
            get;
            set;
        } = 20;

        public CutJob(string cutterSpecID = DefaultCutterSpecID)
        {
            // The spec, media, mat and tray are created before LoadJson. LoadJson must run before
            // the loop below, because the loop reads toolActionMapping, which LoadJson fills.
            cutterSpec = new CutterSpec(cutterSpecID);
            toolSettings = new ToolSetting[2] { new ToolSetting("tool1"), new ToolSetting("tool2") };
            this.MediaSpec = new MediaSpec(DefaultMediaSpecID);
            this.CuttingMat = new CuttingMat(DefaultCuttingMatID);
            this.Tray = new TraySpec(Curio2DefaultTrayID);
            LoadJson();
            actionToolMap = new Dictionary<string, ISet<string>>();

            // This inverts toolActionMapping from tool to actions into action to tools. For
            // example, if tool A lists actions x and y and tool B lists y, the map holds x→{A} and
            // y→{A,B}. The HashSet drops a tool that lists the same action twice.
            foreach (var tool in toolActionMapping)
            {
                foreach (var action in (JArray)tool.Value["actions"])
                {
                    string a = action.ToString();
                    ISet<string> tools = null;
                    if (!actionToolMap.TryGetValue(a, out tools))
                    {
                        tools = new HashSet<string>();
                        actionToolMap.Add(a, tools);
                    }
                    tools.Add(tool.Key);
                }
            }
        }

        /// <summary>
        /// Sets the default material depending on the selected cutter in the model
        /// </summary>
        public void SetDefaultMatForCutter()
        {
            // Maps the current cutter id to its mat size. For example, cutter-cameo5plus gets the
            // 15x15 mat, and the default cameo3 id shares a branch with curio2, cameo4 and cameo5.
            switch (this.CutterID)
            {
                case "cutter-portrait2":
                case "cutter-portrait3":
                    this.CuttingMat.SetMat(MatType.Portrait);
                    break;
                case "cutter-portrait4":
                    this.CuttingMat.SetMat(MatType.Portrait4);
                    break;
                case "cutter-curio2":
                case CutJob.DefaultCutterSpecID:
                case "cutter-cameo4":
                case "cutter-cameo5":
                    this.CuttingMat.SetMat(MatType.Cameo12x12);
                    break;
                case "cutter-cameo4plus":
                case "cutter-cameo5plus":
                    this.CuttingMat.SetMat(MatType.Cameo15x15);
                    break;
                case "cutter-cameo4pro":
                case "cutter-cameoProMk2":
                    this.CuttingMat.SetMat(MatType.Cameo24x24);
                    break;
                default:
                    // An unrecognised cutter leaves both the mat and the media untouched, because
                    // the method returns before the media update.
                    return;
            }
            // The media is derived from the newly chosen mat's name, so the mat has to be set
            // first.
            this.MediaSpec.SetMediaAuto(CuttingMat.Name);
        }

        public void SetDefaultTrayForCutter()
        {
            // Only the curio2 gets its tray reset. For any other cutter the tray keeps its current
            // value.
            if (this.CutterID == "cutter-curio2")
            {
                this.Tray.SetTray(TrayType.Electrostatic);
            }
        }

        private void LoadJson()
        {
            // The three mapping tables come from embedded resources, so they are always read. If
            // GetManifestResourceStream returns null for a missing name, the StreamReader
            // constructor throws ArgumentNullException.
            var assembly = Assembly.GetExecutingAssembly();
            using (var reader = new StreamReader(assembly.GetManifestResourceStream("DraveBex.Resources.Media.cutterToolActionMapping.json"), Encoding.UTF8))
            {
                cutterToolActionMapping = JObject.Parse(reader.ReadToEnd());
            }

            using (var reader = new StreamReader(assembly.GetManifestResourceStream("DraveBex.Resources.Media.draveBexMaterials.json"), Encoding.UTF8))
            {
                string strJsonDraveBexMaterials = reader.ReadToEnd();
                draveBexMaterials = JObject.Parse(strJsonDraveBexMaterials);
            }

            using (var reader = new StreamReader(assembly.GetManifestResourceStream("DraveBex.Resources.Media.toolActionMapping.json"), Encoding.UTF8))
            {
                string strToolActionMapping = reader.ReadToEnd();
                toolActionMapping = JObject.Parse(strToolActionMapping);
            }

            // The user material file is optional. A missing file, a read failure or malformed JSON
            // all leave userMaterials null, and the branch below then starts with empty tables.
            try
            {
                if (File.Exists(userMaterialsPath))
                {
                    userMaterials = JsonConvert.DeserializeObject<Dictionary<string, CustomMaterialActions>>(File.ReadAllText(userMaterialsPath));
                }
            }
            catch (IOException)
            {
            }
            catch (JsonException)
            {
            }
            // This null check also covers a file whose JSON content deserializes to null.
            if (userMaterials != null)
            {
                // Each saved entry becomes a custom Material built from its key and Parent, and is
                // keyed by the material's Id. ToDictionary throws ArgumentException if two entries
                // yield the same Id.
                this.customMaterials = userMaterials.Select(m => Material.CreateCustomMaterial(m.Key, m.Value.Parent)).ToDictionary(m => m.Id);
            }
            else
            {
                this.customMaterials = new Dictionary<string, Material>();
                this.userMaterials = new Dictionary<string, CustomMaterialActions>();
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this path is already set when
        /// LoadJson checks it.
        /// </summary>
        private readonly string userMaterialsPath = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "user_materials.json");

        /// <summary>
        /// Material id → per-action settings objects, keyed further by "cutterId-toolId".
        /// </summary>
        private JObject draveBexMaterials;
        /// <summary>
        /// Cutter id → tool slot id → lists of "actions", "materials" and "tools" allowed for that
        /// slot.
        /// </summary>
        private JObject cutterToolActionMapping;
        /// <summary>
        /// Tool type id → its "actions" list and optional "offset", used by the constructor and
        /// GenHeader2ToolSettings.
        /// </summary>
        private JObject toolActionMapping;
        private IDictionary<string, ISet<string>> actionToolMap;
        /// <summary>
        /// Custom material id → saved per-action settings plus the Parent id. It is rewritten to
        /// userMaterialsPath as a whole by SaveMaterialSettingsWithName.
        /// </summary>
        private Dictionary<string, CustomMaterialActions> userMaterials;
        private Dictionary<string, Material> customMaterials;

        public bool SetCutter(string cutterSpecID)
        {
            // Clearing validity forces GetMaterial, GetAction and GetTool to recheck each slot
            // against the new cutter's tables on their next call.
            toolSettings[0].Invalidate();
            toolSettings[1].Invalidate();
            // A null id falls back to the default spec. The method always returns true.
            cutterSpec = new CutterSpec(cutterSpecID ?? DefaultCutterSpecID);
            return true;
        }

        public bool SetMaterial(int toolIndex, string materialID)
        {
            var m = toolSettings[toolIndex];
            // A custom id must already be in customMaterials, or the indexer throws
            // KeyNotFoundException. Built-in ids are wrapped with an empty media type string.
            if (Material.IsCustomId(materialID))
            {
                m.Material = customMaterials[materialID];
            }
            else
            {
                m.Material = new Material(materialID, "");
            }
            return true;
        }

        public bool SetAction(int toolIndex, string actionID)
        {
            toolSettings[toolIndex].CutAction = new CutAction(actionID);
            return true;
        }

        public bool SetTool(int toolIndex, string toolID)
        {
            toolSettings[toolIndex].ToolType = new Models.MatActTool.ToolType(toolID);
            return true;
        }

        public CutterSpec GetCutter
        {
            get
            {
                return cutterSpec;
            }
        }

        public TraySpec GetTray()
        {
            return Tray;
        }

        public Material GetMaterial(int toolIndex)
        {
            try
            {
                var t = this.toolSettings[toolIndex];
                // Validation is lazy: it runs only while the flag is false, and the result is
                // cached on the slot.
                if (!t.IsMaterialValid)
                {
                    var validMats = getValidMaterials(t);

                    if ((t.Material != null) && (validMats.Contains(t.Material, materialComparer)))
                    {
                        t.IsMaterialValid = true;
                    }
                    else
                    {
                        var defaultMaterial = new Material(DefaultMaterialID, "");
                        // The slot falls back to the default material if it is allowed, otherwise
                        // to the first valid one, or null for an empty list. The flag stays false
                        // here, so the next call checks the replacement again.
                        t.Material = validMats.Contains(defaultMaterial, materialComparer) ? defaultMaterial : validMats.FirstOrDefault();
                    }
                }
                return t.Material;
            }
            catch
            {
                // Any failure gives null. This includes a null valid list, which makes Contains
                // throw.
                return null;
            }
        }

        public CutAction GetAction(int toolIndex)
        {
            var t = this.toolSettings[toolIndex];
            if (!t.IsCutActionValid)
            {
                var validActions = getValidActions(t);
                // With no mapping for this cutter, tool slot or material, the current action is
                // returned as is and is not marked valid.
                if (validActions == null)
                {
                    return toolSettings[toolIndex].CutAction;
                }
                t.IsCutActionValid = (t.CutAction != null) && (validActions.Contains(t.CutAction, cutActionComparer));

                if (!t.IsCutActionValid)
                {
                    var defaultAction = new CutAction(DefaultCutActionID);
                    // The slot falls back to action-cut when allowed, otherwise to the first valid
                    // action, or null when no action fits.
                    t.CutAction = validActions.Contains(defaultAction, cutActionComparer) ? defaultAction : validActions.FirstOrDefault();
                }
            }
            return toolSettings[toolIndex].CutAction;
        }

        public Models.MatActTool.ToolType GetTool(int toolIndex)
        {
            var t = this.toolSettings[toolIndex];
            if (!t.IsToolTypeValid)
            {
                var validTools = getValidTools(t);
                if (validTools == null)
                {
                    // The default instance is returned without being stored on the slot, and the
                    // slot stays unvalidated.
                    return new Models.MatActTool.ToolType(DefaultToolTypeID);
                }
                t.IsToolTypeValid = (t.ToolType != null) && (validTools.Contains(t.ToolType, toolTypeComparer));

                if (!t.IsToolTypeValid)
                {
                    var defaultTool = new Models.MatActTool.ToolType(DefaultToolTypeID);
                    t.ToolType = validTools.Contains(defaultTool, toolTypeComparer) ? defaultTool : validTools.FirstOrDefault();
                }
            }
            return toolSettings[toolIndex].ToolType;
        }

        public Models.MatActTool.ToolType GetSelectedTool()
        {
            // Returns slot 0's stored tool type without running the validation in GetTool.
            return toolSettings[0].ToolType;
        }

        /// <summary>
        /// Plus and pro models share their base model's entries in the mapping tables. For example,
        /// cutter-cameoProMk2 looks up cutter-cameo5 and cutter-cameo4pro looks up cutter-cameo4,
        /// while other ids pass through unchanged.
        /// </summary>
        private string CheckCameoVariant(string cutterId)
        {
            
            if (cutterId == "cutter-cameo4plus" || cutterId == "cutter-cameo4pro")
            {
                return "cutter-cameo4";
            }
            else if (cutterId == "cutter-cameo5plus" || cutterId == "cutter-cameoProMk2")
            {
                return "cutter-cameo5";
            }
            else
            {
                return cutterId;
            }
        }

        public IList<Material> GetValidMaterials(int toolIndex)
        {
            return getValidMaterials(toolSettings[toolIndex]);
        }

        private IList<Material> getValidMaterials(ToolSetting tool)
        {
            // The lookup path is cutter (base variant) → tool slot id. A missing cutter, slot or
            // "actions" list yields null rather than an empty list, and callers handle these two
            // cases differently.
            var cutterID = CheckCameoVariant(CutterID);
            var toolID = tool.ToolId;
            var toolm = cutterToolActionMapping[cutterID]?[toolID];
            if (toolm == null || toolm["actions"] == null)
            {
                return null;
            }
            var actions = toolm["actions"].Children();
            var materials = new List<Material>();
            // A slot with actions but no "materials" list also yields null.
            if (toolm["materials"] == null)
            {
                return null;
            }
            var draveBexMaterialNames = toolm["materials"].Children();

            // loop through all predefined materials
            foreach (var material in draveBexMaterialNames)
            {
                try
                {
                    var materialName = material.ToString();

                    if (!draveBexMaterials.ContainsKey(materialName)) continue;

                    var materialJ = (JObject)draveBexMaterials[materialName];

                    // A built-in material qualifies when it has a settings key for at least one of
                    // this slot's actions and carries a media_type. Names in the slot list that
                    // are missing from the materials table are skipped.
                    if (materialJ != null && actions.Any(a => materialJ.ContainsKey(a.ToString())))
                    {
                        if (materialJ["media_type"] != null)
                        {
                            materials.Add(new Material(materialName, materialJ["media_type"].ToString())
                            {
                                // whether the app supports this material
                                IsSupported = true
                            });
                        }
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }

            // get all custom materials
            var customMaterialsList = new List<Material>(customMaterials.Values);
            // Custom materials are appended after the built-ins. One qualifies when its Parent id
            // appears in this slot's material list, so it follows its parent's availability.
            if (customMaterialsList.Count > 0)
            {
                foreach (var customMaterial in customMaterialsList)
                {
                    if (draveBexMaterialNames.Any(a => customMaterial.Parent.Equals(a.ToString())))
                    {
                        materials.Add(customMaterial);
                    }
                }
            }

            // The list may be empty. GetMaterial then stores null as the slot's material.
            return materials;
        }

        public IList<CutAction> GetValidActions(int toolIndex)
        {
            return getValidActions(toolSettings[toolIndex]);
        }

        private IList<CutAction> getValidActions(ToolSetting tool)
        {
            var cutterID = CheckCameoVariant(CutterID);
            var cutterMapping = cutterToolActionMapping[cutterID];
            if (cutterMapping == null) return null;
            var toolID = tool.ToolId;
            var toolMapping = cutterMapping[toolID];
            if (toolMapping == null) return null;
            var actionsToken = toolMapping["actions"];
            if (actionsToken == null) return null;
            var actions = actionsToken.Children();
            // A custom material is judged by its parent's table entry, because custom ids have no
            // entry of their own.
            var materialJ = (JObject)draveBexMaterials[tool.Material.Parent ?? tool.Material.Id];
            if (materialJ == null) return null;
            // An action is kept when the material's entry for it has a key "<base cutter>-<slot
            // id>". For example, on a Cameo 5 Plus with slot tool1 the key is
            // "cutter-cameo5-tool1".
            return actions.Where(a => ((JObject)materialJ[a.ToString()])?.ContainsKey(cutterID + "-" + tool.ToolId) ?? false).Select(a => new CutAction(a.ToString())).ToList();
        }

        public IList<Models.MatActTool.ToolType> GetValidTools(int toolIndex)
        {
            return getValidTools(toolSettings[toolIndex]);
        }

        private IList<Models.MatActTool.ToolType> getValidTools(ToolSetting tool)
        {
            // The slot's action must be in actionToolMap, or the indexer throws
            // KeyNotFoundException.
            var toolsWithAction = actionToolMap[tool.CutAction.CutActionID];
            var validTools = new List<Models.MatActTool.ToolType>();
            var cutterID = CheckCameoVariant(CutterID);
            // The result is the intersection of the cutter slot's "tools" list and the tools that
            // support the current action, kept in the cutter list's order.
            var toolsArray = cutterToolActionMapping[cutterID][tool.ToolId]["tools"];
            var toolsChildren = toolsArray.Children();
            foreach (var toolJ in toolsChildren)
            {
                var toolID = toolJ.ToString();
                if (toolsWithAction.Contains(toolID))
                {
                    validTools.Add(new Models.MatActTool.ToolType(toolID));
                }
            }
            return validTools;
        }

        public MaterialSettings GetMaterialSettings(int toolIndex)
        {
            return getMaterialSettings(toolSettings[toolIndex]);
        }

        private MaterialSettings getMaterialSettings(ToolSetting tool)
        {
            // The cached settings win, so user edits made to the returned object persist until
            // DiscardMaterialSettingsChanges clears them.
            if (tool.MaterialSettings != null)
            {
                return tool.MaterialSettings;
            }
            else if (tool.Material.IsCustom)
            {
                // A custom material must have an entry in userMaterials. The lookup order is the
                // settings saved for this action, then the parent's built-in settings for this
                // action, then another saved entry, then a default MaterialSettings.
                var cmActions = userMaterials[tool.Material.Id];
                
                CustomMaterialAction cmAction = null;
                if (cmActions.TryGetValue(tool.CutAction.CutActionID, out cmAction))
                {
                    tool.MaterialSettings = cmAction.Custom;
                }
                else
                {
                    JToken baseMaterial;
                    if (((JObject)draveBexMaterials[tool.Material.Parent]).TryGetValue(tool.CutAction.CutActionID, out baseMaterial))
                    {
                        // The parent's settings are chosen by the same "<base cutter>-<slot id>"
                        // key that getValidActions checks.
                        tool.MaterialSettings = baseMaterial[CheckCameoVariant(CutterID) + "-" + tool.ToolId].ToObject<MaterialSettings>();
                    }
                    //hack
                    else if (cmActions.Count > 0)
                    {
                        // The settings of the last entry in the table's enumeration are reused
                        // when neither this action nor the parent has settings.
                        tool.MaterialSettings = cmActions.Last().Value.Custom;
                    }
                    else
                    {
                        tool.MaterialSettings = new MaterialSettings();
                    }
                }
            }
            else
            {
                // For a built-in material, the settings come straight from the table path material
                // → action → "<base cutter>-<slot id>".
                var customMatSetting = draveBexMaterials[tool.Material.Id]?[tool.CutAction.CutActionID]?[CheckCameoVariant(CutterID) + "-" + tool.ToolId];
                tool.MaterialSettings = customMatSetting.ToObject<MaterialSettings>();
            }

            // The job-level ACCforce overwrites whatever value the table or user file held, on
            // every call including cached returns.
            if (tool.MaterialSettings != null)
            {
                tool.MaterialSettings.ACCforce = this.ACCforce;
            }
            return tool.MaterialSettings;
        }

        public int GetACCtoolForce()
        {
            return GetACCforce(this.toolSettings[0]);
        }
        public int GetACCforce(ToolSetting tool)
        {
            int accForce;
            // The force is chosen by material Name, and any material not listed gets 18. For
            // example, a HeatTransferMetal material gets 16.
            switch (tool.Material.Name)
            {
                case "v4_media_HeatTransferFlk":
                    // 현재 제조업체에서 실시한 테스트 결과와 일치하며 데이터가 변경되지 않습니다. 다른 재료의 경우 실제 테스트 결과를 기반)로 압력 조정
                    accForce = 26;
                    break;
                case "v4_media_HeatTransferGlit":
                    // 현재 제조업체에서 실시한 테스트 결과와 일치하며 데이터가 변경되지 않습니다. 다른 재료의 경우 실제 테스트 결과를 기반으로 압력 조정
                    accForce = 26;
                    break;
                case "v4_media_HeatTransferGlow":
                    // 현재 제조업체에서 실시한 테스트 결과와 일치하며 데이터가 변경되지 않습니다. 다른 재료의 경우 실제 테스트 결과를 기반으로 압력 조정
                    accForce = 26;
                    break;
                case "v4_media_HeatTransferIridescent":
                    // 재료 이름이 유사하여 실제 테스트 결과(진주빛 상어 피부)에 따라 압력 조정
                    accForce = 16;
                    break;
                case "v4_media_HeatTransferMetal":
                    accForce = 16;
                    break;
                case "v4_media_HeatTransferFabric":
                    accForce = 16;
                    break;
                case "v4_media_HeatTransferReflect":
                    accForce = 26;
                    break;
                case "v4_media_HeatTransferSmooth":
                    accForce = 16;
                    break;
                default:
                    // 테스트에 의해 계산된 ACC force (value 18)
                    accForce = 18;
                    break;
            }

            return accForce;
        }

        /// <summary>
        /// Clear all user modifications of cut settings (back to default)
        /// </summary>
        public void DiscardMaterialSettingsChanges()
        {
            // Dropping the caches makes the next getMaterialSettings call rebuild from the tables
            // or the user file.
            this.toolSettings[0].MaterialSettings = null;
            this.toolSettings[1].MaterialSettings = null;
        }

        public Material SaveMaterialSettingsWithName(string name, int toolID)
        {
            var tool = toolSettings[toolID];
            var mat = tool.Material;

            var newMat = mat;

            // The settings are read before any material swap, so the values in effect for the
            // current material, including unsaved edits cached on the slot, are the ones that get
            // saved.
            var st = getMaterialSettings(tool);

            CustomMaterialActions cma;
            // A built-in material, or a custom one saved under a new name, spawns a new custom
            // material. Saving a custom material under its own name updates it in place.
            if (!mat.IsCustom || name != mat.Name)
            {
                var spawn = mat.Spawn(name);
                customMaterials[spawn.Id] = spawn;

                if (mat.IsCustom)
                {
                    // Renaming a custom material copies its whole action table, so the settings
                    // saved for other actions carry over to the new name.
                    cma = userMaterials[mat.Id].Clone();
                } 
                else if (!userMaterials.TryGetValue(spawn.Id, out cma) || cma.Parent != mat.Id)
                {
                    // An existing table for the spawned id is reused only when it already points
                    // at this parent. Otherwise a fresh table is created with Parent set to the
                    // built-in id.
                    cma = new CustomMaterialActions { Parent = mat.Id };
                }
                // The slot switches to the spawned material, and the returned Material is that new
                // one.
                tool.ReplaceMaterial(spawn);
                userMaterials[spawn.Id] = cma;
                newMat = spawn;
            }
            else
            {
                cma = userMaterials[mat.Id];
            }

            // Only the current action's entry is written. Settings stored for other actions stay
            // as they are.
            cma[tool.CutAction.CutActionID] = new CustomMaterialAction { Custom = st };
            // The whole user table is serialized and written on every save. File exceptions
            // propagate to the caller.
            File.WriteAllText(userMaterialsPath, JsonConvert.SerializeObject(userMaterials));

            return newMat;
        }

        public Material FindMaterialByName(string name, Func<string, string> idToName)
        {
            // Custom names are matched first and case-insensitively. FirstOrDefault on the
            // dictionary yields a default pair with a null Value when nothing matches, which is
            // what the next check tests.
            var m = customMaterials.FirstOrDefault(m => string.Compare(m.Value.Name, name, StringComparison.InvariantCultureIgnoreCase) == 0);
            if (m.Value != null)
            {
                return m.Value;
            }

            foreach (var km in draveBexMaterials)
            {
                // Built-in ids have no stored display name, so the caller's idToName callback
                // supplies it for the comparison.
                if (string.Compare(idToName(km.Key), name, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    return new Material(km.Key, "");
                }
            }

            return null;
        }

        private static MaterialComparer materialComparer = new MaterialComparer();
        private static CutActionComparer cutActionComparer = new CutActionComparer();
        private static ToolTypeComparer toolTypeComparer = new ToolTypeComparer();

        /// <summary>
        /// The three comparers treat two objects as equal when their ids match exactly, so Contains
        /// ignores all other fields.
        /// </summary>
        private class MaterialComparer: IEqualityComparer<Material>
        {
            public bool Equals(Material x, Material y)
            {
                return x.Id.Equals(y.Id, StringComparison.InvariantCulture);
            }

            public int GetHashCode(Material obj)
            {
                return obj.Id.GetHashCode(StringComparison.InvariantCulture);
            }
        }

        private class CutActionComparer : IEqualityComparer<CutAction>
        {
            public bool Equals(CutAction x, CutAction y)
            {
                return x.CutActionID.Equals(y.CutActionID, StringComparison.InvariantCulture);
            }

            public int GetHashCode(CutAction obj)
            {
                return obj.CutActionID.GetHashCode(StringComparison.InvariantCulture);
            }
        }
        private class ToolTypeComparer : IEqualityComparer<Models.MatActTool.ToolType>
        {
            public bool Equals(Models.MatActTool.ToolType x, Models.MatActTool.ToolType y)
            {
                return x.ToolTypeID.Equals(y.ToolTypeID, StringComparison.InvariantCulture);
            }

            public int GetHashCode(Models.MatActTool.ToolType obj)
            {
                return obj.ToolTypeID.GetHashCode(StringComparison.InvariantCulture);
            }
        }

        /// <summary>
        /// The bytes are decoded and appended to GpglLog before the device send starts, so the log
        /// also holds commands whose send later fails.
        /// </summary>
        Task<bool> SendDataLogged(ISRTBluetoothDevice device, byte[] data, bool waitForReady = true, CancellationToken cancellationToken = default)
        {
            GpglLog.AppendLine(Encoding.Default.GetString(data));
            return device.SendData(data, waitForReady, cancellationToken);
        }

        /// <summary>
        /// Grows with every logged send for the life of this instance.
        /// </summary>
        public StringBuilder GpglLog = new StringBuilder();

        private bool IsManualCheckMaterialThicknessRequired(int tool)
        {
            // Materials in this list are excluded from the automatic thickness check in
            // CheckMediaThickness.
            var mat = new string[]
            {
                "v4_media_vinylGlitter",
                "v4_media_StickerPaperHolographic",
                 "v4_media_Perspex",
                "v4_media_acetate_sheets"
            };

            switch (tool)
            {
                case 0:
                    var material1 = this.GetMaterial(TOOL1)?.Name;
                    // GetMaterial can revalidate and replace the slot's material, so this check
                    // may change the slot as a side effect.
                    return material1 != null && mat.Any(x => material1.Equals(x));
                case 1:
                    var material2 = this.GetMaterial(TOOL2)?.Name;
                    return material2 != null && mat.Any(x => material2.Equals(x));
                default:
                    return false;
            }
        }

        private bool Is24inchProMedia()
        {
            // True only for the two pro cutters with mat code 9 and media wider than 23 inches,
            // that is 23 × 25.4 = 584.2.
            if (CutterID == "cutter-cameo4pro" || CutterID=="cutter-cameoProMk2")
                return (this.CuttingMat.cutterMatCode == 9 &&
                        this.MediaSpec.MediaSize.Width > 23 * 25.4f);
            else
                return false;
        }

        private string CutterID
        {
            get
            {
                return cutterSpec.CutterSpecID;
            }
        }

        private bool CutterSupportsElectrostaticTray
        {
            get
            {
                return CutterID == "cutter-curio2";
            }
        }

        private bool CutterSupportsPoweredTool
        {
            get
            {
                // CheckCameoVariant folds cameo5plus and cameoProMk2 into cutter-cameo5, so the
                // whole Cameo 5 family counts as supporting the powered tool.
                return CutterID == "cutter-curio2" || CutterID == "cutter-portrait4" || CheckCameoVariant(CutterID) == "cutter-cameo5";
            }
        }

        private bool IsCameo5withElectrostaticMat
        {
            get
            {
                // CheckCameoVariant returns cutter-cameo5 for the whole Cameo 5 family, so this is
                // true for any of them on an electrostatic mat.
                return (CheckCameoVariant(CutterID) == "cutter-cameo5" || CheckCameoVariant(CutterID) == "cutter-cameo5plus") && this.CuttingMat.IsElectrostatic;
            }
        }

        private string GenRegMarksGpgl()
        {
            // The mark size is scaled by 20 in GetRegSizePU, the same factor GenHeader1Media
            // applies to clip coordinates.
            var regSize = GetRegSizePU(this.MediaSpec.MediaSize, this.CuttingMat.IsNoneAndNotProtector);
            bool is24x24Mat = this.CuttingMat.MatType == MatType.Cameo24x24;
            float markOffset1 = 117.6f;
            // On a 24x24 mat with media narrower than 584.3, the second offset becomes 117.6 + 254
            // = 371.6. Otherwise both offsets are 117.6.
            float markOffset2 = (is24x24Mat && this.MediaSpec.MediaSize.Width < 584.3f) ? markOffset1 + 254f : markOffset1;
            // The Cameo Pro Mk2 uses a different registration command name, but with the same
            // argument list.
            string regCommand = cutterSpec.IsCameoProMk2 ? "TB124" : "TB123";

            string cmds = "TB99" + GPGLCommand.Delimiter;
            cmds += "TB52,2" + GPGLCommand.Delimiter;
            cmds += "TB51,400" + GPGLCommand.Delimiter;
            cmds += "TB53,10" + GPGLCommand.Delimiter;
            cmds += "TB55,1" + GPGLCommand.Delimiter;
            // InvariantCulture keeps decimal points as "." so that 371.6 is not written as
            // "371,6", which would add a field to the comma-separated list.
            cmds += string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4}", regCommand, regSize.Height, regSize.Width, markOffset1, markOffset2) + GPGLCommand.Delimiter;
            cmds += "TB99" + GPGLCommand.Delimiter;
            return cmds;
        }

        public SKSize GetRegSizePU(SKSize mediaSizeMM, bool nomat)
        {
            RegMarkSettings regSettings = new RegMarkSettings();
            SKSize regSize = regSettings.GetRegMarkSize(mediaSizeMM, nomat);
            // For example, a 10 × 200 size becomes 200 × 4000.
            regSize.Width *= 20;
            regSize.Height *= 20;
            return regSize;
        }

        private byte[] GenBladeSetting(int toolId)
        {
            // Only the auto-adjust tool type gets a blade depth command. Any other type returns
            // null, and callers skip the send.
            if (toolSettings[toolId].ToolType.ToolTypeID == DefaultToolTypeID)
            {
                string cmds = SetBladeDepth(toolId, GetBladeDepth(toolId));
                return Encoding.ASCII.GetBytes(cmds);
            }
            return null;
        }

        private byte[] GenFooter()
        {
            string cmds = "";
            // Resets the position with L0 and \0,0 and the orientation. The electrostatic
            // switch-off is added only when the tray is electrostatic.
            cmds += "L0" + GPGLCommand.Delimiter + "\\0,0" + GPGLCommand.Delimiter;
            cmds += SetCutterOrientation(0);
            if (Tray.Type == TrayType.Electrostatic)
            {
                cmds += SetElectrostaticOnOff(false);
            }
            return Encoding.ASCII.GetBytes(cmds);
        }

        private byte[] AutoCrossCut(int toolId)
        {
            // Speed is fixed at 5 before the cross cut. Feed length and width come from the
            // SetAutoCrossCut snapshot, and ACCforce is used for both cuts.
            string cmds = SetSpeed(toolId, 5) + CmdAutoCrossCut(acc_feedLength, acc_width, ACCforce, ACCforce);
            return Encoding.ASCII.GetBytes(cmds);
        }

        public async Task<CutJobResult> TestCutSettings(ISRTBluetoothDevice device, int toolId, bool checkForRegMarks)
        {
            // The header is built with reg marks off for a test cut, because generateRegMarks is
            // ignored when testcut is true. The clip rectangle still follows checkForRegMarks.
            runJob = await SendDataLogged(device, GenHeader1Media(checkForRegMarks, toolId, useRegMarks: checkForRegMarks, testcut:true));
            runJob = await SendDataLogged(device, GenHeader2ToolSettings(toolId, checkForRegMarks, testcut:true));

            var blade = GenBladeSetting(toolId);
            if (blade != null)
                runJob = await SendDataLogged(device, blade);

            // Passes outside 1..10 fall back to 1, not to the nearest bound. For example, 0 and 12
            // both run a single pass.
            var passes = GetMaterialSettings(toolId).NthPass;
            if (passes < 1 || passes > 10)
                passes = 1;

            // The box is shifted right by 150 on 24-inch pro media and by another 500 with reg
            // marks, so the start can be 100, 250, 600 or 750.
            int left = 100;
            if (Is24inchProMedia()) 
                left += 150;

            if (checkForRegMarks)
                left += 500;

            // The same box command is sent once per pass.
            for (int pass = 0; pass < passes; pass++)
                runJob = await SendDataLogged(device, CreateTestCutBox(left, 350));

            return await Task.FromResult(CutJobResult.Success);
        }

        /// <summary>
        /// Draws a triangle inside a 200-unit square, then moves back to 0,0. For example, with ox
        /// 100 and oy 350 the square runs from 380,130 to 580,330.
        /// </summary>
        public byte[] CreateTestCutBox(int ox, int oy)
        {
            string cmds;
            // GpglXY takes y before x, so each pair is written as y,x.
            cmds = GpglXY("M", (oy+74), (ox+130));
            cmds += GpglXY("D", +(oy + 74), (ox + 130));
            cmds += GpglXY("D", +(oy + 186), (ox + 194));
            cmds += GpglXY("D", +(oy + 186), (ox + 66));
            cmds += GpglXY("D", +(oy + 74), (ox + 130));
            cmds += GpglXY("M", (oy +  30), (ox +  30));
            cmds += GpglXY("D", (oy +  30), (ox +  30));
            cmds += GpglXY("D", (oy + 230), (ox +  30));
            cmds += GpglXY("D", (oy + 230), (ox + 230));
            cmds += GpglXY("D", (oy +  30), (ox + 230));
            cmds += GpglXY("D", (oy +  30), (ox +  30));
            cmds += GpglXY("M", 0, 0);

            return Encoding.ASCII.GetBytes(cmds);
        }

        /// <summary>
        /// Writes the command letter, y, a comma and x, and ends with the U+0003 character.
        /// </summary>
        string GpglXY(string com, int y, int x)
        {
            return com + y.ToString() + "," +  x.ToString() + '\u0003';
        }

        public async Task<CutJobResult> StartCutJob(ISRTBluetoothDevice device, Queue<byte[]> qdata, SKPoint startPoint, int toolId, bool checkForRegMarks)
        {
            // The device is stored before the validity check, because IsJobInvalid also fails when
            // myDevice is null.
            this.myDevice = device;

            // The validity check reads only the flags, so the slot's material, action and tool
            // must have been validated by GetMaterial, GetAction and GetTool beforehand.
            if (IsJobInvalid(toolSettings[toolId]))
            {
                return CutJobResult.InvalidJob;
            }

            this.runJob = true;
            return await ProcessCutJob(toolId, qdata, startPoint, checkForRegMarks);
        }

        public bool IsJobInvalid(ToolSetting tool)
        {
            // Fails on any unvalidated choice or a missing cutter spec, media spec or device.
            return (!tool.IsMaterialValid) || (!tool.IsCutActionValid) || (!tool.IsToolTypeValid) || (cutterSpec == null) || (MediaSpec == null) || myDevice == null;
        }

        public async Task<CutJobResult> RetryRegistration(ISRTBluetoothDevice device, int toolId)
        {
            myDevice = device;
            // The head goes home before any registration or thickness work.
            runJob = await SendDataLogged(device, CutterHome);

            if (CutterID == "cutter-curio2")
            {
                RegMarkSettings regSettings = new RegMarkSettings();
                var m0 = new SKPoint(-regSettings.Left, -regSettings.Top); //use left-top tickmark for movingpoint (regmarks will be one inch smaller)
                // Computing the cut data with this start point makes the scene's start point
                // available for the thickness probe on the next line.
                App.mainscene.GetCutData(this.MediaSpec.MediaRect, m0, toolId, ipt: false, readSensor:true);
                var startPoint = App.mainscene.GetStartPoint;
                await CheckMediaThickness(toolId, startPoint);
            }

            // These headers enable reg marks and clip from the media origin. ProcessCutJob skips
            // its own headers when it is given checkForRegMarks.
            runJob = await SendDataLogged(device, GenHeader1Media(generateRegMarks: true, toolId, useRegMarks: true, testcut: false));
            runJob = await SendDataLogged(device, GenHeader2ToolSettings(toolId, checkForRegMarks: true, testcut: false));

            string str = "";
            // In case the user selected insert material with no reg marks, GPGL registration still generated (however not attempted)
            // "cutaborted" in GPGL follows the reg mark check
            if (!runJob) return CutJobResult.UnexpectedError;
            // Only the last reply is kept. Earlier replies read in this loop are dropped.
            while (device.DataAvailable)
            {
                str = await device.ReadAsync(); // retrieve result of reg mark check
            }

            // "TB0000" is when the reg marks are not detected
            if (!str.Contains('0'))
            {
                // The check passes whenever the last reply contains a '0'. An empty reply, with no
                // data available, counts as failed.
                return CutJobResult.RegMarksError;
            }

            return await Task.FromResult(CutJobResult.Success);
        }
        
        public async Task SetPoweredToolOnOff(bool on, ISRTBluetoothDevice device)
        {
            // Cutters without a powered tool get nothing sent, and runJob is left unchanged.
            if (!CutterSupportsPoweredTool)
                return ;
            
            var str = SetPowerOnOff(on);
            runJob = await SendDataLogged(device, System.Text.Encoding.ASCII.GetBytes(str));
        }

        /* The only hint at this time (may 2021) is the code on Mac that doesn't use Trav directively by sending GPGL TP command. Using TPn causes cutter to use default Z values so 
         * this function may be helpful only until we figure out a way to locate the cut anchor. Then we can WT 1 (move blade to media surface) and use TP0,x,y to detect the material thickness
         * at the anchor point, and finally TP1 to retrieve the answer.
         */
        public async Task DetectMediaThickness(ISRTBluetoothDevice device)
        {
            // Sends TP0 without coordinates, because the default SKPoint is 0,0.
            await SendDataLogged(device, System.Text.Encoding.ASCII.GetBytes(DetectMediaThicknessGPGL()));
        }

        public int GetBladeDepth(int toolId)
        {
            // The depth is scaled by 10 and truncated. For example, 3.0 becomes 30 and 2.57
            // becomes 25.
            int depth = (int)(this.GetMaterialSettings(toolId).BladeDepth * 10);
            return depth;
        }

        public int GetBladeForce(int toolId)
        {
            var settings = GetMaterialSettings(toolId);
            // The force is capped at 32 and then truncated. For example, 40 gives 32 and 12.7
            // gives 12.
            int bladeForce = (int)(settings.Force > 32? 32 : settings.Force);
            return bladeForce;
        }

        public void SetAutoCrossCut(bool on)
        {
            // Stores the flag, the current feed length and the width of the media rect on the
            // current mat. Later changes to the media or mat are not picked up until this runs
            // again.
            this.acc_on = on;
            this.acc_feedLength = this.AutoCrossCutFeedLength;
            this.acc_width = MediaSpec.GetMediaRect(CuttingMat).Width;
        }

        public async Task<string> RetrieveMediaThickness(ISRTBluetoothDevice device)
        {
            // Sends TP1 and returns the last reply available, or an empty string if none arrives.
            var command = RetrieveMediaThicknessGPGL();
            await SendDataLogged(device, System.Text.Encoding.ASCII.GetBytes(command));

            string answer = "";
            while (device.DataAvailable)
                answer = await device.ReadAsync(); // retrieve cut results. Cutting status give you the answer as auto-crosscut etc are dependent on it

            return answer;
        }

        private byte GetNudgeCode(string command)
        {
            switch (command)
            {
                // The codes are single bit values. Any unknown command maps to 0, which Nudge
                // treats as the stop case.
                case "left":
                    return 8;
                case "up":
                    return 2;
                case "down":
                    return 1;
                case "right":
                    return 4;
                default:
                    return 0;
            }
        }

        private Task nudgeTask;

        private bool nudgeQueueFull;

        public async Task Nudge(string command, ISRTBluetoothDevice device)
        {
            // Sent as three raw bytes: 27, 0, then the direction code.
            byte[] data = new byte[] { 27, 0, 0 };
            data[2] = GetNudgeCode(command);

            //Two-step queue: while the first "Nudge" command is being processed, only one more can wait.
            //Additional "Nudge" commands will not be queued. "Stop" command cannot be queued.
            //This ensures we see motion smoothly and not a delay when user hits the same direction multiple times.
            if (nudgeTask != null && !nudgeTask.IsCompleted)
            {
                // While a nudge is in flight, a new direction is dropped rather than queued.
                if (data[2] != 0)
                {
                    return;
                }
                else
                {
                    //reserve 
                    nudgeQueueFull = true;
                    // A stop waits for the running nudge to finish and is then sent.
                    await nudgeTask;
                    nudgeQueueFull = false;
                }
            }

            // Nothing is sent unless the device reports Connected. nudgeTask is assigned before
            // the await, so concurrent callers see it as running.
            if (device.GetState() == BluetoothState.Connected)
            {
                nudgeTask = SendDataLogged(device, data, waitForReady: false);
                await nudgeTask;
            }
        }

        public async Task<string> ReadDevice(byte[] command)
        {
            // Uses the stored myDevice, so StartCutJob or RetryRegistration must have set it. A
            // failed send returns an empty string without reading.
            runJob = await SendDataLogged(this.myDevice, command);
            if (!runJob)
                return "";

            string str = "";
            while (this.myDevice.DataAvailable)
            {
                str = await this.myDevice.ReadAsync(); // retrieve cut results. Cutting status give you the answer as auto-crosscut etc are dependent on it
            }

            // Keeps letters, digits, spaces and hyphens. For example, "12,34" becomes "1234", so
            // commas and control characters from the reply are lost.
            string res = Regex.Replace(str, "[^a-zA-Z0-9 -]", "");
            return res;
        }

        private byte[] GenHeader1Media(bool generateRegMarks, int toolId, bool useRegMarks = false, bool testcut=false) // Steps 1-8 in GPGL command set: select media, cutter orientation, speed, and place clip rectangle starting at top left corner.
        {
            // Mat type, orientation reset and the material's speed are always sent first.
            string cmds = SetMatType(this.CuttingMat.cutterMatCode);
            cmds += SetCutterOrientation(0);
            var materialSettings = this.GetMaterialSettings(toolId);
            cmds += SetSpeed(toolId, (int)materialSettings.Speed);
            
            if (this.IsCameo5withElectrostaticMat)
            {
                // Cameo 5 family cutters on an electrostatic mat get a second speed command capped
                // at 10, so speed 15 is sent again as 10, followed by the pen-down speed command.
                cmds += materialSettings.Speed > 10 ? SetSpeed(toolId, 10) : SetSpeed(toolId, (int)materialSettings.Speed);
                cmds += this.PenDownSpeed;
            }

            // Registration commands are added only for a real job with reg marks, never for a test
            // cut.
            if (generateRegMarks && !testcut)
            {
                cmds += GenRegMarksGpgl();
            }

            // With reg marks the clip starts at the media origin. Without them it is offset by the
            // cut border's top and left.
            var roi = MediaSpec.GetCutBorder(this.CuttingMat, useRegMarks);

            // Values are scaled by 20 and truncated, and passed as Y, X, height, width. For
            // example, origin Y 0 with a border top of 10 gives 200.
            cmds += SetClippingRectangle(
                (int)((this.MediaSpec.MediaOriginY + (useRegMarks ? 0 : roi.Top)) * 20), 
                (int)((this.MediaSpec.MediaOriginX + (useRegMarks ? 0 : roi.Left))  * 20),
                (int)((roi.Height) * 20), 
                (int)((roi.Width) * 20));
            // The tool is selected last, after the clip area is set.
            cmds += SelectTool(toolId);
            return Encoding.ASCII.GetBytes(cmds);
        }

        private byte[] GenHeader2ToolSettings(int toolId, bool checkForRegMarks, bool testcut=false) // Steps 9-15
        {
            var settings = GetMaterialSettings(toolId);
            var tool = toolSettings[toolId];
            string cmds = "";
            // Force is written with the tool number, which is the slot index plus 1.
            cmds += SetForce(toolId, settings.Force);

            string id = CheckCameoVariant(CutterID);
            if (this.cutterSpec.IsCameo4X || cutterSpec.IsCameo5X || cutterSpec.IsCurio2)
            {
                // Acceleration is sent only to Cameo 4, Cameo 5 and Curio 2 models. The Curio 2
                // always gets 1 and the others get the material's value.
                cmds += SetAcceleration(cutterSpec.IsCurio2 ? 1 : settings.ForceAcceleration);
            }

            if (this.cutterSpec.IsCameo4X)
            {
                // Expand mode is turned on for Cameo 4 family cutters with media over 23 inches,
                // and only when no reg marks are used.
                if (Is24inchProMedia() && !checkForRegMarks)
                {
                    cmds += SetExpandMode(1);
                }
            }

            if (this.CutterSupportsElectrostaticTray)
            {
                // On the Curio 2 the electrostatic switch follows the tray type, on or off.
                cmds += SetElectrostaticOnOff(Tray.Type == TrayType.Electrostatic);
            }

            JToken toolOffsetJson = toolActionMapping[tool.ToolType.ToolTypeID]?["offset"];
            // The offset comes from the tool type's "offset" entry and defaults to 0 when absent.
            int toolOffset = (toolOffsetJson != null) ? Convert.ToInt32(toolOffsetJson) : 0;

            // id is the base variant, so only the cameo3 default id and cutter-portrait2 get the
            // short offset command without height and tool number.
            if ((id == DefaultCutterSpecID) || (id == "cutter-portrait2"))
            {
                cmds += SetToolOffset(toolOffset);
            }
            else
            {
                // Other cutters get the offset with height 1. A blade-type tool with a positive
                // offset also gets a blade direction command.
                cmds += SetToolOffsetAndHeight(toolId, toolOffset, 1);
                if (toolOffset > 0)
                {
                    if (GetTool(toolId).IsBladeType)
                    {
                        int bladeOffsetPos;

                        // The X shift is -10 on the Curio 2, 10 on a 12x12 mat and 15 otherwise.
                        if (id == "cutter-curio2")
                        {
                            bladeOffsetPos = -10;
                        }
                        else
                        {
                            bladeOffsetPos = this.CuttingMat.MatType == MatType.Cameo12x12 ? 10 : 15;
                        }

                        // For example, media width 304.8 with shift 10 gives (304 + 10) / 0.05 =
                        // 6280 for the position argument.
                        cmds += SetBladeDirection(toolId, 200, GetBladeOrientationLocationX(bladeOffsetPos));
                    }
                }
            }
            return Encoding.ASCII.GetBytes(cmds);
        }

        private int GetBladeOrientationLocationX(int offset)
        {
            // The width is truncated before the shift is added. Dividing by 0.05 is the same as
            // the ×20 scale used elsewhere.
            double locationX = (int)this.MediaSpec.MediaSize.Width + offset;
            var qLocationX = locationX / 0.05;
            return (int)qLocationX;
        }

        //make cutter find media surface and calculate the media thickness
        //GPGL commands: TP0,Locationx,Locationy TP1 TO
        private async Task CheckMediaThickness(int toolId, SKPoint startPoint)
        {
            // A heat pen in a slot excludes that slot from triggering the probe.
            var fliptool1 = this.toolSettings[0]?.ToolType?.Name == "tooltype-heatpen";
            var fliptool2 = this.toolSettings[1]?.ToolType?.Name == "tooltype-heatpen";

            var hasData1 = App.mainscene.HasAnyCutData(CutJob.TOOL1);
            var hasData2 = App.mainscene.HasAnyCutData(CutJob.TOOL2);

            // && binds tighter than ||, so the probe runs if either slot has cut data, is not a
            // heat pen and its material is not on the manual-check list.
            if (!fliptool1 && hasData1 && !IsManualCheckMaterialThicknessRequired(0) ||
                !fliptool2 && hasData2 && !IsManualCheckMaterialThicknessRequired(1))
            {
                //this command is supposed to select a tool, but it does not work
                runJob = await SendDataLogged(myDevice, Encoding.ASCII.GetBytes(string.Format("J{0}\u0003", toolId + 1)));

                // The probe runs at the truncated start point, and TP1 then asks for the result.
                runJob = await SendDataLogged(myDevice, System.Text.Encoding.ASCII.GetBytes(DetectMediaThicknessGPGL(startPoint)));
                runJob = await SendDataLogged(myDevice, System.Text.Encoding.ASCII.GetBytes(RetrieveMediaThicknessGPGL()));

                // Wait until the cutting completes by reading "GPGL" response.
                while(myDevice.DataAvailable)
                {
                    // Replies are drained and discarded, so this only waits until no more data is
                    // available.
                    await myDevice.ReadAsync();
                }
            }
        }

        // Performs the job of sending the data to the device in chunks.
        private async Task<CutJobResult> ProcessCutJob(int toolId, Queue<byte[]> cutdata, SKPoint startPoint, bool checkForRegMarks)
        {
            try
            {
                // Without reg marks the job homes here. On the Curio 2 it also probes thickness
                // and homes again before the headers.
                if (!checkForRegMarks)
                {
                    runJob = await SendDataLogged(myDevice, CutterHome);
                    // Only Curio2 would look for reg marks to set the blade offset value. Head back home and check Media Thickness (ExtraDistance2). 
                    if (this.CutterID == "cutter-curio2")
                    {
                        await CheckMediaThickness(toolId, startPoint);
                        runJob = await SendDataLogged(myDevice, CutterHome);
                    }
                }

                // For Curio we need to send blade depth after TP and before Tool Selection
                var bladeSettings = GenBladeSetting(toolId);

                // On the Curio 2 the blade depth goes out right after the probe and before the
                // headers with their tool selection. A failed send ends the job here.
                if (this.CutterID == "cutter-curio2" && bladeSettings != null)
                {
                    runJob = await SendDataLogged(myDevice, bladeSettings);
                    if (!runJob) return CutJobResult.UnexpectedError;
                }

                // With reg marks no headers are sent here, and the job relies on the reg mark
                // headers that RetryRegistration sends.
                if (!checkForRegMarks)
                {
                    runJob = await SendDataLogged(myDevice, GenHeader1Media(generateRegMarks: false, toolId, useRegMarks: false, testcut: false));
                    runJob = await SendDataLogged(myDevice, GenHeader2ToolSettings(toolId, checkForRegMarks: false, testcut: false));
                }

                // Other cutters get the blade depth after the headers.
                if (this.CutterID != "cutter-curio2" && bladeSettings != null)
                {
                    runJob = await SendDataLogged(myDevice, bladeSettings);
                }
                    // This check covers whichever send ran last above.
                    if (!runJob) return CutJobResult.UnexpectedError;

                // Engrave and leather-carve tools are powered on only when their slot has cut
                // data. Slot 2 is considered only on cutters with a second carriage.
                if (this.GetTool(TOOL1).Name == "tooltype-engrave" || this.GetTool(TOOL1).Name == "tooltype-carve-leather")
                {
                    if (App.mainscene.HasAnyCutData(TOOL1))
                        await this.SetPoweredToolOnOff(true, myDevice);
                }
                if (GetCutter.IsCarriage2Supported)
                {
                    if (this.GetTool(TOOL2).Name == "tooltype-engrave" || this.GetTool(TOOL2).Name == "tooltype-carve-leather")
                    {
                        if (App.mainscene.HasAnyCutData(TOOL2))
                            await this.SetPoweredToolOnOff(true, myDevice);
                    }
                }

                /* Now make the cutter start cutting the design until we reach end of the queue.
                   NOTE: Currently this function blocks while the cutter is working. Occasionally we send the next data chunk and cutter stops without 
                   finishing the whole design. If this app is executed on a thread (see StartCutJob), the design gets properly cut but then the app
                   blocks on exit. 
                 * 
                 * Trying AsyncAwait here.
                */
                var passes = this.GetMaterialSettings(toolId).NthPass;
                // Same clamp as in TestCutSettings: a pass count outside 1..10 becomes 1.
                if (passes < 1 || passes > 10)
                    passes = 1;

                for (var pass = 0; pass < passes; pass++)
                {
                    // foreach does not dequeue, so the same chunks are sent again on every pass.
                    foreach (var chunk in cutdata)
                    {
                        // The stop flag is checked before each chunk. It is reset, the powered
                        // tool is switched off and Stopped is returned.
                        if (stopJob)
                        {
                            stopJob = false;    // reset stop flag
                            await this.SetPoweredToolOnOff(false, myDevice);
                            return CutJobResult.Stopped;
                        }

                        runJob = await SendDataLogged(myDevice, chunk);
                        // A send that fails because StopCutJob has set the flag is not an error.
                        // The loop moves on and returns Stopped at the next check.
                        if (!runJob && !stopJob) return CutJobResult.UnexpectedError;
                    }
                }


                // Temporarily turn off the registration marks after the Cut data is sent - solves bug of not being able to turn RegMarks off later
                // also must be done before AAC cross cut below, otherwise the gap will have regmarks
                if (checkForRegMarks)
                    await SendDataLogged(myDevice, TurnOffRegMarks);

                // Cross cut is sent only when enabled and the cutter is a Portrait 4, a Cameo 5
                // model or a Cameo Pro Mk2. It follows the reg mark switch-off above.
                if (acc_on)
                {
                    if (this.cutterSpec.IsPortrait4 || this.cutterSpec.IsCameo5X || this.cutterSpec.IsCameoProMk2)
                    {
                        runJob = await SendDataLogged(myDevice, AutoCrossCut(toolId));
                    }
                }
                // Shutdown order is powered tool off, home, then footer. Only the footer's result
                // decides between Success and UnexpectedError.
                await this.SetPoweredToolOnOff(false, myDevice);
                runJob = await SendDataLogged(myDevice, CutterHome); 
                runJob = await SendDataLogged(myDevice, GenFooter());

                if (!runJob)    return CutJobResult.UnexpectedError;

                return CutJobResult.Success;
            }
            catch (Exception e)
            {
                // Any exception is reported to App Center Crashes with a fixed tag and turned into
                // UnexpectedError instead of propagating.
                Crashes.TrackError(e, new Dictionary<string, string> { { "CutJob", "processError" } });
                return CutJobResult.UnexpectedError;
            }
        }

        /// <summary>
        /// Stop the device while it's sending either registration mark or cut data.
        /// </summary>
        public async Task StopCutJob()
        {
            // The flag is set first so the cutting loop sees it once the interrupted send returns.
            // This needs myDevice to be set.
            stopJob = true;
            myDevice.StopSend();
            // After stopping the send queue, a two-byte escape sequence is sent and waited on,
            // then the powered tool is switched off.
            await myDevice.SendData(new byte[] { 0x1B, 0x09 }, true, default(CancellationToken));
            await SetPoweredToolOnOff(false, myDevice);
        }

        #region GPGLCommands

        /// <summary>
        /// These command byte arrays are built once per instance and reused on every send.
        /// </summary>
        private readonly byte[] TurnOffRegMarks = Encoding.ASCII.GetBytes("TB0" + GPGLCommand.Delimiter);
        private readonly byte[] CutterHome = Encoding.ASCII.GetBytes("H" + GPGLCommand.Delimiter);  // Move cutter back to home location.
        private readonly byte[] MediaSensor = Encoding.ASCII.GetBytes("TO" + GPGLCommand.Delimiter);
        private readonly byte[] SensorStatus = Encoding.ASCII.GetBytes("\u001B\u0016" + GPGLCommand.Delimiter);
        private readonly byte[] CheckPowerState = Encoding.ASCII.GetBytes("TS1" + GPGLCommand.Delimiter);  // Check if oscillating tool is on 
        private readonly byte[] GetElectrostaticState = Encoding.ASCII.GetBytes("TR1" + GPGLCommand.Delimiter); // Check if electrostatic is on
        private byte[] PenUpHeight(int tool, int val) 
        {
            return Encoding.ASCII.GetBytes("TQ" + val.ToString() + "," + tool.ToString() + GPGLCommand.Delimiter);
        }

        #endregion

        #region GPGL4 Commands
        private string SetMatType(int type)
        {
            return "TG" + type.ToString() + GPGLCommand.Delimiter;
        }

        private string SelectTool(int tool)
        {
            // Converts the slot index to the tool number. For example, slot 0 gives "J1".
            return "J" + (tool + 1) + GPGLCommand.Delimiter; 
        }

        private string SetForce(int tool, float force)
        {
            // InvariantCulture keeps the decimal point. For example, force 12.5 on slot 0 gives
            // "FX12.5,1".
            return "FX" + force.ToString(CultureInfo.InvariantCulture) + "," + (tool + 1) + GPGLCommand.Delimiter;
        }

        private string SetAcceleration(int accel)
        {
            return "TJ" + accel.ToString() + GPGLCommand.Delimiter;
        }

        private string SetExpandMode(int mode)
        {
            return "FM" + mode.ToString() + GPGLCommand.Delimiter;
        }

        private string SetSpeed(int tool, int speed)
        {
            // For example, speed 5 on slot 0 gives "!5,1".
            return "!" + speed.ToString() + "," + (tool + 1) + GPGLCommand.Delimiter;
        }

        private string SetToolOffset(int offset)
        {
            return "FC" + offset.ToString() + GPGLCommand.Delimiter;
        }
        private string SetToolOffsetAndHeight(int tool, int offset, int height)
        {
            // For example, offset 18 with height 1 on slot 1 gives "FC18,1,2".
            return "FC" + offset.ToString() + "," + height.ToString() + "," + (tool + 1) + GPGLCommand.Delimiter;
        }
        private string SetTangentialEmulationOnOff(int tool, bool val)
        {
            return "FE" + (val? "1" : "0") + "," + (tool + 1) + GPGLCommand.Delimiter;
        }
        private string SetOvercut(int tool, int start, int end)
        {
            return "FF" + start.ToString() + "," + end.ToString() + "," + (tool + 1) + GPGLCommand.Delimiter;
        }
        private string SetBladeDepth(int tool, int depth)
        {
            return "TF" + depth.ToString() + "," + (tool + 1) + GPGLCommand.Delimiter;
        }
        private string SetCutterOrientation(int mode)
        {
            // Two commands are emitted: FN0 followed by TB50 with the mode.
            return "FN0" + GPGLCommand.Delimiter + "TB50," + mode.ToString() + GPGLCommand.Delimiter;
        }

        private string SetClippingRectangle(int x, int y, int w, int h)
        {
            // The second corner is the origin plus the size. For example, 200,100 with size
            // 4000,6000 gives "\200,100" then "Z4200,6100".
            return "\\" + x.ToString() + "," + y.ToString() + GPGLCommand.Delimiter + "Z" + (x + w) + "," + (y + h) + GPGLCommand.Delimiter;  //object position (95% not needed)
        }

        private string SetBladeDirection(int tool, int x, int y)
        {
            return "SC" + (tool + 1) + "," + x.ToString() + "," + y.ToString() + GPGLCommand.Delimiter;
        }

        private string PenDownSpeed
        {
            get
            {
                return "APS10" + GPGLCommand.Delimiter;
            }
        }

        private string SetPowerOnOff(bool val)
        {
            return "TS0," + (val? "1" : "0") + GPGLCommand.Delimiter;
        }

        // ELECTROSTATIC only for Curio2
        private string SetElectrostaticOnOff(bool val)
        {
            return "TR0," + (val ? "1" : "0") + GPGLCommand.Delimiter;
        }

        private string DetectMediaThicknessGPGL(SKPoint sp = new SKPoint())
        {
            // Coordinates are truncated. A point of 0,0 sends a bare "TP0", while 12.7,30.2 sends
            // "TP0,12,30".
            return "TP0" + ((sp.X!=0 || sp.Y!=0)? "," + ((int)sp.X).ToString() + "," + ((int)sp.Y).ToString() + GPGLCommand.Delimiter : GPGLCommand.Delimiter);
        }

        //GPGL TP1
        //THe result of this command will be a result of the same form:
        //<STX>AEx,y,mmmm<ETX>
        //x = 0…1
        //0 – default value 1700 um(1.7 mm)
        //1 – tooltip on media surface
        //y…value in um (this does not work for Curio2?)
        private string RetrieveMediaThicknessGPGL()
        {
            return "TP1" + GPGLCommand.Delimiter;
        }
        #endregion

        private static string CmdAutoCrossCut(float feedLength, float mediaWidth, int firstCutForce, int secondCutForce)
        {
            // Feed length and width are truncated. For example, 20 and 304.8 with force 18 give
            // "ACT1,20,304,18,18".
            return  "ACT1," + ((int)feedLength).ToString() + "," + ((int)mediaWidth).ToString() + "," + firstCutForce.ToString() + "," + secondCutForce.ToString() + GPGLCommand.Delimiter;
        }

        /// <summary>
        /// These are get-only and set in the constructor. Their objects are changed in place
        /// through SetMat, SetMediaAuto and SetTray.
        /// </summary>
        public CuttingMat CuttingMat { get; }
        public MediaSpec MediaSpec { get; }
        public TraySpec Tray { get; }
    }
}
