using BRADETO.XamarinFormsUtils;

namespace DraveBex.Droid
{
    /// <summary>
    /// Writes to the Android log.
    /// </summary>
    class CrossLog : ICrossLog
    {
        public void Info(string tag, string message)
        {
            Android.Util.Log.Info(tag, message);
        }
    }
}
