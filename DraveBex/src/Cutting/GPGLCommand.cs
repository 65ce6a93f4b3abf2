namespace DraveBex.Cutting
{
    public static class GPGLCommand
    {
        /// <summary>
        /// Every GPGL command ends with ETX.
        /// </summary>
        public const string Delimiter = "\u0003";
    }
}
