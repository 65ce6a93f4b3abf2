/*
 * Holds a private useBinary flag for cut jobs, which starts as true.
 */
namespace DraveBex.Cutting
{
    public class CutJobSettings
    {
	    private bool useBinary = true;

        public CutJobSettings()
        {
        }
    }
}
