namespace BRADETO.XamarinFormsUtils
{
    /// <summary>
    /// The platform's log. Each platform registers its own with DependencyService.
    /// </summary>
    public interface ICrossLog
    {
        void Info(string tag, string message);
    }
}
