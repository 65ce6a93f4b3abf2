/*
 * Entry kinds with six distinct values, 0 to 5; the other names are aliases, e.g. Free and
 * Embedded both equal LocalFile.
 */
namespace ValdaNex
{
    public enum CloudEntryType
    {
        PurchasedFile = 0,
        UserCreatedFile = 1,
        Folder = 2,
        SpecialFolder = 3,
        LocalFile = 4,
        Invalid = 5,
        Embedded = LocalFile,
        Free = LocalFile,
        UserCreated = UserCreatedFile,
        User = UserCreatedFile,
        Store = PurchasedFile,
        Shared = PurchasedFile,
        Temp = SpecialFolder,
        Collection = Folder,
    }
}
