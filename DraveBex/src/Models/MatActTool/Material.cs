using System;
using System.Linq;

namespace DraveBex.Models.MatActTool
{
    public class Material
    {
        /// <summary>
        /// Gets the Id of the material type.
        /// </summary>
        public string Id
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets the name of the material type.
        /// </summary>
        public string Name
        {
            get;
            private set;
        }

        public string Category
        {
            get;
            private set;
        }

        public bool IsSupported
        {
            get;
            set;
        }

        public bool IsCustom
        {
            get;
            private set;
        }

        public string Parent
        {
            get;
            private set;
        }

        /// <summary>
        /// Instantiates materials.  Is private because outside code shouldn't be instantiating Material directly
        /// </summary>
        private Material()
        {
        }

        /// <summary>
        /// Initializes a new instance of the Material class.
        /// </summary>
        /// <param name="materialId">The Id of the material.</param>
        public Material(string materialId, string category = "")
        {
            this.Id = materialId;
            this.Name = materialId;
            this.Category = category;
        }

        public static Material CreateCustomMaterial(string materialId, string parentId)
        {
            return new Material
            {
                Id = materialId,
                Name = IdToName(materialId),
                Parent = parentId,
                IsCustom = true,
                IsSupported = true,
                Category = "custom",
            };
        }

        /// <summary>
        /// Creates a custom sub-material of this material, using <paramref name="newName"/> as the name.
        /// </summary>
        public Material Spawn(string newName)
        {
            return new Material
            {
                Name = newName,
                Id = NameToId(newName),
                Parent = Parent ?? Id, // this will reference the parent material
                IsCustom = true,
                IsSupported = true,
                Category = "custom",
            };
        }

        /// <summary>
        /// Returns whether a material ID corresponds to a custom material or not.
        /// </summary>
        public static bool IsCustomId(string materialID) =>
            materialID?.StartsWith("c") == true;

        /// <summary>
        /// Converts a custom material ID to its name (the part after the first underscore)
        /// </summary>
        /// <param name="id">ID to convert</param>
        public static string IdToName(string id) => id.Split('_', 2).Last();

        /// <summary>
        /// Converts a custom material name to its ID
        /// e.g. Backing foil will turn to c1_Backing foil
        /// </summary>
        /// <param name="name"></param>
        public static string NameToId(string name) => "c1_" + name;
    }
}
