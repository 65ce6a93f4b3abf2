namespace DraveBex.Print
{
    /// <summary>
    /// Printing through the platform (implemented by the platform head).
    /// </summary>
    public interface IPrint
    {
        bool printImage(string path);
        bool printPDF(string path, string fileName);
    }
}
