/*
 * Outcomes of a cut job, from success through errors to being stopped.
 */
namespace DraveBex.Cutting
{
    public enum CutJobResult
    {
        Success,
        RegMarksError,
        InvalidJob,
        UnexpectedError,
        Stopped
    }
}
