/*
 * Carries the folder-picker dialog's settings and result: DialogType uses the Save or Move
 * constants, and PickedFolder holds the chosen cloud entry.
 */
namespace DraveBex.ViewModels.Cloud
{
    public class FolderPickerModel
    {
        public const int Save = 1;
        public const int Move = 2;

        public string Address { get; set; }
        public bool IsChangingSavingLocation;
        public int DialogType { get; set; }
        public ValdaNex.CloudEntry PickedFolder { get; set; }
    }
}
